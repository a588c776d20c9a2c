namespace Mosaic
{
    /// <summary>
    /// The EXIF orientation tag (274) as GeometryHelpers.GetExifOrientation reads it: the values are
    /// the tag's own numbers, 1 upright to 8 turned 270 degrees; 0 means no usable tag.
    /// </summary>
    public enum StateKind
    {
        UNDEFINED = 0,
        NORMAL = 1,
        FLIP_HORIZONTAL = 2,
        ROTATE_180 = 3,
        FLIP_VERTICAL = 4,
        TRANSPOSE = 5,
        ROTATE_90 = 6,
        TRANSVERSE = 7,
        ROTATE_270 = 8
    }
}

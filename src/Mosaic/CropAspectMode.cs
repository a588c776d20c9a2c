namespace Mosaic
{
    /// <summary>
    /// The shape the crop window masks out; Rectangle, None and Fixed are rectangles.
    /// </summary>
    public enum CropAspectMode
    {
        Rectangle,
        None,
        Fixed,
        Hexagon,
        RotatedHexagon,
        Circle,
        Diamond
    }
}

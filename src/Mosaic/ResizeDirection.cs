namespace Mosaic
{
    /// <summary>
    /// The direction of a rotated caption's resize handle: horizontal, vertical, and the two
    /// diagonals (see CaptionSettings.GetResizeDirection).
    /// </summary>
    public enum ResizeDirection
    {
        Horizontal,
        Vertical,
        Diagonal,
        AntiDiagonal
    }
}

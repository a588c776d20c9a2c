namespace Mosaic
{
    /// <summary>
    /// The shape the crop window masks out; const_0, None and Fixed are rectangles.
    /// </summary>
    public enum CropAspectMode
    {
        const_0,
        None,
        Fixed,
        Hexagon,
        RotatedHexagon,
        Circle,
        Diamond
    }
}

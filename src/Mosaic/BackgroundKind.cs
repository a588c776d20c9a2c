namespace Mosaic
{
    /// <summary>
    /// What fills the mosaic behind its tiles; saved as an int.
    /// </summary>
    public enum BackgroundKind
    {
        SolidColor,
        Image,
        Transparent
    }
}

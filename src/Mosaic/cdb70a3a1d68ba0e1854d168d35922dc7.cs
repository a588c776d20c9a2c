namespace Mosaic
{
    /// <summary>
    /// The direction of a rotated caption's resize handle: const_0 horizontal, const_1 vertical,
    /// const_2 and const_3 the two diagonals (see CaptionSettings.GetQuadrant).
    /// </summary>
    public enum cdb70a3a1d68ba0e1854d168d35922dc7
    {
        const_0,
        const_1,
        const_2,
        const_3
    }
}

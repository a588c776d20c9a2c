namespace Mosaic
{
    /// <summary>
    /// The licence levels the program asks LicenseChecker for.
    /// </summary>
    public enum LicenseState2
    {
        Default,
        Trial,
        Standard,
        Pro,
        Platinum,
        Professional
    }
}

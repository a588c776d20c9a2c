namespace App.Imaging
{
    public enum Level : int
    {
        /// <summary>
        /// Being first, Unset equals 0, so default(Level) is Unset.
        /// </summary>
        Unset,
        Primary,
        Secondary,
        Tertiary,
        Quaternary
    }
}

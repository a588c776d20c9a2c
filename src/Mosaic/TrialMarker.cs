using System;

namespace Mosaic
{
    /// <summary>
    /// Marks when the program last looked for an update, so that the automatic check at start-up
    /// runs at most once in 20 hours (MainWindow.CheckForUpdates).
    /// </summary>
    internal static class TrialMarker
    {
        private const string MarkerKey = "lastUpdateCheck";

        /// <summary>
        /// Time since the last CreateMarker; without one it is so long that a check is due.
        /// </summary>
        public static TimeSpan GetMarkerAge()
        {
            return DateTime.Now - PersistentStore.GetDate(MarkerKey);
        }

        public static void CreateMarker()
        {
            PersistentStore.SetDate(MarkerKey, DateTime.Now);
        }
    }
}

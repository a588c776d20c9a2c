using System;
using System.Text;

namespace Mosaic
{
    /// <summary>
    /// An id of this computer for the online licence check: the hex MD5 of the machine name, the
    /// processor count and the operating system, so it stays the same from one start to the next.
    /// </summary>
    internal static class HardwareFingerprint
    {
        public static string GetFingerprint()
        {
            string machine = Environment.MachineName + "|" + Environment.ProcessorCount + "|" + Environment.OSVersion.VersionString;
            return GeometryHelpers.getHexString(GeometryHelpers.ComputeHash(Encoding.UTF8.GetBytes(machine)));
        }
    }
}

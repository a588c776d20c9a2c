using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mosaic.Tests
{
    /// <summary>
    /// Points the program's per-user folder (settings, licence files) at a new empty folder, so
    /// that each test starts with no settings. Under Mono that folder follows XDG_DATA_HOME.
    /// </summary>
    public abstract class Sandbox
    {
        protected Sandbox()
        {
            string folder = Path.Combine(Path.GetTempPath(), "mosaic-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        }
    }
}

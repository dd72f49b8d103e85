using System;
using System.IO;
using Xunit;

// ConfigPath, the Desktop and AppData are process-wide: run the tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxleLin.Tests
{
    /// <summary>A fresh folder for one test, with the Desktop (XDG_DESKTOP_DIR) and AppData (XDG_CONFIG_HOME) pointed inside it.</summary>
    public sealed class TempFolder : IDisposable
    {
        public string Path { get; }
        public string Desktop { get; }

        public TempFolder()
        {
            // A new GUID per instance gives each test its own folder.
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dialdock-tests-" + Guid.NewGuid().ToString("N"));
            Desktop = System.IO.Path.Combine(Path, "Desktop");
            Directory.CreateDirectory(Desktop);
            Directory.CreateDirectory(System.IO.Path.Combine(Path, "config"));
            // These variables are process-wide and are not restored on Dispose.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Desktop);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Path.Combine(Path, "config"));
        }

        public string File(string relativePath, string text = "x")
        {
            string full = System.IO.Path.Combine(Path, relativePath);
            // Missing parent folders are created, so relativePath may include subfolders.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full));
            System.IO.File.WriteAllText(full, text);
            return full;
        }

        public void Dispose()
        {
            // Failures are ignored, so a locked file leaves the folder behind rather than failing
            // the test.
            try { Directory.Delete(Path, true); } catch { }
        }
    }
}

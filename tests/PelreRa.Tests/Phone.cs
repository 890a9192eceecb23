using System;
using System.IO;

namespace PelreRa.Tests
{
    /// <summary>
    /// A fresh phone folder made the process's HOME, with the Documents folder the app expects.
    /// </summary>
    public sealed class PhoneFolder : IDisposable
    {
        public PhoneFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pelrera-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Documents);
            Environment.SetEnvironmentVariable("HOME", Path);
        }

        public string Path { get; }

        public string Documents => System.IO.Path.Combine(Path, "Documents");

        public void Dispose()
        {
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}

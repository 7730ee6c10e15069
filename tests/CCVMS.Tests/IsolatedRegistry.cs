using System;
using System.IO;

namespace CCVMS.Tests
{
    /// <summary>
    /// Mono keeps the Windows registry in files under MONO_REGISTRY_PATH and reads that variable
    /// once per process; tests point it at a fresh temporary folder before any registry use so
    /// that nothing writes the machine's shared store.
    /// </summary>
    internal static class IsolatedRegistry
    {
        private static readonly object Gate = new object();
        private static string _path;

        public static string Ensure()
        {
            lock (Gate)
            {
                if (_path == null)
                {
                    _path = NewFolder();
                    Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", _path);
                }
                return _path;
            }
        }

        /// <summary>A fresh, empty registry folder, e.g. for a child process.</summary>
        public static string NewFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "ccvms-registry-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}

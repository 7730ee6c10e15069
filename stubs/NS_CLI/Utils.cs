// Stand-in for NS_CLI.Utils of the native RTSP client library: its log and its build details.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace NS_CLI
{
    public static class Utils
    {
        private static readonly object s_lock = new object();
        private static TextWriter s_log = null;

        /// <summary>
        /// Opens the library log, ns_cli_log.txt in the temporary folder; later calls keep the
        /// open one.
        /// </summary>
        public static void SetLogger()
        {
            lock (s_lock)
            {
                if (s_log != null)
                    return;

                FileStream file = new FileStream(Path.Combine(Path.GetTempPath(), "ns_cli_log.txt"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                s_log = new StreamWriter(file) { AutoFlush = true };
            }
        }

        /// <summary>
        /// Writes a time-stamped line to the log once SetLogger was called, and to the trace
        /// listeners.
        /// </summary>
        public static void Log(string message)
        {
            string line = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId, message);
            lock (s_lock)
            {
                if (s_log != null)
                    s_log.WriteLine(line);
            }
            Trace.WriteLine(line, "NS_CLI");
        }

        public static string GetBuildVersion()
        {
            return "NS_CLI version " + typeof(Utils).Assembly.GetName().Version;
        }

        /// <summary>
        /// Identifies this very build: the module id changes with every compile.
        /// </summary>
        public static string GetBuildId()
        {
            return "NS_CLI build " + typeof(Utils).Assembly.ManifestModule.ModuleVersionId.ToString("N");
        }
    }
}

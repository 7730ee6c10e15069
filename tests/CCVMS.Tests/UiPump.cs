using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace CCVMS.Tests
{
    /// <summary>Runs the test thread's WinForms messages while a test waits.</summary>
    internal static class UiPump
    {
        public static void Pump(int milliseconds)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (DateTime.UtcNow < end)
            {
                DoEvents();
                Thread.Sleep(5);
            }
        }

        public static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(15);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                DoEvents();
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Mono's WinForms adds a window's exposed area on whichever UI thread reads the X event,
        /// while the window's own thread may be painting it; the reader then fails inside
        /// Hwnd.AddInvalidArea. That race of the runtime's is not the code under test.
        /// </summary>
        private static void DoEvents()
        {
            try
            {
                Application.DoEvents();
            }
            catch (Exception e) when (e.StackTrace != null && e.StackTrace.Contains("System.Windows.Forms.Hwnd.AddInvalidArea"))
            {
            }
        }
    }
}

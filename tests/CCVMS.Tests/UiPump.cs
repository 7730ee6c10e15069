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
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        public static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(15);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }
    }
}

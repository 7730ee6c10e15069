/*
 * Times a delegate on the calling thread with a Stopwatch and returns the elapsed time. When a
 * logger is given and the run takes at least the threshold in milliseconds, it writes one warning
 * that includes the info text and any exception message.
 */
using Zalmelin.Security.CCVMS.Core;
using System;
using System.Diagnostics;

namespace Zalmelin.Security.CCVMS.ThirdParty
{
    /// <summary>
    /// Run a delegate to benchmark performance.
    /// The execution is performed in current thread.
    /// </summary>
    sealed class Benchmark
    {
        public static TimeSpan RunBenchmark(Action action, VMSLogger logger = null, int timeoutInMilliseconds = 500,
            string info = null, string extraInfo = null)
        {
            string extra = extraInfo ?? "";

            Stopwatch sw = new Stopwatch();
            sw.Start();
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // The message is added before rethrowing so the warning in the finally block can
                // include it; the exception still reaches the caller unchanged.
                extra += string.Format("\nException:{0}", ex.Message);
                throw;
            }
            finally
            {
                sw.Stop();
                if (logger != null)
                {
                    if (sw.Elapsed.TotalMilliseconds >= timeoutInMilliseconds)
                    {
                        if (extra.Length > 0)
                        {
                            extra = " (" + extra + ")";
                        }
                        logger.Warn("Timeout({0} {1}ms), {2}ms used{3}", info ?? "", timeoutInMilliseconds, (int)sw.Elapsed.TotalMilliseconds, extra);
                    }
                }
            }

            return sw.Elapsed;
        }
    }
}

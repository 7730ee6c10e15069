/*
 * Holds shared constants: a slow-play step in milliseconds, plus a minimum and maximum date.
 */
using System;

namespace Zalmelin.Security.CCVMS.Core
{
    internal static class VMSConstants
    {
        public const int STEP_SLOW_PLAY_MILLI = 1000;

        public static readonly DateTime DATE_MIN_VALUE = new DateTime(1970, 1, 1);
        /// <summary>
        /// Ends at the last second of its day, unlike the midnight minimum.
        /// </summary>
        public static readonly DateTime DATE_MAX_VALUE = new DateTime(2099, 12, 31, 23, 59, 59);
    }
}

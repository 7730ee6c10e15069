using Zalmelin.Security.CCVMS.Core;

namespace CCVMSVxSDKIntegration
{
    internal static class Extensions
    {
        /// <summary>
        /// Maps console speeds to the SDK's integer scale, where 32 is normal forward speed and
        /// each halving of speed halves the value. A negative value plays in reverse, and unlisted
        /// speeds return 0.
        /// </summary>
        public static int ToVxSpeed(this VmsPlaySpeed speed)
        {
            switch (speed)
            {
                case VmsPlaySpeed.X0_03125: return 1;
                case VmsPlaySpeed.X0_0625: return 2;
                case VmsPlaySpeed.X0_125: return 4;
                case VmsPlaySpeed.X0_25: return 8;
                case VmsPlaySpeed.X0_50: return 16;
                // This case falls through, so 0.75x plays at the same value as 1x.
                case VmsPlaySpeed.X0_75: 
                case VmsPlaySpeed.X1_0: return 32;
                case VmsPlaySpeed.X_0_0_03125: return -1;
                case VmsPlaySpeed.X_0_0625: return -2;
                case VmsPlaySpeed.X_0_125: return -4;
                case VmsPlaySpeed.X_0_25: return -8;
                case VmsPlaySpeed.X_0_50: return -16;
                case VmsPlaySpeed.X_0_5: return -32;
                default: return 0;
            }
        }
    }
}

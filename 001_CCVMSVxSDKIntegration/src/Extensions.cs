/*
 * Maps each core play-speed value to a signed integer, with positive numbers for forward speeds
 * and negative numbers for reverse speeds.
 */
using Zalmelin.Security.CCVMS.Core;

namespace CCVMSVxSDKIntegration
{
    internal static class Extensions
    {
        public static int ToVxSpeed(this VmsPlaySpeed speed)
        {
            switch (speed)
            {
                // The magnitude doubles at each step: Forward is 32, so Forward_x2 is 64 and
                // Forward_x64 is 32 × 64 = 2048, while SlowForward is half of Forward.
                case VmsPlaySpeed.SlowForward: return 16;
                case VmsPlaySpeed.Forward: return 32;
                case VmsPlaySpeed.Forward_x2: return 64;
                case VmsPlaySpeed.Forward_x4: return 128;
                case VmsPlaySpeed.Forward_x8: return 256;
                case VmsPlaySpeed.Forward_x16: return 512;
                case VmsPlaySpeed.Forward_x32: return 1024;
                case VmsPlaySpeed.Forward_x64: return 2048;
                case VmsPlaySpeed.SlowReverse: return -16;
                case VmsPlaySpeed.Reverse: return -32;
                case VmsPlaySpeed.Reverse_x2: return -64;
                case VmsPlaySpeed.Reverse_x4: return -128;
                case VmsPlaySpeed.Reverse_x8: return -256;
                case VmsPlaySpeed.Reverse_x16: return -512;
                case VmsPlaySpeed.Reverse_x32: return -1024;
                case VmsPlaySpeed.Reverse_x64: return -2048;
                // Any value not listed above, including an undefined cast value, returns 0.
                default: return 0;
            }
        }
    }
}

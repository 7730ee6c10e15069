/*
 * Live player that uses the base class's playback unchanged and reports its play time as two days
 * before the current UTC time.
 */
using System;
using VxSdkNet;

namespace CCVMSVxSDKIntegration
{
    internal class PlayerLive : PlayerBase, ILivePlayer
    {
        public PlayerLive(Device camera, StreamProtocol protocol) : base(camera, protocol)
        {
        }

        protected override DateTime PlayTimeUTC => DateTime.UtcNow.AddDays(-2);
    }
}

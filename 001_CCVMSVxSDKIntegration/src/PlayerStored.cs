/*
 * Stored-video player whose play time is a settable PlaybackTime, first set from the constructor's
 * UTC time. All streaming work is done by the base class.
 */
using System;
using VxSdkNet;

namespace CCVMSVxSDKIntegration
{
    internal class PlayerStored : PlayerBase, IStoredPlayer
    {
        public PlayerStored(Device camera, DateTime timeUTC, StreamProtocol protocol)
            : base(camera, protocol)
        {
            PlaybackTime = timeUTC;
        }

        public DateTime PlaybackTime { get; set; }

        protected override DateTime PlayTimeUTC => PlaybackTime;
    }
}

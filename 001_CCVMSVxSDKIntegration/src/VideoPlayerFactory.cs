/*
 * Builds live or stored players and runs Initialize on each. A player is returned only if it found
 * a video source matching the protocol. Otherwise it is disposed and null is returned, so callers
 * must check for null.
 */
using System;
using System.Diagnostics;

namespace CCVMSVxSDKIntegration
{
    public static class VideoPlayerFactory
    {
        public static ILivePlayer CreateLiveVideoControl(VxSdkNet.Device camera, StreamProtocol protocol)
        {
            PlayerLive player = new PlayerLive(camera, protocol);
            if (!player.Initialize())
            {
                Trace.WriteLine("VideoPlayerFactory.CreateLiveVideoControl failed to Initialize");
                // This still releases the panel that Initialize created, even though no media
                // control exists yet.
                player.Dispose();
                return null;
            }

            return player;
        }

        public static IStoredPlayer CreateStoredVideoControl(VxSdkNet.Device camera, DateTime utcTime, StreamProtocol protocol)
        {
            PlayerStored player = new PlayerStored(camera, utcTime, protocol);
            if (!player.Initialize())
            {
                Trace.WriteLine("VideoPlayerFactory.CreateStoredVideoControl failed to Initialize");
                player.Dispose();
                return null;
            }

            return player;
        }
    }
}

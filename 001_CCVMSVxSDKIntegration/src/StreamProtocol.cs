/*
 * Selects the stream type VxCamera's players and PTZ lookup use.
 */
namespace CCVMSVxSDKIntegration
{
    public enum StreamProtocol
    {
        RtspRtp = 0,
        MJPEG = 1
    }

}

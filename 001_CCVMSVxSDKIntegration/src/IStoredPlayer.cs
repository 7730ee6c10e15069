namespace CCVMSVxSDKIntegration
{
    /// <summary>
    /// A player of a camera's recorded video.
    /// </summary>
    public interface IStoredPlayer : IVideoPlayer
    {
    }
}

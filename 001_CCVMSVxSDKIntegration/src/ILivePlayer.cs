namespace CCVMSVxSDKIntegration
{
    /// <summary>
    /// A player of a camera's live video.
    /// </summary>
    public interface ILivePlayer : IVideoPlayer
    {
    }
}

namespace Zalmelin.Security.CCVMS.Remoting
{
    /// <summary>
    /// The video proxy's WCF host as the proxy process sees it (DALRONEXProxyHelper.WCFService):
    /// its idle state for the shutdown thread, and the calls back to the viewer it serves.
    /// </summary>
    public interface IVMSRemoteService
    {
        /// <summary>
        /// True once no viewer has called for the settings file's ProxyIdleShutdownTime
        /// (seconds; 0 never times out). The shutdown thread ends the proxy on the first true.
        /// </summary>
        bool IsTimedOut();

        /// <summary>
        /// True from the first time IsTimedOut has answered true.
        /// </summary>
        bool IsShuttingDown { get; }

        /// <summary>
        /// Event pre/post times from the viewer's settings file.
        /// </summary>
        int GetPreTime();
        int GetPostTime();

        /// <summary>
        /// Hands new configuration XML to the viewer, which saves it through its host.
        /// </summary>
        void SaveDVRSystemConfiguration(string newConfig);
        void SaveCameraConfiguration(string newConfig);
    }
}

using Zalmelin.Security.CCVMS.Core;
using Zalmelin.Security.CCVMS.Remoting;
using Zalmelin.Security.CCVMS.ThirdParty;

namespace Zalmelin.Security.CCVMS.Core
{
    /// <summary>
    /// Functionality inherited by all CCVMS applications, including the local and remote interfaces, and any tool applications.
    /// </summary>
    public abstract class VMSViewerBase : VMSViewerBaseGeneric<IRemoteServerWebInterface>
    {
        /// <summary>
        /// Standard constructor used for local video applications.
        /// </summary>
        /// <param name="processor">Raw access to the video SDK layer.</param>
        /// <param name="supportedPlaySpeeds">The array of supported playback speeds.</param>
        /// <param name="licensingInfo">Information about licensing.</param>
        public VMSViewerBase(SimpleSDKProcessor processor, VmsPlaySpeed[] supportedPlaySpeeds, LicensingInfo licensingInfo)
            : base(new VideoLocalImpl(processor, supportedPlaySpeeds), licensingInfo)
        {
        }
        /// <summary>
        /// Standard constructor used for remote video applications.
        /// </summary>
        /// <param name="remoteServerProcessName">Likely value of remoting server process name.</param>
        /// <param name="supportedPlaySpeeds">The array of supported playback speeds.</param>
        /// <param name="licensingInfo">Information about licensing.</param>
        public VMSViewerBase(string remoteServerProcessName, VmsPlaySpeed[] supportedPlaySpeeds, LicensingInfo licensingInfo)
            : base(remoteServerProcessName, new DefaultRemoteSDKImpl(supportedPlaySpeeds), licensingInfo)
        {
        }
    }
}

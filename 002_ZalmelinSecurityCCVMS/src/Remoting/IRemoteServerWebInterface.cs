/*
 * Defines what a viewer tile can ask of the video proxy over a duplex named pipe:
 * RemotingSDKImplBase forwards each of its own calls to the same-named operation, and
 * VMSRemoteService serves one shared service object for every viewer. A tile calls Initialize
 * first and keeps the token. IsVideoLost and GetVideoTimestampUTC are then polled about once a
 * second, which also keeps the session alive, and CCVMSTileShutdown ends it.
 */
using System;
using System.ServiceModel;
using Zalmelin.Security.CCVMS.Core;

namespace Zalmelin.Security.CCVMS.Remoting
{
    /// <summary>
    /// Service contract of the video proxy process. Every call but IsShuttingDown,
    /// IsFeatureSupported and LoginDVRServer names its session by the token Initialize returns.
    /// The proxy calls the viewer back through IRemoteServerCallbackInterface.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IRemoteServerCallbackInterface))]
    public interface IRemoteServerWebInterface
    {
        /// <summary>
        /// Read after a failed call or when video is lost; on an empty answer the viewer raises
        /// nothing or falls back to its own message.
        /// </summary>
        [OperationContract] string GetLastError(string sessionToken);
        /// <summary>
        /// The viewer sends this once per token, after taking its video window back from the proxy.
        /// </summary>
        [OperationContract] void CCVMSTileShutdown(string sessionToken);
        /// <summary>
        /// DateTime.MinValue stands for no frame time, and the viewer then leaves the shown time as
        /// it is.
        /// </summary>
        [OperationContract] DateTime GetVideoTimestampUTC(string sessionToken);
        [OperationContract] bool IsPTZ(string sessionToken);
        [OperationContract] bool PtzEnabled(string sessionToken);
        [OperationContract] ActionResult UpdateDVRConfiguration(string sessionToken, string newConfig);
        [OperationContract] ActionResult UpdateCameraConfiguration(string sessionToken, string newConfig);
        [OperationContract] ActionResult IsFeatureSupported(SupportedFeature feature, out bool isSupported);
        /// <summary>
        /// Window handles travel as int; 0 means no window, and the viewer then embeds nothing.
        /// </summary>
        [OperationContract] int GetLivehWnd(string sessionToken);
        [OperationContract] int GetStoredhWnd(string sessionToken);
        [OperationContract] bool IsVideoLost(string sessionToken);
        [OperationContract] ActionResult LoginDVRServer(string ipAddress, string username, string password);
        /// <summary>
        /// On failure the viewer keeps no token and passes error, when it is not empty, on to the
        /// tile.
        /// </summary>
        [OperationContract] ActionResult Initialize(DVRConfiguration config, out string sessionToken, out string error);
        [OperationContract] ActionResult PlayLive(string sessionToken);
        [OperationContract] ActionResult PlayStored(string sessionToken, DateTime timeUTC);
        [OperationContract] ActionResult SetPlaySpeed(string sessionToken, VmsPlaySpeed speed);
        [OperationContract] ActionResult TakeSnapshot(string sessionToken);
        [OperationContract] ActionResult PerformMouseWheelZoom(string sessionToken, int clicks);
        [OperationContract] ActionResult StepForward(string sessionToken);
        [OperationContract] ActionResult StepBackward(string sessionToken);
        [OperationContract] ActionResult GetPTZPresets(string sessionToken, out string[] presetNames);
        [OperationContract] ActionResult GotoPreset(string sessionToken, string presetName);
        [OperationContract] ActionResult ChangePanTiltZoomSpeed(string sessionToken, int panSpeed, int tiltSpeed, int zoomSpeed);
        [OperationContract] ActionResult GetCustomSetting(string sessionToken, string settingName, out string[] options);
        [OperationContract] ActionResult AdjustPTZPreset(string sessionToken, AdjustPTZAction action, string presetName, out string presetData);
        [OperationContract] ActionResult CustomAction(string sessionToken, string action, object[] args);
        [OperationContract] bool IsShuttingDown();
    }
}

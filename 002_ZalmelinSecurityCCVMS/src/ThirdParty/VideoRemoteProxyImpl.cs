using System;
using System.ServiceModel;
using Zalmelin.Security.CCVMS.Core;
using Zalmelin.Security.CCVMS.Remoting;

namespace Zalmelin.Security.CCVMS.ThirdParty
{
    /// <summary>
    /// The video proxy's service object for a SimpleSDKProcessor plug-in: each operation is the
    /// same-named VideoSessionManager call, so a tile in another process reaches its session the
    /// way VideoLocalImpl does in-process. Viewers call it concurrently from their own threads.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal class VideoRemoteProxyImpl : IRemoteServerWebInterface
    {
        /// <summary>
        /// A single service object handles all calls at once, so the class keeps no per-call state.
        /// Every operation forwards to VideoSessionManager.Instance, and this logger is shared by
        /// all calls.
        /// </summary>
        private static readonly VMSLogger _logger = new VMSLogger();

        public ActionResult LoginDVRServer(string ipAddress, string username, string password)
        {
            return VideoSessionManager.Instance.LoginDVRServer(ipAddress, username, password);
        }

        /// <summary>
        /// Creates the tile's session; its token names the session in every later call.
        /// </summary>
        public ActionResult Initialize(DVRConfiguration config, out string sessionToken, out string error)
        {
            SessionInfo info;
            ActionResult rc = VideoSessionManager.Instance.CreateSession(config, out info);
            // A token is returned only on success, so a caller never holds the token of a session
            // that failed to start.
            sessionToken = rc == ActionResult.Succeeded ? info.Token : null;
            // A failed CreateSession that still produced a session passes on its LastError. With
            // no session, the error is null.
            error = info != null ? info.LastError : null;
            // A failed initialize logs an empty token.
            _logger.Trace("Initialize({0}) - {1} {2}", config.CameraIdentity, rc, sessionToken);
            return rc;
        }

        public ActionResult IsFeatureSupported(SupportedFeature feature, out bool isSupported)
        {
            return VideoSessionManager.Instance.IsFeatureSupported(feature, out isSupported);
        }

        public string GetLastError(string sessionToken) { return VideoSessionManager.Instance.GetLastError(sessionToken); }

        /// <summary>
        /// Returns nothing, so the caller gets no word on whether the token named a session.
        /// </summary>
        public void CCVMSTileShutdown(string sessionToken) { VideoSessionManager.Instance.CCVMSTileShutdown(sessionToken); }

        public DateTime GetVideoTimestampUTC(string sessionToken) { return VideoSessionManager.Instance.GetVideoTimestampUTC(sessionToken); }

        public bool IsPTZ(string sessionToken) { return VideoSessionManager.Instance.IsPTZ(sessionToken); }

        public bool PtzEnabled(string sessionToken) { return VideoSessionManager.Instance.PtzEnabled(sessionToken); }

        public ActionResult UpdateDVRConfiguration(string sessionToken, string newConfig) { return VideoSessionManager.Instance.UpdateDVRConfiguration(sessionToken, newConfig); }

        public ActionResult UpdateCameraConfiguration(string sessionToken, string newConfig) { return VideoSessionManager.Instance.UpdateCameraConfiguration(sessionToken, newConfig); }

        public int GetLivehWnd(string sessionToken) { return VideoSessionManager.Instance.GetLivehWnd(sessionToken); }

        public int GetStoredhWnd(string sessionToken) { return VideoSessionManager.Instance.GetStoredhWnd(sessionToken); }

        public bool IsVideoLost(string sessionToken) { return VideoSessionManager.Instance.IsVideoLost(sessionToken); }

        public ActionResult PlayLive(string sessionToken) { return VideoSessionManager.Instance.PlayLive(sessionToken); }

        public ActionResult PlayStored(string sessionToken, DateTime timeUTC) { return VideoSessionManager.Instance.PlayStored(sessionToken, timeUTC); }

        public ActionResult SetPlaySpeed(string sessionToken, VmsPlaySpeed speed) { return VideoSessionManager.Instance.SetPlaySpeed(sessionToken, speed); }

        public ActionResult TakeSnapshot(string sessionToken) { return VideoSessionManager.Instance.TakeSnapshot(sessionToken); }

        public ActionResult PerformMouseWheelZoom(string sessionToken, int clicks) { return VideoSessionManager.Instance.PerformMouseWheelZoom(sessionToken, clicks); }

        public ActionResult StepForward(string sessionToken) { return VideoSessionManager.Instance.StepForward(sessionToken); }

        public ActionResult StepBackward(string sessionToken) { return VideoSessionManager.Instance.StepBackward(sessionToken); }

        public ActionResult GetPTZPresets(string sessionToken, out string[] presetNames) { return VideoSessionManager.Instance.GetPTZPresets(sessionToken, out presetNames); }

        public ActionResult GotoPreset(string sessionToken, string presetName) { return VideoSessionManager.Instance.GotoPreset(sessionToken, presetName); }

        public ActionResult ChangePanTiltZoomSpeed(string sessionToken, int panSpeed, int tiltSpeed, int zoomSpeed) { return VideoSessionManager.Instance.ChangePanTiltZoomSpeed(sessionToken, panSpeed, tiltSpeed, zoomSpeed); }

        public ActionResult AdjustPTZPreset(string sessionToken, AdjustPTZAction action, string presetName, out string presetData) { return VideoSessionManager.Instance.AdjustPTZPreset(sessionToken, action, presetName, out presetData); }

        public ActionResult CustomAction(string sessionToken, string action, object[] args) { return VideoSessionManager.Instance.CustomAction(sessionToken, action, args); }

        /// <summary>
        /// No session or camera call lists a setting's options, so none are offered (as in
        /// VideoLocalImpl).
        /// </summary>
        public ActionResult GetCustomSetting(string sessionToken, string settingName, out string[] options)
        {
            // An empty array and not null, so the out value always goes back as a real array. The
            // call fails whatever the token or setting name.
            options = new string[0];
            _logger.Warn("No options are available for setting {0}", settingName);
            return ActionResult.Failed;
        }

        /// <summary>
        /// True once the proxy's idle timeout has started its shutdown.
        /// </summary>
        public bool IsShuttingDown()
        {
            // A null WCFService counts as not shutting down.
            return DALRONEXProxyHelper.WCFService != null && DALRONEXProxyHelper.WCFService.IsShuttingDown;
        }
    }
}

using System;
using System.Threading;
using System.Windows.Forms;

using Zalmelin.Security.CCVMS.Core;
using Zalmelin.Security.CCVMS.UserInterface;

namespace Zalmelin.Security.CCVMS.ThirdParty
{
    /// <summary>
    /// In-process video back end of a viewer: every call goes to the same-named
    /// VideoSessionManager call with this tile's session token, and the camera's video control
    /// (created on the SDK thread) is hosted inside the viewer's render area.
    /// </summary>
    internal sealed class VideoLocalImpl : ISDKInterface
    {
        private static readonly VMSLogger _logger = new VMSLogger();

        /// <summary>
        /// The poll is also the session heartbeat; VideoSession.MonitorSession ends a session that
        /// has had none for 30 s.
        /// </summary>
        const int POLL_INTERVAL_MILLI = 1000;

        #region Member Variables

        string _sessionToken;
        string _dvrConfiguration;
        string _cameraConfiguration;
        Control _videoControl;
        System.Threading.Timer _pollTimer;
        bool _videoLost;
        object _lockPoll = new object();

        #endregion

        #region Events

        public event Action<DateTime> SetFrameTime;
        public event Func<VMSRenderArea> GetRenderArea;
        public event Action<string, VmsLogType> WriteToLog;
        public event Action<string, VMSErrorPaneImage> OnError;
        public event Action OnResumeFromError;
        public event Action<string> SetLastError;
        public event VMSDelegates.SaveXMLConfig SaveDVRConfiguration;
        public event VMSDelegates.SaveXMLConfig SaveCameraConfiguration;

        #endregion

        #region Properties

        public bool IsLive { get; private set; }

        public bool PtzEnabled { get { return VideoSessionManager.Instance.PtzEnabled(_sessionToken); } }

        public VmsPlaySpeed[] SupportedSpeeds { get; private set; }

        /// <summary>
        /// The host often sets this before Initialize; the value is kept and forwarded once the
        /// session exists.
        /// </summary>
        public string DVRConfiguration
        {
            set
            {
                _dvrConfiguration = value;
                if (_sessionToken != null)
                    VideoSessionManager.Instance.UpdateDVRConfiguration(_sessionToken, value);
            }
        }

        public string CameraConfiguration
        {
            set
            {
                _cameraConfiguration = value;
                if (_sessionToken != null)
                    VideoSessionManager.Instance.UpdateCameraConfiguration(_sessionToken, value);
            }
        }

        #endregion

        /// <summary>
        /// The session manager is started here because the viewer's constructor asks about
        /// features before any session exists.
        /// </summary>
        public VideoLocalImpl(SimpleSDKProcessor processor, VmsPlaySpeed[] supportedPlaySpeeds)
        {
            SupportedSpeeds = supportedPlaySpeeds;

            ActionResult rc = ActionResult.Failed;
            DALRONEXThreadingHelper.SDKDispatch(() =>
            {
                rc = VideoSessionManager.Instance.Startup(processor, true);
            });
            if (rc != ActionResult.Succeeded)
                _logger.Error("SDK processor startup failed - {0}", rc);
        }

        #region Session

        public ActionResult Initialize(DVRConfiguration config)
        {
            SessionInfo info;
            ActionResult rc = VideoSessionManager.Instance.CreateSession(config, out info);

            if (rc != ActionResult.Succeeded)
            {
                string error = info != null ? info.LastError : null;
                Log("Session creation failed: " + (error ?? rc.ToString()), VmsLogType.ERROR);
                if (!string.IsNullOrEmpty(error))
                    RaiseSetLastError(error);
                return rc;
            }

            _sessionToken = info.Token;
            Log("Session created: " + _sessionToken, VmsLogType.GENERAL);

            // Configuration set by the host before the session existed is passed on now.
            if (_dvrConfiguration != null)
                VideoSessionManager.Instance.UpdateDVRConfiguration(_sessionToken, _dvrConfiguration);
            if (_cameraConfiguration != null)
                VideoSessionManager.Instance.UpdateCameraConfiguration(_sessionToken, _cameraConfiguration);

            lock (_lockPoll)
            {
                _videoLost = false;
                if (_pollTimer == null)
                    _pollTimer = new System.Threading.Timer(PollSession, null, POLL_INTERVAL_MILLI, Timeout.Infinite);
            }
            return rc;
        }

        public ActionResult IsFeatureSupported(SupportedFeature feature, out bool isSupported)
        {
            return VideoSessionManager.Instance.IsFeatureSupported(feature, out isSupported);
        }

        /// <summary>
        /// Ends only this tile's session. The token is taken out first, so a second call finds
        /// nothing to end; a session created after an earlier call is still ended by a later one.
        /// </summary>
        public void OnHandleDestroyed(EventArgs e)
        {
            lock (_lockPoll)
            {
                if (_pollTimer != null)
                {
                    _pollTimer.Dispose();
                    _pollTimer = null;
                }
            }

            DetachVideoControl();

            string token = Interlocked.Exchange(ref _sessionToken, null);
            if (token != null)
            {
                _logger.Trace("OnHandleDestroyed - ending session {0}", token);
                VideoSessionManager.Instance.CCVMSTileShutdown(token);
            }
        }

        #endregion

        #region Playback

        public ActionResult PlayLive()
        {
            IsLive = true;
            ActionResult rc = CheckResult(VideoSessionManager.Instance.PlayLive(_sessionToken));
            EmbedVideoControl(VideoSessionManager.Instance.GetLivehWnd(_sessionToken));
            return rc;
        }

        public ActionResult PlayStored(DateTime timeUTC)
        {
            IsLive = false;
            ActionResult rc = CheckResult(VideoSessionManager.Instance.PlayStored(_sessionToken, timeUTC));
            EmbedVideoControl(VideoSessionManager.Instance.GetStoredhWnd(_sessionToken));
            return rc;
        }

        public ActionResult SetPlaySpeed(VmsPlaySpeed speed)
        {
            return CheckResult(VideoSessionManager.Instance.SetPlaySpeed(_sessionToken, speed));
        }

        public ActionResult TakeSnapshot()
        {
            return CheckResult(VideoSessionManager.Instance.TakeSnapshot(_sessionToken));
        }

        public ActionResult StepForward()
        {
            return CheckResult(VideoSessionManager.Instance.StepForward(_sessionToken));
        }

        public ActionResult StepBackward()
        {
            return CheckResult(VideoSessionManager.Instance.StepBackward(_sessionToken));
        }

        #endregion

        #region PTZ and custom actions

        public ActionResult PerformMouseWheelZoom(int clicks)
        {
            return CheckResult(VideoSessionManager.Instance.PerformMouseWheelZoom(_sessionToken, clicks));
        }

        public ActionResult GotoPreset(string presetName)
        {
            return CheckResult(VideoSessionManager.Instance.GotoPreset(_sessionToken, presetName));
        }

        public ActionResult GetPTZPresets(out string[] presetNames)
        {
            return CheckResult(VideoSessionManager.Instance.GetPTZPresets(_sessionToken, out presetNames));
        }

        public ActionResult ChangePanTiltZoomSpeed(int panSpeed, int tiltSpeed, int zoomSpeed)
        {
            return CheckResult(VideoSessionManager.Instance.ChangePanTiltZoomSpeed(_sessionToken, panSpeed, tiltSpeed, zoomSpeed));
        }

        public ActionResult AdjustPTZPreset(AdjustPTZAction action, string presetName, out string presetData)
        {
            return CheckResult(VideoSessionManager.Instance.AdjustPTZPreset(_sessionToken, action, presetName, out presetData));
        }

        public ActionResult CustomAction(string action, object[] args)
        {
            return CheckResult(VideoSessionManager.Instance.CustomAction(_sessionToken, action, args));
        }

        /// <summary>
        /// No session or camera call lists a setting's options, so none are offered.
        /// </summary>
        public ActionResult GetCustomSetting(string settingName, out string[] options)
        {
            options = new string[0];
            Log("No options are available for setting " + settingName, VmsLogType.WARNING);
            return ActionResult.Failed;
        }

        #endregion

        #region Render area

        public void OnRenderAreaResized(object sender, EventArgs e)
        {
            FitVideoControl(sender as Control);
        }

        /// <summary>
        /// The handle belongs to a control created on the SDK thread; it is found by handle and
        /// added to the render area on the UI thread, which works where Win32 SetParent does not.
        /// </summary>
        private void EmbedVideoControl(int hwnd)
        {
            if (hwnd == 0)
                return;

            Control video = Control.FromHandle(new IntPtr(hwnd));
            VMSRenderArea area = GetRenderArea != null ? GetRenderArea() : null;
            if (video == null || area == null)
            {
                _logger.Warn("No video control or render area for handle {0}", hwnd);
                return;
            }

            // Sized by the render area from here on: an auto-sized control would also lay out
            // the render area, on the SDK thread, whenever its own size changes there.
            video.Invoke((MethodInvoker)(() => video.AutoSize = false));
            RunOnUIThread(area, () =>
            {
                if (video.Parent != area)
                {
                    area.Controls.Add(video);
                }
                _videoControl = video;
                FitVideoControl(area);
            });
        }

        private void FitVideoControl(Control area)
        {
            Control video = _videoControl;
            if (area != null && video != null && video.Parent == area)
            {
                video.Bounds = area.ClientRectangle;
            }
        }

        private void DetachVideoControl()
        {
            Control video = Interlocked.Exchange(ref _videoControl, null);
            if (video == null)
                return;

            // A render area whose window is already gone has taken the control down with it.
            Control area = video.Parent;
            if (area != null && !area.IsDisposed && area.IsHandleCreated)
            {
                try
                {
                    RunOnUIThread(area, () => area.Controls.Remove(video));
                }
                catch (InvalidOperationException ex)
                {
                    _logger.Trace("Video control not detached - {0}", ex.Message);
                }
            }
        }

        private static void RunOnUIThread(Control control, Action action)
        {
            if (control.InvokeRequired)
                control.Invoke(action);
            else
                action();
        }

        #endregion

        #region Session poll

        /// <summary>
        /// Runs about once a second while a session exists: keeps the heartbeat, shows the frame
        /// time, and reports lost video and its return on the UI thread.
        /// </summary>
        private void PollSession(object state)
        {
            string token = _sessionToken;
            if (token == null)
                return;

            try
            {
                bool lost = VideoSessionManager.Instance.IsVideoLost(token);
                DateTime frameTime = VideoSessionManager.Instance.GetVideoTimestampUTC(token);

                string error = null;
                bool raiseError = false, raiseResume = false;
                if (lost && !_videoLost)
                {
                    error = VideoSessionManager.Instance.GetLastError(token);
                    if (string.IsNullOrEmpty(error))
                        error = "Video has been lost";
                    raiseError = true;
                }
                else if (!lost && _videoLost)
                {
                    raiseResume = true;
                }
                _videoLost = lost;

                VMSRenderArea area = GetRenderArea != null ? GetRenderArea() : null;
                if (area != null && area.IsHandleCreated && !area.IsDisposed)
                {
                    area.BeginInvoke((MethodInvoker)(() =>
                    {
                        if (frameTime != DateTime.MinValue && SetFrameTime != null)
                            SetFrameTime(frameTime);

                        if (raiseError)
                        {
                            Log(error, VmsLogType.ERROR);
                            RaiseSetLastError(error);
                            if (OnError != null)
                                OnError(error, VMSErrorPaneImage.Error);
                        }
                        else if (raiseResume)
                        {
                            Log("Video has resumed", VmsLogType.GENERAL);
                            if (OnResumeFromError != null)
                                OnResumeFromError();
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Session poll failed - {0}", ex.Message);
            }
            finally
            {
                lock (_lockPoll)
                {
                    if (_pollTimer != null)
                        _pollTimer.Change(POLL_INTERVAL_MILLI, Timeout.Infinite);
                }
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A failed call hands the session's error text to the viewer before the result returns,
        /// so the viewer shows it instead of its generic message.
        /// </summary>
        private ActionResult CheckResult(ActionResult rc)
        {
            if (rc != ActionResult.Succeeded)
            {
                string error = VideoSessionManager.Instance.GetLastError(_sessionToken);
                if (!string.IsNullOrEmpty(error))
                    RaiseSetLastError(error);
            }
            return rc;
        }

        private void RaiseSetLastError(string error)
        {
            if (SetLastError != null)
                SetLastError(error);
        }

        private void Log(string text, VmsLogType category)
        {
            _logger.Trace(text);
            if (WriteToLog != null)
                WriteToLog(text, category);
        }

        #endregion
    }
}

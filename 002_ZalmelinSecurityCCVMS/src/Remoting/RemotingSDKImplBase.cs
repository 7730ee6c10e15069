using System;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using Zalmelin.Security.CCVMS.Core;
using Zalmelin.Security.CCVMS.UserInterface;

namespace Zalmelin.Security.CCVMS.Remoting
{
    /// <summary>
    /// Video back end of a viewer whose SDK runs in a video proxy process: every call goes over
    /// the WCF client to the same-named proxy operation with this tile's session token, and the
    /// proxy's video window is hosted inside the viewer's render area.
    /// </summary>
    /// <typeparam name="T">The proxy's service contract.</typeparam>
    public class RemotingSDKImplBase<T> : ISDKInterface where T : class, IRemoteServerWebInterface
    {
        private static readonly VMSLogger _logger = new VMSLogger();

        /// <summary>
        /// The poll is also the session heartbeat; VideoSession.MonitorSession ends a session that
        /// has had none for 30 s.
        /// </summary>
        const int POLL_INTERVAL_MILLI = 1000;

        #region Member Variables

        RemoteClient<T> _client;
        IRemoteServerWebInterface _server;
        string _sessionToken;
        int _videoHandle;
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
        /// <summary>
        /// The proxy hands configuration to save straight to the viewer's callback handler
        /// (RemoteServerCallbackHandler), so these two are not raised on this path.
        /// </summary>
#pragma warning disable 67
        public event VMSDelegates.SaveXMLConfig SaveDVRConfiguration;
        public event VMSDelegates.SaveXMLConfig SaveCameraConfiguration;
#pragma warning restore 67

        #endregion

        #region Properties

        public bool IsLive { get; private set; }

        public bool PtzEnabled { get { return _server.PtzEnabled(_sessionToken); } }

        public VmsPlaySpeed[] SupportedSpeeds { get; private set; }

        /// <summary>
        /// A value set before Initialize reaches the proxy inside the DVRConfiguration the viewer
        /// builds; later values are forwarded to the session.
        /// </summary>
        public string DVRConfiguration
        {
            set
            {
                if (_sessionToken != null)
                    _server.UpdateDVRConfiguration(_sessionToken, value);
            }
        }

        public string CameraConfiguration
        {
            set
            {
                if (_sessionToken != null)
                    _server.UpdateCameraConfiguration(_sessionToken, value);
            }
        }

        #endregion

        public RemotingSDKImplBase(VmsPlaySpeed[] supportedPlaySpeeds)
        {
            SupportedSpeeds = supportedPlaySpeeds;
        }

        #region Connection

        /// <summary>
        /// Connects to the proxy listening for this integration (the address VMSRemoteService.Start
        /// opens). Throws when the proxy cannot be reached; the viewer retries.
        /// </summary>
        public void ConnectRemoteClient(IRemoteServerCallbackInterface callback, string licenseText, VideoProxyLaunchOptions proxyOptions)
        {
            // A retry replaces the client of a failed attempt.
            CloseClient();

            RemoteClient<T> client = RemoteClientFactory.CreateNewClient<T>(new InstanceContext(callback), licenseText, proxyOptions);
            try
            {
                client.Open();
            }
            catch
            {
                client.Abort();
                throw;
            }
            _client = client;
            Connect(client);
            _logger.Info("Connected to video proxy {0}", client.Endpoint.Address);
        }

        /// <summary>
        /// Every call goes to this server: the WCF client, or a service object in this process.
        /// </summary>
        internal void Connect(IRemoteServerWebInterface server)
        {
            _server = server;
        }

        public ActionResult LoginDVRServer(string ipAddress, string username, string password)
        {
            return _server.LoginDVRServer(ipAddress, username, password);
        }

        private void CloseClient()
        {
            RemoteClient<T> client = Interlocked.Exchange(ref _client, null);
            if (client == null)
                return;
            try
            {
                if (client.State == CommunicationState.Opened)
                    client.Close();
                else
                    client.Abort();
            }
            catch (Exception ex)
            {
                _logger.Warn("Closing the video proxy client failed - {0}", ex.Message);
                client.Abort();
            }
        }

        #endregion

        #region Session

        public ActionResult Initialize(DVRConfiguration config)
        {
            string token, error;
            ActionResult rc = _server.Initialize(config, out token, out error);

            if (rc != ActionResult.Succeeded)
            {
                Log("Session creation failed: " + (error ?? rc.ToString()), VmsLogType.ERROR);
                if (!string.IsNullOrEmpty(error))
                    RaiseSetLastError(error);
                return rc;
            }

            _sessionToken = token;
            Log("Session created: " + _sessionToken, VmsLogType.GENERAL);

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
            return _server.IsFeatureSupported(feature, out isSupported);
        }

        /// <summary>
        /// Ends only this tile's session and closes its client. The token is taken out first, so
        /// a second call finds nothing to end.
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

            DetachVideoWindow();

            string token = Interlocked.Exchange(ref _sessionToken, null);
            try
            {
                if (token != null)
                {
                    _logger.Trace("OnHandleDestroyed - ending session {0}", token);
                    _server.CCVMSTileShutdown(token);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Ending session {0} failed - {1}", token, ex.Message);
            }
            CloseClient();
        }

        #endregion

        #region Playback

        public ActionResult PlayLive()
        {
            IsLive = true;
            ActionResult rc = CheckResult(_server.PlayLive(_sessionToken));
            EmbedVideoWindow(_server.GetLivehWnd(_sessionToken));
            return rc;
        }

        public ActionResult PlayStored(DateTime timeUTC)
        {
            IsLive = false;
            ActionResult rc = CheckResult(_server.PlayStored(_sessionToken, timeUTC));
            EmbedVideoWindow(_server.GetStoredhWnd(_sessionToken));
            return rc;
        }

        public ActionResult SetPlaySpeed(VmsPlaySpeed speed)
        {
            return CheckResult(_server.SetPlaySpeed(_sessionToken, speed));
        }

        public ActionResult TakeSnapshot()
        {
            return CheckResult(_server.TakeSnapshot(_sessionToken));
        }

        public ActionResult StepForward()
        {
            return CheckResult(_server.StepForward(_sessionToken));
        }

        public ActionResult StepBackward()
        {
            return CheckResult(_server.StepBackward(_sessionToken));
        }

        #endregion

        #region PTZ and custom actions

        public ActionResult PerformMouseWheelZoom(int clicks)
        {
            return CheckResult(_server.PerformMouseWheelZoom(_sessionToken, clicks));
        }

        public ActionResult GotoPreset(string presetName)
        {
            return CheckResult(_server.GotoPreset(_sessionToken, presetName));
        }

        public ActionResult GetPTZPresets(out string[] presetNames)
        {
            return CheckResult(_server.GetPTZPresets(_sessionToken, out presetNames));
        }

        public ActionResult ChangePanTiltZoomSpeed(int panSpeed, int tiltSpeed, int zoomSpeed)
        {
            return CheckResult(_server.ChangePanTiltZoomSpeed(_sessionToken, panSpeed, tiltSpeed, zoomSpeed));
        }

        public ActionResult AdjustPTZPreset(AdjustPTZAction action, string presetName, out string presetData)
        {
            return CheckResult(_server.AdjustPTZPreset(_sessionToken, action, presetName, out presetData));
        }

        public ActionResult CustomAction(string action, object[] args)
        {
            return CheckResult(_server.CustomAction(_sessionToken, action, args));
        }

        public ActionResult GetCustomSetting(string settingName, out string[] options)
        {
            return _server.GetCustomSetting(_sessionToken, settingName, out options);
        }

        #endregion

        #region Render area

        public void OnRenderAreaResized(object sender, EventArgs e)
        {
            FitVideoWindow(sender as Control);
        }

        /// <summary>
        /// A proxy hosted in this process hands out the handle of its own control, which is added
        /// to the render area; a proxy process's window is re-parented through Win32.
        /// </summary>
        private void EmbedVideoWindow(int hwnd)
        {
            if (hwnd == 0)
                return;

            VMSRenderArea area = GetRenderArea != null ? GetRenderArea() : null;
            if (area == null)
            {
                _logger.Warn("No render area for video window {0}", hwnd);
                return;
            }

            Control video = Control.FromHandle(new IntPtr(hwnd));
            // As VideoLocalImpl: the render area sizes it, so its layout stays on its own thread.
            if (video != null)
                video.Invoke((MethodInvoker)(() => video.AutoSize = false));
            RunOnUIThread(area, () =>
            {
                if (video == null)
                    NativeMethods.SetParent(new IntPtr(hwnd), area.Handle);
                else if (video.Parent != area)
                    area.Controls.Add(video);
                _videoHandle = hwnd;
                FitVideoWindow(area);
            });
        }

        private void FitVideoWindow(Control area)
        {
            int hwnd = _videoHandle;
            if (area == null || hwnd == 0)
                return;

            Control video = Control.FromHandle(new IntPtr(hwnd));
            if (video == null)
                NativeMethods.MoveWindow(new IntPtr(hwnd), 0, 0, area.ClientSize.Width, area.ClientSize.Height, true);
            else if (video.Parent == area)
            {
                // Sized on the render area's thread: sized on its own, it would suspend and lay
                // out the render area from there.
                video.Bounds = area.ClientRectangle;
            }
        }

        /// <summary>
        /// The window is given back before the session ends, so the proxy destroys its own window.
        /// </summary>
        private void DetachVideoWindow()
        {
            int hwnd = Interlocked.Exchange(ref _videoHandle, 0);
            if (hwnd == 0)
                return;

            Control video = Control.FromHandle(new IntPtr(hwnd));
            if (video == null)
            {
                NativeMethods.SetParent(new IntPtr(hwnd), IntPtr.Zero);
                return;
            }

            Control area = video.Parent;
            if (area != null && !area.IsDisposed)
            {
                RunOnUIThread(area, () => area.Controls.Remove(video));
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
                bool lost = _server.IsVideoLost(token);
                DateTime frameTime = _server.GetVideoTimestampUTC(token);

                string error = null;
                bool raiseError = false, raiseResume = false;
                if (lost && !_videoLost)
                {
                    error = _server.GetLastError(token);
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
        /// A failed call hands the session's error text to the viewer before the result returns.
        /// </summary>
        private ActionResult CheckResult(ActionResult rc)
        {
            if (rc != ActionResult.Succeeded)
            {
                string error = _server.GetLastError(_sessionToken);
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

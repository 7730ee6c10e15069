/*
 * Wraps one camera object for the video session described by a SessionInfo, and keeps its
 * lifecycle and play state. Initialize resets the session info, creates the camera through
 * VideoSessionManager's SDK processor, and SetCamera subscribes to its action-completion event and
 * starts it. Two flags track the lifecycle: Stop marks the camera as stopping, and the CMD_EXIT
 * completion event marks it stopped. Most public operations check IsSessionValid, log to the
 * camera, and forward the call. MonitorSession shuts the session down through the manager on a
 * heartbeat timeout, and restarts live video when video has been lost for an hour; mouse-wheel
 * zoom uses a pool-thread timer to send the stop command.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Timers;  // use system timer instead of System.Windows.Timer, since nobody will handle message in our case.
using Zalmelin.Security.CCVMS.Core;



namespace Zalmelin.Security.CCVMS.ThirdParty
{
    internal sealed class VideoSession : IDisposable
    {
        /// <summary>
        /// Its Identity is set in Initialize to "S." followed by the camera id.
        /// </summary>
        readonly VMSLogger _logger = new VMSLogger();

        #region Member Variables //

        CameraBase _camera = null;
        /// <summary>
        /// True from a Stop call on a valid session until the CMD_EXIT completion arrives.
        /// </summary>
        bool _stoppingCamera = false;
        /// <summary>
        /// Starts true, so a new session is invalid until SetCamera clears it; the CMD_EXIT
        /// completion sets it true again.
        /// </summary>
        bool _cameraStopped = true;

        /// <summary>
        /// Only the wheel-zoom timer state is guarded by this lock.
        /// </summary>
        object _lockSession = new object();

        /// <summary>
        /// Set at construction, so the first hourly reconnect check cannot pass until an hour after
        /// the session object was created.
        /// </summary>
        DateTime _lastReconnectTime = DateTime.UtcNow;

        #endregion

        #region Public Properties //

        /// <summary>
        /// Assigned only by Initialize; Stop, MonitorSession and the other members read it, so
        /// Initialize must run first.
        /// </summary>
        public SessionInfo Info { get; private set; } // contains details about the video session.

        public CameraBase Camera { get { return _camera; } }

        public bool IsDeleting
        {
            get { return _stoppingCamera; }
        }

        /// <summary>
        /// True before a camera is set and after the camera reports CMD_EXIT; Stop alone does not
        /// make it true.
        /// </summary>
        public bool IsReadyToDelete
        {
            get
            {
                return _cameraStopped;
            }
        }

        /// <summary>
        /// All three must hold; setting _stoppingCamera in Stop makes the session invalid at once,
        /// before the camera confirms exit.
        /// </summary>
        public bool IsSessionValid
        {
            get
            {
                return _camera != null && _stoppingCamera == false && _cameraStopped == false;
            }
        }


        #endregion

        #region Constructors //

        public VideoSession()
        {
        }

        #endregion

        #region Camera Actions //

        /// <summary>
        /// For CMD_ACT the parameter is cast to CameraAction before formatting; every other command
        /// formats the raw parameter.
        /// </summary>
        private void LogActionComplete(Command Command, object Parameter, bool success)
        {
            string logStr;

            if (Command == Command.CMD_ACT)
            {
                CameraAction action = Parameter as CameraAction;
                logStr = string.Format("REQ:{0}, ACT:{1}, Result:{2}", Command, action, success);
            }
            else
            {
                logStr = string.Format("REQ:{0}, ACT:{1}, Result:{2}", Command, Parameter, success);
            }

            _camera.LogFramework("Action Completed - {0}", logStr);

        }

        /// <summary>
        /// Subscribed in SetCamera. CMD_EXIT marks the camera stopped whether or not it succeeded.
        /// A failure also sets HasSessionError, which makes IsVideoLost report true from then on.
        /// </summary>
        private void OnCameraActionComplete(int ID, Command Command, object Parameter, bool Result, uint ResultInt)
        {
            _logger.Warn("OnCameraActionComplete - {0} - {1}", Command, Info.Token);

            LogActionComplete(Command, Parameter, Result);

            if (Command == Command.CMD_EXIT)
            {
                _stoppingCamera = false;
                _cameraStopped = true;
            }

            if (!Result)   //  result of the action
            {
                string actionStr, cmdStr = "";

                if (Command == Command.CMD_ACT)
                {
                    CameraAction action = Parameter as CameraAction;

                    actionStr = string.Format("REQ:{0}, ACT:{1}, Result:{2}", Command, action, Result);
                    // Uses the enum description of the action type, giving a message of the form
                    // "'<description>' Failed".
                    cmdStr = string.Format("'{0}' Failed", action.Type.GetEnumDescription());
                }
                else
                {
                    actionStr = string.Format("REQ:{0}, ACT:{1}, Result:{2}", Command, Parameter, Result);
                    // Commands other than CMD_ACT are labelled "Initialization" for CMD_INIT and
                    // "Shutdown" for any other command.
                    cmdStr = string.Format("'{0}' Failed", Command == Command.CMD_INIT ? "Initialization" : "Shutdown");
                }

                // Only the first failure is kept in LastError. For example, if a failed init set
                // it to "'Initialization' Failed", a later failure's log line becomes that text, a
                // line break, then its own REQ line.
                if (string.IsNullOrEmpty(Info.LastError))
                    Info.LastError = cmdStr;
                else
                    actionStr = Info.LastError + "\r\n" + actionStr;

                _logger.Warn(actionStr);
                _camera.LogWarn("OnCameraActionComplete - {0}", actionStr);

                Info.HasSessionError = true;
            }
        }

        #endregion

        #region Public Functions //

        /// <summary>
        /// A second Stop, or a Stop before a camera is set, only logs, because IsSessionValid is
        /// then false.
        /// </summary>
        public void Stop()
        {
            if (_camera != null)
                _camera.LogFramework("Session Stop");
            _logger.Trace("Session Stop - {0}", Info.Token);

            if (IsSessionValid == false) return;

            _stoppingCamera = true;
            _camera.Stop();
        }


        public void MonitorSession()
        {
            // A session that has never started playing skips the heartbeat check, the reconnect
            // check and OnMonitoring.
            if (Info.PlayMode == VideoPlayMode.None) return;

            // For example, a heartbeat 31 seconds old triggers shutdown through the manager if the
            // session is still valid. An already invalid session falls through to the reconnect
            // check.
            if ((DateTime.UtcNow - Info.LastHeartbeatTimeUTC).TotalSeconds > 30)
            {
                _logger.Info("MonitorSession - timeout - HB={0} - {1}", Info.LastHeartbeatTimeUTC, Info.Token);

                if (_camera != null)
                {
                    _camera.LogInfo("Session timeout - Last Heartbeat Time is {0}", Info.LastHeartbeatTimeUTC.ToLocalTime());
                }

                if (IsSessionValid == true)
                {
                    VideoSessionManager.Instance.ShutdownSession(Info.Token);
                    return;
                }
            }

            //  Some DVRs seem to drop the connection on long-running in live mode.
            if (Info.ReconnectWhenTimeout && _camera != null)
            {
                // Gated so that reconnect is tried at most once per hour.
                if ((DateTime.UtcNow - _lastReconnectTime).TotalHours >= 1)
                {
                    // Video counts as lost if the camera says so, or if its stored-video timestamp
                    // is an hour or more old.
                    bool CameraVideoLostOrLongTime = _camera.IsVideoLost();
                    if (CameraVideoLostOrLongTime == false)
                    {
                        CameraVideoLostOrLongTime = (DateTime.UtcNow - _camera.StoredVideoTimestampUTC()).TotalHours >= 1;

                        if (CameraVideoLostOrLongTime)
                        {
                            _logger.Warn("No sample received since {0}", Info.Token);
                            _camera.LogWarn("No sample received since {0}", _camera.StoredVideoTimestampUTC().ToLocalTime());
                        }
                    }

                    if (CameraVideoLostOrLongTime)
                    {
                        _logger.Info("Video Lost for a while, re-connecting - {0}", Info.Token);
                        _camera.LogInfo("Video Lost for over a while, re-connecting");

                        // Restarts live play whatever the current play mode, so PlayMode becomes
                        // Live. The reconnect time is updated even if StartLive fails, so the next
                        // attempt waits another hour.
                        StartLive();
                        _lastReconnectTime = DateTime.UtcNow;

                        return;
                    }
                }
            }

            // To monitor whether there're movement/audio threshold
            Camera.OnMonitoring();
        }

        /// <summary>
        /// Returns false if camera creation returns null, throws, or SetCamera or the camera's
        /// Start fails. Exceptions are logged and not rethrown.
        /// </summary>
        public bool Initialize(SessionInfo info)
        {
            _logger.Identity = "S." + info.CameraId;

            _stoppingCamera = false;
            // Reset so that SetCamera's validity check passes for the new camera.
            _cameraStopped = true;

            Info = info;

            Info.PlayMode = VideoPlayMode.None;
            Info.LastHeartbeatTimeUTC = DateTime.UtcNow;
            Info.PlaySpeed = VmsPlaySpeed.None;
            Info.LastError = null;

            bool result = false;
            try
            {
                CameraBase cam = VideoSessionManager.Instance.SDKProcessor.CreateCamera(Info);

                if (cam != null)
                {
                    cam.LogFramework("Camera created");
                    result = SetCamera(cam);
                    cam.LogFramework("Session created & initialized");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Creating Camera failed({0}) - {1}", Info.Token, ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Dispose does not wait for the CMD_EXIT completion, so IsReadyToDelete can still be false
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            _logger.Trace("Dispose called - _cameraStopped={0}", _cameraStopped);
            this.Stop();

            if (this.IsSessionValid)
                _logger.Error("Something wrong - video session still valid in Dispose - {0}", Info.CameraId);
        }

        #endregion

        #region Private Functions //

        /// <summary>
        /// Rejects the call if the session is already valid or a camera is already set, recording
        /// the second case in LastError.
        /// </summary>
        private bool SetCamera(CameraBase camera)
        {
            if (this.IsSessionValid)
                return false;

            if (_camera != null)
            {
                _logger.Error("SetCamera - already set!({0})", Info.CameraId);
                Info.LastError = string.Format("Video session already has a camera ({0})", Info.CameraId);
                _camera.LogError(Info.LastError);
                return false;
            }

            _camera = camera;

            // Subscribed before Start so that the completion of the start command reaches
            // OnCameraActionComplete.
            _camera.OnActionCompleted += new CameraActionComplete(OnCameraActionComplete);

            // Cleared before Start, so the session already counts as valid while the camera
            // starts.
            _cameraStopped = false;   // just after camera object is created, not yet start.

            _camera.LogFramework("Set Camera - session initialized");

            // The result of Initialize is the camera's Start result.
            return _camera.Start();
        }

        /// <summary>
        /// Unlike the other operations, this has no validity check and calls the camera directly.
        /// </summary>
        public bool IsPtzEnabled()
        {
            _camera.LogFramework("IsPtzEnabled");
            return this.Camera.IsPtzEnabledInternal();
        }

        public bool StartLive()
        {
            if (this.IsSessionValid == false) return false;

            _camera.LogFramework("StartLive");

            // PlayMode is set before the camera call, so it stays Live even when PlayLive returns
            // false.
            Info.PlayMode = VideoPlayMode.Live;

            return _camera.PlayLive();
        }

        public bool StartStored(DateTime startTimeUtc)
        {
            if (this.IsSessionValid == false) return false;

            _camera.LogFramework("StartStored at {0}", startTimeUtc.ToLocalTime());

            Info.PlayMode = VideoPlayMode.Stored;

            return _camera.PlayStored(startTimeUtc);
        }

        /// <summary>
        /// An invalid session reports false (not lost). A recorded session error reports lost
        /// without asking the camera.
        /// </summary>
        public bool IsVideoLost()
        {
            if (this.IsSessionValid == false) return false;

            if (Info.HasSessionError)
            {
                return true;
            }

            return _camera.IsVideoLost();
        }

        public bool TakeSnapshot()
        {
            if (this.IsSessionValid == false) return false;

            _camera.LogFramework("TakeSnapshot");

            return _camera.Snapshot();
        }

        public bool StepForward()
        {
            if (this.IsSessionValid == false) return false;

            _camera.LogFramework("StepForward");

            return _camera.StepForward();

        }

        public bool StepBackward()
        {
            if (this.IsSessionValid == false) return false;

            _camera.LogFramework("StepBackward");

            return _camera.StepBackward();
        }

        public bool GetPTZPresets(out string[] presetNames)
        {
            // The out value is null when the session is invalid.
            presetNames = null;
            if (this.IsSessionValid == false) return false;

            _camera.LogFramework("GetPTZPresets");

            return _camera.GetPresets(out presetNames);
        }

        public bool GotoPreset(string preset)
        {
            if (this.IsSessionValid == false) return false;

            _camera.LogFramework("GotoPreset - {0}", preset);

            return _camera.GotoPreset(preset);
        }

        /// <summary>
        /// The timer exists only while a wheel zoom is running; the time records the latest wheel
        /// event.
        /// </summary>
        private System.Timers.Timer _ptzWheelZoomStopTimer = null;
        private DateTime _ptzLastWheelZoomTime = DateTime.MinValue;

        /// <summary>
        /// The first wheel event creates the timer and sends a zoom command. Later events only
        /// refresh the last-event time, unless the zoom speed differs from Info.PTZSpeed.Zoom.
        /// Returns true when no command was sent.
        /// </summary>
        public bool PerformMouseWheelZoom(int zoomSpeed, int zoomLevel)
        {
            if (this.IsSessionValid == false) return false;

            // The timer field is read and changed under _lockSession, here and in the timer's
            // callback, which runs on a pool thread.
            lock (_lockSession)
            {
                _ptzLastWheelZoomTime = DateTime.UtcNow;  //  should be more accurate than DateTime.Now

                if (_ptzWheelZoomStopTimer == null)
                {
                    // System.Timers.Timer repeats by default, so it ticks every 500 ms until
                    // cleared.
                    _ptzWheelZoomStopTimer = new System.Timers.Timer(500);
                    _ptzWheelZoomStopTimer.Elapsed += (s, e) =>
                    {
                        // The timer fires every 500 ms; zoom stops only after a full 500 ms with no
                        // wheel event, so continuous scrolling keeps the zoom running. For example,
                        // wheel events at 0, 300 and 600 ms hold the zoom until the tick that finds
                        // more than 500 ms since 600 ms. A tick of a timer already cleared does
                        // nothing.
                        lock (_lockSession)
                        if (_ptzWheelZoomStopTimer == s && (DateTime.UtcNow - _ptzLastWheelZoomTime).TotalMilliseconds > 500)
                        {
                            // Runs on the timer's pool thread while holding _lockSession.
                            _camera.LogFramework("Stop Zooming");

                            // signal a stop zoom command using only zoom parameter.
                            this.PanTiltZoom(0, 0, 0, 0);  //  0 stops the PTZ operation

                            // Cleared after the stop is sent, so the next wheel event starts a new
                            // zoom.
                            _ptzWheelZoomStopTimer.Dispose();
                            _ptzWheelZoomStopTimer = null;
                        }
                        return;
                    };

                    _ptzWheelZoomStopTimer.Enabled = true;

                    _camera.LogFramework("Zooming starts");

                    // send first zoom command using given zoom speed.
                    return this.PanTiltZoom(0, 0, zoomSpeed, zoomLevel);
                }
                else if (Info.PTZSpeed.Zoom != zoomSpeed)
                {  // if zoom speed changed, we need to re-issue zoom command.

                    _camera.LogFramework("Zooming changed");

                    return this.PanTiltZoom(0, 0, zoomSpeed, zoomLevel);
                }
            }

            return true;
        }

        /// <summary>
        /// The speeds are stored in Info.PTZSpeed before the camera receives that object.
        /// PerformMouseWheelZoom compares against the stored zoom speed, and a stop resets it to 0.
        /// </summary>
        public bool PanTiltZoom(int panSpeed, int tiltSpeed, int zoomSpeed, int zoomLevel)
        {
            if (this.IsSessionValid == false) return false;

            Info.PTZSpeed.Pan = panSpeed;
            Info.PTZSpeed.Tilt = tiltSpeed;
            Info.PTZSpeed.Zoom = zoomSpeed;

            return _camera.PanTiltZoom(Info.PTZSpeed);
        }

        /// <summary>
        /// Returns DateTime.MinValue when the session is invalid or not playing. Live play reports
        /// the current clock; stored play asks the camera.
        /// </summary>
        public DateTime GetVideoTimestampUTC()
        {
            if (this.IsSessionValid == false || Info.PlayMode == VideoPlayMode.None)
            {
                return DateTime.MinValue;
            }
            else
            {
                if (Info.PlayMode == VideoPlayMode.Live)
                    return DateTime.UtcNow;
                else
                    return _camera.StoredVideoTimestampUTC();
            }
        }

        public bool AdjustPTZPreset(AdjustPTZAction action, string presetName, out string presetData)
        {
            // The out value is an empty string when the session is invalid.
            presetData = "";
            if (this.IsSessionValid == false) return false;

            _camera.LogFramework("AdjustPTZPreset");

            return _camera.AdjustPTZPreset(action, presetName, out presetData);
        }

        public bool SetPlaySpeed(VmsPlaySpeed speed)
        {
            if (IsSessionValid == false) return false;

            _camera.LogFramework("SetPlaySpeed to {0}", speed);

            // The requested speed is stored even if the camera call returns false.
            Info.PlaySpeed = speed;
            return _camera.SetPlaySpeed(speed);
        }

        public bool CustomAction(string action, object[] args)
        {
            if (IsSessionValid == false) return false;

            _camera.LogFramework("CustomAction {0}", action);

            return _camera.CustomAction(action, args);
        }

        /// <summary>
        /// Works without a valid session: the camera is updated only if present, and Info is always
        /// updated.
        /// </summary>
        public void UpdateDVRConfiguration(string newConfig)
        {
            _logger.Info("UpdateDVRConfiguration - config={0}", newConfig);

            if (_camera != null)
            {
                _camera.LogFramework("UpdateDVRConfiguration");
                _camera.UpdateDVRConfiguration(newConfig);
            }

            Info.UpdateDVRConfiguration(newConfig);
        }

        /// <summary>
        /// Here the camera is updated before logging, the reverse of the DVR update.
        /// </summary>
        public void UpdateCameraConfiguration(string newConfig)
        {
            if (_camera != null)
            {
                _camera.UpdateCameraConfiguration(newConfig);
                _camera.LogFramework("UpdateCameraConfiguration");
            }

            Info.UpdateCameraConfiguration(newConfig);
        }

        #endregion

    }   //  end of VideoSession class.

}   //  end of namespace

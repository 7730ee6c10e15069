using System;
using System.Diagnostics;
using System.Drawing;
using System.Timers;
using System.Threading;
using System.Windows.Forms;

using Zalmelin.Security.CCVMS.Core;

namespace Zalmelin.Security.CCVMS.ThirdParty
{
    /// <summary>
    /// BaseClass for third party video camera SDK
    /// All derived classes must be Thread safe
    /// The operation is in a worker thread
    /// Only one device may be open at a time, so there is one instance per camera to be viewed
    /// Derived classes MUST call this base class's OnMouseDown, OnMouseUp and OnMouseMove methods
    /// from PTZ drag events to support PTZ.
    /// </summary>
    public abstract class CameraBase
    {
        /// <summary>
        /// One per camera, so each carries its own camera's Identity.
        /// </summary>
        protected readonly VMSLogger _logger = new VMSLogger();

        /// <summary>
        /// Session info of current camera object.
        /// </summary>
        public SessionInfo SessionInfo { get; private set; }

        /// <summary>
        /// True if the SDK allows to play video in a self-managed thread.
        /// False if the SDK requires video display in SDK thread (e.g. needs HWND).
        /// </summary>
        internal static bool RunInSdkThread { get; set; }

        /// <summary>
        /// Whether you need to deal with Mouse move event. 
        /// If set true, for ptz enabled camera, implement ptz with current mouse action
        /// </summary>
        protected bool CaptureMouseMove { get; set; }

        /// <summary>
        /// Worker thread with a request queue; every camera action runs through it in order.
        /// </summary>
        private SafeThread _safeThread;
        /// <summary>
        /// Holds the pan and tilt from the latest mouse event; a speed is sent when this differs
        /// from SessionInfo.PTZSpeed, the speed last sent.
        /// </summary>
        private PTZSpeed _ptzNewSpeed = new PTZSpeed();
        protected int _videoHandle = 0;
        protected Control _videoPanel = null;   // this is the pictureBox or the tabVideo;
        protected int _viewerHandle = 0;   // this is the userControl or the Diagnostic View.
        protected UserControl _viewerControl = null;   // this is the userControl or the Diagnostic View.
        protected System.Windows.Forms.Timer _ptzStopTimer = null;
        private bool _ptzInAction = false;
        /// <summary>
        /// Set by FireActionCompleted when the exit request finishes; Stop waits on it.
        /// </summary>
        private ManualResetEvent _exitEvent = new ManualResetEvent(false);
        private System.Timers.Timer _stopPtzTimer = new System.Timers.Timer(50);

        protected EventHandler<EventArgs> RenderAreaChanged;
        /// <summary>
        /// Client sets this call back, access it in thread method.
        /// </summary>
        public CameraActionComplete OnActionCompleted;

        /// <summary>
        /// CameraBase constructor.
        /// </summary>
        /// <param name="sessionInfo">information about the session. This parameter will be passed down from CameraFactoryBase</param>
        public CameraBase(SessionInfo sessionInfo)
        {
            _logger.Identity = sessionInfo.CameraId;
            SessionInfo = sessionInfo;

            // The thread gets the session token in its name.
            _safeThread = new SafeThread(@"CCVMS - " + sessionInfo.Token, ThreadProcess);

            // Set this to false for now. Add when PTZ is supported.
            // When PTZ supported, the DLL will handle - OnMouseDown, OnMouseUp, OnMouseMove.
            // If not supported, the application handles those.
            CaptureMouseMove = false;
            // Sentinel pan and tilt that no computed speed matches, so the first left click always
            // sends a PTZ command.
            _ptzNewSpeed.Pan = 0xFFFFFFF;
            _ptzNewSpeed.Tilt = 0xFFFFFFF;

            // Runs in the constructor, so the video controls exist before Start is called.
            InitCanvasControl();
        }

        /// <summary>
        /// Initialize the video output canvas used by the camera
        /// </summary>
        private void InitCanvasControl()
        {
            // Controls are created on the SDK thread so their window handles belong to that
            // thread.
            DALRONEXThreadingHelper.SDKDispatch(() =>
            {
                InitDiagnosticControl();
                // Falls back to a plain control only when the diagnostic view was not created.
                if (_viewerControl == null)
                {
                    // Create UserControl.
                    _viewerControl = new DoubleBufferedUserControl();
                    _viewerControl.AutoSize = true;
                    _viewerControl.Text = @"CCVMS - " + SessionInfo.CameraId;
                    _viewerControl.Name = SessionInfo.CameraId;
                    _viewerControl.Size = new System.Drawing.Size(1, 1);
                    _viewerControl.Dock = System.Windows.Forms.DockStyle.Fill;
                    _viewerControl.CreateControl();
                    _viewerHandle = _viewerControl.Handle.ToInt32();
                    _videoPanel = _viewerControl;
                    _videoHandle = _viewerHandle;
                }
                // Subscribes once per instance; RenderAreaChanged is checked for null on each
                // resize.
                _videoPanel.Resize += (s, e) =>
                {
                    if (RenderAreaChanged != null)
                    {
                        RenderAreaChanged(s, e);
                    }
                };
            }
            );
        }

        /// <summary>
        /// Initialize the diagnostic control (if enabled for advanced users).
        /// </summary>
        private void InitDiagnosticControl()
        {
            // Stays false when the registry value is missing, not an int, or cannot be read.
            bool isDiagnosticEnabled = false;

            try
            {
                // A missing value returns the default 0; a non-int value makes the cast throw,
                // which is caught below.
                int result = (int)(Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Seltenor\Command Centre FT", "VideoShowDiagnosticTab", 0) ?? 0);
                isDiagnosticEnabled = result != 0;
            }
            catch (Exception)
            {
                /* Ignore exceptions in this operation. */
            }

            if (isDiagnosticEnabled)
            {
                RemoteDiagnosticControl progDiag = new RemoteDiagnosticControl();
                progDiag.AutoSize = true;
                progDiag.Text = @"CCVMS - " + SessionInfo.CameraId;
                progDiag.Name = SessionInfo.CameraId;
                progDiag.Size = new System.Drawing.Size(1, 1);
                progDiag.Dock = System.Windows.Forms.DockStyle.Fill;
                progDiag.CreateControl();
                progDiag.tabVideo.TabStop = true;
                // Video is drawn into the tab while the viewer handle is the whole diagnostic
                // control.
                _videoHandle = progDiag.tabVideo.Handle.ToInt32();
                _viewerHandle = progDiag.Handle.ToInt32();
                _viewerControl = progDiag;
                _videoPanel = progDiag.tabVideo;
                LogTrace(@"Diagnostic control created on session ""{0}""", SessionInfo.Token);
            }
        }

        /// <summary>
        /// Start video worker thread.
        /// </summary>
        /// <returns></returns>
        internal bool Start()
        {
            // OnCameraStarted runs before the worker thread is created, so a failure there never
            // starts a thread.
            bool ret = false;
            // Initialize the camera in th UI thread, not the main thread.
            RunActionOnSdkCondition(RunInSdkThread, () =>
            {
                ret = OnCameraStarted();
            });

            // The worker will only accept actions after it has processed CMD_INIT.
            if (ret && _safeThread.Create())
            {
                return _safeThread.CallWorker(ActionRequest.MakeRequest(Command.CMD_INIT));
            }

            // Failed to start thread, close camera
            RunActionOnSdkCondition(RunInSdkThread, () =>
            {
                OnCameraDestroy();
            });
            return false;
        }

        /// <summary>
        /// Stop video playback and stop the worker thread.
        /// </summary>
        internal void Stop()
        {
            _logger.Warn("Camera Stop - {0}", SessionInfo.Token);
            // Reset before queuing CMD_EXIT so an earlier Set cannot end the wait early.
            _exitEvent.Reset();
            if (_safeThread.CallWorker(ActionRequest.MakeRequest(Command.CMD_EXIT)))
            {
                // Waits only when the exit request was queued, so Stop does not hang when the
                // thread is gone; there is no timeout.
                _exitEvent.WaitOne();
            }
            // Destroy runs after the worker has exited, so no queued action can touch the disposed
            // panel.
            RunActionOnSdkCondition(RunInSdkThread, () =>
            {
                OnCameraDestroy();
            });
        }

        /// <summary>
        /// Check if the worker thread still exists.
        /// </summary>
        /// <returns></returns>
        internal bool IsActive()
        {
            return _safeThread.ThreadExists();
        }


        public virtual void OnMonitoring()
        {

        }

        /// <summary>
        /// The is with out the virtual classes.  This is used by the control and the cameraSetup to determine if we should have the PTZ.
        /// </summary>
        /// <returns></returns>
        internal bool IsPtzEnabledInternal()
        {
            // The user must hold the PTZ privilege and the camera must support PTZ in live mode.
            return SessionInfo.Privileges.Contains(VMSPrivilege.PTZ) && IsPtzEnabled();
        }

        /// <summary>
        /// Check if PTZ can be used: live video on a camera that supports PTZ.
        /// </summary>
        /// <returns></returns>
        protected virtual bool IsPtzEnabled()
        {
            return SessionInfo.PlayMode == VideoPlayMode.Live && IsPTZSupported;
        }

        #region Virtual methods, must be thread safe
        /// <summary>
        /// Check if camera has live video lost.
        /// This will be called in work thread.
        /// </summary>
        /// <returns></returns>
        public abstract bool IsVideoLost();

        /// <summary>
        /// Check if the SDK supports PTZ on the current camera.
        /// </summary>
        public abstract bool IsPTZSupported { get; }

        /// <summary>
        /// Get stored video timestamp.
        /// </summary>
        /// <returns></returns>
        public abstract DateTime StoredVideoTimestampUTC();

        /// <summary>
        /// Start playing live video.
        /// </summary>
        /// <returns></returns>
        protected abstract bool DoPlayLive();

        /// <summary>
        /// Start playing stored video
        /// </summary>
        /// <param name="startTimeUtc"></param>
        /// <returns></returns>
        protected abstract bool DoPlayStored(DateTime startTimeUtc);

        /// <summary>
        /// Set play speed
        /// </summary>
        /// <param name="speed"></param>
        /// <returns></returns>
        protected abstract bool DoSetPlaySpeed(VmsPlaySpeed speed);

        /// <summary>
        /// Take snap shot from current video, except for Live and Stored video live mode. Please notice the snapshot system is kept in VMS.
        /// </summary>
        /// <returns></returns>
        protected abstract bool DoSnapshot();

        /// <summary>
        /// Step forward for one frame.
        /// </summary>
        /// <returns></returns>
        protected abstract bool DoStepForward();

        /// <summary>
        /// Step back for one frame.
        /// </summary>
        /// <returns></returns>
        protected abstract bool DoStepBackward();

        /// <summary>
        /// Get presets for current camera. Note the presets.language should be in current client language.
        /// </summary>
        /// <param name="presets"></param>
        /// <returns></returns>
        protected abstract bool DoGetPresets(out string[] presets);
        protected virtual bool DoSetPresets(string name)
        {
            return false;
        }

        /// <summary>
        /// Go to preset for current camera. There should be a Presets tab instead of the PTZ tab if this feature can be triggered.
        /// </summary>
        /// <param name="presetNameInCamera">This is the name of the preset as stored inside the camera. It is not the name 
        /// of the preset as it is defined/displayed inside the Command Centre or the VMS.
        /// </param>
        /// <returns></returns>
        protected abstract bool DoGotoPreset(string presetNameInCamera);
        protected virtual bool DoAdjustPTZPreset(AdjustPTZAction action, string preset, out string presetData)
        {
            presetData = null;
            return false;
        }

        /// <summary>
        /// Do pan Tilt Zoom operation to the camera.
        /// </summary>
        /// <param name="speed">ptz operation params</param>
        protected abstract bool DoPanTiltZoom(PTZSpeed speed);

        /// <summary>
        /// Perform a SDK specific action. @see CCVMS.Communication.VMSAction for all actions
        /// </summary>
        /// <param name="action">one of the custom defined requests, such as@see CCVMS.Communication.VMSAction.CREATE_PB_SESSION </param>
        /// <param name="args">arguments for the request</param>
        /// <returns></returns>
        protected virtual bool DoCustomAction(string action, object[] args)
        {

            return false;
        }
        #endregion

        #region Start Of Virtual handlers
        /// <summary>
        /// Called when SDK successfully initialized a new camera session (info was created).
        /// This operation is carried out in UI thread, not thread safe.
        /// </summary>
        /// <returns>true for success.</returns>
        protected virtual bool OnCameraStarted()
        {
            // Handlers are attached only when a derived class set CaptureMouseMove before this
            // call; the constructor sets it to false.
            if (CaptureMouseMove)
            {
                _videoPanel.MouseDown += OnMouseDown;
                _videoPanel.MouseUp += OnMouseUp;
                _videoPanel.MouseMove += OnMouseMove;
            }

            if (_viewerControl is RemoteDiagnosticControl)
            {
                ((RemoteDiagnosticControl)_viewerControl).PopulateSession(SessionInfo, this);
            }
            return true;
        }

        /// <summary>
        /// Called when the session is closed. 
        /// This operation is not thread-safe and is called in UI thread. 
        /// All elements of SessionInfo will be valid because OnCameraDestroy
        /// is called from the UI thread synchronously before the UI object is destroyed.
        /// </summary>
        /// <returns>true for success.</returns>
        protected virtual bool OnCameraDestroy()
        {
            // Throws if the camera is destroyed twice, because _videoPanel is set to null here.
            // The viewer control is disposed as well: with the diagnostic view it holds the
            // video panel, without it it is the video panel.
            _videoPanel.Dispose();
            _viewerControl.Dispose();
            _videoPanel = null;
            return true;
        }
        #endregion

        /// <summary>
        /// Start calculating and performing PTZ action while mouse is on down and moving
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnMouseDown(object sender, MouseEventArgs e)
        {
            // Does nothing without PTZ rights or support, so no command is sent.
            if (!IsPtzEnabledInternal())
            {
                return;
            }

            if (e.Button == MouseButtons.Left)
            {
                // Pan and tilt come from the click position within the panel.
                PanTilt panTilt = OnScreenPTZController.CalculatePanTilt(e.X, e.Y, _videoPanel.Width, _videoPanel.Height);
                // Compares the previous mouse speed with what was last sent; at the first click
                // the sentinel always differs.
                if (!_ptzNewSpeed.Equals(SessionInfo.PTZSpeed))
                {
                    LogFramework("PTZ start - {0}", _ptzNewSpeed);
                    _logger.Trace("PTZ START -- P={0} -> {3}, T={1} -> {4}, Z={2} -> {5}", SessionInfo.PTZSpeed.Pan, SessionInfo.PTZSpeed.Tilt, SessionInfo.PTZSpeed.Zoom, _ptzNewSpeed.Pan, _ptzNewSpeed.Tilt, _ptzNewSpeed.Zoom);
                    _ptzInAction = true;
                    // PTZ start
                    SessionInfo.PTZSpeed.Pan = (int)panTilt.Pan;
                    SessionInfo.PTZSpeed.Tilt = (int)panTilt.Tilt;
                    // Zoom is copied from the previous value, not derived from the mouse position.
                    SessionInfo.PTZSpeed.Zoom = _ptzNewSpeed.Zoom; //Zooms are handled with mousewheel events.. not here.
                    PanTiltZoom(SessionInfo.PTZSpeed);
                }
                // Stored after sending, so the next move compares against this click.
                _ptzNewSpeed.Pan = (int)panTilt.Pan;
                _ptzNewSpeed.Tilt = (int)panTilt.Tilt;
            }
        }

        /// <summary>
        /// Stop PTZ action
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnMouseUp(object sender, MouseEventArgs e)
        {
            if (!IsPtzEnabledInternal())
            {
                return;
            }

            // Sends a stop only if a move was started, so a plain click never queues a zero speed.
            if (_ptzInAction)
            {
                // PTZ stop
                SessionInfo.PTZSpeed.Pan = SessionInfo.PTZSpeed.Tilt = SessionInfo.PTZSpeed.Zoom = 0;
                PanTiltZoom(SessionInfo.PTZSpeed);
                _ptzInAction = false;
                _logger.Trace("PTZ STOP");
                LogFramework("PTZ stopped");
            }
        }

        /// <summary>
        /// Update cursor style while mouse is moving
        /// And check if PTZ parameter changes while mouse is moving
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!IsPtzEnabledInternal())
            {
                // Resets the cursor so PTZ arrows do not stay after rights or live mode are lost.
                _videoPanel.Cursor = Cursors.Default;
                return;
            }
            _videoPanel.Cursor = OnScreenPTZController.GetCursor(e.X, e.Y, _videoPanel.Width, _videoPanel.Height);

            if (_ptzInAction)
            {
                // Stops PTZ if the button was released outside the panel and no MouseUp arrived.
                if (Control.MouseButtons == MouseButtons.None)
                {
                    // PTZ stop
                    SessionInfo.PTZSpeed.Pan = SessionInfo.PTZSpeed.Tilt = SessionInfo.PTZSpeed.Zoom = 0;
                    PanTiltZoom(SessionInfo.PTZSpeed);
                    _ptzInAction = false;
                    _logger.Trace("PTZ Stopped");
                    LogFramework("PTZ stopped");
                    return;
                }
                if (Control.MouseButtons.HasFlag(MouseButtons.Left))
                {
                    PanTilt panTilt = OnScreenPTZController.CalculatePanTilt(e.X, e.Y, _videoPanel.Width, _videoPanel.Height);
                    // The speed for this mouse position is sent when it differs from the last
                    // speed sent.
                    _ptzNewSpeed.Pan = (int)panTilt.Pan;
                    _ptzNewSpeed.Tilt = (int)panTilt.Tilt;
                    if (!_ptzNewSpeed.Equals(SessionInfo.PTZSpeed))
                    {
                        _logger.Trace("PTZ CHANGED -- P={0} -> {3}, T={1} -> {4}, Z={2} -> {5}", SessionInfo.PTZSpeed.Pan, SessionInfo.PTZSpeed.Tilt, SessionInfo.PTZSpeed.Zoom, _ptzNewSpeed.Pan, _ptzNewSpeed.Tilt, _ptzNewSpeed.Zoom);
                        LogFramework("PTZ changed - {0}", _ptzNewSpeed);
                        // PTZ changed
                        _ptzInAction = true;
                        SessionInfo.PTZSpeed.Pan = _ptzNewSpeed.Pan;
                        SessionInfo.PTZSpeed.Tilt = _ptzNewSpeed.Tilt;
                        SessionInfo.PTZSpeed.Zoom = _ptzNewSpeed.Zoom; 
                        PanTiltZoom(SessionInfo.PTZSpeed);
                    }
                }
            }
        }
        
        /// <summary>
        /// Run the action request received from worker thread
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        private bool RunAction(ActionRequest request)
        {
            CameraAction action = request.Parameter as CameraAction;
            if (action == null)
                return false;

            bool ret = false;

            // Actions that take 5 s or more are logged as a timeout warning; the action is not
            // cancelled.
            Benchmark.RunBenchmark(() =>
            {
                LogFramework("Executing action {0}", action.ToString());
                switch (action.Type)
                {
                    case ActionType.PlayLive:
                        ret = DoPlayLive();
                        break;

                    case ActionType.PlayStored:
                        // The cast throws if ParamObj1 is not a DateTime; ProcessAction catches
                        // it.
                        ret = DoPlayStored((DateTime)action.ParamObj1);
                        break;

                    case ActionType.SetPlaySpeed:
                        ret = DoSetPlaySpeed((VmsPlaySpeed)action.ParamObj1);
                        break;

                    case ActionType.Snapshot:
                        ret = DoSnapshot();
                        break;

                    case ActionType.StepForward:
                        ret = DoStepForward();
                        break;

                    case ActionType.StepBackward:
                        ret = DoStepBackward();
                        break;

                    case ActionType.GetPresets:
                        {
                            string[] presets;
                            ret = DoGetPresets(out presets);
                            if (ret)
                            {
                                // The presets are stored on the shared action object so the
                                // synchronous caller of GetPresets can read them after the wait.
                                action.ParamObj1 = presets;
                            }
                            break;
                        }
                    case ActionType.SetPreset:
                        ret = DoSetPresets(action.ParamStr1);
                        break;

                    case ActionType.GotoPreset:
                        ret = DoGotoPreset(action.ParamStr1);
                        break;

                    case ActionType.AdjustPTZPreset:
                        {
                            // The cast throws if ParamObj1 holds no AdjustPTZAction.
                            AdjustPTZAction type = (AdjustPTZAction)action.ParamObj1;
                            string presetData = "";
                            ret = DoAdjustPTZPreset(type, action.ParamStr1, out presetData);
                            if (ret)
                            {
                                action.ParamStr2 = presetData;
                            }
                            break;
                        }

                    case ActionType.PTZ:
                        {
                            PTZSpeed speed = action.ParamObj1 as PTZSpeed;
                            ret = DoPanTiltZoom(speed);
                            break;
                        }

                    // Every type without its own case is passed to DoCustomAction as well.
                    case ActionType.Action:
                    default:
                        {
                            ret = DoCustomAction(action.ParamStr1, action.ParamObj1 as Object[]);
                            break;
                        }

                }
            }, _logger, 5000, action.Type.ToString());

            return ret;
        }

        /// <summary>
        /// Process action request from worker thread
        /// </summary>
        /// <param name="request"></param>
        private void ProcessAction(ActionRequest request)
        {
            CameraAction action = null;
            // Requests that are not camera actions are answered with success and not run.
            if (request.Parameter is CameraAction)
            {
                action = request.Parameter as CameraAction;
            }
            if (action == null)
            {
                request.Reply(true);
                return;
            }

            bool ret = false;
            uint result = 0;
            try
            {
                // Exceptions from the action are caught here, so the worker thread keeps running.
                RunActionOnSdkCondition(request.RunInSdkThread, () =>
                {
                    ret = RunAction(request);
                });
            }
            catch (Exception ex)
            {
                LogError(ex.Message);
                _logger.Error(@"ProcessAction({0}) failed. CamId={1} - {2}", action.Type, SessionInfo.CameraId, ex.Message);
                // Keeps the first error; later exceptions do not overwrite LastError.
                if (String.IsNullOrEmpty(SessionInfo.LastError))
                {
                    SessionInfo.LastError = ex.Message;
                }
                SessionInfo.HasSessionError = true;
            }

            // The result is set before the completion callback so it can read it.
            request.Result = ret;
            FireActionCompleted(request);

            // ParamInt1 is used as the result code; no action in this class sets it, so it stays 0
            // unless the action sets it.
            if (action != null) result = (uint)action.ParamInt1;
            request.Reply(ret, result);

            if (!ret)
            {
                _logger.Warn("{0}, Exec {1} failed with result code {2}", SessionInfo.CameraId, request.Command, result);
            }
        }

        /// <summary>
        /// Get the window handle used for live video.
        /// </summary>
        /// <returns></returns>
        internal int GetLiveVideoWindow()
        {
            LogFramework("GetLiveVideoWindow");
            return _viewerHandle;
        }

        /// <summary>
        /// Get the window handle used for stored video.
        /// </summary>
        /// <returns></returns>
        internal int GetStoredVideoWindow()
        {
            LogFramework("GetStoredVideoWindow");
            return _viewerHandle;
        }

        /// <summary>
        /// Fire action complete event
        /// </summary>
        /// <param name="request"></param>
        private void FireActionCompleted(ActionRequest request)
        {
            if (OnActionCompleted != null)
            {
                OnActionCompleted(request.ID, request.Command, request.Parameter,
                    request.Result, request.ResultInt);
            }
            // Wakes Stop when the exit request is processed.
            if (request.Is(Command.CMD_EXIT))
            {
                _exitEvent.Set();
            }
        }

        /// <summary>
        /// Check action coming from client queue
        /// </summary>
        private void ThreadProcess()
        {
            // Requests before CMD_INIT are refused, so no action runs before the camera starts.
            ActionRequest request;
            do
            {
                request = _safeThread.GetRequest();
                if (!request.Is(Command.CMD_INIT))
                {
                    _logger.Error("ThreadProcess expected init command ({0})", SessionInfo.CameraId);
                    request.Reply(false);
                }
            }
            while (!request.Is(Command.CMD_INIT));
            request.Reply(true);

            do
            {
                request = _safeThread.GetRequest();
                switch (request.Command)
                {
                    case Command.CMD_EXIT:
                        // Replies at once; the loop then ends and the completion event releases
                        // Stop.
                        request.Reply(true);
                        break;

                    case Command.CMD_ACT:
                        ProcessAction(request);
                        break;

                    default:
                        _logger.Warn("Unsupport Request.Command:{0}", request.Command);
                        request.Reply(false);
                        break;
                }

            } while (!request.Is(Command.CMD_EXIT));

            // The exit request is reported as completed after the loop, and this sets the exit
            // event.
            request.Result = true;
            FireActionCompleted(request);

            _logger.Trace("{0} - worker thread exiting", SessionInfo.CameraId);
        }

        #region Action request APIs

        //
        // These APIs are called by the UI thread
        // These requests are put in a queue and processed in order with
        // a precise asynchronous/synchronous control.

        /// <summary>
        /// Execute camera action
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        private bool ExecAction(CameraAction action, bool runInSdkThread, bool isAsync = true)
        {
            // A null action is refused without queuing.
            if (action == null)
            {
                return false;
            }
            LogFramework("Adding action  {0}, async={1}", action, isAsync);
            // When isAsync is false the call waits for the worker, so out values can be read when
            // it returns.
            return _safeThread.CallWorker(ActionRequest.MakeAction(action, runInSdkThread, isAsync));
        }

        /// <summary>
        /// Interface called by SDK UI application to process a play live video action
        /// </summary>
        /// <returns></returns>
        internal bool PlayLive()
        {
            return ExecAction(new CameraAction { Type = ActionType.PlayLive }, RunInSdkThread);
        }

        /// <summary>
        /// Interface called by SDK UI application to process a play stored video action
        /// </summary>
        /// <param name="startTimeUtc">UTC start date and time</param>
        /// <returns></returns>
        internal bool PlayStored(DateTime startTimeUtc)
        {
            LogMessage("PlayStored - time to min");
            return ExecAction(new CameraAction { Type = ActionType.PlayStored, ParamObj1 = startTimeUtc }, RunInSdkThread);
        }

        /// <summary>
        /// Interface called by SDK UI application to process a set play speed action
        /// </summary>
        /// <param name="speed"></param>
        /// <returns></returns>
        internal bool SetPlaySpeed(VmsPlaySpeed speed)
        {
            return ExecAction(new CameraAction { Type = ActionType.SetPlaySpeed, ParamObj1 = speed }, RunInSdkThread);
        }

        /// <summary>
        /// Interface called by SDK UI application to process a take snap shot action
        /// </summary>
        /// <returns></returns>
        internal bool Snapshot()
        {
            // Synchronous, so the caller waits until the snapshot is done.
            return ExecAction(new CameraAction { Type = ActionType.Snapshot }, RunInSdkThread, false);
        }

        /// <summary>
        /// Interface called by SDK UI application to process a step forward action
        /// </summary>
        /// <returns></returns>
        internal bool StepForward()
        {
            return ExecAction(new CameraAction { Type = ActionType.StepForward }, RunInSdkThread);
        }

        /// <summary>
        /// Interface called by SDK UI application to process a step backward action
        /// </summary>
        /// <returns></returns>
        internal bool StepBackward()
        {
            return ExecAction(new CameraAction { Type = ActionType.StepBackward }, RunInSdkThread);
        }

        /// <summary>
        /// Interface called by SDK UI application to process a get camera presets action
        /// </summary>
        /// <param name="presetNames">Preset names returned from SDK to UI application</param>
        /// <returns></returns>
        internal bool GetPresets(out string[] presetNames)
        {
            presetNames = null;
            CameraAction action = new CameraAction { Type = ActionType.GetPresets };
            // Synchronous, so ParamObj1 holds the presets when this returns true; on failure
            // presetNames stays null.
            if (ExecAction(action, RunInSdkThread, false))
            {
                if (action.ParamObj1 != null)
                {
                    presetNames = (string[])action.ParamObj1;
                }
                // Returns true even when no preset array was set; presetNames is then null.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Interface called by SDK UI application to process a set camera preset action
        /// </summary>
        /// <returns></returns>
        internal bool SetPreset(string name)
        {
            return ExecAction(new CameraAction { Type = ActionType.SetPreset, ParamStr1 = name }, RunInSdkThread);
        }

        /// <summary>
        /// Interface called by SDK UI application to process a go to camera preset action
        /// </summary>
        /// <returns></returns>
        internal bool GotoPreset(string preset)
        {
            return ExecAction(new CameraAction { Type = ActionType.GotoPreset, ParamStr1 = preset }, RunInSdkThread);
        }

        /// <summary>
        /// Interface called by SDK UI application to process a PTZ action
        /// </summary>
        /// <returns></returns>
        internal bool PanTiltZoom(PTZSpeed speed)
        {
            // Sends a copy, because the queued action runs later while SessionInfo.PTZSpeed keeps
            // changing on the UI thread.
            return ExecAction(new CameraAction { Type = ActionType.PTZ, ParamObj1 = new PTZSpeed(speed) }, RunInSdkThread);
        }

        /// <summary>
        /// Interface called by SDK UI application to process a SDK specific action
        /// </summary>
        /// <param name="action"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        internal bool CustomAction(string action, object[] args)
        {
            // Uses type CustomAction, which RunAction sends to DoCustomAction through its default
            // case.
            return ExecAction(new CameraAction { Type = ActionType.CustomAction, ParamStr1 = action, ParamObj1 = args }, RunInSdkThread);
        }

        internal bool AdjustPTZPreset(AdjustPTZAction action, string preset, out string presetData)
        {
            presetData = "";
            CameraAction operation = new CameraAction();
            operation.Type = ActionType.AdjustPTZPreset;
            operation.ParamObj1 = action;
            operation.ParamStr1 = preset;
            // Always runs outside the SDK thread, whatever RunInSdkThread says, and waits for the
            // result.
            if (ExecAction(operation, false, false))
            {
                presetData = operation.ParamStr2;
                return true;
            }
            return false;
        }
        #endregion

        internal void UpdateDVRConfiguration(string newConfig)
        {
            UpdateDVRConfig(newConfig);
        }
        internal void UpdateCameraConfiguration(string newConfig)
        {
            UpdateCameraConfig(newConfig);
        }

        /// <summary>
        /// These log methods write only to the diagnostic view; without it they do nothing.
        /// </summary>
        public void LogTrace(string format, params object[] args)
        {
            if (_viewerControl is RemoteDiagnosticControl)
            {
                ((RemoteDiagnosticControl)_viewerControl).Trace(format, args);
            }
        }
        public void LogInfo(string format, params object[] args)
        {
            if (_viewerControl is RemoteDiagnosticControl)
            {
                ((RemoteDiagnosticControl)_viewerControl).Info(format, args);
            }
        }
        public void LogWarn(string format, params object[] args)
        {
            if (_viewerControl is RemoteDiagnosticControl)
            {
                ((RemoteDiagnosticControl)_viewerControl).Warn(format, args);
            }
        }
        public void LogError(string format, params object[] args)
        {
            if (_viewerControl is RemoteDiagnosticControl)
            {
                ((RemoteDiagnosticControl)_viewerControl).Error(format, args);
            }
        }
        internal void LogFramework(string format, params object[] args)
        {
            if (_viewerControl is RemoteDiagnosticControl)
            {
                ((RemoteDiagnosticControl)_viewerControl).Framework(format, args);
            }
        }
        public void LogSdk(string format, params object[] args)
        {
            if (_viewerControl is RemoteDiagnosticControl)
            {
                ((RemoteDiagnosticControl)_viewerControl).Sdk(format, args);
            }
        }
        public void LogMessage(string format, params object[] args)
        {
            if (_viewerControl is RemoteDiagnosticControl)
            {
                ((RemoteDiagnosticControl)_viewerControl).Message(format, args);
            }
        }

        /// <summary>
        /// Updates the debug diagnostic control with the new DVR configuration once it has been set.
        /// This can be called from anywhere as long as the construction of the control has completed.
        /// </summary>
        /// <param name="config"></param>
        private void UpdateDVRConfig(string config)
        {
            if (_viewerControl is RemoteDiagnosticControl)
            {
                ((RemoteDiagnosticControl)_viewerControl).Framework("UpdateDVRConfiguration");
                ((RemoteDiagnosticControl)_viewerControl).textDVRConfiguration.Text = config;
            }
        }

        /// <summary>
        /// Updates the debug diagnostic control with the new camera configuration once it has been set.
        /// This can be called from anywhere as long as the construction of the control has completed.
        /// </summary>
        /// <param name="config"></param>
        private void UpdateCameraConfig(string config)
        {
            if (_viewerControl is RemoteDiagnosticControl)
            {
                ((RemoteDiagnosticControl)_viewerControl).Framework("UpdateCameraConfiguration");
                ((RemoteDiagnosticControl)_viewerControl).textCameraConfiguration.Text = config;
            }
        }

        /// <summary>
        /// Allows an action to be "run" within the context of an SDK thread or call the function directly if the SDK thread is not required.
        /// </summary>
        /// <param name="runInSdkThread"></param>
        /// <param name="action"></param>
        protected void RunActionOnSdkCondition(bool runInSdkThread, Action action)
        {
            // When dispatching, exceptions and timing follow SDKDispatch; when not, the action
            // runs on the calling thread.
            if (runInSdkThread)
            {
                DALRONEXThreadingHelper.SDKDispatch(() => { action(); });
            }
            else
            {
                action();
            }
        }
    }
}

/*
 * Keeps the single registry of video sessions, keyed by session token. It routes each token-based
 * request to its session through the SDK processor set at Startup. Sessions are created inside SDK
 * dispatches and removed by thread-pool workers, and all dictionary access takes _lockAllSessions.
 * A background watchdog calls MonitorSession on each session about once a second until Dispose
 * signals it to stop. Lookups hide sessions that are being deleted, so playback and PTZ calls on
 * them return Failed or a default value.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Zalmelin.Security.CCVMS.Core;
using System.Windows.Forms;
namespace Zalmelin.Security.CCVMS.ThirdParty
{
	internal sealed class VideoSessionManager : IDisposable
    {
        private static readonly VMSLogger _logger = new VMSLogger();

        #region Singleton

        static object _lockInstance = new object();
        static VideoSessionManager _instance = null;

        public static VideoSessionManager Instance
        {
            get
            {
                // The lock makes concurrent first callers agree on one instance. Constructing that
                // instance also starts the watchdog thread.
                lock (_lockInstance)
                {
                    if (_instance == null)
                    {
                        _instance = new VideoSessionManager();
                    }
                }
                return VideoSessionManager._instance;
            }
        }
        
        #endregion Singleton

        #region Private Methods

        /// <summary>
        /// Windows reports 120 wheel units per notch, so PerformMouseWheelZoom divides by this
        /// value to count notches.
        /// </summary>
        const int MOUSE_DELTA = 120;
        #endregion Public Methods



        #region Job queue control

        object _lockAllSessions = new object();
        Dictionary<string, VideoSession> _sessions = new Dictionary<string, VideoSession>();
        Thread _monitorThread = null;
        /// <summary>
        /// Dispose sets this event, which ends the watchdog loop.
        /// </summary>
        ManualResetEvent _monitorEvent = new ManualResetEvent(false);

        private VideoSessionManager()
        {
            _monitorThread = new Thread(WatchDogThread);
            // As a background thread, the watchdog does not keep the process alive if Dispose is
            // never called.
            _monitorThread.IsBackground = true;
            _monitorThread.Start();
        }

        private void WatchDogThread()
        {
            var waitHandle = _monitorEvent;
            // Each pass waits up to 100 ms for the stop signal and then sleeps 1000 ms in finally.
            // Sessions are therefore checked roughly every 1.1 s, and stopping can lag by up to
            // about a second.
            while (!waitHandle.WaitOne(100))
            {
                try
                {
                    // MonitorSession runs with _lockAllSessions held, so AddSession, GetSession
                    // and the delete workers wait until the pass finishes.
                    lock (_lockAllSessions)
                    {
                        foreach (var item in _sessions)
                        {
                            // Checks the stop signal between sessions, so a long list stops being
                            // walked soon after Dispose sets the event.
                            if (waitHandle.WaitOne(0))
                                break;
                            item.Value.MonitorSession();
                        }
                    }
                }
                catch(Exception ex)
                {
                    // An exception from one MonitorSession ends that pass over the sessions, but
                    // the loop keeps running.
                    _logger.Trace(string.Format("Exception on WatchDogThread: {0}", ex.Message));
                }
                finally
                {
                    Thread.Sleep(1000);
                }
            }
        }
        #endregion Job queue control

        private ISDKProcessor _sdkProcessor = null;
        public ISDKProcessor SDKProcessor { get { return _sdkProcessor; } }

        #region Manager control

        /// <summary>
        /// A null processor throws before the current one is touched. Otherwise the previous
        /// processor is destroyed and the result is whatever Initialize on the new one reports.
        /// </summary>
        private ActionResult SetSDKProcessor(ISDKProcessor processor)
        {
            if (processor == null)
                throw new Exception("You must provide a valid SDK processor");
            if (_sdkProcessor != null)
                _sdkProcessor.Destroy();
            _sdkProcessor = processor;
            return _sdkProcessor.Initialize();
        }

        public ActionResult Startup(ISDKProcessor processor, bool runActionsInSDKThread)
        {
            // The static flag is set before the processor is initialized.
            CameraBase.RunInSdkThread = runActionsInSDKThread;
            return Instance.SetSDKProcessor(processor);
        }
        public void Shutdown()
        {
            Instance.Dispose();
        }

        public void Dispose()
        {
            // The delete requests are queued from the SDK thread while the lock is held. Each
            // queued worker takes its session out of the dictionary once the lock is free, then
            // disposes it and tells the SDK the session ended.
            DALRONEXThreadingHelper.SDKDispatch(delegate()
            {
                lock (_lockAllSessions)
                {
                    foreach (var session in _sessions)
                    {
                        try
                        {
                            DeleteSession(session.Value.Info.Token);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error("Displose session failed: {0}", ex.ToString());
                        }
                    }
                }
            });

            // Ends the watchdog thread.
            _monitorEvent.Set();

            // The reference is kept after Destroy, so SDKProcessor still returns this processor.
            if (_sdkProcessor != null)
                _sdkProcessor.Destroy();
        }
        #endregion Manager control

        #region Video session control

        public ActionResult CreateSession(DVRConfiguration config, out SessionInfo info)
        {
            // info stays null only when no processor is set. Otherwise the caller gets the
            // SessionInfo even when creation fails.
            info = null;
            if (_sdkProcessor == null)
            {
                _logger.Error("SDK Processor is null");
                return ActionResult.Failed;
            }

            SessionInfo sessionInfo = new SessionInfo(config);
            info = sessionInfo;
            // rc starts as Failed. Inside the dispatch it takes the processor's answer, then
            // becomes Error if Initialize returns false, then takes AddSession's result.
            ActionResult rc = ActionResult.Failed;

            DALRONEXThreadingHelper.SDKDispatch(delegate()
            {
                rc = _sdkProcessor.OnSessionCreate(sessionInfo);

                if (rc == ActionResult.Succeeded)
                {
                    VideoSession session = new VideoSession();
                    rc = session.Initialize(sessionInfo) ? ActionResult.Succeeded : ActionResult.Error;
                    if (rc == ActionResult.Succeeded)
                    {
                        rc = AddSession(session);
                        // A started session the dictionary refused is stopped here.
                        if (rc != ActionResult.Succeeded)
                            session.Dispose();
                    }
                    // The SDK is told that a session it accepted was not kept.
                    if (rc != ActionResult.Succeeded)
                        _sdkProcessor.OnSessionEnd(sessionInfo);
                }

            });

            return rc;


        } // CreateSession
        private ActionResult AddSession(VideoSession session)
        {
            ActionResult rc = ActionResult.Failed;
            // A null session gives Failed without logging.
            if (session != null)
            {
                try
                {
                    lock (_lockAllSessions)
                    {
                        // Dictionary.Add throws on a token that is already present, and the catch
                        // turns this into Failed, so two sessions cannot share a token.
                        _sessions.Add(session.Info.Token, session);
                    }
                    rc = ActionResult.Succeeded;
                }
                catch (Exception ex)
                {
                    _logger.Error("CreateSession failed({0}) - {1}", session.Info.DVRServerAddress, ex.ToString());
                    rc = ActionResult.Failed;
                }
            }
            return rc;
        }
        /// <summary>
        /// The lookup takes _lockAllSessions, as the writers do. A null token gives null instead
        /// of the exception that TryGetValue would throw.
        /// </summary>
        private VideoSession GetSession(string sessionToken)
        {
            VideoSession session = null;
            if(sessionToken!=null)
            lock (_lockAllSessions)
            if(_sessions.TryGetValue(sessionToken, out session))
            {
                // Sessions being torn down are hidden, so each call that looks up a session treats
                // them as absent.
                if(session.IsDeleting || session.IsReadyToDelete)
                {
                    session = null;
                }
            }
            return session;
        }

        public void DeleteSession(string sessionToken)
        {
            _logger.Trace("DeleteSession - {0}", sessionToken);
            
            // Returns at once. The removal, Dispose and OnSessionEnd happen on a pool thread, so
            // the caller cannot tell when the session is gone.
            ThreadPool.QueueUserWorkItem(delegate(object obj)
            {
                VideoSession session = null;
                
                if (sessionToken == null)
                    return;

                // Because removal happens under the lock, two deletes of the same token leave one
                // winner, and the other finds nothing and returns. Null and unknown tokens are
                // ignored.
                lock (_lockAllSessions)
                {
                    if (!_sessions.ContainsKey(sessionToken))
                        return;
                    session = _sessions[sessionToken];
                    _sessions.Remove(sessionToken);
                }

                // A session that is already deleting is taken out of the dictionary, but this
                // worker does not dispose or report it.
                if (session.IsDeleting)
                    return;

                // Dispose runs outside the lock, so a slow teardown does not hold up the watchdog
                // or lookups.
                session.Dispose();
                if (_sdkProcessor != null)
                    DALRONEXThreadingHelper.SDKDispatch(delegate()
                    {
                        // OnSessionEnd is dispatched to the SDK, the same way OnSessionCreate was
                        // called.
                        this._sdkProcessor.OnSessionEnd(session.Info);
                    }
                );
            }
            );
        }

        public string GetLastError(string sessionToken)
        {
            try
            {
                VideoSession session = GetSession(sessionToken);
                string lastError = null;
                if (session != null)
                {
                    // Read-and-clear: a second call returns null until the session records a new
                    // error. Any exception also gives null.
                    lastError = session.Info.LastError;
                    session.Info.LastError = null;
                    _logger.Trace("GetLastError({0}) - {1}", sessionToken, lastError);
                }
                return lastError;
            }
            catch { return null; }

        }

        public void CCVMSTileShutdown(string sessionToken)
        {
            _logger.Trace("CCVMSTileShutdown: " + sessionToken);

            // ShutdownSession itself queues DeleteSession, so the work passes through two pool
            // items. If the pool refuses this item, the error is logged and nothing else happens.
            if (!ThreadPool.QueueUserWorkItem((obj) =>
            {
                try
                {
                    VideoSessionManager.Instance.ShutdownSession(sessionToken);
                }
                catch (Exception ex)
                {
                    _logger.Error("Failed to cleanup session: " + sessionToken);
                    _logger.Error(ex);
                }
            }))
            {
                _logger.Error("CCVMSTileShutdown - Failed to cleanup session {0}", sessionToken);
                return;
            }
            // Logged once the work is queued, not when the session is actually gone.
            _logger.Info("\tCCVMSTileShutdown: " + sessionToken);
        }

        public void ShutdownSession(string sessionToken)
        {
            _logger.Trace("ShutdownSession: " + sessionToken);
            DeleteSession(sessionToken);
        }

        public bool IsPTZ(string sessionToken)
        {
            VideoSession session = GetSession(sessionToken);
            // A missing or deleting session counts as not PTZ.
            return session != null && session.Camera.IsPTZSupported;
        }

        public bool PtzEnabled(string sessionToken)
        {
            VideoSession session = GetSession(sessionToken);
            return session != null && session.IsPtzEnabled();
        }

        public int GetLivehWnd(string sessionToken)
        {
            // 0 stands for no window and is returned for a missing or deleting session.
            int hwnd = 0;
            VideoSession session = GetSession(sessionToken);
            
            if (session != null)
            {
                hwnd = session.Camera.GetLiveVideoWindow();
            }

            _logger.Trace("GetLivehWnd - hwnd={0}, {1}", hwnd, sessionToken);
            return hwnd ;
        }

        public int GetStoredhWnd(string sessionToken)
        {
            int hwnd = 0;
            VideoSession session = GetSession(sessionToken);

            if (session != null)
            {
                hwnd = session.Camera.GetStoredVideoWindow();
            }
            return hwnd;
        }

        public bool IsVideoLost(string sessionToken)
        {
            VideoSession session = GetSession(sessionToken);
            if (session != null)
            {
                // Each poll also stamps the session's heartbeat time in UTC.
                session.Info.LastHeartbeatTimeUTC = DateTime.UtcNow;

                return session.IsVideoLost();
            }
            // A missing or deleting session is reported as lost video.
            return true;
        }

        /// <summary>
        /// Like LoginDVRServer below, this uses _sdkProcessor without a null check, so Startup must
        /// have run first.
        /// </summary>
        public ActionResult IsFeatureSupported(SupportedFeature feature, out bool isSupported)
        {
            return _sdkProcessor.IsFeatureSupported(feature, out isSupported);
        }

        public ActionResult LoginDVRServer(string ipAddress, string username, string password)
        {
            return _sdkProcessor.LoginDVRServer(ipAddress, username, password);
        }

        #endregion Video session control

        #region Video session control - video playback etc.

        /// <summary>
        /// The playback calls below share a pattern: Failed for a missing or deleting session or
        /// for a false result from it, and Succeeded otherwise.
        /// </summary>
        public ActionResult PlayLive(string sessionToken)
        {
            VideoSession session = GetSession(sessionToken);
            if (session == null) return ActionResult.Failed;
            if (!session.StartLive()) return ActionResult.Failed;

            return ActionResult.Succeeded;
        }

        public ActionResult PlayStored(string sessionToken, DateTime timeUTC)
        {
            VideoSession session = GetSession(sessionToken);
            if (session == null) return ActionResult.Failed;
            if (!session.StartStored(timeUTC)) return ActionResult.Failed;
            return ActionResult.Succeeded;
        }

        public ActionResult SetPlaySpeed(string sessionToken, VmsPlaySpeed speed)
        {
            VideoSession session = GetSession(sessionToken);
            if (session == null) return ActionResult.Failed;
            if (!session.SetPlaySpeed(speed)) return ActionResult.Failed;
            return ActionResult.Succeeded;
        }

        public ActionResult TakeSnapshot(string sessionToken)
        {
            VideoSession session = GetSession(sessionToken);
            if (session == null) return ActionResult.Failed;
            if (!session.TakeSnapshot()) return ActionResult.Failed;
            return ActionResult.Succeeded;
        }

        public ActionResult PerformMouseWheelZoom(string sessionToken, int clicks)
        {
            VideoSession session = GetSession(sessionToken);
            if (session == null) return ActionResult.Failed;
            // The direction is 100 or -100 by the sign of clicks, and the count is whole notches
            // truncated toward zero. Example: 240 gives 100 and 2, -120 gives -100 and -1, 60
            // gives 100 and 0, and 0 gives -100 and 0.
            bool isSuccess = session.PerformMouseWheelZoom(clicks > 0 ? 100 : -100, clicks / MOUSE_DELTA );
            if (!isSuccess)
                _logger.Info("PerformMouseWheelZoom false");
            if(!isSuccess)
                return ActionResult.Failed;
            return ActionResult.Succeeded;
        }

        public ActionResult StepForward(string sessionToken)
        {
            VideoSession session = GetSession(sessionToken);
            if (session == null) return ActionResult.Failed;
            if (!session.StepForward()) return ActionResult.Failed;
            return ActionResult.Succeeded;
        }

        public ActionResult StepBackward(string sessionToken)
        {
            VideoSession session = GetSession(sessionToken);
            if (session == null) return ActionResult.Failed;
            // The session's outcome is not checked, so any session that is found gives Succeeded.
            session.StepBackward();
            return ActionResult.Succeeded;
        }

        public ActionResult GetPTZPresets(string sessionToken, out string[] presetNames)
        {
            // presetNames is an empty array, not null, when the session is missing.
            presetNames = new string[0];
            VideoSession session = GetSession(sessionToken);
            if (session == null) return ActionResult.Failed;
            if (!session.GetPTZPresets(out presetNames)) return ActionResult.Failed;
            return ActionResult.Succeeded;
        }

        public ActionResult GotoPreset(string sessionToken, string presetName)
        {
            try
            {
                VideoSession session = GetSession(sessionToken);
                if (session == null) return ActionResult.Failed;
                // An exception from the preset call becomes Failed, and any other outcome is
                // Succeeded.
                session.GotoPreset(presetName);
                return ActionResult.Succeeded;
            }
            catch
            {
                // may throw exception
                return ActionResult.Failed;
            }
        }

        public ActionResult ChangePanTiltZoomSpeed(string sessionToken, int panSpeed, int tiltSpeed, int zoomSpeed)
        {
            VideoSession session = GetSession(sessionToken);
            if (session == null) return ActionResult.Failed;
            // Speeds are passed on unchanged, with 0 as the fourth argument.
            if (!session.PanTiltZoom(panSpeed, tiltSpeed, zoomSpeed, 0)) return ActionResult.Failed;
            return ActionResult.Succeeded;
        }

        public ActionResult CustomAction(string sessionToken, string action, object[] args)
        {
            VideoSession session = GetSession(sessionToken);
            if (session == null) return ActionResult.Failed;
            if (!session.CustomAction(action,args)) return ActionResult.Failed;
            return ActionResult.Succeeded;
        }

        public DateTime GetVideoTimestampUTC(string sessionToken)
        {
            VideoSession session = GetSession(sessionToken);
            // MinValue means no session was found.
            if (session == null) return DateTime.MinValue;
            return session.GetVideoTimestampUTC();
        }

        public ActionResult AdjustPTZPreset(string sessionToken, AdjustPTZAction action, string presetName, out string presetData)
        {
            // presetData is an empty string, not null, when the session is missing.
            presetData = "";
            VideoSession session = GetSession(sessionToken);
            if (session == null) return ActionResult.Failed;
            if (!session.AdjustPTZPreset(action, presetName, out presetData)) return ActionResult.Failed;
            return ActionResult.Succeeded;
        }

        public ActionResult UpdateDVRConfiguration(string sessionToken, string newConfig)
        {
            VideoSession session = GetSession(sessionToken);
            if (session == null) return ActionResult.Failed;
            // Like UpdateCameraConfiguration, this reports Succeeded for any session that is
            // found, with no result taken from the session.
            session.UpdateDVRConfiguration(newConfig);
            return ActionResult.Succeeded;
        }

        public ActionResult UpdateCameraConfiguration(string sessionToken, string newConfig)
        {
            VideoSession session = GetSession(sessionToken);
            if (session == null) return ActionResult.Failed;
            session.UpdateCameraConfiguration(newConfig);
            return ActionResult.Succeeded;
        }

        #endregion Video session control
    }
}

/*
 * Binds a camera session to a device on a Vx DVR and carries out live and stored playback, PTZ,
 * presets and snapshots for the CameraBase host. The constructor resolves the device by name or
 * through a video data source's host device, and throws if neither matches. Play requests swap a
 * live and a stored player from VideoPlayerFactory, each disposing the other and hosting its pane
 * in _videoPanel. The fields _protocol, _playSpeed and startTime carry choices between calls, so a
 * stream change rebuilds the active player. Snapshots fetch the active player's image URL over
 * HTTP and save it to the temp folder.
 */
using Zalmelin.Security.CCVMS.Core;
using Zalmelin.Security.CCVMS.ThirdParty;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using VxSdkNet;
using System.Net;
using System.Net.Http;

namespace CCVMSVxSDKIntegration
{
    /// <summary>
    /// Represents a camera with ability to view live and stored.
    /// Through CCVMS Video platform, users can play video through Live and Stored mode using VxCamera.
    /// With 3rd party DVR, has the support to play both live and stored video seperately or seamlessly.
    /// </summary>
    public class VxCamera : CameraBase
    {
        /// <summary>
        /// Both readonly fields are fixed in the constructor; _dvrCamera is the resolved device
        /// that every player, PTZ lookup and snapshot goes through.
        /// </summary>
        protected readonly VXSystem _dvrSystem;
        protected readonly Device _dvrCamera;
        /// <summary>
        /// After DoPlayLive or DoPlayStored at most one of the two players is non-null, since each
        /// disposes the other before building its own.
        /// </summary>
        protected ILivePlayer _livePlayer;
        protected IStoredPlayer _storedPlayer;
        protected PtzController _ptzController;
        protected bool _hasPTZSupport;
        /// <summary>
        /// Speed in Vx units from ToVxSpeed; a new live or stored player starts at this rate, and 0
        /// pauses the stored player.
        /// </summary>
        protected int _playSpeed;
        /// <summary>
        /// Kept so a stream-type change can restart stored playback from the last requested start
        /// time rather than from the current frame.
        /// </summary>
        protected DateTime startTime; //Start time of the video playback
        /// <summary>
        /// Defaults to RtspRtp (enum value 0) until the streaming form picks another; read whenever
        /// a player is built and by the PTZ check.
        /// </summary>
        protected StreamProtocol _protocol;

        public VxCamera(SessionInfo sessionInfo, VXSystem dvrSystem) : base(sessionInfo)
        {
            _dvrSystem = dvrSystem;
            _playSpeed = Extensions.ToVxSpeed(VmsPlaySpeed.Forward);
            
            var vxDevices = _dvrSystem.Devices;

            // Any exception while searching devices is swallowed so that the data-source fallback
            // below still runs.
            try
            {
                _dvrCamera = vxDevices.FirstOrDefault(x => x.Name == sessionInfo.CameraId);
            }
            catch { }


            // Fallback when no device name matches: take the host device of a video data source
            // that has that name.
            if (_dvrCamera == null)
            {
                List<DataSource> voutputs = null;
                try
                {
                    System.Diagnostics.Trace.WriteLine("Failed to get device from GetDevices call, trying to GetDataSource");
                    voutputs = _dvrSystem.DataSources;
                    DataSource vxDataSource = 
                        voutputs.FirstOrDefault(x => x.Name == sessionInfo.CameraId && x.Type == DataSource.Types.Video);
                    if (vxDataSource != null)
                        _dvrCamera = vxDataSource.HostDevice;
                    
                }
                catch
                {
                    // Available sources can only be listed if DataSources was read before the
                    // failure; otherwise voutputs stays null and only the messages are written.
                    System.Diagnostics.Trace.WriteLine("Specified datasource was not found in DVR datasources.");
                    System.Diagnostics.Trace.WriteLine("Camera " + sessionInfo.CameraId + " not found.");
                    System.Diagnostics.Trace.WriteLine("Available datasources:");
                    if (voutputs != null)
                    {
                        foreach (var src in voutputs)
                        {
                            if (src.Type == DataSource.Types.Video)
                            {
                                System.Diagnostics.Trace.WriteLine(src.Name);
                            }
                        }
                    }
                }
            }

            // Still unresolved: LastError carries the reason, and the throw aborts construction;
            // VxSDKProcessor.CreateCamera catches it and returns null.
            if (_dvrCamera == null)
            {
                sessionInfo.LastError = "Specified camera was not found in DVR system.";
                System.Diagnostics.Trace.WriteLine("Camera " + sessionInfo.CameraId + " not found.");
                System.Diagnostics.Trace.WriteLine("Available cameras:");
                foreach (var dev in vxDevices)
                {
                    if (dev.Type == Device.Types.Camera)
                    {
                        System.Diagnostics.Trace.WriteLine(dev.Name);
                    }
                }
                throw new Exception(sessionInfo.LastError);
            }

            SessionInfo.ReconnectWhenTimeout = true; //Reconnect if the connection is lost and you want to resume play the video.
            this.CaptureMouseMove = true;

            // Evaluated once here, while _protocol still holds RtspRtp; a later stream-type change
            // does not run it again.
            _hasPTZSupport = CheckForPTZSupport();
        }

        public VXSystem GetVXSystem()
        {
            return _dvrSystem;
        }

        public Device GetCamera()
        {
            return _dvrCamera;
        }

        /// <summary>
        /// PTZ counts as supported when a video data source has an interface of the current
        /// protocol (RTSP, or MJPEG otherwise) and that source exposes a PTZController, which is
        /// kept in _ptzController.
        /// </summary>
        private bool CheckForPTZSupport()
        {
            // Find a datasource that has a PTZ channel configured...
            var dataSources = _dvrCamera.DataSources;
            if (dataSources == null || dataSources.Count == 0)
            {
                return false;
            }

            DataSource ptzDS = null;
            try
            {
                if(_protocol == StreamProtocol.RtspRtp)
                {
                    // First throws when no source matches; the empty catch turns that into a null
                    // ptzDS and a false result.
                    ptzDS = dataSources.First(ds => ds.DataInterfaces.FirstOrDefault(iFace => (iFace.Protocol == DataInterface.StreamProtocols.Rtsp)
                        && (ds.Type == DataSource.Types.Video)) != null);

                }
                else
                {
                    ptzDS = dataSources.First(ds => ds.DataInterfaces.FirstOrDefault(iFace => (iFace.Protocol == DataInterface.StreamProtocols.MJpegAsdps)
                        && (ds.Type == DataSource.Types.Video)) != null);

                }
            }
            catch { }
            if (ptzDS == null)
            {
                return false;
            }

            _ptzController = ptzDS.PTZController;
            return _ptzController != null;
        }

        /// <summary>
        /// Checks whether PTZ is supported for the camera
        /// </summary>
        public override bool IsPTZSupported { get { return _hasPTZSupport; } }

        /// <summary>
        /// Tears down both players before creating a fresh live one, so every call restarts the
        /// stream with the current _protocol and _playSpeed.
        /// </summary>
        protected override bool DoPlayLive()
        {
            if (_storedPlayer != null)
            {
                // Clearing the panel first detaches the old pane before its player is disposed.
                _videoPanel.Controls.Clear();
                _storedPlayer.Dispose();
                _storedPlayer = null;
            }

            if (_livePlayer != null)
            {
                _videoPanel.Controls.Clear();
                _livePlayer.Stop();
                _livePlayer.Dispose();
                _livePlayer = null;
            }

            // The factory result is checked for null; in that case LastError explains the false
            // result.
            _livePlayer = VideoPlayerFactory.CreateLiveVideoControl(_dvrCamera, _protocol);

            if (_livePlayer == null)
            {
                SessionInfo.LastError = "Failed to initialize live player.";
                return false;
            }

            _livePlayer.Play(_playSpeed);
            _livePlayer.VideoPane.Dock = DockStyle.Fill;
            _videoPanel.Controls.Add(_livePlayer.VideoPane);

            // Mouse events on the pane are routed to the base class handlers.
            _livePlayer.VideoPane.MouseDown += OnMouseDown;
            _livePlayer.VideoPane.MouseUp += OnMouseUp;
            _livePlayer.VideoPane.MouseMove += OnMouseMove;

            return true;
        }

        /// <summary>
        /// Handles the three actions named in Constants and returns true for each, whatever the
        /// outcome; any other action goes to the base class.
        /// </summary>
        protected override bool DoCustomAction(string action, object[] args)
        {
            string[] resultstr;
            switch (action)
            {
                case Constants.PATTERNS_ACTION:
                    // With N patterns the array holds N names; with none it is replaced by a
                    // one-item "No Pattern" array and the loop does nothing.
                    if (_hasPTZSupport)
                    {
                        var list = _ptzController.Patterns;
                        resultstr = new string[list.Count];
                        if (list.Count == 0)
                        {
                            resultstr = new string[] { "No Pattern" };
                        }
                        var i = 0;
                        foreach (var pattern in list)
                        {
                            resultstr[i] = pattern.Name;
                            i++;
                        }
                    }
                    else
                    {
                        // Without PTZ the break leaves before the form is shown, and the action
                        // still returns true.
                        resultstr = new string[] { "" };
                        break;
                    }

                    PatternForm patternForm = new PatternForm();
                    patternForm.updateListBox(resultstr);
                    patternForm.SetPTZController(_ptzController);
                    patternForm.Show();
                    break;
                case Constants.EXPORT_ACTION:
                    {
                        ExportManagerForm exportForm = new ExportManagerForm();
                        exportForm.SetVxCamera(this);
                        exportForm.Show();
                        break;
                    }
                case Constants.STREAMING_ACTION:
                    {
                        // The form starts from the current protocol; its ChangeNum event feeds the
                        // user's choice to dlg_ChangeNum.
                        StreamSelectForm streamForm = new StreamSelectForm(_protocol);
                        streamForm.ChangeNum += dlg_ChangeNum;
                        streamForm.Show();
                        break;
                    }
                default:
                    return base.DoCustomAction(action, args);
            }
            return true;
        }

        /// <summary>
        /// Applies a stream-type choice only when it differs from the current one, and rebuilds the
        /// active player so the new protocol takes effect.
        /// </summary>
        private void dlg_ChangeNum(StreamProtocol selectedStream)
        {
            if(_protocol != selectedStream)
            {
                _protocol = selectedStream;
                if (_livePlayer != null )
                {
                    // DoPlayLive disposes and recreates the live player with the new _protocol.
                    DoPlayLive();
                }
                else
                {
                    // The stored player is made anew, as only a new one takes the protocol.
                    if (_storedPlayer != null)
                    {
                        _videoPanel.Controls.Clear();
                        _storedPlayer.Dispose();
                        _storedPlayer = null;
                    }
                    // startTime is the last start passed to DoPlayStored, or DateTime.MinValue if
                    // none was, so playback restarts from there.
                    DoPlayStored(startTime);
                }
            }

        }

        /// <summary>
        /// An existing stored player is reused by seeking it; a player is built anew, with the
        /// start time and current _protocol, only when none exists.
        /// </summary>
        protected override bool DoPlayStored(DateTime startTimeUtc)
        {
            startTime = startTimeUtc;
            if (_livePlayer != null)
            {
                // Switching from live drops the live player so that only the stored pane stays in
                // the panel.
                _videoPanel.Controls.Clear();
                _livePlayer.Dispose();
                _livePlayer = null;
            }

            if (_storedPlayer == null)
            {
                _storedPlayer = VideoPlayerFactory.CreateStoredVideoControl(_dvrCamera, startTimeUtc, _protocol);
                if (_storedPlayer == null)
                {
                    SessionInfo.LastError = "Failed to initialize stored player.";
                    return false;
                }

                _storedPlayer.Seek(startTimeUtc, _playSpeed);
                _storedPlayer.VideoPane.Dock = DockStyle.Fill;
                _videoPanel.Controls.Add(_storedPlayer.VideoPane);

                // Register for mouse events
                _storedPlayer.VideoPane.MouseDown += OnMouseDown;
                _storedPlayer.VideoPane.MouseUp += OnMouseUp;
                _storedPlayer.VideoPane.MouseMove += OnMouseMove;
            }
            else
            {
                // Mouse handlers are attached only when the player is created, so reusing it adds
                // no duplicate handlers.
                _storedPlayer.Seek(startTimeUtc, _playSpeed);
            }

            return true;
        }

        /// <summary>
        /// Stores the speed for later players and applies it at once only to a stored player; a
        /// running live player keeps its speed until DoPlayLive rebuilds it.
        /// </summary>
        protected override bool DoSetPlaySpeed(VmsPlaySpeed speed)
        {
            _playSpeed = speed.ToVxSpeed();

            //When stored player not created, just set the speed.
            if (_storedPlayer == null)
            {
                return true;
            }

            // Speed 0 maps to Pause; any other value resumes playback at that rate through Play.
            if (_playSpeed == 0)
            {
                //Set speed to 0, pause video
                _storedPlayer.Pause();
            }
            else
            {
                _storedPlayer.Play(_playSpeed);
            }
            return true;
        }

        /// <summary>
        /// Continuous move: pan passes through, tilt is negated and zoom keeps only its sign.
        /// Example: Pan 10, Tilt 5, Zoom -3 gives ContinuousMove(10, -5, Zoom_Out); Zoom 0 gives
        /// Zoom_Stop.
        /// </summary>
        protected override bool DoPanTiltZoom(PTZSpeed speed)
        {
            if (!_hasPTZSupport)
            {
                return false;
            }
            int actualPan = 0;
            int actualTilt = 0;
            PtzController.ZoomDirections actualZoom = PtzController.ZoomDirections.Zoom_Stop;

            //Vx expects positive tilt to be up
            //if CC is -ve to go down we need to invert it
            actualPan = speed.Pan;
            actualTilt = speed.Tilt * -1;

            if (speed.Zoom < 0)
            {
                actualZoom = PtzController.ZoomDirections.Zoom_Out;
            }
            else if (speed.Zoom > 0)
            {
                actualZoom = PtzController.ZoomDirections.Zoom_In;
            }

            _ptzController.ContinuousMove(actualPan, actualTilt, actualZoom);
            return true;
        }
        
        /// <summary>
        /// Without a stored player the result is DateTime.MinValue. ToUniversalTime returns a
        /// Utc-kind value unchanged and treats a Local or Unspecified value as local time, so the
        /// kind of the player's TimeStamp decides whether it is shifted.
        /// </summary>
        public override DateTime StoredVideoTimestampUTC()
        {
            var dt = DateTime.MinValue;
            if (_storedPlayer != null)
            {
                dt = _storedPlayer.TimeStamp;
            }
            dt = dt.ToUniversalTime();
            return dt;
        }

        /// <summary>
        /// Always reports the video as present.
        /// </summary>
        public override bool IsVideoLost()
        {
            return false;
        }

        /// <summary>
        /// Always returns true; names are returned only when PTZ is supported and at least one
        /// preset exists, otherwise the result is a one-item array holding an empty string.
        /// </summary>
        protected override bool DoGetPresets(out string[] presets)
        {
            if(_hasPTZSupport)
            {
                var allPresets = _ptzController.Presets;
                presets = new string[allPresets.Count];
                if (allPresets.Count > 0)
                {
                    int i = 0;

                    foreach (var one in allPresets)
                    {
                        presets[i] = one.Name;
                        ++i;
                    }
                    return true;
                }
            }

            presets = new string[] { "" };
            return true;
        }

        protected override bool DoGotoPreset(string presetNameInCamera)
        {
            if(_hasPTZSupport)
            {
                var allPresets = _ptzController.Presets;
                foreach (var one in allPresets)
                {
                    // Exact, case-sensitive ordinal match; when names are duplicated, the first in
                    // the controller's list wins.
                    if (one.Name.Equals(presetNameInCamera))
                    {
                        _ptzController.TriggerPreset(one);
                        return true;
                    }
                }
            }
        
            // False when PTZ is unsupported or no preset matches the name.
            return false;
        }

        /// <summary>
        /// Frame stepping does nothing here and reports success.
        /// </summary>
        protected override bool DoStepBackward()
        {
            return true;
        }

        protected override bool DoStepForward()
        {
            return true;
        }

        /// <summary>
        /// This method is called when _sdkProcessor.DestroyCamera()
        /// was called from within Destructor
        /// </summary>
        protected override bool OnCameraDestroy()
        {
            // Releases whichever player exists, stopping the live one before disposal, and then
            // lets the base class clean up.
            if (_storedPlayer != null)
            {
                _videoPanel.Controls.Clear();
                _storedPlayer.Dispose();
                _storedPlayer = null;
            }

            if (_livePlayer != null)
            {
                _videoPanel.Controls.Clear();
                _livePlayer.Stop();
                _livePlayer.Dispose();
                _livePlayer = null;
            }

            return base.OnCameraDestroy();
        }

        /// <summary>
        /// Picks the live or stored capture from the session's play mode; a mode that is neither
        /// takes no snapshot and still returns true.
        /// </summary>
        protected override bool DoSnapshot()
        {
            try
            {
                // Exceptions inside the async capture methods, even those before their first
                // await, are stored in the task rather than thrown here.
                System.Threading.Tasks.Task<bool> snapshot = null;
                if (SessionInfo.PlayMode == VideoPlayMode.Live)
                {
                    Trace.WriteLine("CCVMSVxSDK: VxCamera DoSnapShot Live");
                    snapshot = SaveSnapshotLive();
                }
                else if (SessionInfo.PlayMode == VideoPlayMode.Stored)
                {
                    Trace.WriteLine("CCVMSVxSDK: VxCamera DoSnapShot stored");
                    snapshot = SaveSnapshotRecorded();
                }
                else
                {
                    Trace.WriteLine("CCVMSVxSDK: VxCamera DoSnapShot unsupported PlayMode");
                }
                // The snapshot's awaits resume on this thread, so its messages are run until it is
                // done; its failure or exception is this action's.
                while (snapshot != null && !snapshot.Wait(10))
                {
                    Application.DoEvents();
                }
                // False when the capture reports failure; a thrown exception surfaces from Wait or
                // Result wrapped in an AggregateException.
                return snapshot == null || snapshot.Result;
            }
            catch (Exception e)
            {
                // For an AggregateException the Message is generic; the InnerException line holds
                // the actual cause.
                Trace.WriteLine("CCVMSVxSDK: VxCamera DoSnapShot exception: " + e.Message);
                Trace.WriteLine(e.InnerException);
                Trace.WriteLine(e.StackTrace);
            }
            return false;
        }
         

        /// <summary>
        /// Get live snapshot
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SaveSnapshotLive()
        {
            var snapShotUri = _livePlayer.GetSnapshotUrl(DateTime.MinValue);

            if (string.IsNullOrEmpty(snapShotUri))
            {
                Trace.WriteLine("VxCamera.SaveSnapShot failed, snapShotUri is empty");
                return false;
            }

            // new Uri throws for a relative or malformed string; inside this async method that
            // faults the task, and DoSnapshot returns false.
            var uri = new Uri(snapShotUri);
            var response = await SendRequest(uri, SessionInfo.Username, SessionInfo.Password);
  
            // Any status other than 200 OK, including other 2xx codes, counts as failure.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                Trace.WriteLine(string.Format("Unable to take snapshot, server returned {0}.", response.StatusCode));
                return false;
            }
            
           
            string filePath = System.IO.Path.GetTempPath();
            // Local time in sortable format with the colons removed gives names like
            // Live-yyyy-MM-ddTHHmmss.jpg; two snapshots in the same second share a name, and
            // FileMode.Create overwrites the earlier one.
            var currentTime = System.DateTime.Now.ToString("s");
            var data = await response.Content.ReadAsByteArrayAsync();
            string snapShotPath = filePath + "Live-" + currentTime.Replace(":", "") + ".jpg";
            Trace.WriteLine("VxCamera.GetLiveImage, writing snapShot to " + snapShotPath);
            using (var binWriter = new System.IO.BinaryWriter(new System.IO.FileStream(snapShotPath, System.IO.FileMode.Create, System.IO.FileAccess.Write)))
            {
                binWriter.Write(data);
                binWriter.Close();
            }
            ShowSnapshotDialog(snapShotPath);
            return true;
        }


        private async System.Threading.Tasks.Task<bool> SaveSnapshotRecorded()
        {
            // Asks for the image at the stored player's current frame time.
            var snapShotUri = _storedPlayer.GetSnapshotUrl(_storedPlayer.TimeStamp);

            if (string.IsNullOrEmpty(snapShotUri))
            {
                Trace.WriteLine("VxCamera.SaveSnapShot failed, snapShotUri is empty");
                return false;
            }
            List<ImageByteArray> listBytes = new List<ImageByteArray>();

            var uri = new Uri(snapShotUri);
            var response = await SendRequest(uri, SessionInfo.Username, SessionInfo.Password);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                Trace.WriteLine(string.Format("Unable to take snapshot, server returned {0}.", response.StatusCode));
                return false;
            }

           // The body is read as multipart, and each part becomes an ImageByteArray built from its
           // bytes and headers, so one request may yield several images.
           var multipart = await response.Content.ReadAsMultipartAsync();
            foreach (var content in multipart.Contents)
            {
                var data = await content.ReadAsByteArrayAsync();
                if(data != null)
                {
                    var byteArray = new ImageByteArray(data, content.Headers);
                    listBytes.Add(byteArray);
                }
            }

            string filePath = System.IO.Path.GetTempPath();
            // Each image gets its own file, named from its ImageTime, and its own dialog; parts
            // with the same ImageTime overwrite one another, and an empty multipart still returns
            // true.
            foreach (var image in listBytes)
            {
                string snapShotPath = filePath + "Recorded-" + image.ImageTime.ToString("s").Replace(":", "") + ".jpg";
                // Checked for each image; a missing temp folder stops the loop and returns false
                // after any earlier images were already saved.
                if (!System.IO.Directory.Exists(filePath))
                {
                    Trace.WriteLine("Unable to take snapshot, path no longer exists " + filePath + ".");
                    return false;
                }

                using (var binWriter = new System.IO.BinaryWriter(new System.IO.FileStream(snapShotPath, System.IO.FileMode.Create, System.IO.FileAccess.Write)))
                {
                    binWriter.Write(image.Bytes);
                    binWriter.Close();
                }
                ShowSnapshotDialog(snapShotPath);
            }
            return true;
        }


        private void ShowSnapshotDialog(string filename)
        {
            var img = System.Drawing.Image.FromFile(filename);
            if (img != null)
            {
                //Copy to clipboard; the copy keeps no hold on the file, so the image is released
                System.Windows.Forms.Clipboard.SetImage(new System.Drawing.Bitmap(img));
                img.Dispose();
                // Shown once per saved file; answering Yes opens that file.
                System.Windows.Forms.DialogResult dr = MessageBox.Show(string.Format("Snapshot saved at: {0} and copied in clipboard.\n\n View snapshot?", filename),
                            "View Snapshot", MessageBoxButtons.YesNo);
                if (dr == System.Windows.Forms.DialogResult.Yes)
                {
                    System.Diagnostics.Process.Start(filename);
                }
            }
            else
            {
                Trace.WriteLine("VxCamera.GetLiveImage, snapShot image from file is null");
            }
        }

        /// <summary>
        /// A new HttpClient is created and disposed for each call; the user name and password
        /// travel Base64-encoded in two custom headers, not as standard HTTP authentication.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> SendRequest(Uri uri, string username, string password)
        {
            System.Net.Http.HttpResponseMessage response = null;
            using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
            {
                var headerRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
                headerRequestMessage.Headers.Add("X-Serenity-User", EncodeToBase64(username));
                headerRequestMessage.Headers.Add("X-Serenity-Password", EncodeToBase64(password));

                // ServicePointManager.SecurityProtocol is process-wide, so this limits every later
                // connection in the process to TLS 1.2 only and replaces any combined setting such
                // as Tls11 | Tls12.
                if (ServicePointManager.SecurityProtocol != SecurityProtocolType.Tls12)
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // By default SendAsync buffers the whole body before it completes, so the caller
                // can still read Content after the client is disposed.
                response = await client.SendAsync(headerRequestMessage);
            }
            return response;
        }

        /// <summary>
        /// ASCII turns each non-ASCII character into '?' before encoding. Example: "ab" gives bytes
        /// 0x61 0x62 and then "YWI=". A null string throws ArgumentNullException.
        /// </summary>
        private string EncodeToBase64(string toEncode)
        {
            byte[] toEncodeAsBytes = System.Text.Encoding.ASCII.GetBytes(toEncode);
            return System.Convert.ToBase64String(toEncodeAsBytes);
        }
    }
}

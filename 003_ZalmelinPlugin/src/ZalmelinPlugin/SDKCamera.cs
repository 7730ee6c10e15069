/*
 * Runs one camera session against an NVR's HTTP API on port 33104 and its RTSP streams. The
 * constructor starts three timers. A 1-second lookup fetches the camera list until this session's
 * camera is found. A 1-second heartbeat marks video lost when frames stop arriving. A 60-second
 * license check gates live play, stored play and speed changes. Starting a stream replaces the
 * Streamer and starts a 25 ms timer that paints the latest frame into the video panel, scaled to
 * fit. The static mutex guards the last frame and the streamer swap, and d_sync_point allows one
 * paint tick at a time and lets restarts and destroy wait for it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Net;

using Zalmelin.Security.CCVMS.Core;
using Zalmelin.Security.CCVMS.ThirdParty;
using Newtonsoft.Json;
using System.Timers;
using NS_CLI;
using Timer = System.Timers.Timer;

namespace ZalmelinPlugin
{
    class SDKCamera : CameraBase
    {
        /// <summary>
        /// Static, so every SDKCamera instance shares this one lock.
        /// </summary>
        private static object mutex = new object();
        private Timer d_video_output_timer = null;
        private Timer d_camera_info_timer = null;
        private Timer d_heartbeat_timer = null;
        private Timer d_license_timer = null;
        private Streamer d_streamer = null;
        /// <summary>
        /// The frame painted most recently. It supplies snapshots and the stored-video timestamp,
        /// and its image is disposed when a newer frame replaces it.
        /// </summary>
        private Frame d_last_frame = null;
        private Camera d_camera = null;
        /// <summary>
        /// Feed and track hold the path parts placed after the server address in rtsp URLs; null
        /// means none has been chosen yet.
        /// </summary>
        private string d_feed = null;
        private string d_review_track = null;
        private DateTime d_pause_time;
        private bool d_is_paused = false;
        private bool d_is_connected = false;
        private bool d_is_licensed = false;
        /// <summary>
        /// Drops by one each heartbeat second. A painted frame resets it to 10 and a stream start
        /// resets it to 15.
        /// </summary>
        private int d_heartbeat_count = 0;
        /// <summary>
        /// Start time of stored playback, reported as the timestamp until a frame arrives.
        /// </summary>
        DateTime d_requested_time;
        /// <summary>
        /// 0 means idle, 1 means a paint tick or a stream restart holds it, and -1 means destroyed,
        /// which makes later paint ticks return at once.
        /// </summary>
        private int d_sync_point = 0;

        public SDKCamera(SessionInfo sessionInfo) : base(sessionInfo)
        {
            d_is_connected = true;
            // The countdown starts from construction, so with no frames the camera reports video
            // lost after about 16 seconds.
            d_heartbeat_count = 15;

            // Queries are done every second until the camera is found
            d_camera_info_timer = new Timer(1000);
            d_camera_info_timer.Elapsed += GetCameraInfoTimeout;
            d_camera_info_timer.Enabled = true;

            _videoPanel.MouseDown += OnMouseDown;
            _videoPanel.MouseUp += OnMouseUp;
            _videoPanel.MouseMove += OnMouseMove;

            d_heartbeat_timer = new Timer(1000);
            d_heartbeat_timer.Elapsed += HeartbeatTimeout;
            d_heartbeat_timer.Enabled = true;

            NS_CLI.Utils.SetLogger();

            d_license_timer = new Timer(60000);
            d_license_timer.Elapsed += GetLicenseTimeout;
            d_license_timer.Enabled = true;
            // Queried once now so the license state is known before the first 60-second tick.
            QueryLicense();
        }

        /// <summary>
        /// PTZ counts as supported only after the camera is found and its basic_access is the
        /// string "1".
        /// </summary>
        public override bool IsPTZSupported => d_camera != null && d_camera.ptz != null && d_camera.ptz.basic_access == "1";

        public override bool IsVideoLost()
        {
            return !d_is_connected;
        }

        public override DateTime StoredVideoTimestampUTC()
        {
            lock (mutex)
            {
                if (d_last_frame != null)
                {
                    // Frame times are taken as local clock time and converted to UTC.
                    DateTime tp = DateTime.SpecifyKind((DateTime)d_last_frame.time, DateTimeKind.Local);
                    return tp.ToUniversalTime();
                }
            }

            return d_requested_time.ToUniversalTime();
        }

        protected override Boolean DoGetPresets(out String[] presets)
        {
            // Fetches the camera list on demand if the lookup timer has not found the camera yet.
            if (d_camera == null)
                GetCameraInfo();

            if (d_camera != null)
            {
                if (d_camera.ptz != null)
                {
                    // One slot per preset number: preset id n goes in slot n-1, and negative
                    // counts give an empty array. Example: num_presets 3 with only id 2 "Door"
                    // from the server gives ["Preset 1", "Door", "Preset 3"], because
                    // expandPtzPresetList ran after the lookup.
                    presets = new string[Math.Max(d_camera.ptz.num_presets, 0)];
                    if (d_camera.ptz.named_presets != null)
                    {
                        foreach (PtzPreset p in d_camera.ptz.named_presets)
                        {
                            if (p != null && p.id >= 1 && p.id <= presets.Length)
                                presets[(int)(p.id - 1)] = p.name;
                        }
                    }

                    return true;
                }
                else
                {
                    // A found camera without PTZ still succeeds, with no presets.
                    presets = null;
                    return true;
                }
            }

            Utils.Log(String.Format("DoGetPresets Could not get any info for Camera [{0}]", SessionInfo.CameraId));
            presets = null;
            return false;
        }

        protected override Boolean DoGotoPreset(String presetNameInCamera)
        {
            if (d_camera != null && d_camera.ptz != null && d_camera.ptz.named_presets != null)
            {
                foreach (PtzPreset preset in d_camera.ptz.named_presets)
                {
                    // Matching is by display name, so generated "Preset n" names also work; the
                    // first preset with that name wins.
                    if (presetNameInCamera == preset.name)
                    {
                        // The request carries the numeric preset id, not the name.
                        String s = String.Format("ptz?camera_id={0}&go_preset={1}", d_camera.id, preset.id);
                        LogMessage("DoGotoPreset [" + s + "]");
                        WebResponse response = HttpGet(s);
                        if (response == null)
                            return false;

                        // Any response that GetResponse returns without throwing counts as
                        // success; its body is not read.
                        response.Close();
                        return true;
                    }
                }
            }

            LogWarn(String.Format("Could not locate preset [{0}]", SessionInfo.CameraId));
            return false;
        }

        protected override Boolean DoPanTiltZoom(PTZSpeed speed)
        {
            // Tilt is sent with its sign flipped, in both the log and the request.
            LogInfo(String.Format("PTZ [pan={0}|tilt={1}|zoon={2}]", speed.Pan, -speed.Tilt, speed.Zoom));
            try
            {
                // Format is move=pan.tilt.zoom. d_camera null throws here and is reported as
                // failure, as is a failed request.
                WebResponse response = HttpGet(String.Format("ptz?camera_id={0}&move={1}.{2}.{3}", d_camera.id, speed.Pan, -speed.Tilt, speed.Zoom));
                if (response == null)
                    return false;

                response.Close();
            }
            catch
            {
                return false;
            }

            return true;
        }

        protected override Boolean DoPlayLive()
        {
            // The license is checked first; the error text depends on whether the heartbeat still
            // reports a connection.
            if (!d_is_licensed)
            {
                setLicenseErrorMessage();
                return false;
            }

            if (d_camera == null)
                GetCameraInfo();

            if (d_camera == null || d_camera.live_feeds.Count == 0)
            {
                LogWarn("Failed locating the camera, or camera has no available feeds");
                return false;
            }

            // Need to select which feed to use.
            if (d_feed == null)
            {
                // With several feeds and no feed number in the camera id, the user picks one in a
                // modal dialog. A cancel fails this call, and the dialog appears again on the next
                // try.
                SelectStream();
                if (d_feed == null)
                {
                    LogWarn("Failed selecting camera feed");
                    return false;
                }
            }

            String s = String.Format("rtsp://{0}/{1}", SessionInfo.DVRServerAddress, d_feed);
            return startStream(s);
        }

        protected override Boolean DoPlayStored(DateTime startTimeUtc)
        {
            if (!d_is_licensed)
            {
                setLicenseErrorMessage();
                return false;
            }

            lock (mutex)
            {
                // With the last frame cleared, StoredVideoTimestampUTC reports the requested time
                // until the new stream paints.
                d_last_frame = null;
            }
            d_requested_time = startTimeUtc;

            // Unlike live play, this path never fetches the camera list itself, so it fails until
            // the lookup timer has found the camera.
            if (d_camera == null || d_camera.review_tracks == null || d_camera.review_tracks.Count == 0)
                return false;

            if (d_review_track == null)
                SelectReviewTrack();

            if (d_review_track == null)
                return false;

            // Convert requested time to local time
            DateTime dt = startTimeUtc.ToLocalTime();
            // from= is local time as yyyyMMddTHHmmss; for example, hour 9, minute 5 and second 7
            // render as T090507.
            String s = String.Format("rtsp://{0}/{1}&from={2:0000}{3:00}{4:00}T{5:00}{6:00}{7:00}",
                SessionInfo.DVRServerAddress,
                d_review_track,
                dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
            return startStream(s);
        }

        protected override Boolean DoSetPlaySpeed(VmsPlaySpeed speed)
        {
            if (!d_is_licensed)
            {
                setLicenseErrorMessage();
                return false;
            }

            if (speed == VmsPlaySpeed.Forward)
            {
                LogMessage("DoSetPlaySpeed(VmsPlaySpeed.Forward)");

                // The heartbeat counts during play and stops during pause, so a paused camera is
                // not reported lost.
                d_heartbeat_timer.Start();

                if (d_is_paused)
                {
                    d_is_paused = false;
                    // Resuming restarts stored playback, through DoPlayStored, from the time the
                    // pause captured.
                    return DoPlayStored(d_pause_time);
                }

                return true;
            }
            else if (speed == VmsPlaySpeed.Pause)
            {
                LogMessage("DoSetPlaySpeed(VmsPlaySpeed.Pause)");

                d_heartbeat_timer.Stop();

                if (!d_is_paused)
                {
                    // Captured before the streamer is dropped, so it is the last painted frame's
                    // time, or the requested start if no frame was painted.
                    d_pause_time = StoredVideoTimestampUTC();
                    d_is_paused = true;
                    d_video_output_timer.Stop();
                    // The streamer is stopped and dropped; resuming starts a new one through
                    // startStream.
                    d_streamer.stop();
                    d_streamer = null;

                    return true;
                }

                // A repeated pause changes nothing and still succeeds.
                return true;
            }
            // Any speed other than Pause and Forward is rejected.
            return false;
        }

        protected override Boolean DoSnapshot()
        {
            if (d_last_frame != null && d_last_frame.image != null)
            {
                lock(mutex)
                {
                    // A clone goes to the clipboard, so the paint loop can later dispose the
                    // stored image without touching the copy.
                    System.Windows.Forms.Clipboard.SetImage((System.Drawing.Image)d_last_frame.image.Clone());
                }
                return true;
            }
            return false;
        }

        protected override Boolean DoStepBackward()
        {
            // Step controls are hidden by the plugin, and both step calls always fail.
            return false;
        }

        protected override Boolean DoStepForward()
        {
            return false;
        }

        private void CheckVideoOutput(Object source, ElapsedEventArgs e)
        {
            // System.Timers ticks run on pool threads and can overlap. A tick that finds the flag
            // nonzero (busy, restarting or destroyed) skips its turn.
            if (Interlocked.CompareExchange(ref d_sync_point, 1, 0) != 0)
                return;

            // Read once, as a pause may drop the streamer while this tick runs.
            Streamer streamer = d_streamer;
            if (streamer == null)
            {
                d_sync_point = 0;
                return;
            }

            // A null frame or an image-less frame leaves the heartbeat alone, so a stalled stream
            // counts down toward video lost.
            Frame frame = streamer.GetLatestFrame();

            if (frame != null && frame.image != null)
            {
                d_heartbeat_count = 10;

                int iImageHeight = frame.image.Height;
                int iImageWidth = frame.image.Width;
                int panelHeight = _videoPanel.Height;
                int panelWidth = _videoPanel.Width;

                // The image is scaled to fit while keeping its aspect ratio: width is tried first,
                // and height is used if the result is too tall. Example: 1920x1080 into an 800x600
                // panel gives a factor of 800/1920, about 0.4167, and a height of 450, which fits.
                // The image is drawn at 800x450 at (0, 75).
                double factor = (double)panelWidth / iImageWidth;
                if (iImageHeight * factor > panelHeight)
                    factor = (double)panelHeight / iImageHeight;

                int locationX = (panelWidth - Convert.ToInt32(iImageWidth * factor)) / 2;
                int locationY = (panelHeight - Convert.ToInt32(iImageHeight * factor)) / 2;

                // Drawing goes straight onto the panel on each tick, not through its Paint event.
                using (System.Drawing.Graphics graphics = _videoPanel.CreateGraphics())
                    graphics.DrawImage(frame.image, locationX, locationY, Convert.ToInt32(iImageWidth * factor), Convert.ToInt32(iImageHeight * factor));
                lock (mutex)
                {
                    // The swap happens under the lock that DoSnapshot and StoredVideoTimestampUTC
                    // also take, and the replaced image is disposed here.
                    if (d_last_frame != null)
                        d_last_frame.image.Dispose();

                    d_last_frame = frame;
                }
            }

            d_sync_point = 0;
        }

        private WebResponse HttpGet(String s)
        {
            try
            {
                WebRequest request = WebRequest.Create(String.Format("http://{0}:33104/{1}", SessionInfo.DVRServerAddress, s));
                request.Credentials = new NetworkCredential(SessionInfo.Username, SessionInfo.Password);
                request.Method = "GET";
                request.ContentType = "application/json; charset=utf-8";
                return request.GetResponse();
            }
            catch
            {
                // Any exception, including an HTTP error status that GetResponse throws, becomes
                // null, which every caller treats as failure.
                LogWarn("Failed " + s);
                return null;
            }
        }

        private void GetCameraInfoTimeout(Object source, ElapsedEventArgs e)
        {
            GetCameraInfo();
        }

        private void HeartbeatTimeout(Object source, ElapsedEventArgs e)
        {
            // Example: after a frame sets 10, the eleventh tick without a frame reaches -1 and
            // reports video lost; a later frame reconnects.
            if (--d_heartbeat_count < 0)
                d_is_connected = false;
            else
                d_is_connected = true;
        }

        private void GetLicenseTimeout(Object source, ElapsedEventArgs e)
        {
            QueryLicense();
        }

        private void GetCameraInfo()
        {
            // Runs on each lookup-timer tick and on demand from presets and live play; each call
            // fetches the whole camera list again.
            Utils.Log("Sending camera info request");   
            LogInfo("Sending camera info request");
            WebResponse response = HttpGet("cameras");
            if (response == null)
            {
                LogError("GetCameraInfo - failed");
                setError("Connection error");
                return;
            }

            CameraResponse cameraResp = JsonConvert.DeserializeObject<CameraResponse>(new StreamReader(response.GetResponseStream()).ReadToEnd());
            response.Close();

            // The session camera id is colon-separated: the camera id, then an optional 1-based
            // live feed number, then an optional 1-based review track number. Example: "cam7:2:1"
            // selects camera "cam7", its second feed and its first review track.
            String[] tag = SessionInfo.CameraId.Split(':');
            if (tag.Length == 0)
            {
                LogError("Invalid camera identity");
                setError("Invalid camera ID");
                return;
            }

            String id = tag[0];
            // Cleared before the search, so a fetch that no longer finds the camera leaves it
            // null.
            d_camera = null;

            foreach (Camera dev in cameraResp.cameras)
            {
                if (dev.id == id)
                {
                    LogInfo("Found camera | name = [" + dev.name + "]");
                    d_camera = dev;
                    // Lookups stop once the camera is found, or when the camera is destroyed.
                    d_camera_info_timer.Stop();
                    break;
                }
            }

            if (d_camera == null)
            {
                LogWarn(String.Format("Could not locate camera [{0}]", SessionInfo.CameraId));
                setError("Unknown camera ID");

                // Logs every camera the server returned, as id and name.
                foreach (Camera dev in cameraResp.cameras)
                {
                    LogMessage("[" + dev.id + "]" + dev.name);
                }

                return;
            }

            // The feed is reset on each successful lookup. A non-numeric or out-of-range number
            // leaves it null so that DoPlayLive asks the user, and a camera with exactly one feed
            // uses that feed whatever the number says.
            d_feed = null;
            if (tag.Length > 1)
            {
                int feedIndex;
                if (Int32.TryParse(tag[1], out feedIndex))
                    if (feedIndex >= 1 && feedIndex <= d_camera.live_feeds.Count)
                        d_feed = d_camera.live_feeds[feedIndex - 1].uri;
            }

            // Just use the streaming feed automatically
            if (d_camera.live_feeds.Count == 1)
                d_feed = d_camera.live_feeds[0].uri;

            // Review tracks follow the same rule, but only when the list is present.
            d_review_track = null;
            if (d_camera.review_tracks != null)
            {
                if (tag.Length > 2)
                {
                    int trackIndex;
                    if (Int32.TryParse(tag[2], out trackIndex))
                        if (trackIndex >= 1 && trackIndex <= d_camera.review_tracks.Count)
                            d_review_track = d_camera.review_tracks[trackIndex - 1].uri;
                }

                if (d_camera.review_tracks.Count == 1)
                    d_review_track = d_camera.review_tracks[0].uri;
            }

            // Runs after every successful lookup, so every preset number has a name.
            expandPtzPresetList();
        }

        private void expandPtzPresetList()
        {
            // Adds a "Preset n" entry for each number from 1 to num_presets that no named preset
            // already uses. Example: num_presets 3 with only id 2 named appends "Preset 1" and
            // "Preset 3" after the existing entries.
            if (d_camera.ptz != null && d_camera.ptz.num_presets > 0)
            {
                if (d_camera.ptz.named_presets == null)
                    d_camera.ptz.named_presets = new List<PtzPreset>();

                List<UInt32> presetNumberList = new List<UInt32>();
                foreach (PtzPreset presetDescription in d_camera.ptz.named_presets)
                    presetNumberList.Add(presetDescription.id);

                for (UInt32 i = 1; i <= d_camera.ptz.num_presets; i++)
                {
                    if (presetNumberList.Contains(i) == false)
                    {
                        PtzPreset newPreset = new PtzPreset();
                        newPreset.name = "Preset " + i.ToString();
                        newPreset.id = i;
                        d_camera.ptz.named_presets.Add(newPreset);
                    }
                }
            }
        }

        protected override Boolean OnCameraDestroy()
        {
            if (d_video_output_timer != null)
            {
                d_video_output_timer.Stop();
                d_video_output_timer.Dispose();
            }

            // The timers are stopped first so no new ticks are scheduled.
            d_camera_info_timer.Stop();
            d_camera_info_timer.Dispose();

            d_heartbeat_timer.Stop();
            d_heartbeat_timer.Dispose();

            d_license_timer.Stop();
            d_license_timer.Dispose();

            // Waits through up to about 100 one-millisecond sleeps for a running paint tick,
            // setting the flag to -1 once it is free so later ticks return at once. If the wait
            // runs out, the streamer is stopped anyway.
            int i = 100;
            while (Interlocked.CompareExchange(ref d_sync_point, -1, 0) != 0 && --i > 0)
                System.Threading.Thread.Sleep(1);

            if (d_streamer != null)
                d_streamer.stop();

            return base.OnCameraDestroy();
        }

        protected override Boolean DoCustomAction(String action, Object[] args)
        {
            LogInfo("DoCustomAction - " + action);

            // Only the About action is handled; every other name returns false.
            if (action == "About")
            {
                DisplayAbout();
                return true;
            }

            return false;
        }

        private void SelectStream()
        {
            Dictionary<string, string> feedUriToDesc = new Dictionary<string, string>();
            foreach (LiveFeed feed in d_camera.live_feeds)
                feedUriToDesc.Add(feed.uri, String.Format("{0} [{2} - {1}]", feed.description, feed.format, feed.resolution));

            DropdownUserInput dropdown = new DropdownUserInput("Select the live feed", feedUriToDesc);
            // The dialog is modal over the video panel, and any result other than OK leaves d_feed
            // unchanged.
            if (dropdown.ShowDialog(_videoPanel) == System.Windows.Forms.DialogResult.OK)
            {
                LogMessage("Selected - " + dropdown.getKey());
                d_feed = dropdown.getKey();
            }
            else
            {
                LogMessage("Canceled selection");
            }
        }

        private void SelectReviewTrack()
        {
            Dictionary<string, string> reviewUriToDesc = new Dictionary<string, string>();
            foreach (ReviewTrack track in d_camera.review_tracks)
                reviewUriToDesc.Add(track.uri, track.description);

            DropdownUserInput dropdown = new DropdownUserInput("Select the review track", reviewUriToDesc);
            // Any result other than OK leaves d_review_track null, so DoPlayStored fails.
            if (dropdown.ShowDialog(_videoPanel) == System.Windows.Forms.DialogResult.OK)
                d_review_track = dropdown.getKey();
        }

        private bool startStream(String uri)
        {
            try
            {
                LogMessage("Requesing stream [" + uri + "]");
                // The countdown is reset to 15 and the heartbeat restarted, so the new stream has
                // time to deliver its first frame.
                d_heartbeat_count = 15;
                d_heartbeat_timer.Start();
                // On a restart, the old paint timer is stopped and the flag is taken, waiting
                // through up to about 1000 one-millisecond sleeps for a running tick. If the flag
                // never frees, the call fails.
                if (d_video_output_timer != null)
                {
                    d_video_output_timer.Stop();
                    d_video_output_timer.Dispose();
                    int count = 1000;
                    while (Interlocked.CompareExchange(ref d_sync_point, 1, 0) != 0)
                    {
                        System.Threading.Thread.Sleep(1);
                        if (--count < 0)
                            return false;
                    }
                }

                lock (mutex)
                {
                    if (d_streamer != null)
                        d_streamer.stop();

                    if (d_last_frame != null)
                        d_last_frame = null;

                    d_streamer = new Streamer(uri, SessionInfo.Username, SessionInfo.Password);

                    // The new Streamer and its paint timer are created together under the lock; at
                    // 25 ms the timer ticks about 40 times a second.
                    d_video_output_timer = new Timer(25);
                    d_video_output_timer.Elapsed += CheckVideoOutput;
                    d_video_output_timer.Enabled = true;
                }
                // Releases the flag taken above so the new timer's ticks can paint.
                d_sync_point = 0;
                return true;
            }
            catch { d_sync_point = 0; return false; }
        }

        private void DisplayAbout()
        {
            string buildVersion = NS_CLI.Utils.GetBuildVersion();
            string buildId = NS_CLI.Utils.GetBuildId();
            string extraDetails = "";

            WebResponse response = HttpGet("sitedetails");
            if (response == null)
            {
                LogError("GetSiteDetails - failed");
            }
            else
            {
                SiteDetails siteDetails = JsonConvert.DeserializeObject<SiteDetails>(new StreamReader(response.GetResponseStream()).ReadToEnd());
                response.Close();

                if (siteDetails == null)
                {
                    LogError("Failed parsing site details");
                }
                else
                {
                    // Site name and server version are added only when the sitedetails request and
                    // its parse both succeed; otherwise the box shows only the build details.
                    extraDetails = String.Format("\n\n\rNVR site name: {0}\n\rNVR version: {1}", siteDetails.site_name, siteDetails.server_version);
                }
            }

            System.Windows.Forms.MessageBox.Show(String.Format("{0}\n\r{1}{2}", buildVersion, buildId, extraDetails), "About");
        }

        private void QueryLicense()
        {
            // Runs at construction and every 60 seconds. A failed request clears the license, so
            // play calls fail until a later check succeeds.
            WebResponse response = HttpGet("licenses");
            if (response == null)
            {
                LogError("GetSiteDetails - failed");
            }
            else
            {
                LicenseResponse licenseResp = JsonConvert.DeserializeObject<LicenseResponse>(new StreamReader(response.GetResponseStream()).ReadToEnd());
                response.Close();

                // The first entry of the type checked below decides: a count that parses to a
                // positive integer grants the license.
                foreach (License license in licenseResp.licenses)
                {
                    // Check for the specific license we need
                    if (license.type == "7123")
                    {
                        int count;
                        if (Int32.TryParse(license.count, out count) == false || count <= 0)
                        {
                            break; // The license type is correct, but the count has failed - use the default false for is licensed
                        }

                        d_is_licensed = true;
                        return; // The license is correct and has a count above 0
                    }
                }
            }

            d_is_licensed = false; // Parse failed or the license specified is not in the list returned
        }

        private void setLicenseErrorMessage()
        {
            // The message depends on the heartbeat state, not on why the license check failed.
            if (d_is_connected)
                SessionInfo.LastError = "The NVR does not have the Zalmelin plugin license";
            else
                SessionInfo.LastError = "Connection error";
        }

        private void setError(String err)
        {
            SessionInfo.LastError = err;
        }
    }
}

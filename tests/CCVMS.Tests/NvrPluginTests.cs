using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NvrStandIn;
using Xunit;
using Zalmelin.Security.CCVMS.Core;
using Zalmelin.Security.CCVMS.Remoting;
using Zalmelin.Security.CCVMS.ThirdParty;
using ZalmelinPlugin;

namespace CCVMS.Tests
{
    /// <summary>
    /// The NVR plug-in (003) against the NVR stand-in on 127.0.0.1 and the NS_CLI stand-in. Its
    /// cameras are made by the plug-in's own processor and driven through the library's action
    /// queue, as a video session does. The stand-in NVR holds no plug-in licence, so the gated
    /// jobs are first refused and then begin where a passed check leaves the camera.
    /// </summary>
    public class NvrPluginTests : IDisposable
    {
        private const string LicenceMessage = "The NVR does not have the Zalmelin plugin license";

        /// <summary>
        /// Each test gets its own server on the fixed default port, and Dispose frees it before the
        /// next test builds another.
        /// </summary>
        private readonly NvrServer _nvr;
        /// <summary>
        /// Every camera Start made, so Dispose can stop it; a test that stops a camera itself
        /// removes it here so it is not stopped twice.
        /// </summary>
        private readonly List<NvrPluginCamera> _cameras = new List<NvrPluginCamera>();
        /// <summary>
        /// Set only by Show, on the SDK thread; one window per test is assumed, since a second Show
        /// would overwrite the reference.
        /// </summary>
        private Form _form;

        public NvrPluginTests()
        {
            IsolatedRegistry.Ensure();
            _nvr = new NvrServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "nvr-data.json"), "127.0.0.1", NvrServer.DefaultPort);
            _nvr.Start();
            // As the host starts the library: camera actions run on the SDK (UI) thread.
            CameraBase.RunInSdkThread = true;
        }

        /// <summary>
        /// The NVR is disposed last, so cameras are stopped while the server can still answer them.
        /// </summary>
        public void Dispose()
        {
            // Bounded, so one stuck camera fails its own test only.
            foreach (NvrPluginCamera camera in _cameras)
                System.Threading.Tasks.Task.Run(() => camera.Camera.Stop()).Wait(10000);
            // The form was created on the SDK thread, so it is disposed there as well.
            if (_form != null)
                DALRONEXThreadingHelper.SDKDispatch(_form.Dispose);
            _nvr.Dispose();
        }

        private NvrPluginCamera Start(string identity)
        {
            var camera = new NvrPluginCamera(new SessionInfo(new DVRConfiguration("127.0.0.1", "operator", "nvr-operator", "NVR", identity, "", "", true, 3)));
            _cameras.Add(camera);
            // Start succeeds even for an unknown identity such as "7"; the failure only shows at
            // the first queued action.
            Assert.True(camera.Camera.Start());
            return camera;
        }

        /// <summary>Puts the camera's video panel in a window on screen, as the viewer hosts it.</summary>
        private void Show(NvrPluginCamera camera)
        {
            // The window is built on the SDK thread because camera actions, which draw into this
            // panel, run there.
            DALRONEXThreadingHelper.SDKDispatch(() =>
            {
                _form = new Form { ClientSize = new Size(480, 270), StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
                camera.Panel.Dock = DockStyle.Fill;
                _form.Controls.Add(camera.Panel);
                _form.Show();
            });
        }

        [Fact]
        public void CameraIsFoundFromItsIdentityWithFeedAndTrackByIndexOrTheOnlyOne()
        {
            string[] presets;
            // Identity "2:2:2" selects camera 2 with stream 2 and review track 2, while "1" alone
            // yields camera=1&stream=1 and track=1, as the feed and track fields show.
            var byIndex = Start("2:2:2");
            Assert.True(byIndex.GetPresets(out presets));
            Assert.Equal("live?camera=2&stream=2", byIndex.Field<string>("d_feed"));
            Assert.Equal("review?camera=2&track=2", byIndex.Field<string>("d_review_track"));

            var single = Start("1");
            Assert.True(single.GetPresets(out presets));
            Assert.Equal("live?camera=1&stream=1", single.Field<string>("d_feed"));
            Assert.Equal("review?camera=1&track=1", single.Field<string>("d_review_track"));
        }

        [Fact]
        public void UnknownCameraFailsWithItsError()
        {
            var camera = Start("7");

            string[] presets;
            // Presets are the first call that needs the camera, so this is where the unknown
            // identity fails.
            Assert.False(camera.GetPresets(out presets));
            Assert.Equal("Unknown camera ID", camera.Session.LastError);
        }

        [Fact]
        public void LivePlayIsRefusedWithoutThePluginLicenceAndOtherwiseDrawsFramesInTheVideoPanel()
        {
            var camera = Start("1");
            Show(camera);
            // The same PlayLive fails before SetLicensed and succeeds after it, so only the flag
            // differs.
            Assert.False(camera.Run(() => camera.Camera.PlayLive()));
            Assert.Equal(LicenceMessage, camera.Session.LastError);
            camera.SetLicensed();

            Assert.True(camera.Run(() => camera.Camera.PlayLive()));

            // Waits until the screen pixel at the panel centre equals the newest frame's centre,
            // meaning that frame was drawn; the next line rules out both being just the background
            // colour.
            UiPump.WaitFor(() => camera.LastFrameCentre() != null && camera.ScreenCentre() == camera.LastFrameCentre());
            Assert.NotEqual(camera.Panel.BackColor.ToArgb(), camera.ScreenCentre());
            Assert.False(camera.Camera.IsVideoLost());
        }

        [Fact]
        public void StoredPlayStartsAtTheRequestedTimeAndItsTimestampFollowsTheFrames()
        {
            var from = new DateTime(2024, 3, 1, 9, 30, 0, DateTimeKind.Utc);
            var camera = Start("1");
            Assert.False(camera.Run(() => camera.Camera.PlayStored(from)));
            Assert.Equal(LicenceMessage, camera.Session.LastError);
            camera.SetLicensed();
            // The plug-in's own poll loads the camera list that stored play picks its track from.
            UiPump.WaitFor(() => camera.Field<object>("d_camera") != null);

            Assert.True(camera.Run(() => camera.Camera.PlayStored(from)));

            // The first timestamp must fall within two seconds of the requested time, and a later
            // one must be newer, so time follows the frames.
            UiPump.WaitFor(() => camera.Camera.StoredVideoTimestampUTC() > from);
            DateTime first = camera.Camera.StoredVideoTimestampUTC();
            Assert.InRange(first, from, from.AddSeconds(2));
            UiPump.WaitFor(() => camera.Camera.StoredVideoTimestampUTC() > first);
            Assert.Equal(DateTimeKind.Utc, camera.Camera.StoredVideoTimestampUTC().Kind);
        }

        [Fact]
        public void PauseHoldsTheTimeAndResumePlaysStoredVideoFromIt()
        {
            var from = new DateTime(2024, 3, 1, 9, 30, 0, DateTimeKind.Utc);
            var camera = Start("1");
            // Pause is gated by the licence just like play.
            Assert.False(camera.Run(() => camera.Camera.SetPlaySpeed(VmsPlaySpeed.Pause)));
            Assert.Equal(LicenceMessage, camera.Session.LastError);
            camera.SetLicensed();
            UiPump.WaitFor(() => camera.Field<object>("d_camera") != null);
            Assert.True(camera.Run(() => camera.Camera.PlayStored(from)));
            // Waiting past 1.2 s means a resume from the original start would land outside the ±1
            // s window checked at the end: paused at 9:30:01.5, a restart at 9:30:00 is 1.5 s off.
            UiPump.WaitFor(() => camera.Camera.StoredVideoTimestampUTC() > from.AddSeconds(1.2));
            // Taken before the pause so the assertion below checks this stream instance, not any
            // later one.
            var streamer = camera.Field<NS_CLI.Streamer>("d_streamer");

            Assert.True(camera.Run(() => camera.Camera.SetPlaySpeed(VmsPlaySpeed.Pause)));
            // A frame that was being drawn when the pause came may still land.
            Thread.Sleep(200);
            DateTime paused = camera.Camera.StoredVideoTimestampUTC();
            Thread.Sleep(1500);
            Assert.Equal(paused, camera.Camera.StoredVideoTimestampUTC());
            // The paused stream is stopped, not left running: it makes no more frames.
            Assert.Null(streamer.GetLatestFrame());

            Assert.True(camera.Run(() => camera.Camera.SetPlaySpeed(VmsPlaySpeed.Forward)));
            UiPump.WaitFor(() => camera.Camera.StoredVideoTimestampUTC() != paused);
            // The stream restarts at the paused second, not where the paused stream would be now.
            Assert.InRange(camera.Camera.StoredVideoTimestampUTC(), paused.AddSeconds(-1), paused.AddSeconds(1));
        }

        [Fact]
        public void PtzMovesAndPresetsReachTheNvrWithoutThePluginLicence()
        {
            var camera = Start("1");

            string[] presets;
            Assert.True(camera.GetPresets(out presets));
            // Presets come back in the NVR's order, not sorted.
            Assert.Equal(new[] { "Preset 1", "Door", "Preset 3", "Window" }, presets);
            Assert.True(camera.Run(() => camera.Camera.GotoPreset("Door")));
            Assert.True(camera.Run(() => camera.Camera.GotoPreset("Preset 3")));
            // A name missing from the preset list fails.
            Assert.False(camera.Run(() => camera.Camera.GotoPreset("Roof")));
            // Expected on the wire as "10.-20.0": pan 10, tilt sent negated, zoom 0; an empty
            // PTZSpeed sends "0.0.0".
            Assert.True(camera.Run(() => camera.Camera.PanTiltZoom(new PTZSpeed(10, 20))));
            Assert.True(camera.Run(() => camera.Camera.PanTiltZoom(new PTZSpeed())));

            // Each request is answered, so none waits for a connection an earlier one kept.
            Assert.Equal(new[] { "1 go 2", "1 go 3", "1 move 10.-20.0", "1 move 0.0.0" },
                         _nvr.PtzRequests.Select(r => r.CameraId + (r.GoPreset != null ? " go " + r.GoPreset : " move " + r.Move)));
            Assert.All(_nvr.PtzRequests, r => Assert.Equal(200, r.Status));
        }

        [Fact]
        public void SnapshotPutsTheLastFrameOnTheClipboard()
        {
            // Clipboard calls go through the SDK thread, the same thread that does the snapshot.
            Func<bool> clipboardHasImage = () =>
            {
                bool has = false;
                DALRONEXThreadingHelper.SDKDispatch(() => has = Clipboard.ContainsImage());
                return has;
            };
            // Cleared first so that leftovers from earlier runs cannot make the check pass.
            DALRONEXThreadingHelper.SDKDispatch(Clipboard.Clear);
            var camera = Start("1");
            // Unlicensed, the snapshot fails and the clipboard stays empty.
            Assert.False(camera.Run(() => camera.Camera.Snapshot()));
            Assert.False(clipboardHasImage());
            camera.SetLicensed();
            Assert.True(camera.Run(() => camera.Camera.PlayLive()));
            UiPump.WaitFor(() => camera.LastFrameCentre() != null);

            Assert.True(camera.Run(() => camera.Camera.Snapshot()));
            // Waiting for a newer frame shows the clipboard still holds the snapshot after the
            // live frame has moved on.
            var snapshotFrame = camera.Field<NS_CLI.Frame>("d_last_frame");
            UiPump.WaitFor(() => camera.Field<NS_CLI.Frame>("d_last_frame") != snapshotFrame);

            // A newer frame has been drawn since. Mono's clipboard renders what it holds when it is
            // read: it tells that it holds an image, and reading it must not throw, though Mono
            // gives no image back to the process that set it.
            Assert.True(clipboardHasImage());
            DALRONEXThreadingHelper.SDKDispatch(() => Clipboard.GetImage());
        }

        [Fact]
        public void AboutButtonShowsTheBuildAndTheSiteDetails()
        {
            // This viewer has no session set up here; only the licence flag on its base class is
            // forced before Initialize.
            var viewer = new JalsavexZalmelinPlugin
            {
                Dock = DockStyle.Fill,
                LiveDVRAddress = "127.0.0.1",
                LiveDVRUsername = "operator",
                LiveDVRPassword = "nvr-operator",
                LiveCameraIdentity = "1",
            };
            var form = new Form { ClientSize = new Size(640, 480), StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
            form.Controls.Add(viewer);
            form.Show();
            try
            {
                // The state the viewer's passed licence check leaves.
                typeof(VMSViewerBaseGeneric<IRemoteServerWebInterface>).GetField("_licensed", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(viewer, true);
                viewer.PerformAction(VmsViewerAction.Initialize);
                var about = (CustomActionButton)typeof(JalsavexZalmelinPlugin).GetField("d_about_button", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(viewer);

                // The button's own Args are passed so the viewer handles it as that custom action;
                // the box opens asynchronously, hence the wait for it.
                viewer.PerformAction(VmsViewerAction.CustomAction, about.Args);

                Form box = NvrPluginUi.WaitForForm(f => f.Text == "About");
                // The message text is read from the box's private field, because on-screen text is
                // not inspected.
                string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
                // Closed via Invoke because the box may belong to another thread.
                box.Invoke((MethodInvoker)box.Close);
                Assert.Equal(NS_CLI.Utils.GetBuildVersion() + "\n\r" + NS_CLI.Utils.GetBuildId() + "\n\n\rNVR site name: Stand-in Site\n\rNVR version: 5.2.0", text);
            }
            finally
            {
                form.Dispose();
                UiPump.Pump(50);
            }
        }

        [Fact]
        public void DestroyedCameraStopsItsStreamAndItsCameraLookups()
        {
            // One camera streams and one has an unknown identity, whose camera-info timer keeps
            // running because its lookups fail.
            var playing = Start("1");
            var unknown = Start("7");
            playing.SetLicensed();
            Assert.True(playing.Run(() => playing.Camera.PlayLive()));
            UiPump.WaitFor(() => playing.LastFrameCentre() != null);
            var streamer = playing.Field<NS_CLI.Streamer>("d_streamer");
            var lookups = unknown.Field<System.Timers.Timer>("d_camera_info_timer");
            Assert.True(lookups.Enabled);

            foreach (NvrPluginCamera camera in new[] { playing, unknown })
            {
                // Stopped here with the same 10 s bound Dispose uses, then removed so that Dispose
                // skips them.
                System.Threading.Tasks.Task.Run(() => camera.Camera.Stop()).Wait(10000);
                _cameras.Remove(camera);
            }

            // Gives the stops time to settle before checking that no frames remain and the lookup
            // timer is off.
            Thread.Sleep(300);
            Assert.Null(streamer.GetLatestFrame());
            Assert.False(lookups.Enabled);
        }

        [Fact]
        public void VideoIsReportedLostOnceFramesStop()
        {
            var camera = Start("1");
            camera.SetLicensed();
            // Heartbeat ticks every 20 ms instead of every second, so ten ticks pass quickly.
            camera.Field<System.Timers.Timer>("d_heartbeat_timer").Interval = 20;
            Assert.True(camera.Run(() => camera.Camera.PlayLive()));
            UiPump.WaitFor(() => camera.LastFrameCentre() != null);
            // Lets several 20 ms heartbeats pass while frames are still arriving, so the video is
            // not yet reported lost.
            Thread.Sleep(300);
            Assert.False(camera.Camera.IsVideoLost());

            // The stream ends.
            camera.Field<NS_CLI.Streamer>("d_streamer").stop();

            UiPump.WaitFor(() => camera.Camera.IsVideoLost());
        }
    }

    /// <summary>
    /// A camera made by the plug-in's processor, with the results of its queued actions.
    /// </summary>
    internal sealed class NvrPluginCamera
    {
        /// <summary>
        /// Instance members of any visibility except public, used for every reflection read in this
        /// class.
        /// </summary>
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
        /// <summary>
        /// Filled by the completion callback, one entry per finished CMD_ACT action; Run takes
        /// exactly one per queued action, so an unread result would pair with the wrong call.
        /// </summary>
        private readonly BlockingCollection<bool> _results = new BlockingCollection<bool>();

        public NvrPluginCamera(SessionInfo session)
        {
            Session = session;
            Camera = new SDKProcessor().CreateCamera(session);
            // The callback runs on the worker; other commands are ignored so that only action
            // results reach the queue.
            Camera.OnActionCompleted = (id, command, parameter, result, resultInt) =>
            {
                if (command == Command.CMD_ACT)
                    _results.Add(result);
            };
        }

        public SessionInfo Session { get; private set; }
        public CameraBase Camera { get; private set; }
        /// <summary>
        /// Read on every call because the panel is a private field of CameraBase.
        /// </summary>
        public Control Panel { get { return (Control)typeof(CameraBase).GetField("_videoPanel", Private).GetValue(Camera); } }

        public T Field<T>(string name)
        {
            // Looks only at fields declared on SDKCamera itself, not on base classes.
            return (T)typeof(SDKCamera).GetField(name, Private).GetValue(Camera);
        }

        /// <summary>The state the plug-in's passed licence check leaves.</summary>
        public void SetLicensed()
        {
            typeof(SDKCamera).GetField("d_is_licensed", Private).SetValue(Camera, true);
        }

        /// <summary>Queues an action and returns its result once the worker has run it.</summary>
        public bool Run(Func<bool> queue)
        {
            // The return value of queue() is ignored; the result comes from the callback within 15
            // s, or the assert fails the test.
            queue();
            bool result;
            Assert.True(_results.TryTake(out result, 15000), "action did not complete");
            return result;
        }

        public bool GetPresets(out string[] presets)
        {
            // An out parameter cannot be used inside the lambda, so a local gets the names and is
            // copied out afterwards.
            string[] names = null;
            bool result = Run(() => Camera.GetPresets(out names));
            presets = names;
            return result;
        }

        /// <summary>Colour at the centre of the newest frame drawn, or null before any.</summary>
        public int? LastFrameCentre()
        {
            // Takes SDKCamera's static mutex while reading, so this read is serialized with any
            // code locking the same object.
            lock (typeof(SDKCamera).GetField("mutex", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))
            {
                var frame = Field<NS_CLI.Frame>("d_last_frame");
                if (frame == null)
                    return null;
                var image = (Bitmap)frame.image;
                // For a 640×360 frame this is the pixel at (320, 180).
                return image.GetPixel(image.Width / 2, image.Height / 2).ToArgb();
            }
        }

        /// <summary>Colour on screen at the centre of the video panel.</summary>
        public int ScreenCentre()
        {
            Point centre = Point.Empty;
            // Panel coordinates are worked out on the SDK thread; the one-pixel screen copy then
            // happens on the calling thread.
            DALRONEXThreadingHelper.SDKDispatch(() => centre = Panel.PointToScreen(new Point(Panel.Width / 2, Panel.Height / 2)));
            using (var pixel = new Bitmap(1, 1))
            {
                using (Graphics g = Graphics.FromImage(pixel))
                    g.CopyFromScreen(centre, Point.Empty, pixel.Size);
                return pixel.GetPixel(0, 0).ToArgb();
            }
        }
    }

    internal static class NvrPluginUi
    {
        public static Form WaitForForm(Func<Form, bool> match)
        {
            Form form = null;
            // Open forms are copied to an array before the search, since other threads may open or
            // close forms meanwhile.
            UiPump.WaitFor(() => (form = Application.OpenForms.Cast<Form>().ToArray().FirstOrDefault(match)) != null);
            return form;
        }
    }
}

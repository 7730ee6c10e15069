/*
 * Drives the plug-in's VxCamera and VxSDKProcessor through CameraBase's internal actions, against
 * a system read from an XML file. The tests check camera lookup, live and stored play, speed, PTZ,
 * presets, patterns, export, snapshots and stream switching. Each test instance writes SystemXml
 * to a fresh temp folder and points VXSystem.SystemFileVariable at it. It also makes camera
 * actions run on the SDK thread and sends WinForms await continuations there. Dispose closes
 * leftover forms, stops the camera, then undoes that setup. VxPluginCamera turns queued actions
 * into blocking calls; VxPluginUi finds and drives the plug-in's SDK-thread forms with bounded
 * waits.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CCVMSVxSDKIntegration;
using VxSdkNet;
using Xunit;
using Zalmelin.Security.CCVMS.Core;
using Zalmelin.Security.CCVMS.ThirdParty;

namespace CCVMS.Tests
{
    /// <summary>
    /// The VxSDK plug-in (001) against the VxSdkNet stand-in. The stand-in refuses the licence at
    /// login, so each test starts where a passed check leaves the plug-in: a VxCamera built on a
    /// system taken from the stand-in without logging in.
    /// </summary>
    public class VxPluginTests : IDisposable
    {
        /// <summary>
        /// One PTZ camera with RTSP and MJPEG interfaces, two presets, one pattern and a one-hour
        /// clip. Also an encoder whose only data source has a name different from its device. The
        /// names, counts and times the tests expect all come from here.
        /// </summary>
        private const string SystemXml = @"<System user='operator' password='secret'>
  <Device name='Gate PTZ' type='Camera'>
    <DataSource name='Gate PTZ Video' type='Video'>
      <Interface protocol='RTP_RTSP_UDP' format='H264' encoding='video/H264' multicast='true' />
      <Interface protocol='HTTP_MJPG' format='MJPEG' encoding='video/jpeg' multicast='false' />
      <Ptz>
        <Preset name='Gate' />
        <Preset name='Road' />
        <Pattern name='Fence sweep' />
      </Ptz>
      <Clip start='2023-03-10T06:00:00Z' end='2023-03-10T07:00:00Z' />
    </DataSource>
  </Device>
  <Device name='Encoder 7' type='Encoder'>
    <DataSource name='Dock' type='Video'>
      <Interface protocol='HTTP_MJPG' format='MJPEG' encoding='video/jpeg' multicast='false' />
    </DataSource>
  </Device>
</System>";

        /// <summary>
        /// Equals the clip's start. Stored-play tests start at offsets of 10 to 40 minutes into the
        /// hour, so they stay inside the recording.
        /// </summary>
        private static readonly DateTime ClipStart = new DateTime(2023, 3, 10, 6, 0, 0, DateTimeKind.Utc);
        private readonly string _folder;
        /// <summary>
        /// Set by Start and stopped in Dispose. A test that starts a second camera must stop the
        /// first one itself.
        /// </summary>
        private VxPluginCamera _camera;
        /// <summary>
        /// The await target that was in place before the constructor rerouted it, put back in
        /// Dispose. It is null when the field does not exist, and then nothing is restored.
        /// </summary>
        private readonly Control _previousAwaitTarget;

        public VxPluginTests()
        {
            IsolatedRegistry.Ensure();
            // A new folder per test, since xUnit builds a new instance of the class for each test.
            _folder = Path.Combine(Path.GetTempPath(), "vxplugin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, "system.xml"), SystemXml);
            // The file path travels through a process-wide environment variable, which Dispose
            // clears again.
            Environment.SetEnvironmentVariable(VXSystem.SystemFileVariable, Path.Combine(_folder, "system.xml"));
            // As the host starts the library: camera actions run on the SDK (UI) thread.
            typeof(CameraBase).GetProperty("RunInSdkThread", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, true);
            // Done after RunInSdkThread is set, and the replaced target is kept for Dispose.
            _previousAwaitTarget = VxPluginUi.RouteAwaitsToSdkThread();
        }

        public void Dispose()
        {
            try
            {
                // Whatever the test left open on the SDK thread (a modal box there would hold
                // every later dispatch in its nested loop) is closed before the camera stops.
                VxPluginUi.CloseAll();
                if (_camera != null)
                {
                    // Stop runs on a background thread with a 30-second join. A stop that hangs
                    // then fails the test instead of blocking the run, and the thread cannot keep
                    // the process alive.
                    var stop = new Thread(_camera.Stop) { IsBackground = true };
                    stop.Start();
                    Assert.True(stop.Join(30000), "camera did not stop");
                }
            }
            finally
            {
                // In finally, so the await target, the variable and the folder are restored even
                // when closing forms or stopping fails.
                VxPluginUi.RestoreAwaitTarget(_previousAwaitTarget);
                Environment.SetEnvironmentVariable(VXSystem.SystemFileVariable, null);
                Directory.Delete(_folder, true);
            }
        }

        /// <summary>
        /// Only the camera name and the password vary between tests. User and default password
        /// match the System element of SystemXml.
        /// </summary>
        private static SessionInfo Session(string camera, string password = "secret")
        {
            return new SessionInfo(new DVRConfiguration("127.0.0.1", "operator", password, "VX", camera, "", "", true, 3));
        }

        /// <summary>
        /// The system is built directly with the address and "none", with no login. Start is
        /// CameraBase's internal start, called synchronously through Call.
        /// </summary>
        private VxPluginCamera Start(string cameraName = "Gate PTZ", string password = "secret")
        {
            var system = new VXSystem("127.0.0.1", "none");
            _camera = new VxPluginCamera(Session(cameraName, password), system);
            Assert.True(_camera.Call("Start"));
            return _camera;
        }

        /// <summary>
        /// Polls every 20 ms for up to 10 seconds. It returns the last value read whether or not
        /// the condition held, so callers assert on the value themselves.
        /// </summary>
        private static DateTime WaitForTimestamp(VxPluginCamera camera, Func<DateTime, bool> condition)
        {
            var limit = DateTime.UtcNow.AddSeconds(10);
            DateTime time;
            while (!condition(time = camera.StoredVideoTimestampUTC()) && DateTime.UtcNow < limit)
            {
                Thread.Sleep(20);
            }
            return time;
        }

        [Fact]
        public void CameraIsFoundByDeviceNameOrElseByItsDataSourceName()
        {
            var system = new VXSystem("127.0.0.1", "none");

            // A name that matches a device returns that same device object.
            Assert.Same(system.Devices[0], new VxCamera(Session("Gate PTZ"), system).GetCamera());
            // No device is called "Dock", only the encoder's data source. The lookup therefore
            // returns the encoder, and since that source has no Ptz element, PTZ is unsupported.
            var byDataSource = new VxCamera(Session("Dock"), system);
            Assert.Equal("Encoder 7", byDataSource.GetCamera().Name);
            Assert.False(byDataSource.IsPTZSupported);
        }

        [Fact]
        public void MissingCameraFailsWithItsError()
        {
            var session = Session("Back door");

            // The constructor throws a plain Exception and also leaves its message in the
            // session's LastError.
            var error = Assert.Throws<Exception>(() => new VxCamera(session, new VXSystem("127.0.0.1", "none")));

            Assert.Equal("Specified camera was not found in DVR system.", error.Message);
            Assert.Equal(error.Message, session.LastError);
        }

        [Fact]
        public void CreateCameraReturnsNullWhenTheLicenceIsRefused()
        {
            var session = Session("Gate PTZ");

            // With the licence refused, CreateCamera gives null and leaves LastError unset.
            Assert.Null(new VxSDKProcessor().CreateCamera(session));
            Assert.Null(session.LastError);
        }

        [Fact]
        public void LivePlayShowsThePlayerPaneAndFollowsTheClock()
        {
            var camera = Start();

            Assert.True(camera.Run("PlayLive"));

            // Live play must put the live player's pane into the camera's video panel.
            Assert.Contains(camera.LivePlayer.VideoPane, camera.VideoPanel.Controls.Cast<Control>());
            var limit = DateTime.UtcNow.AddSeconds(10);
            // Waits up to 10 seconds for a first live timestamp, then requires it to fall within
            // the last five seconds of wall time.
            while (camera.LivePlayer.TimeStamp == DateTime.MinValue && DateTime.UtcNow < limit)
            {
                Thread.Sleep(20);
            }
            Assert.InRange(camera.LivePlayer.TimeStamp.ToUniversalTime(), DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow);
        }

        [Fact]
        public void StoredPlayStartsAtTheTimeAndItsTimestampMovesOn()
        {
            var camera = Start();
            // 06:10:00 UTC, inside the clip.
            var from = ClipStart.AddMinutes(10);

            Assert.True(camera.Run("PlayStored", from));

            var time = WaitForTimestamp(camera, t => t > from);
            // The timestamp must have moved past the start by at most five seconds. From 06:10:00
            // the accepted window is just after 06:10:00 up to 06:10:05.
            Assert.InRange(time, from.AddTicks(1), from.AddSeconds(5));
        }

        [Fact]
        public void SpeedChangesMoveTheStoredTimeFasterBackwardsOrNotAtAll()
        {
            var camera = Start();
            var from = ClipStart.AddMinutes(20);
            Assert.True(camera.Run("PlayStored", from));

            Assert.True(camera.Run("SetPlaySpeed", VmsPlaySpeed.Forward_x16));
            // At 16 times speed, stored time should pass 3 seconds beyond the start well within
            // the 10-second poll. The upper bound of 60 seconds allows for scheduling delays.
            var fast = WaitForTimestamp(camera, t => t > from.AddSeconds(3));
            Assert.InRange(fast, from.AddSeconds(3), from.AddSeconds(60));

            Assert.True(camera.Run("SetPlaySpeed", VmsPlaySpeed.Pause));
            // A 250 ms settle, then two readings 300 ms apart must be equal for playback to count
            // as paused.
            Thread.Sleep(250);
            var paused = camera.StoredVideoTimestampUTC();
            Thread.Sleep(300);
            Assert.Equal(paused, camera.StoredVideoTimestampUTC());

            Assert.True(camera.Run("SetPlaySpeed", VmsPlaySpeed.Reverse));
            // In reverse, time must fall below the paused value within the poll's 10 seconds.
            Assert.True(WaitForTimestamp(camera, t => t < paused) < paused);
        }

        [Fact]
        public void PanTiltZoomSendsInvertedTiltAndTheZoomDirection()
        {
            var camera = Start();
            var ptz = camera.GetCamera().DataSources[0].PTZController;

            Assert.True(camera.Run("PanTiltZoom", new PTZSpeed(20, -30)));
            // The tilt arrives negated: -30 becomes 30. A speed with no zoom part stops the zoom.
            Assert.Equal(new object[] { 20, 30, PtzController.ZoomDirections.Zoom_Stop }, new object[] { ptz.PanSpeed, ptz.TiltSpeed, ptz.ZoomDirection });

            Assert.True(camera.Run("PanTiltZoom", new PTZSpeed(-5)));
            // A single negative value ends as pan -5, tilt 5 and zoom out. The single positive
            // value below gives zoom in, so the zoom direction follows the sign.
            Assert.Equal(new object[] { -5, 5, PtzController.ZoomDirections.Zoom_Out }, new object[] { ptz.PanSpeed, ptz.TiltSpeed, ptz.ZoomDirection });

            Assert.True(camera.Run("PanTiltZoom", new PTZSpeed(7)));
            Assert.Equal(PtzController.ZoomDirections.Zoom_In, ptz.ZoomDirection);
        }

        [Fact]
        public void PresetsAreListedAndGoneTo()
        {
            var camera = Start();
            var ptz = camera.GetCamera().DataSources[0].PTZController;
            // A one-element array, because MethodInfo.Invoke writes an out parameter's value back
            // into the argument array.
            var args = new object[] { null };

            Assert.True(camera.Run("GetPresets", args));
            // Only the two presets are listed. The pattern in the same Ptz element is not.
            Assert.Equal(new[] { "Gate", "Road" }, (string[])args[0]);

            Assert.True(camera.Run("GotoPreset", "Road"));
            Assert.Equal("Road", ptz.CurrentPreset.Name);
            // An unknown preset name makes the action report false.
            Assert.False(camera.Run("GotoPreset", "Roof"));
        }

        [Fact]
        public void PatternButtonShowsThePatternsAndRunsTheChosenOne()
        {
            var camera = Start();
            var ptz = camera.GetCamera().DataSources[0].PTZController;

            // CustomAction gets the action name and an argument array holding the same name. The
            // plug-in answers by showing its pattern form on the SDK thread.
            Assert.True(camera.Run("CustomAction", "PatternsAction", new object[] { "PatternsAction" }));

            var form = VxPluginUi.WaitForForm<PatternForm>();
            var list = VxPluginUi.Find<ListBox>(form, "patternList");
            // The list is read on the form's own thread.
            Assert.Equal(new[] { "Fence sweep" }, VxPluginUi.OnUi(form, () => list.Items.Cast<string>().ToArray()));
            VxPluginUi.OnUi(form, VxPluginUi.Find<Button>(form, "runButton").PerformClick);
            // The list holds only "Fence sweep", so clicking run must start that pattern on the
            // controller.
            Assert.Equal("Fence sweep", ptz.RunningPattern.Name);
        }

        [Fact]
        public void ExportButtonWritesTheRecordedRangeToAFile()
        {
            var camera = Start();
            var file = Path.Combine(_folder, "export.mjpg");

            Assert.True(camera.Run("CustomAction", "ExportAction", new object[] { "ExportAction" }));

            var form = VxPluginUi.WaitForForm<ExportManagerForm>();
            var status = VxPluginUi.Find<Label>(form, "statusLabel");
            VxPluginUi.OnUi(form, () =>
            {
                // The range runs from 4 seconds before the clip start to 6 seconds after it, and
                // the file must end up with six images. The pickers take local time, so the UTC
                // values are converted.
                VxPluginUi.Find<DateTimePicker>(form, "startPicker").Value = ClipStart.AddSeconds(-4).ToLocalTime();
                VxPluginUi.Find<DateTimePicker>(form, "endPicker").Value = ClipStart.AddSeconds(6).ToLocalTime();
                VxPluginUi.Find<TextBox>(form, "fileBox").Text = file;
                VxPluginUi.Find<Button>(form, "exportButton").PerformClick();
            });
            // Waits for any final status: it starts with "Export" but is no longer "Exporting...".
            // The assertion that follows tells success from failure.
            VxPluginUi.WaitUntil(() => VxPluginUi.OnUi(form, () => status.Text) is string text
                                       && text.StartsWith("Export", StringComparison.Ordinal) && text != "Exporting...");

            Assert.Equal("Exported to " + file, VxPluginUi.OnUi(form, () => status.Text));
            Assert.Equal(6, VxPluginUi.JpegCount(File.ReadAllBytes(file)));
        }

        [Fact]
        public void SnapshotsAreSavedOneFilePerImage()
        {
            var camera = Start();
            var temp = Path.GetTempPath();
            // Files already present are noted, so only the new live snapshot is counted.
            var liveBefore = Directory.GetFiles(temp, "Live-*.jpg");
            camera.SessionInfo.PlayMode = VideoPlayMode.Live;
            Assert.True(camera.Run("PlayLive"));

            // The dialog may come up before the action is done, so it is answered meanwhile.
            var snapshot = Task.Run(() => camera.Run("Snapshot"));
            // One box is expected for the live snapshot. It is answered No while Run waits on
            // another thread.
            VxPluginUi.DismissSnapshotDialogs(1);
            // Result blocks until the queued Snapshot action has completed.
            Assert.True(snapshot.Result);

            var live = Directory.GetFiles(temp, "Live-*.jpg").Except(liveBefore).ToArray();
            Assert.Single(live);
            Assert.Equal(1, VxPluginUi.JpegCount(File.ReadAllBytes(live[0])));
            File.Delete(live[0]);
            // The request leaves SSL 3.0 and TLS 1.0 off for the process.
            Assert.Equal((SecurityProtocolType)0, ServicePointManager.SecurityProtocol & (SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls));

            var from = ClipStart.AddMinutes(30);
            // Earlier stored snapshots from this clip hour are removed, so the count of three
            // below is exact.
            foreach (var old in Directory.GetFiles(temp, "Recorded-2023-03-10T06*.jpg"))
            {
                File.Delete(old);
            }
            camera.SessionInfo.PlayMode = VideoPlayMode.Stored;
            Assert.True(camera.Run("PlayStored", from));
            // Paused, so the stored position holds still while the snapshots are taken.
            Assert.True(camera.Run("SetPlaySpeed", VmsPlaySpeed.Pause));
            WaitForTimestamp(camera, t => t >= from);

            // The dialog may come up before the action is done, so it is answered meanwhile.
            snapshot = Task.Run(() => camera.Run("Snapshot"));
            // A stored snapshot brings up three boxes and leaves three files, each answered No
            // here.
            VxPluginUi.DismissSnapshotDialogs(3);
            Assert.True(snapshot.Result);

            var recorded = Directory.GetFiles(temp, "Recorded-2023-03-10T06*.jpg");
            Assert.Equal(3, recorded.Length);
            // Every file must hold exactly one image.
            Assert.All(recorded, f => Assert.Equal(1, VxPluginUi.JpegCount(File.ReadAllBytes(f))));
            foreach (var f in recorded)
            {
                File.Delete(f);
            }
        }

        [Fact]
        public void SnapshotsThatCannotBeTakenFail()
        {
            // The camera has no RTSP source, so there is no live player to take one from.
            var camera = Start("Dock");
            // "Dock" has only an MJPEG interface, so live play fails and no snapshot can be taken.
            camera.SessionInfo.PlayMode = VideoPlayMode.Live;
            Assert.False(camera.Run("PlayLive"));
            Assert.False(camera.Call("Snapshot"));
            // Stopped here because the next Start replaces _camera, and Dispose stops only the
            // last camera.
            camera.Stop();

            // The VMS refuses the password.
            camera = Start(password: "wrong");
            camera.SessionInfo.PlayMode = VideoPlayMode.Live;
            // With the wrong password, live play still succeeds and only the snapshot is refused.
            Assert.True(camera.Run("PlayLive"));
            Assert.False(camera.Call("Snapshot"));
        }

        [Fact]
        public void ChangingTheStreamReplacesThePlayerAndReleasesTheOldOne()
        {
            var camera = Start();
            Assert.True(camera.Run("PlayStored", ClipStart.AddMinutes(40)));
            // The old player is kept to check below that it was released.
            var stored = camera.StoredPlayer;

            ChooseStream(camera, "mjpegButton");

            // A new stored player using the MJPEG interface replaces the old one.
            Assert.NotSame(stored, camera.StoredPlayer);
            Assert.Equal(DataInterface.StreamProtocols.HTTP_MJPG, Protocol(camera.StoredPlayer));
            AssertReleased(stored);

            Assert.True(camera.Run("PlayLive"));
            var live = camera.LivePlayer;
            ChooseStream(camera, "rtspButton");

            // The panel must hold only the new live pane; the old pane is no longer among its
            // controls.
            Assert.Equal(new Control[] { camera.LivePlayer.VideoPane }, camera.VideoPanel.Controls.Cast<Control>());
            Assert.Equal(DataInterface.StreamProtocols.RTP_RTSP_UDP, Protocol(camera.LivePlayer));
            AssertReleased(live);
        }

        private static void ChooseStream(VxPluginCamera camera, string button)
        {
            // Opens the stream dialog, then picks the radio button and confirms it with OK on the
            // form's thread.
            Assert.True(camera.Run("CustomAction", "StreamingAction", new object[] { "StreamingAction" }));
            var form = VxPluginUi.WaitForForm<StreamSelectForm>();
            VxPluginUi.OnUi(form, () =>
            {
                VxPluginUi.Find<RadioButton>(form, button).Checked = true;
                VxPluginUi.Find<Button>(form, "okButton").PerformClick();
            });
        }

        private static DataInterface.StreamProtocols Protocol(IVideoPlayer player)
        {
            // Reads PlayerBase's private data interface by reflection to learn which protocol the
            // player streams with.
            var field = typeof(IVideoPlayer).Assembly.GetType("CCVMSVxSDKIntegration.PlayerBase").GetField("_currentDataInterface", BindingFlags.Instance | BindingFlags.NonPublic);
            return ((DataInterface)field.GetValue(player)).Protocol;
        }

        /// <summary>The player's pane is gone and its video no longer plays.</summary>
        private static void AssertReleased(IVideoPlayer player)
        {
            // The old pane must be disposed. Equal timestamps 300 ms apart, after a 250 ms settle,
            // show its video stopped advancing.
            Assert.True(player.VideoPane.IsDisposed);
            Thread.Sleep(250);
            var time = player.TimeStamp;
            Thread.Sleep(300);
            Assert.Equal(time, player.TimeStamp);
        }
    }

    /// <summary>
    /// A VxCamera driven as the library drives it (its internal action calls, run by its worker
    /// thread), with read access to what it shows.
    /// </summary>
    internal sealed class VxPluginCamera : VxCamera
    {
        /// <summary>
        /// Results of completed CMD_ACT actions, in the order they complete. Run takes one result
        /// per queued action, so it assumes no other CMD_ACT completion is outstanding.
        /// </summary>
        private readonly BlockingCollection<bool> _results = new BlockingCollection<bool>();

        public VxPluginCamera(SessionInfo sessionInfo, VXSystem system) : base(sessionInfo, system)
        {
            // Completions of any other command are ignored.
            OnActionCompleted = (id, command, parameter, result, resultInt) =>
            {
                if (command == Command.CMD_ACT)
                {
                    _results.Add(result);
                }
            };
        }

        /// <summary>
        /// Expose CameraBase's protected players and panel, so tests can inspect what the camera
        /// shows.
        /// </summary>
        public ILivePlayer LivePlayer => _livePlayer;

        public IStoredPlayer StoredPlayer => _storedPlayer;

        public Control VideoPanel => _videoPanel;

        /// <summary>Calls one of CameraBase's internal members.</summary>
        public bool Call(string method, params object[] args)
        {
            // Runs the member at once on the calling thread. A void method returns null, which
            // counts as success.
            var info = typeof(CameraBase).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic);
            var result = info.Invoke(this, args);
            return result == null || (bool)result;
        }

        /// <summary>Queues the action and returns its result once the worker has run it.</summary>
        public bool Run(string method, params object[] args)
        {
            // The invoke only queues the action, and true means it was accepted. The result then
            // comes from the completion callback, with up to 15 seconds for the worker to run it.
            var info = typeof(CameraBase).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.True((bool)info.Invoke(this, args));
            bool result;
            Assert.True(_results.TryTake(out result, 15000), method + " did not complete");
            return result;
        }

        public void Stop()
        {
            Call("Stop");
        }
    }

    /// <summary>
    /// Reaching forms that the plug-in opens on the library's SDK thread. Mono lists a form in
    /// Application.OpenForms only once the X server has activated it, which depends on focus and
    /// on the other threads' windows, so forms are also taken from the messages each UI thread's
    /// loop runs (a shown form is painted at least once). Forms are touched only on their own
    /// thread, and every wait is bounded.
    /// </summary>
    internal static class VxPluginUi
    {
        /// <summary>
        /// Upper bound, in milliseconds, for every form lookup and every cross-thread call.
        /// </summary>
        private const int Timeout = 20000;
        /// <summary>
        /// Forms known to belong to the SDK thread. FormRecorder and OpenForms fill it, and
        /// OpenForms prunes disposed entries.
        /// </summary>
        private static readonly ConcurrentDictionary<Form, bool> Seen = new ConcurrentDictionary<Form, bool>();
        /// <summary>
        /// Boxes already answered, so a box that is still closing is not picked again.
        /// </summary>
        private static readonly ConcurrentDictionary<Form, bool> Dismissed = new ConcurrentDictionary<Form, bool>();
        /// <summary>
        /// Listed forms owned by other threads, kept so they are not checked again.
        /// </summary>
        private static readonly ConcurrentDictionary<Form, bool> OtherThreads = new ConcurrentDictionary<Form, bool>();

        /// <summary>
        /// Mono's WindowsFormsSynchronizationContext posts every continuation, from any UI thread,
        /// to one control made by whichever thread first touched it (often the test thread of an
        /// earlier class, which no longer pumps), so the plug-in's awaits on the SDK thread
        /// (snapshot boxes, export status) could never resume. As on .NET, where the context is
        /// per thread, they are sent back to the SDK thread while these tests run.
        /// </summary>
        private static readonly FieldInfo InvokeControl = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.Static | BindingFlags.NonPublic);
        /// <summary>
        /// Built once on the SDK thread, with its handle created, so that BeginInvoke on it runs
        /// code on that thread.
        /// </summary>
        private static readonly Lazy<Control> SdkInvokeControl = new Lazy<Control>(() =>
        {
            Control control = null;
            DALRONEXThreadingHelper.SDKDispatch(() =>
            {
                control = new Control();
                control.CreateControl();
            });
            return control;
        });

        /// <summary>
        /// Replaces Mono's static invoke_control with the SDK-thread control and returns the old
        /// one. On a runtime without that field it does nothing and returns null.
        /// </summary>
        public static Control RouteAwaitsToSdkThread()
        {
            if (InvokeControl == null)
            {
                return null;
            }
            var previous = (Control)InvokeControl.GetValue(null);
            InvokeControl.SetValue(null, SdkInvokeControl.Value);
            return previous;
        }

        public static void RestoreAwaitTarget(Control previous)
        {
            // Null means nothing was swapped, so there is nothing to restore.
            if (previous != null)
            {
                InvokeControl.SetValue(null, previous);
            }
        }

        static VxPluginUi()
        {
            // Runs once, on first use of the class, and the filter is never removed.
            Application.AddMessageFilter(new FormRecorder());
        }

        /// <summary>Notes the form of each message's window, on the thread that owns it.</summary>
        private sealed class FormRecorder : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                try
                {
                    // Only messages handled on the SDK thread are looked at. On other threads no
                    // form lookup is done.
                    var form = DALRONEXThreadingHelper.IsInSDKThread ? Control.FromHandle(m.HWnd)?.FindForm() : null;
                    if (form != null && !form.IsDisposed && form.Visible)
                    {
                        Seen[form] = true;
                    }
                }
                catch (Exception)
                {
                    // Recording never disturbs the loop.
                }
                // False lets every message go on to its window unchanged.
                return false;
            }
        }

        /// <summary>Undisposed forms of the type that belong to the SDK thread.</summary>
        public static T[] OpenForms<T>() where T : Form
        {
            Form[] listed;
            // OpenForms is copied under its lock, so it is not read while another thread changes
            // it.
            lock (Application.OpenForms)
            {
                listed = Application.OpenForms.Cast<Form>().ToArray();
            }
            var sdk = DALRONEXThreadingHelper.SDKForm;
            foreach (var form in listed.Where(f => !Seen.ContainsKey(f) && !OtherThreads.ContainsKey(f) && !f.IsDisposed))
            {
                // InvokeRequired, evaluated on the SDK thread, is false there only for forms that
                // thread owns. With no SDK form, each new form is filed as another thread's and
                // never checked again.
                if (sdk != null && OnUi(sdk, () => !form.InvokeRequired))
                {
                    Seen[form] = true;
                }
                else
                {
                    OtherThreads[form] = true;
                }
            }
            // Disposed forms are dropped, so Seen does not grow across tests.
            foreach (var form in Seen.Keys.Where(f => f.IsDisposed).ToArray())
            {
                bool ignored;
                Seen.TryRemove(form, out ignored);
            }
            return Seen.Keys.OfType<T>().Where(f => !f.IsDisposed).ToArray();
        }

        public static T WaitForForm<T>() where T : Form
        {
            T form = null;
            // Takes the first form of the type that is still shown, polling until the timeout.
            WaitUntil(() => (form = OpenForms<T>().FirstOrDefault(f => IsShown(f))) != null);
            return form;
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            // Searches the whole control tree by name. Single throws if the name matches no
            // control or several.
            Func<T> find = () => (T)form.Controls.Find(name, true).Single();
            return form.InvokeRequired ? OnUi(form, find) : find();
        }

        public static void OnUi(Control control, Action action)
        {
            OnUi(control, () =>
            {
                action();
                return true;
            });
        }

        /// <summary>Runs the function on the control's thread, failing rather than waiting forever.</summary>
        public static TResult OnUi<TResult>(Control control, Func<TResult> func)
        {
            // BeginInvoke with a bounded wait, rather than Invoke, so a thread that is stuck or
            // gone fails the test after 20 seconds. EndInvoke passes on any exception thrown by
            // func.
            var call = control.BeginInvoke(func);
            Assert.True(call.AsyncWaitHandle.WaitOne(Timeout), "UI thread did not answer");
            return (TResult)control.EndInvoke(call);
        }

        public static void WaitUntil(Func<bool> condition)
        {
            var limit = DateTime.UtcNow.AddMilliseconds(Timeout);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < limit, "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>Whether the form is still up; a form whose window is gone counts as closed.</summary>
        private static bool IsShown(Form form)
        {
            try
            {
                // Checks the handle before marshalling, because BeginInvoke on a control without a
                // handle throws.
                return !form.IsDisposed && form.IsHandleCreated && OnUi(form, () => !form.IsDisposed && form.Visible);
            }
            catch (Exception ex) when (ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                return false;
            }
        }

        private static bool IsSnapshotBox(Form form)
        {
            try
            {
                // Snapshot boxes are recognised by their caption, and already answered ones are
                // skipped.
                return !Dismissed.ContainsKey(form) && IsShown(form) && OnUi(form, () => form.Text) == "View Snapshot";
            }
            catch (Exception ex) when (ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>Answers "No" to the given number of "View Snapshot" message boxes.</summary>
        public static void DismissSnapshotDialogs(int count)
        {
            for (var i = 0; i < count; i++)
            {
                Form box = null;
                // Each pass waits for a new unanswered box, marks it before answering, and waits
                // until it is gone before looking for the next.
                WaitUntil(() => (box = OpenForms<Form>().FirstOrDefault(IsSnapshotBox)) != null);
                Dismissed[box] = true;
                Answer(box);
                WaitUntil(() => !IsShown(box));
            }
        }

        private static void Answer(Form box)
        {
            OnUi(box, () =>
            {
                // Set on the form's own thread before closing, so a caller waiting on ShowDialog
                // sees No.
                box.DialogResult = DialogResult.No;
                box.Close();
            });
        }

        /// <summary>Closes every form the plug-in's actions left shown, each on its own thread.</summary>
        public static void CloseAll()
        {
            // Only the pattern and export forms and unanswered snapshot boxes are closed. Any
            // other form is left alone.
            foreach (var form in OpenForms<Form>().Where(f => f is PatternForm || f is ExportManagerForm || IsSnapshotBox(f)))
            {
                try
                {
                    Dismissed[form] = true;
                    Answer(form);
                    WaitUntil(() => !IsShown(form));
                }
                catch (Exception ex) when (ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    // Already gone.
                }
            }
        }

        /// <summary>Number of JPEG images (start-of-image markers followed by a JFIF/EXIF segment).</summary>
        public static int JpegCount(byte[] data)
        {
            var count = 0;
            // The test i + 3 < Length keeps the four-byte window inside the array, so an input
            // shorter than four bytes counts 0.
            for (var i = 0; i + 3 < data.Length; i++)
            {
                // Masking the fourth byte with F0 accepts any value from E0 to EF, so a JFIF, an
                // EXIF or any other APPn segment after the start marker counts as one image.
                if (data[i] == 0xFF && data[i + 1] == 0xD8 && data[i + 2] == 0xFF && (data[i + 3] & 0xF0) == 0xE0)
                {
                    count++;
                }
            }
            return count;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using NvrStandIn;
using Xunit;
using Zalmelin.Security.CCVMS.Core;
using Zalmelin.Security.CCVMS.Remoting;
using Zalmelin.Security.CCVMS.ThirdParty;
using Zalmelin.Security.CCVMS.UserInterface;

namespace CCVMS.Tests
{
    /// <summary>
    /// The in-process video path (VideoLocalImpl): the NVR plug-in's (003) viewer driven through
    /// PerformAction against the NVR stand-in on 127.0.0.1, and the host stand-in's start.
    /// </summary>
    public class LocalPathTests : IDisposable
    {
        readonly NvrServer _nvr;
        readonly List<LocalPathTile> _tiles = new List<LocalPathTile>();

        public LocalPathTests()
        {
            IsolatedRegistry.Ensure();
            _nvr = LocalPathUi.StartNvr();
        }

        public void Dispose()
        {
            foreach (var tile in _tiles)
                tile.Dispose();
            _nvr.Dispose();
        }

        LocalPathTile Tile()
        {
            var tile = new LocalPathTile();
            _tiles.Add(tile);
            return tile;
        }

        [Fact]
        public void HostStandInStartsThePluginViewerAndItsLicenceRefusalShowsThePanel()
        {
            string configDir = Path.Combine(Path.GetTempPath(), "localpath-host-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(configDir);
            Form window = HostConsole.Program.CreateHostWindow(new[]
            {
                "--plugin", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZalmelinPlugin.dll"),
                "--viewer", "ZalmelinPlugin.JalsavexZalmelinPlugin", "--mode", "stored",
                "--dvr", "127.0.0.1", "--user", "operator", "--password", "nvr-operator", "--camera", "1",
                "--privilege", "3", "--event", "2024-05-01T10:00:00Z", "--config-dir", configDir,
            });
            try
            {
                window.Show();
                var viewer = window.Controls.OfType<ZalmelinPlugin.JalsavexZalmelinPlugin>().Single();
                UiPump.WaitFor(() => LocalPathTile.ErrorText(viewer) != null);

                Assert.Equal("Viewer is currently not licensed", LocalPathTile.ErrorText(viewer));
                Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0), viewer.StoredDateAndTime);
                // Nothing got past the check: no session was opened.
                Assert.Null(LocalPathTile.Token(viewer));
            }
            finally
            {
                window.Dispose();
                Directory.Delete(configDir, true);
            }
        }

        [Fact]
        public void LiveVideoFillsTheRenderAreaAndKeepsItsSessionAlive()
        {
            var tile = Tile();
            Assert.Null(tile.Do(VmsViewerAction.Initialize));
            tile.LicensePlugin();
            tile.Do(VmsViewerAction.PlayLive);

            Control video = Control.FromHandle(new IntPtr(VideoSessionManager.Instance.GetLivehWnd(LocalPathTile.Token(tile.Viewer))));
            Assert.Same(tile.Area, video.Parent);
            // The render area keeps the video control (the SDK thread's) at its own size.
            // (Not resized here: Mono applies a window's new size from X events that either UI
            // thread may read, so a resize can leave the viewer's inner layout behind.)
            UiPump.WaitFor(() => video.Bounds == tile.Area.ClientRectangle);

            // Frames from the NVR's live feed are drawn in the render area, and the poll keeps the
            // session's heartbeat.
            UiPump.WaitFor(() => LocalPathUi.Field(tile.Camera, "d_last_frame") != null);
            DateTime before = DateTime.UtcNow;
            UiPump.Pump(2500);
            Assert.True(tile.Session.Info.LastHeartbeatTimeUTC >= before);
            Assert.True(LocalPathUi.ColoursOnScreen(tile.Area) > 2);
            Assert.True(tile.Viewer.IsLiveForTest());
            Assert.Null(LocalPathTile.ErrorText(tile.Viewer));

            // Configuration the host sets once the session exists reaches the session too.
            tile.Viewer.CameraConfiguration = "<Conf/>";
            Assert.Equal("<Conf/>", tile.Session.Info.CameraConfigurationXML);
        }

        [Fact]
        public void StoredVideoFromATimePausesAndResumesWithItsTimeOnTheBar()
        {
            var tile = Tile();
            tile.Do(VmsViewerAction.Initialize);
            tile.LicensePlugin();
            DateTime from = new DateTime(DateTime.UtcNow.AddHours(-1).Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, DateTimeKind.Utc);
            Assert.Null(tile.Do(VmsViewerAction.PlayStored, from));

            UiPump.WaitFor(() => LocalPathUi.Field(tile.Camera, "d_last_frame") != null);
            UiPump.Pump(1500);
            DateTime shown = tile.Bar.GetFrameTimeUTC();
            Assert.InRange(shown, from, from.AddSeconds(10));
            Assert.False(tile.Viewer.IsLiveForTest());

            Assert.Null(tile.Do(VmsViewerAction.PausePlay));
            UiPump.Pump(1500);
            DateTime paused = tile.Bar.GetFrameTimeUTC();
            UiPump.Pump(1500);
            Assert.Equal(paused, tile.Bar.GetFrameTimeUTC());

            Assert.Null(tile.Do(VmsViewerAction.PlayForwards));
            UiPump.WaitFor(() => tile.Bar.GetFrameTimeUTC() > paused);
            Assert.InRange(tile.Bar.GetFrameTimeUTC(), paused, paused.AddSeconds(10));
        }

        [Fact]
        public void PresetsAndPanTiltReachTheNvr()
        {
            var tile = Tile();
            tile.Do(VmsViewerAction.Initialize);
            tile.LicensePlugin();
            tile.Do(VmsViewerAction.PlayLive);

            var presets = ((VMSLightboxPresetsPane)LocalPathUi.Field(tile.Viewer, "_presetsPane")).PTZPresets;
            Assert.Equal(new[] { "Door", "Preset 1", "Preset 3", "Window" }, presets.Keys.OrderBy(k => k));

            Assert.Null(tile.Do(VmsViewerAction.GotoPreset, "Door"));
            Assert.Null(tile.Do(VmsViewerAction.PanLeft));
            Assert.Null(tile.Do(VmsViewerAction.StopPan));
            UiPump.WaitFor(() => _nvr.PtzRequests.Length >= 3);

            PtzRequest[] requests = _nvr.PtzRequests;
            Assert.Equal("2", requests[0].GoPreset);
            Assert.StartsWith("-", requests[1].Move);
            Assert.EndsWith(".0.0", requests[1].Move);
            Assert.Equal("0.0.0", requests[2].Move);
            Assert.All(requests, r => Assert.Equal("1", r.CameraId));
        }

        [Fact]
        public void SnapshotOfTheLatestFrameSucceeds()
        {
            var tile = Tile();
            tile.Do(VmsViewerAction.Initialize);
            tile.LicensePlugin();
            tile.Do(VmsViewerAction.PlayLive);

            UiPump.WaitFor(() => LocalPathUi.Field(tile.Camera, "d_last_frame") != null);
            Assert.Null(tile.Do(VmsViewerAction.TakeSnapshot));
        }

        [Fact]
        public void ASnapshotTheCameraRefusesShowsTheCamerasReason()
        {
            // Before any frame there is nothing to copy; the session's error text reaches the
            // panel in place of the viewer's generic message.
            var tile = Tile();
            tile.Do(VmsViewerAction.Initialize);
            tile.LicensePlugin();
            Assert.Equal("'Snapshot' Failed", tile.Do(VmsViewerAction.TakeSnapshot));
        }

        [Fact]
        public void APlaybackTheNvrRefusesShowsItsReasonOnTheErrorPanel()
        {
            // The plug-in's own check against the NVR refuses (the stand-in holds no plug-in
            // licence); the camera's failure comes back through the session poll.
            var tile = Tile();
            tile.Do(VmsViewerAction.Initialize);
            tile.Do(VmsViewerAction.PlayLive);

            UiPump.WaitFor(() => LocalPathTile.ErrorText(tile.Viewer) != null);
            Assert.Equal("The NVR does not have the Zalmelin plugin license", LocalPathTile.ErrorText(tile.Viewer));
        }

        [Fact]
        public void LostVideoShowsTheErrorPanelAndItsReturnHidesIt()
        {
            var tile = Tile();
            tile.Do(VmsViewerAction.Initialize);
            tile.LicensePlugin();
            tile.Do(VmsViewerAction.PlayLive);
            UiPump.WaitFor(() => LocalPathUi.Field(tile.Camera, "d_last_frame") != null);

            // The stream drops; the plug-in's frame countdown is cut short to keep the test fast.
            var streamer = (NS_CLI.Streamer)LocalPathUi.Field(tile.Camera, "d_streamer");
            streamer.stop();
            LocalPathUi.SetField(tile.Camera, "d_heartbeat_count", 0);
            UiPump.WaitFor(() => LocalPathTile.ErrorText(tile.Viewer) != null);
            Assert.Equal("Video has been lost", LocalPathTile.ErrorText(tile.Viewer));

            // Asking for live video again brings frames back, and the poll hides the panel.
            tile.Do(VmsViewerAction.PlayLive);
            UiPump.WaitFor(() => LocalPathTile.ErrorText(tile.Viewer) == null);
        }

        [Fact]
        public void ClosingOneTileEndsOnlyItsOwnSession()
        {
            var first = Tile();
            first.Do(VmsViewerAction.Initialize);
            var second = Tile();
            second.Do(VmsViewerAction.Initialize);
            string firstToken = LocalPathTile.Token(first.Viewer), secondToken = LocalPathTile.Token(second.Viewer);
            VideoSession firstSession = first.Session;

            first.Form.Dispose();
            // A second call, as viewLive makes when the tile went away during start-up.
            ((VideoLocalImpl)LocalPathUi.Field(first.Viewer, "_sdkImpl")).OnHandleDestroyed(null);

            UiPump.WaitFor(() => !LocalPathTile.Sessions().ContainsKey(firstToken) && !firstSession.IsDeleting);
            Assert.True(LocalPathTile.Sessions().ContainsKey(secondToken));
            Assert.True(second.Session.IsSessionValid);
        }
    }

    /// <summary>
    /// One viewer tile of the NVR plug-in in a window, past the viewer's licence check (the state
    /// a passed check leaves is set here).
    /// </summary>
    internal sealed class LocalPathTile : IDisposable
    {
        static readonly Type ViewerBase = typeof(VMSViewerBaseGeneric<IRemoteServerWebInterface>);

        public readonly Form Form;
        public readonly ZalmelinPlugin.JalsavexZalmelinPlugin Viewer;

        public LocalPathTile()
        {
            Form = new Form { ClientSize = new Size(640, 480), StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
            Viewer = new ZalmelinPlugin.JalsavexZalmelinPlugin { Dock = DockStyle.Fill };
            Viewer.LiveDVRAddress = "127.0.0.1";
            Viewer.LiveDVRUsername = "operator";
            Viewer.LiveDVRPassword = "nvr-operator";
            Viewer.LiveCameraIdentity = "1";
            Viewer.LivePrivilege = 3;
            Form.Controls.Add(Viewer);
            Form.Show();
            UiPump.Pump(100);
            ViewerBase.GetField("_licensed", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Viewer, true);
        }

        public VMSRenderArea Area { get { return (VMSRenderArea)LocalPathUi.Field(Viewer, "_renderArea"); } }
        public VMSCameraControlBar Bar { get { return (VMSCameraControlBar)LocalPathUi.Field(Viewer, "_cameraControlBar"); } }
        public VideoSession Session { get { return Sessions()[Token(Viewer)]; } }
        public CameraBase Camera { get { return Session.Camera; } }

        /// <summary>
        /// Runs the action on a worker thread, as the viewer's action queue does, while this
        /// thread keeps the window's messages moving; gives the error panel's text afterwards
        /// (null when the action succeeded).
        /// </summary>
        public string Do(VmsViewerAction action, params object[] args)
        {
            Task run = Task.Run(() => Viewer.PerformAction(action, args));
            UiPump.WaitFor(() => run.IsCompleted);
            run.Wait();
            return ErrorText(Viewer);
        }

        /// <summary>The plug-in's equivalent of a passed licence check: its NVR licence flag.</summary>
        public void LicensePlugin()
        {
            LocalPathUi.SetField(Camera, "d_is_licensed", true);
        }

        public static string ErrorText(Control viewer)
        {
            var panel = (Control)ViewerBase.GetField("_errorPanel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(viewer);
            return panel == null ? null : ((VMSErrorPanel)panel).Message;
        }

        public static string Token(Control viewer)
        {
            return (string)LocalPathUi.Field(LocalPathUi.Field(viewer, "_sdkImpl"), "_sessionToken");
        }

        public static Dictionary<string, VideoSession> Sessions()
        {
            return (Dictionary<string, VideoSession>)LocalPathUi.Field(VideoSessionManager.Instance, "_sessions");
        }

        public void Dispose()
        {
            if (!Form.IsDisposed)
                Form.Dispose();
            UiPump.Pump(50);
        }
    }

    internal static class LocalPathViewerExtensions
    {
        public static bool IsLiveForTest(this Control viewer)
        {
            return ((ISDKInterface)LocalPathUi.Field(viewer, "_sdkImpl")).IsLive;
        }
    }

    internal static class LocalPathUi
    {
        /// <summary>
        /// The plug-in reaches its NVR on a fixed port; another test run may hold it for a while.
        /// </summary>
        public static NvrServer StartNvr()
        {
            DateTime end = DateTime.UtcNow.AddSeconds(60);
            while (true)
            {
                var nvr = new NvrServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "nvr-data.json"), "127.0.0.1", NvrServer.DefaultPort);
                try
                {
                    nvr.Start();
                    return nvr;
                }
                catch (Exception ex) when ((ex is HttpListenerException || ex is System.Net.Sockets.SocketException) && DateTime.UtcNow < end)
                {
                    Thread.Sleep(500);
                }
            }
        }



        public static int ColoursOnScreen(Control control)
        {
            using (var screen = new Bitmap(control.Width, control.Height))
            {
                using (var g = Graphics.FromImage(screen))
                    g.CopyFromScreen(control.PointToScreen(Point.Empty), Point.Empty, screen.Size);
                var colours = new HashSet<int>();
                for (int x = 0; x < screen.Width; x += 4)
                    for (int y = 0; y < screen.Height; y += 4)
                        colours.Add(screen.GetPixel(x, y).ToArgb());
                return colours.Count;
            }
        }

        public static object Field(object target, string name)
        {
            return FindField(target.GetType(), name).GetValue(target);
        }

        public static void SetField(object target, string name, object value)
        {
            FindField(target.GetType(), name).SetValue(target, value);
        }

        static FieldInfo FindField(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return field;
            }
            throw new MissingFieldException(name);
        }
    }
}

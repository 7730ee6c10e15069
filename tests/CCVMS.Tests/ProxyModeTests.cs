using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using NvrStandIn;
using Xunit;
using Zalmelin.Security.CCVMS.Core;
using Zalmelin.Security.CCVMS.Remoting;
using Zalmelin.Security.CCVMS.ThirdParty;
using Zalmelin.Security.CCVMS.ThirdParty.Utils;
using Zalmelin.Security.CCVMS.UserInterface;

namespace CCVMS.Tests
{
    /// <summary>
    /// The video proxy mode, in the one process Mono allows (no net.pipe client, no duplex
    /// callbacks, no named kernel objects across processes): a viewer tile's
    /// RemotingSDKImplBase handed the proxy's service object, which serves the NVR plug-in's
    /// (003) processor through VideoSessionManager against the NVR stand-in on 127.0.0.1.
    /// </summary>
    public class ProxyModeTests : IDisposable
    {
        const string DiagnosticKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Seltenor\Command Centre FT";

        readonly NvrServer _nvr;
        readonly Form _form;
        readonly VMSRenderArea _area;
        readonly RemotingSDKImplBase<IRemoteServerWebInterface> _tile;
        readonly List<DateTime> _frameTimes = new List<DateTime>();
        readonly List<string> _errors = new List<string>();
        readonly List<string> _lastErrors = new List<string>();
        int _errorThread;
        CameraBase _camera;

        public ProxyModeTests()
        {
            IsolatedRegistry.Ensure();

            _nvr = new NvrServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "nvr-data.json"), "127.0.0.1", NvrServer.DefaultPort);
            _nvr.Start();

            // As the proxy's LaunchThirdParty does: the plug-in's processor starts on the SDK thread.
            var processor = (SimpleSDKProcessor)Activator.CreateInstance(typeof(ZalmelinPlugin.JalsavexZalmelinPlugin).Assembly.GetType("ZalmelinPlugin.SDKProcessor"), true);
            DALRONEXThreadingHelper.SDKDispatch(() => VideoSessionManager.Instance.Startup(processor, true));

            _area = new VMSRenderArea { Dock = DockStyle.Fill };
            _form = new Form { Width = 640, Height = 400 };
            _form.Controls.Add(_area);
            _form.Show();

            _tile = new RemotingSDKImplBase<IRemoteServerWebInterface>(new[] { VmsPlaySpeed.Pause, VmsPlaySpeed.Forward });
            _tile.GetRenderArea += () => _area;
            _tile.SetFrameTime += t => _frameTimes.Add(t);
            _tile.SetLastError += e => _lastErrors.Add(e);
            _tile.OnError += (e, image) => { _errors.Add(e); _errorThread = Thread.CurrentThread.ManagedThreadId; };
            _tile.Connect(new VideoRemoteProxyImpl());
        }

        public void Dispose()
        {
            _tile.OnHandleDestroyed(null);
            // The camera stops talking to the NVR only once its session has ended.
            if (_camera != null)
                UiPump.WaitFor(() => typeof(CameraBase).GetField("_videoPanel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_camera) == null);
            _form.Dispose();
            _nvr.Dispose();
        }

        /// <summary>Opens the tile's session on the NVR's first camera and gives its camera.</summary>
        CameraBase InitializeLobby()
        {
            Assert.Equal(ActionResult.Succeeded, _tile.Initialize(new DVRConfiguration("127.0.0.1", "operator", "nvr-operator", "1", "1", "", "", true, 2)));
            _camera = ProxyModeSessions.Camera(_tile);
            return _camera;
        }

        [Fact]
        public void ProxyServesATilesSessionFromThePluginProcessor()
        {
            Assert.Equal(ActionResult.Succeeded, _tile.LoginDVRServer("127.0.0.1", "operator", "nvr-operator"));
            CameraBase camera = InitializeLobby();
            string token = camera.SessionInfo.Token;
            // The state the plug-in's passed licence check leaves.
            camera.GetType().GetField("d_is_licensed", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(camera, true);

            Assert.Equal(ActionResult.Succeeded, _tile.PlayLive());
            Assert.True(_tile.IsLive);
            Control video = _area.Controls.Cast<Control>().Single();
            // The render area keeps the video control (the SDK thread's) at its own size.
            UiPump.WaitFor(() => video.Bounds == _area.ClientRectangle);

            string[] presets;
            Assert.Equal(ActionResult.Succeeded, _tile.GetPTZPresets(out presets));
            Assert.Equal(new[] { "Preset 1", "Door", "Preset 3", "Window" }, presets);
            UiPump.WaitFor(() => _frameTimes.Count > 0);
            Assert.Empty(_errors);

            _tile.OnHandleDestroyed(null);
            _tile.OnHandleDestroyed(null);
            Assert.Empty(_area.Controls);
            UiPump.WaitFor(() => ProxyModeSessions.Camera(token) == null);
        }

        [Fact]
        public void PluginFailureReachesTheTilesErrorPanelOnTheUIThread()
        {
            InitializeLobby();

            // Unlicensed, the camera refuses to play; the failure comes back through the poll.
            _tile.PlayLive();

            UiPump.WaitFor(() => _errors.Count > 0);
            Assert.Equal(new[] { "The NVR does not have the Zalmelin plugin license" }, _errors);
            Assert.Equal(_errors, _lastErrors);
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, _errorThread);
        }

        [Fact]
        public void DiagnosticTabIsTheTilesVideoWindowAndReceivesTheCamerasLog()
        {
            Registry.SetValue(DiagnosticKey, "VideoShowDiagnosticTab", 1);
            try
            {
                InitializeLobby();
            }
            finally
            {
                Registry.SetValue(DiagnosticKey, "VideoShowDiagnosticTab", 0);
            }

            // The window the proxy hands the tile to embed. (Not embedded here: under Mono a
            // control tree spanning the SDK and UI threads is laid out by both at once.)
            int hwnd = new VideoRemoteProxyImpl().GetLivehWnd(_camera.SessionInfo.Token);
            var view = Assert.IsType<RemoteDiagnosticControl>(Control.FromHandle(new IntPtr(hwnd)));
            Assert.Equal(new[] { "Video", "Information", "Configuration", "Settings" },
                view.tabControl.TabPages.Cast<TabPage>().Select(p => p.Text));
            DiagnosticMessageControl log = ProxyModeUi.Find<DiagnosticMessageControl>(view);

            UiPump.WaitFor(() => ProxyModeUi.Messages(log).Contains("Found camera | name = [Lobby]"));
        }

        [Fact]
        public void ShuttingTheSessionManagerDownEndsItsSessions()
        {
            // A manager of its own, so that the process-wide one stays up for the other tests.
            var manager = (VideoSessionManager)Activator.CreateInstance(typeof(VideoSessionManager), true);
            var processor = new SessionEndRecorder();
            typeof(VideoSessionManager).GetField("_sdkProcessor", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, processor);
            SessionInfo info;
            Assert.Equal(ActionResult.Succeeded, manager.CreateSession(new DVRConfiguration("127.0.0.1", "operator", "nvr-operator", "1", "1", "", "", true, 2), out info));

            manager.Dispose();
            UiPump.WaitFor(() => processor.Ended.Contains(info.Token));
        }
    }

    /// <summary>The camera's worker queue (SafeThread) and its requests, without a camera.</summary>
    public class CameraWorkerQueueTests
    {
        [Fact]
        public void ACameraWorkersQueueIsLeftEmptyAndOpenWhenTheWorkerEnds()
        {
            // The first worker ends while its queue (of two) is full; the second only looks at
            // what is queued.
            var release = new ManualResetEvent(false);
            int runs = 0;
            ActionRequest stale = null;
            SafeThread worker = null;
            worker = new SafeThread("test worker", () =>
            {
                if (Interlocked.Increment(ref runs) == 1)
                    release.WaitOne();
                else
                    worker.CheckRequest(ref stale);
            });
            worker.QueueSize = 2;
            Assert.True(worker.Create());
            Assert.True(worker.CallWorker(ActionRequest.MakeAction(null, false, true)));
            Assert.True(worker.CallWorker(ActionRequest.MakeAction(null, false, true)));
            release.Set();
            UiPump.WaitFor(() => !worker.ThreadExists());

            // A request with no worker is refused at once.
            Task<bool> late = Task.Run(() => worker.CallWorker(ActionRequest.MakeAction(null, false, true)));
            Assert.True(late.Wait(5000));
            Assert.False(late.Result);

            // A new worker is not handed the requests already answered.
            Assert.True(worker.Create());
            UiPump.WaitFor(() => runs == 2 && !worker.ThreadExists());
            Assert.Null(stale);

            // A wait with a time limit ends at that limit when nothing completes the request.
            ActionRequest request = ActionRequest.MakeRequest(Command.CMD_INIT);
            Assert.True(Task.Run(() => { request.WaitForComplete(100); }).Wait(5000));
        }
    }

    /// <summary>A processor that records the sessions it is told have ended.</summary>
    internal sealed class SessionEndRecorder : SimpleSDKProcessor
    {
        public readonly List<string> Ended = new List<string>();

        public override CameraBase CreateCamera(SessionInfo sessionInfo)
        {
            return null;
        }

        public override ActionResult OnSessionEnd(SessionInfo info)
        {
            Ended.Add(info.Token);
            return ActionResult.Succeeded;
        }
    }

    internal static class ProxyModeSessions
    {
        /// <summary>The camera of the session VideoSessionManager holds for the tile, or null.</summary>
        public static CameraBase Camera(RemotingSDKImplBase<IRemoteServerWebInterface> tile)
        {
            var token = (string)typeof(RemotingSDKImplBase<IRemoteServerWebInterface>).GetField("_sessionToken", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tile);
            return token == null ? null : Camera(token);
        }

        public static CameraBase Camera(string token)
        {
            const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
            VideoSessionManager manager = VideoSessionManager.Instance;
            var sessions = (IDictionary)typeof(VideoSessionManager).GetField("_sessions", Private).GetValue(manager);
            lock (typeof(VideoSessionManager).GetField("_lockAllSessions", Private).GetValue(manager))
            {
                object session = sessions[token];
                return session == null ? null : (CameraBase)session.GetType().GetProperty("Camera").GetValue(session);
            }
        }
    }

    internal static class ProxyModeUi
    {
        public static T Find<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                T found = child as T ?? Find<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>The Message column of the list, read on the list's own (SDK) thread.</summary>
        public static string[] Messages(ListView list)
        {
            string[] messages = null;
            list.Invoke((MethodInvoker)(() =>
                messages = list.Items.Cast<ListViewItem>().Select(i => i.SubItems[3].Text).ToArray()));
            return messages;
        }
    }
}

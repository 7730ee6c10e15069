/*
 * Drives the viewer's camera control bar, lightbox panes and toolbar controls on real shown
 * WinForms forms, and checks what reaches an SDK double that records each call as a
 * "Name(argument)" string. ControlBarTestHost builds a ControlBarTestViewer over a
 * ControlBarTestSdk, shows it, and reaches private fields and protected handlers by reflection.
 * Tests then pump messages on their own thread until an expected string turns up in the call list.
 * The viewer's settings file name and event mode travel through statics that must be set before
 * the viewer is built. Dispose resets the mode and deletes that settings file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
using Zalmelin.Security.CCVMS.Core;
using Zalmelin.Security.CCVMS.Remoting;
using Zalmelin.Security.CCVMS.UserInterface;

namespace CCVMS.Tests
{
    /// <summary>
    /// The camera control bar as the viewer joins it: its buttons, trackbar and hotkeys reach the
    /// viewer's actions, which are recorded where they reach the SDK side.
    /// </summary>
    public class ControlBarTests
    {
        [Fact]
        public void EachKindOfBarButtonReachesItsViewerAction()
        {
            using (var host = ControlBarTestHost.StartStored(DateTime.UtcNow.AddHours(-1)))
            {
                // Drops the Initialize and PlayStored calls made by the start, so each wait below
                // can be met only by a call the clicked item makes.
                host.Sdk.Clear();
                // Plain item: Play sends PlayForwards, which sets the Forward speed.
                host.Button<VMSToolbarItem>("_playButton").PerformClick();
                host.WaitForCall("SetPlaySpeed(Forward)");

                // Tap item: press steps a frame, release settles into pause.
                var step = host.Button<VMSToolbarTapItem>("_stepForwardsButton");
                // Press and release are separate handler calls at (5,5), so the tap item sees both
                // edges. Two waits follow: one for the step and one for the pause.
                ControlBarTestHost.CallProtected(step, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                ControlBarTestHost.CallProtected(step, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                host.WaitForCall("StepForward()");
                host.WaitForCall("SetPlaySpeed(Pause)");

                // Toggle item: unpins the advanced options, then pins them again.
                var unpin = host.Button<VMSToolbarToggleItem>("_unpinButton");
                unpin.PerformClick();
                // Each click flips the viewer's private pin flag. Waiting for the new value before
                // clicking again means the second click starts from the state the first one left.
                host.WaitFor(() => !host.ViewerField<bool>("_advancedOptionsPinned"));
                unpin.PerformClick();
                host.WaitFor(() => host.ViewerField<bool>("_advancedOptionsPinned"));

                // Expander: shows the advanced options.
                ControlBarTestHost.CallPublic(host.BarField<object>("_expanderButton"), "PerformClick");
                host.WaitFor(() => host.ViewerField<Control>("_advancedOptions").Visible);

                // Settings button: a left click opens the settings lightbox directly.
                var gear = host.BarField<ImageButton>("_settingsButton");
                ControlBarTestHost.CallProtected(gear, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                // The lightbox is read at once, without a wait, so the test expects the click to
                // set it before returning. Its reference is kept to tell the next lightbox apart.
                object settingsLightbox = host.ViewerField<object>("_lightbox");
                Assert.NotNull(settingsLightbox);

                // Date selection opens another lightbox, the time jump.
                host.Button<VMSToolbarItem>("_dateSelectionButton").PerformClick();
                // This compares references, so it passes only when a different lightbox object
                // replaces the settings one, not when the field is merely non-null.
                host.WaitFor(() => host.ViewerField<object>("_lightbox") != settingsLightbox);
            }
        }

        [Fact]
        public void TrackbarDragPlaysStoredAtDropTimeAndLiveEdgeGoesLive()
        {
            DateTime playTime = DateTime.UtcNow.AddHours(-1);
            using (var host = ControlBarTestHost.StartStored(playTime))
            {
                Control trackbar = host.BarField<Control>("_trackbar");

                // Centring the trackbar on the play time first gives the drag a known reference,
                // so the drop time depends only on the pixel offset.
                host.SettleTrackbarAt(playTime);
                int centre = trackbar.Width / 2;
                // 1024 / height milliseconds per pixel, so 100 px left of the play time.
                DateTime expected = playTime.AddMilliseconds(-100 * (1024 / trackbar.Height));
                host.Drag(trackbar, centre, centre - 100);
                host.WaitForCall("PlayStored(" + expected.ToString("o") + ")");

                // A frame two seconds before now puts the trackbar near its live edge. The test
                // expects a drop to the right from there to give PlayLive rather than a stored
                // seek.
                DateTime nearLive = DateTime.UtcNow.AddSeconds(-2);
                host.SettleTrackbarAt(nearLive);
                host.Drag(trackbar, centre, centre + 100);
                host.WaitForCall("PlayLive()");
            }
        }

        [Fact]
        public void FailedActionPutsBarInErrorStateAndDisablesItsButtons()
        {
            using (var host = ControlBarTestHost.StartStored(DateTime.UtcNow.AddHours(-1)))
            {
                // Record still logs this exact call but returns Failed for it, and the test
                // expects that to switch the bar into its error state.
                host.Sdk.FailingCall = "SetPlaySpeed(Reverse)";
                var play = host.Button<VMSToolbarItem>("_playButton");
                host.Button<VMSToolbarItem>("_playBackwardsButton").PerformClick();
                host.WaitFor(() => host.Bar.InErrorState);

                Assert.False(play.Enabled);
                Assert.False(host.BarField<Control>("_trackbar").Enabled);
                // The settings button stays enabled in the error state, while play and the
                // trackbar do not.
                Assert.True(host.BarField<ImageButton>("_settingsButton").Enabled);

                // The call count is taken before the click and checked again after 300 ms of
                // pumping. An equal count shows that clicking the disabled play button sent
                // nothing to the SDK.
                int calls = host.Sdk.Calls.Length;
                play.PerformClick();
                host.Pump(300);
                Assert.Equal(calls, host.Sdk.Calls.Length);
            }
        }

        [Theory]
        [InlineData(VmsEventPlaybackMode.Loop)]
        [InlineData(VmsEventPlaybackMode.Pause)]
        public void PlayingOutOfTheEventWindowLoopsOrPausesAsModeSays(VmsEventPlaybackMode mode)
        {
            DateTime eventTime = DateTime.UtcNow.AddHours(-1);
            // This is set before Create because the base constructor reads the mode; the host's
            // Dispose sets it back to Loop for later tests.
            ControlBarTestViewer.EventModeForNextViewer = mode;
            using (var host = ControlBarTestHost.Create())
            {
                // Default settings: 15 s before and after the event.
                host.Viewer.StoredDateAndTime = eventTime;
                // Playback starts at event minus 15 s, the start of the window.
                host.Start(VmsViewerAction.PlayStored, eventTime.AddSeconds(-15));

                host.SettleTrackbarAt(eventTime);
                // Without this Clear, the PlayStored(event minus 15 s) made by Start would already
                // match the loop expectation below, and the wait would pass at once.
                host.Sdk.Clear();
                // Event plus 16 s is one second past the window's end. It arrives from a pool
                // thread, as an SDK frame time would.
                host.Sdk.RaiseFrameTime(eventTime.AddSeconds(16));

                if (mode == VmsEventPlaybackMode.Loop)
                    host.WaitForCall("PlayStored(" + eventTime.AddSeconds(-15).ToString("o") + ")");
                else
                    host.WaitForCall("SetPlaySpeed(Pause)");
            }
        }

        [Fact]
        public void CtrlHotkeyShowsHintsAndClicksItsButton()
        {
            using (var host = ControlBarTestHost.StartStored(DateTime.UtcNow.AddHours(-1)))
            {
                // Ctrl goes down through the viewer's key preview, and the hints are expected to
                // show at once, without pumping.
                host.Key(ControlBarTestHost.WM_KEYDOWN, Keys.ControlKey);
                Assert.True(host.Bar.HotkeysVisible);

                // No Ctrl key-up has been sent, so Ctrl still counts as held when G goes down and
                // up. The test expects that combination to click a button that pauses.
                host.Key(ControlBarTestHost.WM_KEYDOWN, Keys.G);
                host.Key(ControlBarTestHost.WM_KEYUP, Keys.G);
                host.WaitForCall("SetPlaySpeed(Pause)");
            }
        }

        [Fact]
        public void RightEventTriangleInLimitedStreamingSeeksToThePreEventStartThenTheEvent()
        {
            DateTime eventTime = DateTime.UtcNow.AddMinutes(-30);
            using (var host = ControlBarTestHost.StartStored(eventTime.AddMinutes(-10)))
            {
                // Limited streaming and the event (now minus 30 min) are set while play sits 10
                // minutes before it, so the event lies outside the trackbar's visible span.
                host.Bar.LimitedStreamingMode = true;
                host.Bar.SetEventInformation(eventTime, 10, 30);
                host.SettleTrackbarAt(eventTime.AddMinutes(-10));
                host.Sdk.Clear();

                // The event lies past the right edge, so its triangle is drawn there.
                Control trackbar = host.BarField<Control>("_trackbar");
                // The click lands 2 px inside the right edge, at mid height, where the triangle
                // for an off-span event is drawn.
                ControlBarTestHost.CallProtected(trackbar, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, trackbar.Width - 2, trackbar.Height / 2, 0));
                host.WaitForCall("PlayStored(" + eventTime.ToString("o") + ")");
                // Only PlayStored calls are compared, and in order: one seek 10 s before the event
                // (matching the 10 passed above), then one to the event, and no others.
                Assert.Equal(new[] { "PlayStored(" + eventTime.AddSeconds(-10).ToString("o") + ")", "PlayStored(" + eventTime.ToString("o") + ")" }, host.Sdk.Calls.Where(x => x.StartsWith("PlayStored")));
            }
        }

        [Fact]
        public void ExpanderSetFromCodeShowsTheImageOfItsState()
        {
            using (var expander = new ExpanderButton())
            {
                // The image for the new state is loaded in place of the collapsed one.
                Image collapsed = expander.Image;
                expander.Expanded = true;
                // Only the reference is checked: setting Expanded from code must put a different
                // Image object on the button.
                Assert.NotSame(collapsed, expander.Image);
            }
        }

        [Fact]
        public void FloatingAdvancedOptionsKeepTheGrabPointWhileDragged()
        {
            using (var form = new Form { ClientSize = new Size(640, 480), StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) })
            {
                var options = new VMSAdvancedOptions { Location = new Point(100, 100) };
                form.Controls.Add(options);
                form.Show();
                UiPump.Pump(50);

                // The handlers are private and take the panel as their sender. The lambda invokes
                // them by name with that panel and a left-button event at panel coordinates.
                object panel = typeof(VMSAdvancedOptions).GetField("flowLayoutLeft", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(options);
                Action<string, int, int> mouse = (handler, x, y) => typeof(VMSAdvancedOptions).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(options, new[] { panel, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
                mouse("Layout_OnMouseDown", 50, 40);
                mouse("Layout_OnMouseMove", 60, 45);
                mouse("Layout_OnMouseUp", 60, 45);
                // Down at (50,40), then move to (60,45), is an offset of (10,5). Added to the
                // start location (100,100), that gives (110,105), so the grab point stays under
                // the pointer.
                Assert.Equal(new Point(110, 105), options.Location);
            }
        }

        [Fact]
        public void ToolbarContainerScrollsWithItsButtonsAndShowsTheFirstItemsOnceAllFit()
        {
            using (var form = new Form { ClientSize = new Size(300, 100), StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) })
            {
                // Three cells in one row for five items: two items and the forward button.
                var container = new VMSToolbarContainer { Size = new Size(84, 28) };
                form.Controls.Add(container);
                // Five items with distinct ids from CustomButtonStart + i, each with a 16x16
                // bitmap, are added one at a time.
                var items = Enumerable.Range(0, 5).Select(i => new VMSToolbarItem(VmsToolbarId.GeneralPlayback, VmsToolbarItemId.CustomButtonStart + i, VmsViewerAction.TakeSnapshot, new Bitmap(16, 16), null, "")).ToList();
                items.ForEach(container.AddToolbarItem);
                form.Show();
                UiPump.Pump(50);

                // A real click on the forward button, which lays the grid out again from its own
                // click handler.
                var forward = (Control)typeof(VMSToolbarContainer).GetField("_rightMoveButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(container);
                MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
                foreach (int msg in new[] { 0x0201, 0x0202 }) // WM_LBUTTONDOWN, WM_LBUTTONUP
                    wndProc.Invoke(forward, new object[] { Message.Create(forward.Handle, msg, (IntPtr)(msg == 0x0201 ? 1 : 0), (IntPtr)((5 << 16) | 5)) });
                UiPump.Pump(50);
                // After one forward scroll, the first item is no longer among the container's
                // controls.
                Assert.False(container.Controls.Contains(items[0]));
                // The replaced scroll button is released, not left behind.
                Assert.True(forward.IsDisposed);

                // At twice the width, the test expects all five items to fit. No pump follows, so
                // the resize must lay the grid out again before the next line.
                container.Width = 168;
                Assert.True(container.Controls.Contains(items[0]));
                Assert.Equal(Point.Empty, items[0].Location);
            }
        }
    }

    /// <summary>
    /// The lightbox, its container and the panes shown in it, each on a shown form of its own.
    /// </summary>
    public class LightboxTests
    {
        private static T Field<T>(object target, string name)
        {
            // Type.GetField with NonPublic finds private fields declared on the object's own
            // runtime type, not those of its base classes. For a name it does not find, GetField
            // gives null and GetValue then throws.
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        private static void Call(object target, string method, params object[] args)
        {
            // Exceptions thrown by the invoked method surface wrapped in a
            // TargetInvocationException.
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        private static Form ShownForm(Control content)
        {
            // Showing the form creates the handles of the content. Callers dispose the form
            // through using.
            var form = new Form { ClientSize = new Size(640, 480) };
            form.Controls.Add(content);
            form.Show();
            return form;
        }

        [Fact]
        public void LightboxClosedWhileItOpensStaysClosedWithoutItsPane()
        {
            var pane = new LightboxTestPane(true, true);
            var parent = new Panel { Dock = DockStyle.Fill };
            using (ShownForm(parent))
            {
                var lightbox = new VMSLightbox(pane, parent, (action, args) => { }, () => { });
                parent.Controls.Add(lightbox);
                lightbox.ShowWithAnimation();
                // Hide follows Show with no pump between, so closing starts while opening is still
                // under way. The 500 ms pump then lets both run out before the checks.
                lightbox.HideWithAnimation();
                UiPump.Pump(500);

                Assert.Null(pane.Parent);
                Assert.False(lightbox.Visible);
            }
        }

        [Fact]
        public void ContainerGivesEachPaneItsOwnCommandButton()
        {
            var container = new VMSLightboxContainer(() => { }, (action, args) => { });
            using (ShownForm(container))
            {
                var button = Field<Button>(container, "cmdCommand");
                int firstClicks = 0, secondClicks = 0;
                var first = new LightboxTestPane(true, false) { OnLightboxCommandButtonClicked = (s, e) => firstClicks++ };
                container.LoadPane(first);
                // The first pane asks for a visible but initially disabled button, and unloading
                // it is expected to hide the button.
                Assert.False(button.Enabled);
                container.UnloadPane();
                Assert.False(button.Visible);

                container.LoadPane(new LightboxTestPane(true, true) { OnLightboxCommandButtonClicked = (s, e) => secondClicks++ });
                Assert.True(button.Enabled);
                // One click counts only for the second pane. This shows the first pane's handler
                // was detached when that pane was unloaded.
                button.PerformClick();
                Assert.Equal(0, firstClicks);
                Assert.Equal(1, secondClicks);
            }
        }

        [Fact]
        public void SettingsPaneSavesALogFolderWithAnAmpersandAsText()
        {
            // The folder name holds spaces and an '&' plus a GUID. It is deleted in finally only
            // if saving created it.
            string logFolder = Path.Combine(Path.GetTempPath(), "ccvms logs & video " + Guid.NewGuid().ToString("N"));
            var container = new VMSLightboxContainer(() => { }, (action, args) => { });
            using (var settings = new LibraryCoreSettingsFile())
            using (ShownForm(container))
            {
                var pane = new VMSLightboxSettingsPane(settings.Name, 15, 15, Path.Combine(Path.GetTempPath(), "lightbox_logs"),
                    VmsLogVerbosity.General, VmsEventPlaybackMode.Loop, 100, false);
                container.LoadPane(pane);
                var save = Field<Button>(container, "cmdCommand");
                try
                {
                    // The first save creates the settings file, the second edits it.
                    Field<NumericUpDown>(pane, "udPreTime").Value = 20;
                    save.PerformClick();
                    Assert.True(File.Exists(settings.Path));
                    Field<TextBox>(pane, "txtLogPath").Text = logFolder;
                    save.PerformClick();

                    var xml = new System.Xml.XmlDocument();
                    xml.Load(settings.Path);
                    // InnerText is unescaped, so a '&' stored as escaped text reads back as the
                    // raw path. PreTime still reads 20, which shows the second save kept the first
                    // edit.
                    Assert.Equal(logFolder, xml.SelectSingleNode("/settings/LogPath").InnerText);
                    Assert.Equal("20", xml.SelectSingleNode("/settings/PreTime").InnerText);
                }
                finally
                {
                    if (Directory.Exists(logFolder))
                        Directory.Delete(logFolder, true);
                }
            }
        }

        [Fact]
        public void ClearingANewPresetsNameRemovesItAndCancelsTheEdit()
        {
            var control = new VMSSetPresetsControl();
            using (ShownForm(control))
            {
                control.Items = new[] { "Gate", "Door" };
                var list = Field<ListView>(control, "listPresets");
                bool? listWritesLabel = null;
                // Null means no label edit has ended yet. True would mean the list accepts a
                // non-null label; false means the edit was cancelled or the label is null.
                list.AfterLabelEdit += (s, e) => listWritesLabel = !e.CancelEdit && e.Label != null;
                Call(control, "cmdNew_Click", control, EventArgs.Empty);

                // The user clears the suggested name in the list's edit box and presses Enter.
                var editBox = Field<TextBox>(Field<Control>(list, "item_control"), "edit_text_box");
                editBox.Text = "";
                // Return sent through the edit box's protected OnKeyDown ends the edit with the
                // cleared text.
                ControlBarTestHost.CallProtected(editBox, "OnKeyDown", new KeyEventArgs(Keys.Return));
                UiPump.WaitFor(() => listWritesLabel.HasValue);

                Assert.False(listWritesLabel.Value);
                // The new preset is expected to be gone again, leaving the two originals in both
                // Items and the list view.
                Assert.Equal(new[] { "Gate", "Door" }, control.Items);
                Assert.Equal(2, list.Items.Count);
            }
        }

        [Fact]
        public void PresetEditsAreSavedInTurnOnTheUiThread()
        {
            var saves = new List<Tuple<int, string>>();
            // The callback may run on any thread, so the list is locked. Each entry records the
            // running thread's id and the XML it was given.
            var pane = new VMSLightboxSaveXMLPresetsPane("", "Test", xml => { lock (saves) saves.Add(Tuple.Create(Thread.CurrentThread.ManagedThreadId, xml)); },
                NoPresetAdjust, new VMSLightboxPresetsPane());
            using (ShownForm(pane))
            {
                var presets = Field<VMSSetPresetsControl>(pane, "setPresetsControl");
                presets.Items = new[] { "Gate", "Door" };
                Call(pane, "setPresetsControl_OnPresetAdded", presets, new VMSSetPresetsControl.PresetAddedEventArgs("Gate"));
                // Both additions come back to back with no pumping between, so the second arrives
                // while the first save may still be pending.
                Call(pane, "setPresetsControl_OnPresetAdded", presets, new VMSSetPresetsControl.PresetAddedEventArgs("Door"));
                UiPump.WaitFor(() => { lock (saves) return saves.Count == 2; });

                // The test thread shows the forms, so equal ids mean every save ran on the UI
                // thread.
                Assert.All(saves, save => Assert.Equal(Thread.CurrentThread.ManagedThreadId, save.Item1));
                var saved = new System.Xml.XmlDocument();
                saved.LoadXml(saves[1].Item2);
                // The second save holds both names in order, under an element named from the
                // "Test" prefix given to the pane.
                Assert.Equal(new[] { "Gate", "Door" }, saved.SelectNodes("/Conf/TestPresets/Preset").Cast<System.Xml.XmlElement>().Select(x => x.GetAttribute("Name")).ToArray());
            }
        }

        [Fact]
        public void PresetSaveThatTimesOutShowsTheErrorAndKeepsTheSavedPresets()
        {
            var pane = new VMSLightboxSaveXMLPresetsPane("<Conf><TestPresets><Preset Name=\"Gate\" Data=\"g\" /></TestPresets></Conf>", "Test",
                xml => { throw new TimeoutException("The host did not answer"); }, NoPresetAdjust, new VMSLightboxPresetsPane());
            using (ShownForm(pane))
            {
                var presets = Field<VMSSetPresetsControl>(pane, "setPresetsControl");
                presets.Items = new[] { "Gate", "Door" };
                Call(pane, "setPresetsControl_OnPresetAdded", presets, new VMSSetPresetsControl.PresetAddedEventArgs("Door"));
                var message = Field<Label>(presets, "lblMessage");
                UiPump.WaitFor(() => message.Text == "The host did not answer");

                // After the failed save, Items falls back to the presets of the saved XML,
                // dropping Door.
                Assert.Equal(new[] { "Gate" }, presets.Items);
            }
        }

        private static ActionResult NoPresetAdjust(AdjustPTZAction action, string presetName, out string presetData)
        {
            // Matches the adjust delegate the pane takes, returning no data and Failed for every
            // action.
            presetData = null;
            return ActionResult.Failed;
        }
    }

    /// <summary>A pane with a command button shown or not, and enabled at first or not.</summary>
    public class LightboxTestPane : LightboxPaneBase
    {
        private readonly bool _showCommandButton;
        private readonly bool _commandButtonDefaultEnabled;

        public LightboxTestPane(bool showCommandButton, bool commandButtonDefaultEnabled)
        {
            _showCommandButton = showCommandButton;
            _commandButtonDefaultEnabled = commandButtonDefaultEnabled;
            // A fixed 200 x 100 requested size, with the pane itself as the control that gets
            // focus.
            RequestedSize = new Size(200, 100);
            DefaultFocusedControl = this;
        }

        public override bool ShowCommandButton { get { return _showCommandButton; } }
        public override bool CommandButtonDefaultEnabled { get { return _commandButtonDefaultEnabled; } }
    }

    /// <summary>
    /// A viewer over the recording SDK. Its settings file name and event mode are read by the
    /// base constructor, so they come from statics set before construction.
    /// </summary>
    internal class ControlBarTestViewer : VMSViewerBaseGeneric<IRemoteServerWebInterface>
    {
        /// <summary>
        /// The host writes a unique name here just before it constructs each viewer.
        /// </summary>
        internal static string SettingsFileForNextViewer;
        /// <summary>
        /// Loop is the default. ControlBarTestHost.Dispose restores it after a theory changes it.
        /// </summary>
        internal static VmsEventPlaybackMode EventModeForNextViewer = VmsEventPlaybackMode.Loop;

        public ControlBarTestViewer(ISDKInterface sdk) : base(sdk, LicensingInfo.ThirdPartyInfo) { }

        protected override string LoggerFileName { get { return "controlbar_test_log"; } }
        protected override string SettingsFileName { get { return SettingsFileForNextViewer; } }
        protected override VmsEventPlaybackMode EventDefault { get { return EventModeForNextViewer; } }
    }

    /// <summary>
    /// Records each call that reaches the SDK side as "Name(argument)".
    /// </summary>
    internal class ControlBarTestSdk : ISDKInterface
    {
        /// <summary>
        /// This list is its own lock, because calls can arrive from pool threads as well as the
        /// test thread.
        /// </summary>
        private readonly List<string> _calls = new List<string>();
        /// <summary>
        /// Compared with the whole recorded string, so "SetPlaySpeed(Reverse)" fails only that
        /// speed.
        /// </summary>
        public string FailingCall;

#pragma warning disable 67 // the viewer subscribes; these tests raise only SetFrameTime
        public event Action<DateTime> SetFrameTime;
        public event Func<VMSRenderArea> GetRenderArea;
        public event Action<string, VmsLogType> WriteToLog;
        public event Action<string, VMSErrorPaneImage> OnError;
        public event Action OnResumeFromError;
        public event Action<string> SetLastError;
        public event VMSDelegates.SaveXMLConfig SaveDVRConfiguration;
        public event VMSDelegates.SaveXMLConfig SaveCameraConfiguration;
#pragma warning restore 67

        /// <summary>
        /// Returns a copy, so callers can count or enumerate it while more calls are recorded.
        /// </summary>
        public string[] Calls { get { lock (_calls) return _calls.ToArray(); } }
        public void Clear() { lock (_calls) _calls.Clear(); }
        public bool IsLive { get; private set; }
        public bool PtzEnabled { get { return false; } }
        public VmsPlaySpeed[] SupportedSpeeds
        {
            // Every VmsPlaySpeed value except None and Max.
            get { return Enum.GetValues(typeof(VmsPlaySpeed)).Cast<VmsPlaySpeed>().Where(x => x != VmsPlaySpeed.None && x != VmsPlaySpeed.Max).ToArray(); }
        }
        public string DVRConfiguration { set { } }
        public string CameraConfiguration { set { } }

        /// <summary>Raises SetFrameTime from another thread, as an SDK does.</summary>
        public void RaiseFrameTime(DateTime timeUTC)
        {
            // Runs the event on a pool thread and blocks until its handlers return. With no
            // subscriber, the null event makes Wait throw an AggregateException.
            Task.Run(() => SetFrameTime(timeUTC)).Wait();
        }

        private ActionResult Record(string call)
        {
            lock (_calls)
                _calls.Add(call);
            // The call is recorded before the result is chosen, so a failing call still appears in
            // Calls.
            return call == FailingCall ? ActionResult.Failed : ActionResult.Succeeded;
        }

        public ActionResult IsFeatureSupported(SupportedFeature feature, out bool isSupported)
        {
            // Every feature is reported as supported. Like the preset and setting queries below,
            // this check is not recorded.
            isSupported = true;
            return ActionResult.Succeeded;
        }

        public ActionResult Initialize(DVRConfiguration config) { return Record("Initialize()"); }
        public ActionResult PlayLive() { IsLive = true; return Record("PlayLive()"); }
        /// <summary>
        /// The "o" format keeps the DateTime kind, with a trailing Z for UTC times. Tests build
        /// their expected strings from values of the same kind, using the same format.
        /// </summary>
        public ActionResult PlayStored(DateTime timeUTC) { IsLive = false; return Record("PlayStored(" + timeUTC.ToString("o") + ")"); }
        public ActionResult SetPlaySpeed(VmsPlaySpeed speed) { return Record("SetPlaySpeed(" + speed + ")"); }
        public ActionResult TakeSnapshot() { return Record("TakeSnapshot()"); }
        public ActionResult StepForward() { return Record("StepForward()"); }
        public ActionResult StepBackward() { return Record("StepBackward()"); }
        public ActionResult PerformMouseWheelZoom(int delta) { return Record("PerformMouseWheelZoom(" + delta + ")"); }
        /// <summary>
        /// The speeds are left out of the recorded string, so tests can only tell that a PTZ speed
        /// change happened.
        /// </summary>
        public ActionResult ChangePanTiltZoomSpeed(int panSpeed, int tiltSpeed, int zoomSpeed) { return Record("ChangePanTiltZoomSpeed()"); }
        public ActionResult GotoPreset(string presetName) { return Record("GotoPreset(" + presetName + ")"); }
        public ActionResult GetPTZPresets(out string[] presetNames) { presetNames = new string[0]; return ActionResult.Succeeded; }
        public ActionResult AdjustPTZPreset(AdjustPTZAction action, string presetName, out string presetData) { presetData = ""; return Record("AdjustPTZPreset()"); }
        public ActionResult GetCustomSetting(string settingName, out string[] options) { options = new string[0]; return ActionResult.Succeeded; }
        public ActionResult CustomAction(string action, object[] args) { return Record("CustomAction(" + action + ")"); }
        public void OnRenderAreaResized(object sender, EventArgs e) { }
        public void OnHandleDestroyed(EventArgs e) { }
    }

    /// <summary>
    /// A shown form holding a test viewer, on the test's thread, which pumps its messages while
    /// waiting.
    /// </summary>
    internal sealed class ControlBarTestHost : IDisposable
    {
        public const int WM_KEYDOWN = 0x0100;
        public const int WM_KEYUP = 0x0101;
        /// <summary>
        /// The viewer's private fields and methods are declared on this generic base, and
        /// reflection through the derived type would not find them.
        /// </summary>
        private static readonly Type ViewerBaseType = typeof(VMSViewerBaseGeneric<IRemoteServerWebInterface>);

        private readonly Form _form;
        private readonly string _settingsFile;
        /// <summary>
        /// Field initialisers run before the constructor body, so the SDK exists when it is passed
        /// to the viewer.
        /// </summary>
        public readonly ControlBarTestSdk Sdk = new ControlBarTestSdk();
        public readonly ControlBarTestViewer Viewer;
        public readonly VMSCameraControlBar Bar;

        private ControlBarTestHost()
        {
            _settingsFile = "controlbar_test_" + Guid.NewGuid().ToString("N");
            // This must be set before the viewer is constructed, because its base constructor
            // reads the name. The GUID keeps one test's settings file apart from another's.
            ControlBarTestViewer.SettingsFileForNextViewer = _settingsFile;
            Viewer = new ControlBarTestViewer(Sdk) { Dock = DockStyle.Fill };
            Bar = ViewerField<VMSCameraControlBar>("_cameraControlBar");
            _form = new Form { ClientSize = new Size(640, 480), StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
            _form.Controls.Add(Viewer);
            _form.Show();
            // Privileges without the hide-controls bit show the control bar.
            Viewer.LivePrivilege = 0;
            // Pumping lets the shown form and the privilege change settle before a test starts.
            Pump(100);
        }

        public static ControlBarTestHost Create()
        {
            return new ControlBarTestHost();
        }

        /// <summary>
        /// Sets the state a passed licence check leaves, then starts as viewStored does: Initialize,
        /// stored play, and the queued actions let through.
        /// </summary>
        public static ControlBarTestHost StartStored(DateTime playTimeUTC)
        {
            var host = new ControlBarTestHost();
            host.Start(VmsViewerAction.PlayStored, playTimeUTC);
            return host;
        }

        public void Start(VmsViewerAction play, DateTime playTimeUTC)
        {
            // Setting the private licence flag stands in for a passed licence check, because this
            // SDK double has no licence to check.
            ViewerBaseType.GetField("_licensed", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Viewer, true);
            Viewer.PerformAction(VmsViewerAction.Initialize);
            Viewer.PerformAction(play, playTimeUTC);
            ViewerField<ManualResetEvent>("_initializeComplete").Set();
            Pump(50);
        }

        public T ViewerField<T>(string name)
        {
            return (T)ViewerBaseType.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Viewer);
        }

        public T BarField<T>(string name)
        {
            return (T)typeof(VMSCameraControlBar).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Bar);
        }

        public T Button<T>(string name) where T : VMSToolbarItem
        {
            return BarField<T>(name);
        }

        public static void CallProtected(object target, string method, EventArgs e)
        {
            // Looks up a non-public instance method by name and by the runtime type of e, which
            // chooses among overloads. Protected members inherited from WinForms base classes are
            // found this way.
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(target, new object[] { e });
        }

        public static void CallPublic(object target, string method)
        {
            target.GetType().GetMethod(method, Type.EmptyTypes).Invoke(target, null);
        }

        /// <summary>
        /// Sends a key message through the viewer's key preview, as a focused child would.
        /// </summary>
        public void Key(int msg, Keys key)
        {
            // wParam carries the key's virtual-key code, which Keys shares for plain keys:
            // Keys.ControlKey is 17 and Keys.G is 71. lParam is zero.
            object[] args = { Message.Create(Viewer.Handle, msg, (IntPtr)(int)key, IntPtr.Zero) };
            ViewerBaseType.GetMethod("ProcessKeyPreview", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Viewer, args);
        }

        /// <summary>
        /// Delivers a frame time from the SDK, then lets the trackbar's timer finish any drag
        /// return and centre the trackbar on that time.
        /// </summary>
        public void SettleTrackbarAt(DateTime frameTimeUTC)
        {
            Sdk.RaiseFrameTime(frameTimeUTC);
            Control trackbar = BarField<Control>("_trackbar");
            // The trackbar's private fields are read through its runtime type.
            Func<string, object> field = name => trackbar.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(trackbar);
            // Waits for both conditions at once: no drag-return steps left and an exact DateTime
            // match on the centre. A stale centre left from an earlier frame does not count.
            WaitFor(() => (int)field("m_dragReturnSteps") == 0 && (DateTime)field("m_centreTimeUTC") == frameTimeUTC);
        }

        /// <summary>
        /// Drags the trackbar's indicator from one x to another and drops it, with no timer tick
        /// in between so the drop time depends on the offset alone.
        /// </summary>
        public void Drag(Control trackbar, int fromX, int toX)
        {
            int y = trackbar.Height / 2;
            CallProtected(trackbar, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, fromX, y, 0));
            // The move carries a click count of 0 and comes at the drop's x. All three calls run
            // without pumping, so no timer tick lands between them.
            CallProtected(trackbar, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, toX, y, 0));
            CallProtected(trackbar, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, toX, y, 0));
        }

        public void Pump(int milliseconds)
        {
            UiPump.Pump(milliseconds);
        }

        public void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(5);
            while (!condition())
            {
                // After 5 seconds the assert fails and reports every recorded SDK call.
                Assert.True(DateTime.UtcNow < end, "timed out; SDK calls: " + string.Join(", ", Sdk.Calls));
                // DoEvents runs queued messages and timers on this thread, and the 5 ms sleep
                // keeps the loop from spinning.
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        public void WaitForCall(string call, int count = 1)
        {
            // Earlier matching calls count toward the total too, so tests Clear first when they
            // need a fresh call.
            WaitFor(() => Sdk.Calls.Count(x => x == call) >= count);
        }

        public void Dispose()
        {
            // Resets the static first, so a later host is not given the mode a theory set, even if
            // disposing the form throws.
            ControlBarTestViewer.EventModeForNextViewer = VmsEventPlaybackMode.Loop;
            _form.Dispose();
            Pump(50);
            // The viewer's settings file sits in the shared settings folder under the unique name
            // with ".conf", and it is deleted only if it was written.
            string path = Path.Combine(VMSConfigAccess.SettingsFolder, _settingsFile + ".conf");
            if (File.Exists(path))
                File.Delete(path);
        }
    }
}

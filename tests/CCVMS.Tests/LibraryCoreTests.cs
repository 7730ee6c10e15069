/*
 * Tests that drive the viewer library's controls and helpers on real forms and check what they
 * show, save and log. Most tests build a viewer through LibraryCoreViewer.Create, which hands
 * per-test defaults to the overrides the base constructor reads. Each test gets a settings file
 * name of its own from LibraryCoreSettingsFile, which deletes the file on dispose. Private viewer
 * and pane fields are read or set by reflection, reaching states such as licensed or initialised
 * without a host. LibraryCoreSdk records each play speed set under a lock, so the order of calls
 * made on the viewer's queue thread can be compared.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CCFTDVRLib;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;
using Zalmelin.Security.CCVMS.Core;
using Zalmelin.Security.CCVMS.Remoting;
using Zalmelin.Security.CCVMS.ThirdParty;
using Zalmelin.Security.CCVMS.ThirdParty.Utils;
using Zalmelin.Security.CCVMS.UserInterface;

namespace CCVMS.Tests
{
    /// <summary>
    /// The viewer library's own rules: a plug-in viewer starting up, speed stepping, the action
    /// queue, the settings file and its panes, the logger and enum descriptions.
    /// </summary>
    public class LibraryCoreTests
    {
        /// <summary>
        /// Type.GetField with NonPublic does not return private fields declared on base classes, so
        /// ViewerField and SetLicensed look fields up on this base type. The FieldInfo applies to
        /// any viewer that is an instance of it.
        /// </summary>
        private static readonly Type ViewerBaseType = typeof(VMSViewerBaseGeneric<IRemoteServerWebInterface>);

        /// <summary>
        /// The plug-in viewer is built the way a host builds it, with a parameterless constructor.
        /// It must paint, and it must refuse to play when the host's licence object says no.
        /// </summary>
        [Fact]
        public void PluginViewerConstructsAndPaintsAndRefusesAnUnlicensedStart()
        {
            using (var settings = new LibraryCoreSettingsFile())
            {
                // The parameterless constructor cannot take the file name, so it goes through a
                // static field that the SettingsFileName override reads during construction.
                LibraryCorePluginViewer.SettingsFileForNextViewer = settings.Name;
                var form = new Form { ClientSize = new Size(640, 480), StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
                var viewer = new LibraryCorePluginViewer { Dock = DockStyle.Fill };
                form.Controls.Add(viewer);
                form.Show();
                viewer.LivePrivilege = 0;
                // Lets the form show and lay out before anything is painted or read from the
                // screen.
                UiPump.Pump(200);

                // Painting errors would surface from Refresh and the message pump.
                viewer.Refresh();
                UiPump.Pump(100);
                // The control bar is painted along the bottom, in colours other than the video area's
                // (a loaded X server can map the first window late: the screen is read until then).
                UiPump.WaitFor(() =>
                {
                    // The client area is copied from the screen. The colour at (320, 100) is taken
                    // as the video area's. For the 640x480 client, row 440 (40 pixels above the
                    // bottom) must hold at least one pixel of another colour.
                    using (var screen = new Bitmap(form.ClientSize.Width, form.ClientSize.Height))
                    {
                        using (var g = Graphics.FromImage(screen))
                            g.CopyFromScreen(form.PointToScreen(Point.Empty), Point.Empty, screen.Size);
                        int videoColour = screen.GetPixel(320, 100).ToArgb();
                        return Enumerable.Range(0, screen.Width).Any(x => screen.GetPixel(x, screen.Height - 40).ToArgb() != videoColour);
                    }
                });

                // The host hands over its licence object and starts live view: the refusing
                // licence leaves the viewer showing why it does not play.
                viewer.DVRInitialise(new LibraryCoreRefusingLicence());
                // A camera identity is set before viewLive so live view has a camera to start.
                viewer.LiveCameraIdentity = "camera-1";
                viewer.viewLive();
                // The error panel is created later than viewLive returns, so the test waits for
                // the field to be filled.
                UiPump.WaitFor(() => ViewerField<object>(viewer, "_errorPanel") != null);
                Assert.False(ViewerField<bool>(viewer, "_licensed"));
                // The panel's child controls are searched for the exact refusal text.
                Assert.Contains(((Control)ViewerField<object>(viewer, "_errorPanel")).Controls.Cast<Control>(), c => c.Text == "Viewer is currently not licensed");

                // The form is not in a using block, so it is disposed here. The pump then lets its
                // destroy messages run before the settings file is deleted.
                form.Dispose();
                UiPump.Pump(50);
            }
        }

        /// <summary>
        /// Each fast-forward or fast-rewind press moves to the next faster supported speed in that
        /// direction. After the fastest it wraps to normal speed.
        /// </summary>
        [Fact]
        public void FastForwardAndFastRewindStepOverTheSupportedSpeedsAndWrap()
        {
            // Only these seven speeds are supported. Forward has Forward, Forward_x2 and
            // Forward_x16, and reverse has Reverse, Reverse_x2 and Reverse_x8.
            var sdk = new LibraryCoreSdk(VmsPlaySpeed.Reverse_x8, VmsPlaySpeed.Reverse_x2, VmsPlaySpeed.Reverse, VmsPlaySpeed.Pause,
                                         VmsPlaySpeed.Forward, VmsPlaySpeed.Forward_x2, VmsPlaySpeed.Forward_x16);
            using (var settings = new LibraryCoreSettingsFile())
            using (var viewer = LibraryCoreViewer.Create(sdk, settings.Name))
            {
                // Marks the viewer licensed directly, as no host licence object is handed over in
                // this test.
                SetLicensed(viewer);
                var forward = new List<VmsPlaySpeed>();
                for (int i = 0; i < 4; i++)
                {
                    viewer.PerformAction(VmsViewerAction.PlayFastForward);
                    forward.Add(viewer.CurrentSpeed);
                }
                // Trace: Forward_x2, then Forward_x16, which is the fastest, so the next press
                // wraps to Forward and then steps up to Forward_x2 again.
                Assert.Equal(new[] { VmsPlaySpeed.Forward_x2, VmsPlaySpeed.Forward_x16, VmsPlaySpeed.Forward, VmsPlaySpeed.Forward_x2 }, forward.ToArray());

                var rewind = new List<VmsPlaySpeed>();
                for (int i = 0; i < 4; i++)
                {
                    viewer.PerformAction(VmsViewerAction.PlayFastBackward);
                    rewind.Add(viewer.CurrentSpeed);
                }
                // The first rewind press from Forward_x2 gives Reverse_x2, then Reverse_x8, which
                // is the fastest, then the wrap to Reverse and on to Reverse_x2.
                Assert.Equal(new[] { VmsPlaySpeed.Reverse_x2, VmsPlaySpeed.Reverse_x8, VmsPlaySpeed.Reverse, VmsPlaySpeed.Reverse_x2 }, rewind.ToArray());

                // Each of the eight speed changes reaches the SDK exactly once, in the order
                // pressed.
                Assert.Equal(forward.Concat(rewind).Select(s => "SetPlaySpeed(" + s + ")").ToArray(), sdk.Calls);
            }
        }

        /// <summary>
        /// Actions queued with PerformActionAsync run one by one in the order queued. Once the
        /// viewer is disposed, a queued action never reaches the SDK.
        /// </summary>
        [Fact]
        public void QueuedActionsRunInOrderAndNoneAfterTheViewerIsDestroyed()
        {
            var sdk = new LibraryCoreSdk(VmsPlaySpeed.Pause, VmsPlaySpeed.SlowForward, VmsPlaySpeed.Forward);
            using (var settings = new LibraryCoreSettingsFile())
            {
                // Not in a using block, because disposing the viewer is a step of this test.
                var viewer = LibraryCoreViewer.Create(sdk, settings.Name);
                SetLicensed(viewer);
                // Signals the viewer's initialise-complete event by hand, since Initialize is not
                // performed here.
                ViewerField<ManualResetEvent>(viewer, "_initializeComplete").Set();

                viewer.PerformActionAsync(VmsViewerAction.PausePlay);
                viewer.PerformActionAsync(VmsViewerAction.PlaySlowForward);
                viewer.PerformActionAsync(VmsViewerAction.PlayForwards);
                // The actions run on another thread, so the test waits until all three calls are
                // recorded.
                UiPump.WaitFor(() => sdk.Calls.Length == 3);
                Assert.Equal(new[] { "SetPlaySpeed(Pause)", "SetPlaySpeed(SlowForward)", "SetPlaySpeed(Forward)" }, sdk.Calls);

                viewer.Dispose();
                // Queued after Dispose. The 300 ms pump gives it time to run, so a fourth call
                // would show up in the count.
                viewer.PerformActionAsync(VmsViewerAction.PausePlay);
                UiPump.Pump(300);
                Assert.Equal(3, sdk.Calls.Length);
            }
        }

        /// <summary>
        /// Disposing the render area must stop its keyboard PTZ poll timer.
        /// </summary>
        [Fact]
        public void RenderAreaKeyPollStopsWhenTheAreaIsDisposed()
        {
            var area = new VMSRenderArea();
            // The timer is taken before Dispose so it can still be checked afterwards.
            var timer = (System.Windows.Forms.Timer)typeof(VMSRenderArea).GetField("_keyboardPTZTimer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(area);
            area.Dispose();
            Assert.False(timer.Enabled);
        }

        /// <summary>
        /// On resize the overlay builds a new region for its new size and disposes the one it
        /// replaces.
        /// </summary>
        [Fact]
        public void StatusOverlayReleasesTheRegionItReplacesOnResize()
        {
            // A 1x1 bitmap only supplies a Graphics for Region.GetBounds.
            using (var overlay = new VMSVideoStatusOverlay())
            using (var g = Graphics.FromImage(new Bitmap(1, 1)))
            {
                // The old region is kept so it can be checked once it has been replaced.
                Region previous = overlay.Region;
                overlay.Size = new Size(100, 80);
                Assert.NotSame(previous, overlay.Region);
                // GetBounds returns a float, so the width is rounded before it is compared with
                // 100.
                Assert.Equal(100, Math.Round(overlay.Region.GetBounds(g).Width));
                // A released region can no longer be read.
                Assert.ThrowsAny<ArgumentException>(() => previous.GetBounds(g));
            }
        }

        /// <summary>
        /// Constructing a viewer creates its settings file from the viewer's defaults only if the
        /// file does not exist. Later viewers leave the saved values alone.
        /// </summary>
        [Fact]
        public void SettingsFileIsWrittenWithTheViewersDefaultsOnlyOnceAndReadBack()
        {
            using (var settings = new LibraryCoreSettingsFile())
            {
                var sdk = new LibraryCoreSdk(VmsPlaySpeed.Forward);
                // The viewer is constructed and disposed at once, since construction alone writes
                // the file.
                using (LibraryCoreViewer.Create(sdk, settings.Name, preTime: 7, eventMode: VmsEventPlaybackMode.Pause))
                {
                }
                Assert.True(File.Exists(settings.Path));
                // The fallback 15 differs from the saved 7, so a pass shows the value came from
                // the file.
                Assert.Equal(7, VMSConfigAccess.ReadSettingFromConfigFile(settings.Name, VMSConfigAccess.PRE_TIME_NODE, 15));
                Assert.Equal("Pause", VMSConfigAccess.ReadSettingFromConfigFile(settings.Name, VMSConfigAccess.DEFAULT_EVENT_NODE, "Loop"));
                // The test passes no proxy mode, so this value comes from the viewer base's own
                // default.
                Assert.Equal("PerWindowsSession", VMSConfigAccess.ReadSettingFromConfigFile(settings.Name, VMSConfigAccess.VIDEO_PROXY_NODE, ""));

                // A later viewer with other defaults keeps what is saved.
                using (LibraryCoreViewer.Create(sdk, settings.Name, preTime: 20, eventMode: VmsEventPlaybackMode.Loop))
                {
                }
                // The second viewer's preTime of 20 was not written, because the file already
                // existed.
                Assert.Equal(7, VMSConfigAccess.ReadSettingFromConfigFile(settings.Name, VMSConfigAccess.PRE_TIME_NODE, 15));
                // A setting missing from the file gives back the fallback passed in.
                Assert.Equal(15, VMSConfigAccess.ReadSettingFromConfigFile(settings.Name, "NoSuchSetting", 15));
            }
        }

        /// <summary>
        /// Each log category is written at its own NLog level with its name in the VMSLogLevel MDC
        /// entry. Categories more detailed than the configured verbosity are dropped.
        /// </summary>
        [Fact]
        public void LoggerWritesEachCategoryAtItsLevelAsTheVerbosityAllows()
        {
            // The layout is level|category|message, so each line shows both the level and the
            // category the viewer set.
            var memory = new MemoryTarget { Name = "librarycore_memory", Layout = "${level}|${mdc:VMSLogLevel}|${message}" };
            // Routes every logger at Trace and above into memory for this test. The finally block
            // removes the rule again.
            VMSLogger.AddRule(new LoggingRule("*", LogLevel.Trace, memory));
            try
            {
                var sdk = new LibraryCoreSdk(VmsPlaySpeed.Forward);
                using (var settings = new LibraryCoreSettingsFile())
                using (var viewer = LibraryCoreViewer.Create(sdk, settings.Name, verbosity: VmsLogVerbosity.Trace))
                {
                    viewer.CameraIdentity = "camera-1";
                    // The braces stay in the expected output, which shows the text is written as
                    // given and not used as a format string.
                    viewer.Log("general {1}", VmsLogType.GENERAL);
                    viewer.Log("warning", VmsLogType.WARNING);
                    viewer.Log("error", VmsLogType.ERROR);
                    viewer.Log("trace", VmsLogType.TRACE);
                }
                // The mapping is GENERAL to Info, WARNING to Warn, ERROR to Error and TRACE to
                // Trace. IsTestLine drops any other lines the viewer writes.
                Assert.Equal(new[] { "Info|GENERAL|general {1}", "Warn|WARNING|warning", "Error|ERROR|error", "Trace|TRACE|trace" },
                             memory.Logs.Where(IsTestLine).ToArray());

                // The same target serves the second viewer, so the first viewer's lines are
                // cleared.
                memory.Logs.Clear();
                using (var settings = new LibraryCoreSettingsFile())
                using (var viewer = LibraryCoreViewer.Create(sdk, settings.Name, verbosity: VmsLogVerbosity.General))
                {
                    viewer.CameraIdentity = "camera-2";
                    viewer.Log("general", VmsLogType.GENERAL);
                    viewer.Log("warning", VmsLogType.WARNING);
                    viewer.Log("trace", VmsLogType.TRACE);
                }
                // At General verbosity only the general line is kept. Warning and trace are
                // dropped.
                Assert.Equal(new[] { "Info|GENERAL|general" }, memory.Logs.Where(IsTestLine).ToArray());
            }
            finally
            {
                // The target and its rule are removed, and the change is applied to existing
                // loggers, so later tests stop writing to memory.
                LogManager.Configuration.RemoveTarget(memory.Name);
                LogManager.Configuration.LoggingRules.Remove(LogManager.Configuration.LoggingRules.FirstOrDefault(r => r.Targets.Contains(memory)));
                LogManager.ReconfigExistingLoggers();
            }
        }

        /// <summary>
        /// The optional presets panes are turned on through adjustPresets. Adding a preset and
        /// setting its position each save camera XML through the host's config writer.
        /// </summary>
        [Fact]
        public void AdjustPresetsPaneCanBeOptedIntoAndSavesAPresetPositionAsCameraXml()
        {
            var sdk = new LibraryCoreSdk(VmsPlaySpeed.Forward);
            // Collects each camera configuration the viewer hands to the host.
            var writer = new LibraryCoreConfigWriter();
            using (var settings = new LibraryCoreSettingsFile())
            using (var viewer = LibraryCoreViewer.Create(sdk, settings.Name, adjustPresets: true))
            using (var form = new Form { ClientSize = new Size(640, 480) })
            {
                // The pane is edited while shown, so the viewer is on a shown form.
                viewer.Dock = DockStyle.Fill;
                form.Controls.Add(viewer);
                form.Show();
                SetLicensed(viewer);
                // The writer is handed over before the pane saves anything, so the saves reach it.
                viewer.InitialiseConfigWriter(writer);
                viewer.PerformAction(VmsViewerAction.Initialize);
                viewer.PerformAction(VmsViewerAction.ShowAdjustPTZPresetsLightbox);
                // Opening the lightbox sets this flag.
                Assert.True(ViewerField<bool>(viewer, "_lightboxOpen"));

                // A preset is added in the pane, then set to the camera's current position.
                var pane = ViewerField<VMSLightboxSaveXMLPresetsPane>(viewer, "_xmlPresetsPane");
                var paneType = typeof(VMSLightboxSaveXMLPresetsPane);
                var presets = (VMSSetPresetsControl)paneType.GetField("setPresetsControl", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pane);
                // The pane is only edited once its control has a window handle.
                UiPump.WaitFor(() => presets.IsHandleCreated);
                presets.Items = new[] { "Gate" };
                // The pane's own handler is invoked directly, as if its add event had fired.
                paneType.GetMethod("setPresetsControl_OnPresetAdded", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(pane, new object[] { presets, new VMSSetPresetsControl.PresetAddedEventArgs("Gate") });
                // Adding a preset already saves one camera configuration.
                UiPump.WaitFor(() => writer.CameraConfigs.Count == 1);
                paneType.GetMethod("setPresetsControl_OnPresetSetPosition", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(pane, new object[] { presets, new VMSSetPresetsControl.PresetSetPositionEventArgs("Gate") });
                // Setting the position saves a second configuration, which is the one checked.
                UiPump.WaitFor(() => writer.CameraConfigs.Count == 2);

                var xml = new System.Xml.XmlDocument();
                xml.LoadXml(writer.CameraConfigs[1]);
                // The element name is the licence text followed by "Presets". EncodeLocalName
                // makes it a valid XML name, as the XPath needs the same encoded form.
                var preset = (System.Xml.XmlElement)xml.SelectSingleNode("/Conf/" + System.Xml.XmlConvert.EncodeLocalName(LicensingInfo.ThirdPartyInfo.LicenseText + "Presets") + "/Preset");
                Assert.Equal("Gate", preset.GetAttribute("Name"));
                // The Data attribute is what LibraryCoreSdk.AdjustPTZPreset returned for "Gate".
                Assert.Equal("position of Gate", preset.GetAttribute("Data"));
            }
        }

        /// <summary>
        /// Choices made in the settings pane are written to the settings file when its command
        /// button is clicked.
        /// </summary>
        [Fact]
        public void SettingsPaneSavesAChosenVerbosityEventModeAndNewLogFolder()
        {
            // A unique folder path that does not exist yet, so saving must accept a new folder.
            string logFolder = Path.Combine(Path.GetTempPath(), "librarycore_logs_" + Guid.NewGuid().ToString("N"));
            using (var settings = new LibraryCoreSettingsFile())
            using (var viewer = LibraryCoreViewer.Create(new LibraryCoreSdk(VmsPlaySpeed.Forward), settings.Name))
            using (var form = new Form { ClientSize = new Size(640, 480) })
            {
                viewer.Dock = DockStyle.Fill;
                form.Controls.Add(viewer);
                form.Show();
                SetLicensed(viewer);
                viewer.PerformAction(VmsViewerAction.Initialize);
                viewer.PerformAction(VmsViewerAction.ShowSettingsLightbox);
                var pane = ViewerField<VMSLightboxSettingsPane>(viewer, "_settingsPane");
                // The pane is only clicked once the lightbox has attached it to a parent.
                UiPump.WaitFor(() => pane.Parent != null);

                // A user's pick in each drop-down list, and a folder that does not exist yet.
                PaneField<ComboBox>(pane, "cmbVerbosity").SelectedItem = "Trace";
                PaneField<ComboBox>(pane, "cmbEvMode").SelectedItem = "Pause";
                PaneField<TextBox>(pane, "txtLogPath").Text = logFolder;
                try
                {
                    ClickCommandButton(pane);

                    Assert.Equal("Trace", VMSConfigAccess.ReadSettingFromConfigFile(settings.Name, VMSConfigAccess.LOG_VERBOSITY_NODE, ""));
                    Assert.Equal("Pause", VMSConfigAccess.ReadSettingFromConfigFile(settings.Name, VMSConfigAccess.DEFAULT_EVENT_NODE, ""));
                    Assert.Equal(logFolder, VMSConfigAccess.ReadSettingFromConfigFile(settings.Name, VMSConfigAccess.LOG_PATH_NODE, ""));
                }
                finally
                {
                    // Saving may create the folder, so it is deleted along with its contents if it
                    // exists.
                    if (Directory.Exists(logFolder))
                        Directory.Delete(logFolder, true);
                }
            }
        }

        /// <summary>
        /// The custom setting pane takes its title and options from the action's arguments. It
        /// saves the chosen option for the current camera under the setting's name.
        /// </summary>
        [Fact]
        public void CustomSettingPaneShowsItsTitleAndSavesTheChosenOptionUnderTheSettingName()
        {
            using (var settings = new LibraryCoreSettingsFile())
            using (var viewer = LibraryCoreViewer.Create(new LibraryCoreSdk(VmsPlaySpeed.Forward), settings.Name))
            using (var form = new Form { ClientSize = new Size(640, 480) })
            {
                viewer.Dock = DockStyle.Fill;
                form.Controls.Add(viewer);
                form.Show();
                SetLicensed(viewer);
                viewer.LiveCameraIdentity = "camera-1";
                viewer.PerformAction(VmsViewerAction.Initialize);
                // Signals initialisation as complete by hand, so the save queued by the pane can
                // run.
                ViewerField<ManualResetEvent>(viewer, "_initializeComplete").Set();

                // The arguments are the title, a flag and the setting name. The options listed
                // come from LibraryCoreSdk.GetCustomSetting.
                viewer.PerformAction(VmsViewerAction.ShowCustomSettingLightbox, "Door model", true, "DoorModel");
                var lightbox = ViewerField<Control>(viewer, "_lightbox");
                // The pane is the lightbox's private field, so it is read from the lightbox's
                // runtime type.
                var pane = (LightboxPaneBase)lightbox.GetType().GetField("_pane", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lightbox);
                UiPump.WaitFor(() => pane.Parent != null);
                Assert.Equal("Door model", pane.TitleText);
                PaneField<ListBox>(pane, "listModels").SelectedItem = "Double door";
                ClickCommandButton(pane);

                // The save runs on the viewer's action queue. The file is read once a task queued
                // after it has run, as a read while the save writes the file makes the save fail.
                var queue = ViewerField<object>(viewer, "_bgThreadQueue");
                var saved = new ManualResetEvent(false);
                // QueueTask is reached by reflection and given an Action that signals when it has
                // run.
                queue.GetType().GetMethod("QueueTask").Invoke(queue, new object[] { (Action)(() => saved.Set()) });
                UiPump.WaitFor(() => saved.WaitOne(0));
                // Read per camera under "camera-1", the LiveCameraIdentity set above.
                Assert.Equal("Double door", VMSConfigAccess.ReadPerCameraCustomSetting(settings.Name, "DoorModel", "camera-1"));
            }
        }

        /// <summary>
        /// Preset names are sorted with numbers compared by value and without regard to case.
        /// </summary>
        [Fact]
        public void PresetsAreListedInNaturalOrder()
        {
            using (var pane = new VMSLightboxPresetsPane())
            {
                pane.PTZPresets = new Dictionary<string, string> { { "Preset 10", "" }, { "preset 2", "" }, { "Preset 1", "" }, { "Home", "" } };
                var list = (ListBox)typeof(VMSLightboxPresetsPane).GetField("listPresets", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pane);
                // "preset 2" comes before "Preset 10" because 2 is less than 10, and its
                // lower-case p does not move it.
                Assert.Equal(new[] { "Home", "Preset 1", "preset 2", "Preset 10" }, list.Items.Cast<string>().ToArray());
            }
        }

        [Fact]
        public void EnumDescriptionIsTheDescriptionTextOrElseTheName()
        {
            // Names with a description attribute return its text.
            Assert.Equal("Go to preset", ActionType.GotoPreset.GetEnumDescription());
            Assert.Equal("Fast forward", VmsViewerAction.PlayFastForward.GetEnumDescription());
            // Forward_x2 has no description, so its name comes back.
            Assert.Equal("Forward_x2", VmsPlaySpeed.Forward_x2.GetEnumDescription());
        }

        /// <summary>
        /// Setting values with XML-special characters round-trip as plain text through every save
        /// and read path.
        /// </summary>
        [Fact]
        public void SettingValuesWithAmpersandsAndAngleBracketsAreSavedAsTextAndReadBack()
        {
            const string value = "Tom & Jerry <door>";
            using (var settings = new LibraryCoreSettingsFile())
            {
                // The log path given to the default file also holds an ampersand, which is checked
                // at the end.
                VMSConfigAccess.CreateDefaultConfigFileIfNotExists(settings.Name, 15, 15, "logs & more", "General", "Loop", 100, "PerWindowsSession", 0);
                VMSConfigAccess.SaveGeneralCustomSetting(settings.Name, "DoorModel", value);
                VMSConfigAccess.SavePerCameraCustomSetting(settings.Name, "DoorLabel", "camera 1", value);

                Assert.Equal(value, VMSConfigAccess.ReadGeneralCustomSetting(settings.Name, "DoorModel"));
                // A general custom setting can also be read as a plain setting by its name.
                Assert.Equal(value, VMSConfigAccess.ReadSettingFromConfigFile(settings.Name, "DoorModel", ""));
                Assert.Equal(value, VMSConfigAccess.ReadPerCameraCustomSetting(settings.Name, "DoorLabel", "camera 1"));
                Assert.Equal("logs & more", VMSConfigAccess.ReadSettingFromConfigFile(settings.Name, VMSConfigAccess.LOG_PATH_NODE, ""));
            }
        }

        /// <summary>
        /// A filter's OccurTime matches only the exact time. The diagnostic view's apply handler
        /// copies its filter types into the list control.
        /// </summary>
        [Fact]
        public void DiagnosticFiltersMatchTheOccurTimeAndApplyTheTypesTheyShow()
        {
            var time = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);
            var occur = new MessageFilter { OccurTime = time };
            Assert.True(occur.Validate(new DiagnosticMessage(DiagnosticMessage.MessageType.Info, "at") { Time = time }));
            // One second later no longer matches.
            Assert.False(occur.Validate(new DiagnosticMessage(DiagnosticMessage.MessageType.Info, "later") { Time = time.AddSeconds(1) }));

            // The diagnostic view starts on its delete filter, whose only type is Framework.
            using (var view = new RemoteDiagnosticControl())
            {
                var flags = BindingFlags.Instance | BindingFlags.NonPublic;
                // The click handler is invoked directly with a null sender.
                typeof(RemoteDiagnosticControl).GetMethod("btnApplyFilter_Click", flags).Invoke(view, new object[] { null, EventArgs.Empty });
                var log = (DiagnosticMessageControl)typeof(RemoteDiagnosticControl).GetField("_loggerControl", flags).GetValue(view);
                // With nothing chosen in the view, the delete filter carries only the Framework
                // type.
                Assert.Equal(new[] { DiagnosticMessage.MessageType.Framework }, log.FilterDeleteMatched.Types.ToArray());
            }
        }

        /// <summary>
        /// The list shows only messages the show filter passes. Once it holds more than Capacity
        /// messages, it removes the oldest message and its row.
        /// </summary>
        [Fact]
        public void DiagnosticListShowsTheMessagesItsFiltersAndCapacityKeep()
        {
            using (var form = new Form { ClientSize = new Size(640, 480) })
            {
                // A capacity of 2 means the third message appended pushes out the first.
                var log = new DiagnosticMessageControl { Dock = DockStyle.Fill, Capacity = 2 };
                form.Controls.Add(log);
                form.Show();
                // Create is called once the control is on a shown form and before any message is
                // appended.
                log.Create();
                // The list may sort its rows, so they are compared in name order.
                Func<string[]> rows = () => log.Items.Cast<ListViewItem>().Select(i => i.SubItems[3].Text).OrderBy(t => t).ToArray();
                log.Append(new DiagnosticMessage(DiagnosticMessage.MessageType.Info, "one"));
                UiPump.WaitFor(() => rows().Length == 1);
                log.Append(new DiagnosticMessage(DiagnosticMessage.MessageType.Error, "two"));
                UiPump.WaitFor(() => rows().Length == 2);

                // A show filter applied and then cleared shows every message again.
                log.FilterShowMatched = new MessageFilter { Types = new List<DiagnosticMessage.MessageType> { DiagnosticMessage.MessageType.Error } };
                log.ApplyFilter();
                Assert.Equal(new[] { "two" }, rows());
                log.FilterShowMatched = null;
                log.ApplyFilter();
                Assert.Equal(new[] { "one", "two" }, rows());

                // Past the capacity the oldest message goes, and its row with it.
                log.Append(new DiagnosticMessage(DiagnosticMessage.MessageType.Info, "three"));
                // "one" was the oldest, so it is gone. Sorted by name, what remains is three then
                // two.
                UiPump.WaitFor(() => rows().SequenceEqual(new[] { "three", "two" }));
            }
        }

        /// <summary>
        /// Keeps only lines whose message, after the last '|', is one of the texts this test wrote.
        /// </summary>
        private static bool IsTestLine(string line)
        {
            return new[] { "general", "general {1}", "warning", "error", "trace" }.Any(text => line.EndsWith("|" + text));
        }

        private static void SetLicensed(Control viewer)
        {
            // The state a passed licence check leaves.
            ViewerBaseType.GetField("_licensed", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(viewer, true);
        }

        private static T ViewerField<T>(Control viewer, string name)
        {
            return (T)ViewerBaseType.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(viewer);
        }

        /// <summary>
        /// Looked up on the pane's runtime type, where its designer fields are declared.
        /// </summary>
        private static T PaneField<T>(LightboxPaneBase pane, string name)
        {
            return (T)pane.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pane);
        }

        /// <summary>Clicks the shown pane's command button (Save, Select) in its lightbox.</summary>
        private static void ClickCommandButton(LightboxPaneBase pane)
        {
            // Walks up the parents until the lightbox container that owns the button.
            Control container = pane.Parent;
            while (!(container is VMSLightboxContainer))
                container = container.Parent;
            var button = (Button)typeof(VMSLightboxContainer).GetField("cmdCommand", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(container);
            // PerformClick raises no Click on a disabled button, so this assert turns a silent
            // no-op into a failure.
            Assert.True(button.Enabled);
            button.PerformClick();
        }
    }

    /// <summary>A settings file name of its own, deleted afterwards.</summary>
    internal sealed class LibraryCoreSettingsFile : IDisposable
    {
        /// <summary>
        /// A fresh GUID per instance, so no two tests share a settings file.
        /// </summary>
        public readonly string Name = "librarycore_test_" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// The file lives in the library's settings folder, as the name plus ".conf".
        /// </summary>
        public string Path { get { return System.IO.Path.Combine(VMSConfigAccess.SettingsFolder, Name + ".conf"); } }

        public void Dispose()
        {
            // The file exists only if a viewer or save created it.
            if (File.Exists(Path))
                File.Delete(Path);
        }
    }

    /// <summary>A plug-in viewer over the in-process video path with a minimal processor.</summary>
    internal sealed class LibraryCorePluginViewer : VMSViewerBase
    {
        /// <summary>
        /// Set by the test before each construction and read back by SettingsFileName.
        /// </summary>
        internal static string SettingsFileForNextViewer;

        /// <summary>
        /// Supports only Pause and Forward, with the third-party licensing info.
        /// </summary>
        public LibraryCorePluginViewer()
            : base(new LibraryCoreProcessor(), new[] { VmsPlaySpeed.Pause, VmsPlaySpeed.Forward }, LicensingInfo.ThirdPartyInfo)
        {
        }

        protected override string LoggerFileName { get { return "librarycore_test_log"; } }
        protected override string SettingsFileName { get { return SettingsFileForNextViewer; } }
        protected override string LogPathDefault { get { return System.IO.Path.Combine(System.IO.Path.GetTempPath(), "librarycore_logs"); } }
    }

    /// <summary>A processor with no cameras: this test never opens a session.</summary>
    internal sealed class LibraryCoreProcessor : SimpleSDKProcessor
    {
        /// <summary>
        /// Returns null, since no session is ever opened in this test.
        /// </summary>
        public override CameraBase CreateCamera(SessionInfo sessionInfo)
        {
            return null;
        }
    }

    /// <summary>The host's licence object, refusing as a licence stand-in must.</summary>
    internal sealed class LibraryCoreRefusingLicence : IDVRLicense
    {
        /// <summary>
        /// Returns 0 for any licence text. The plug-in viewer test expects this to leave the viewer
        /// unlicensed.
        /// </summary>
        public int isDVRLicensed(string licenseText)
        {
            return 0;
        }
    }

    /// <summary>
    /// A viewer over a recording SDK, with the defaults its settings file is created from.
    /// </summary>
    internal sealed class LibraryCoreViewer : VMSViewerBaseGeneric<IRemoteServerWebInterface>
    {
        /// <summary>
        /// ThreadStatic, so tests that create viewers on different threads do not overwrite each
        /// other's defaults. On a thread that never called Create these read as null, 0, Loop's
        /// default value and false.
        /// </summary>
        [ThreadStatic] private static string _settingsFile;
        [ThreadStatic] private static int _preTime;
        [ThreadStatic] private static VmsEventPlaybackMode _eventMode;
        [ThreadStatic] private static VmsLogVerbosity _verbosity;
        [ThreadStatic] private static bool _adjustPresets;
        // Field initialisers run before the base constructor, which reads the settings file name;
        // the instance keeps it for actions run on the viewer's queue thread.
        private readonly string _settingsFileName = _settingsFile;

        /// <summary>
        /// Private, so every viewer is built through Create with its defaults set first.
        /// </summary>
        private LibraryCoreViewer(ISDKInterface sdk) : base(sdk, LicensingInfo.ThirdPartyInfo) { }

        public static LibraryCoreViewer Create(ISDKInterface sdk, string settingsFile, int preTime = 15,
                                               VmsEventPlaybackMode eventMode = VmsEventPlaybackMode.Loop,
                                               VmsLogVerbosity verbosity = VmsLogVerbosity.General, bool adjustPresets = false)
        {
            // All five values are set on the calling thread before the constructor, whose base
            // part reads them through the overrides.
            _adjustPresets = adjustPresets;
            _settingsFile = settingsFile;
            _preTime = preTime;
            _eventMode = eventMode;
            _verbosity = verbosity;
            return new LibraryCoreViewer(sdk);
        }

        protected override string LoggerFileName { get { return "librarycore_test_log"; } }
        protected override string SettingsFileName { get { return _settingsFileName; } }
        /// <summary>
        /// These overrides read the thread-static fields directly, so they return the values of the
        /// latest Create on the thread that reads them.
        /// </summary>
        protected override int PreDefault { get { return _preTime; } }
        protected override VmsEventPlaybackMode EventDefault { get { return _eventMode; } }
        protected override VmsLogVerbosity LogVerbosityDefault { get { return _verbosity; } }
        protected override string LogPathDefault { get { return System.IO.Path.Combine(System.IO.Path.GetTempPath(), "librarycore_logs"); } }

        protected override VMSOptionalUserInterfaces[] OptionalUserInterfaces
        {
            // Both presets panes are offered only when the test asked for them. Otherwise the list
            // is empty.
            get { return _adjustPresets ? new[] { VMSOptionalUserInterfaces.AdjustPTZPresetsPane, VMSOptionalUserInterfaces.SaveXMLPresetsPane } : new VMSOptionalUserInterfaces[0]; }
        }

        /// <summary>
        /// Exposes the protected PlaySpeed so tests can read the speed after each action.
        /// </summary>
        public VmsPlaySpeed CurrentSpeed { get { return PlaySpeed; } }

        /// <summary>
        /// Gives tests access to the protected WriteToLog.
        /// </summary>
        public void Log(string text, VmsLogType category)
        {
            WriteToLog(text, category);
        }
    }

    /// <summary>The host's configuration writer, keeping what it is asked to save.</summary>
    internal sealed class LibraryCoreConfigWriter : IDVRConfigWriter
    {
        /// <summary>
        /// Camera configurations in the order they were saved. DVR configurations are discarded.
        /// </summary>
        public readonly List<string> CameraConfigs = new List<string>();

        public void SaveDVRConfig(string xml) { }
        public void SaveCameraConfig(string xml) { CameraConfigs.Add(xml); }
    }

    /// <summary>Records the play speeds set, and supports only the speeds it is given.</summary>
    internal sealed class LibraryCoreSdk : ISDKInterface
    {
        /// <summary>
        /// Locked on every access, because SetPlaySpeed runs on the viewer's queue thread while
        /// tests read Calls.
        /// </summary>
        private readonly List<string> _calls = new List<string>();

        /// <summary>
        /// The order given here is the order SupportedSpeeds returns.
        /// </summary>
        public LibraryCoreSdk(params VmsPlaySpeed[] supportedSpeeds)
        {
            SupportedSpeeds = supportedSpeeds;
        }

        /// <summary>
        /// The event accessors discard every handler, so the viewer's subscriptions have no effect.
        /// </summary>
        public event Action<DateTime> SetFrameTime { add { } remove { } }
        public event Func<VMSRenderArea> GetRenderArea { add { } remove { } }
        public event Action<string, VmsLogType> WriteToLog { add { } remove { } }
        public event Action<string, VMSErrorPaneImage> OnError { add { } remove { } }
        public event Action OnResumeFromError { add { } remove { } }
        public event Action<string> SetLastError { add { } remove { } }
        public event VMSDelegates.SaveXMLConfig SaveDVRConfiguration { add { } remove { } }
        public event VMSDelegates.SaveXMLConfig SaveCameraConfiguration { add { } remove { } }

        /// <summary>
        /// Returns a copy taken under the lock, so callers never see the list while it changes.
        /// </summary>
        public string[] Calls { get { lock (_calls) return _calls.ToArray(); } }
        public bool IsLive { get { return false; } }
        public bool PtzEnabled { get { return false; } }
        public VmsPlaySpeed[] SupportedSpeeds { get; private set; }
        public string DVRConfiguration { set { } }
        public string CameraConfiguration { set { } }

        /// <summary>
        /// Records each call as "SetPlaySpeed(name)", which the tests compare with their expected
        /// speeds.
        /// </summary>
        public ActionResult SetPlaySpeed(VmsPlaySpeed speed)
        {
            lock (_calls)
                _calls.Add("SetPlaySpeed(" + speed + ")");
            return ActionResult.Succeeded;
        }

        /// <summary>
        /// Reports every feature as unsupported.
        /// </summary>
        public ActionResult IsFeatureSupported(SupportedFeature feature, out bool isSupported) { isSupported = false; return ActionResult.Succeeded; }
        public ActionResult Initialize(DVRConfiguration config) { return ActionResult.Succeeded; }
        /// <summary>
        /// Calls these tests do not make throw NotSupportedException, so an unexpected call fails
        /// the test.
        /// </summary>
        public ActionResult PlayLive() { throw new NotSupportedException(); }
        public ActionResult PlayStored(DateTime timeUTC) { throw new NotSupportedException(); }
        public ActionResult TakeSnapshot() { throw new NotSupportedException(); }
        public ActionResult StepForward() { throw new NotSupportedException(); }
        public ActionResult StepBackward() { throw new NotSupportedException(); }
        public ActionResult PerformMouseWheelZoom(int delta) { throw new NotSupportedException(); }
        public ActionResult ChangePanTiltZoomSpeed(int panSpeed, int tiltSpeed, int zoomSpeed) { throw new NotSupportedException(); }
        public ActionResult GotoPreset(string presetName) { throw new NotSupportedException(); }
        public ActionResult GetPTZPresets(out string[] presetNames) { throw new NotSupportedException(); }
        /// <summary>
        /// Returns "position of " followed by the preset name for any adjust action.
        /// </summary>
        public ActionResult AdjustPTZPreset(AdjustPTZAction action, string presetName, out string presetData)
        {
            presetData = "position of " + presetName;
            return ActionResult.Succeeded;
        }
        /// <summary>
        /// These two options are what the custom setting pane lists.
        /// </summary>
        public ActionResult GetCustomSetting(string settingName, out string[] options)
        {
            options = new[] { "Single door", "Double door" };
            return ActionResult.Succeeded;
        }
        public ActionResult CustomAction(string action, object[] args) { throw new NotSupportedException(); }
        public void OnRenderAreaResized(object sender, EventArgs e) { }
        public void OnHandleDestroyed(EventArgs e) { }
    }
}

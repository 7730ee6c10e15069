/*
 * Hosts a video viewer that connects a pluggable SDK object to the camera control bar, advanced
 * options strip, render area, lightboxes and error panel. With the remoting constructor, that SDK
 * object sits behind a separately launched proxy process. The constructor builds the UI and
 * subscribes to the SDK's events. viewLive or viewStored then checks the license and, on a pool
 * thread, waits for the initial resize, optionally starts the proxy, initialises the SDK and
 * starts playback, and finally opens the gate that queued actions wait on. Most user input goes
 * through PerformActionAsync onto a background queue; PerformAction then calls the SDK, and
 * UpdateViewerStatus refreshes error state and buttons on the UI thread.
 */
namespace Zalmelin.Security.CCVMS.Core
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Zalmelin.Security.CCVMS.Remoting;
    using Zalmelin.Security.CCVMS.UserInterface;

    using CCFTDVRLib;

    // This class is the base of all VMS Viewers and is responsible for initialising them and managing their lifetime. It acts as a coupling point between
    // the UI classes and the viewer specifc implementation classes.
    public abstract partial class VMSViewerBaseGeneric<T> : UserControl, IZalmelinVMS, IDVRLive, IDVRStored, IDVRConfig2, IDVRConfig, IDVRInitialise where T : class, IRemoteServerWebInterface
    {
        #region Constants

        /// <summary>
        /// Default event pre- and post-time in seconds, used when the settings file has no PreTime
        /// or PostTime entry; with both at 15, a limited streaming clip lasts 15 + 15 + 2 = 32
        /// seconds.
        /// </summary>
        public const int PRE_POST_DEFAULT = 15;

        /// <summary>
        /// Shown in place of video by viewLive and viewStored when _supportedApplication is false,
        /// which ConfigureViewer sets when the host process is named CCFT.
        /// </summary>
        const string NOT_SUPPORTED_MSG =
            "This VMS integration is not supported in the Configuration Client. Please launch the Command Centre Client in order to view video footage using " +
            "this integration.";
        /// <summary>
        /// Raw window message codes compared against Message.Msg in ProcessKeyPress and
        /// ProcessKeyPreview to tell a key press from a key release.
        /// </summary>
        const int WM_KEYDOWN = 0x0100;
        const int WM_KEYUP = 0x0101;
        /// <summary>
        /// Used with GetWindowLong and SetWindowLong in ConfigureViewer to clear the control-parent
        /// extended style from this control's own window.
        /// </summary>
        const int GWL_EXSTYLE = -20;
        const int WS_EX_CONTROLPARENT = 0x00010000;
        const int PROXY_INFINITE_TIMEOUT = 0;   // Use a 0 timeout for infinite
        /// <summary>
        /// Fallback size limits returned by the Live and Stored Min/Max properties; a derived
        /// viewer changes its limits by overriding those properties.
        /// </summary>
        const int DEFAULT_MIN_WIDTH = 100;
        const int DEFAULT_MAX_WIDTH = 2560;
        const int DEFAULT_MIN_HEIGHT = 100;
        const int DEFAULT_MAX_HEIGHT = 1600;
        const int DEFAULT_PTZ_SPEED_PERCENTAGE = 100;

        #endregion

        #region Viewer Properties

        // Store / session _privilegeBits from the Viewer
        int _privilegeBits;

        // True if the currently selected viewer is a stored viewer
        protected bool IsStoredViewer { get; private set; }

        /// <summary>
        /// Privilege bits passed to the SDK in the Initialize configuration. Live and stored
        /// privilege share _privilegeBits, so whichever setter ran last supplies the value in both
        /// branches.
        /// </summary>
        private int RawViewerFlags { get { return IsStoredViewer ? StoredPrivilege : LivePrivilege; } }

        /// <summary>
        /// Tests bit 1 of the privilege value; for example, privileges of 5 (4 + 1) grant record
        /// but not PTZ.
        /// </summary>
        protected bool HasRecordPrivilege { get { return IsStoredViewer ? (StoredPrivilege & RECORD_PRIVILEGE_BIT) == RECORD_PRIVILEGE_BIT : (LivePrivilege & RECORD_PRIVILEGE_BIT) == RECORD_PRIVILEGE_BIT; } }

        /// <summary>
        /// Gates keyboard PTZ in ProcessKeyPress and, combined with the SDK's PtzEnabled in
        /// UpdateViewerStatus, decides whether the render area enables PTZ.
        /// </summary>
        protected bool HasPTZPrivilege { get { return IsStoredViewer ? (StoredPrivilege & PTZ_PRIVILEGE_BIT) == PTZ_PRIVILEGE_BIT : (LivePrivilege & PTZ_PRIVILEGE_BIT) == PTZ_PRIVILEGE_BIT; } }

        /// <summary>
        /// When bit 4 is set, the privilege setters leave the control bar hidden and
        /// ProcessControlBarKeyboardShortcuts ignores hotkeys; privileges of 6 hide the controls
        /// and still grant PTZ.
        /// </summary>
        protected bool HideCameraControls { get { return IsStoredViewer ? (StoredPrivilege & CONTROLS_PRIVILEGE_BIT) == CONTROLS_PRIVILEGE_BIT : (LivePrivilege & CONTROLS_PRIVILEGE_BIT) == CONTROLS_PRIVILEGE_BIT; } }

        #region Live Viewer Properties

        /// <summary>
        /// The setter can only reveal the control bar. ConfigureViewer hides the outer fixed panel
        /// first, so the bar stays hidden if the hide-controls bit is set.
        /// </summary>
        public virtual int LivePrivilege
        {
            get { return _privilegeBits; }
            set
            {
                _privilegeBits = value;
                if (!HideCameraControls)
                {
                    _outerSplitPanel.FixedPanelVisible = true;
                }
            }
        }

        public virtual string LiveDVRAddress { get; set; }

        public virtual string LiveDVRUsername { get; set; }

        public virtual string LiveDVRPassword { get; set; }

        // Optional - For systems which are not tied to a DVR
        public virtual string LiveCameraIdentity { get; set; }

        /// <summary>
        /// A derived viewer can override these to advertise a different allowed window size; the
        /// base allows 100 to 2560 wide and 100 to 1600 high.
        /// </summary>
        public virtual int LiveMinWidth
        {
            get { return DEFAULT_MIN_WIDTH; }
        }

        public virtual int LiveMinHeight
        {
            get { return DEFAULT_MIN_HEIGHT; }
        }

        public virtual int LiveMaxWidth
        {
            get { return DEFAULT_MAX_WIDTH; }
        }

        public virtual int LiveMaxHeight
        {
            get { return DEFAULT_MAX_HEIGHT; }
        }

        #endregion

        #region Stored Viewer Properties

        /// <summary>
        /// Writes the same shared field as LivePrivilege and has the same show-only effect on the
        /// control bar.
        /// </summary>
        public virtual int StoredPrivilege
        {
            get { return _privilegeBits; }
            set
            {
                _privilegeBits = value;
                if (!HideCameraControls)
                {
                    _outerSplitPanel.FixedPanelVisible = true;
                }
            }
        }

        public virtual string StoredDVRAddress { get; set; }

        public virtual string StoredDVRUsername { get; set; }
        public virtual string StoredDVRPassword { get; set; }

        // Optional - For systems which are not tied to a DVR
        public virtual string StoredCameraIdentity { get; set; }

        // Optional - For systems that can support stored playback from a specified date and/or time
        DateTime _storedDateAndTime;

        /// <summary>
        /// Any assignment marks this as a stored viewer. The first assignment also sends the event
        /// time and the settings pane's pre and post seconds to the control bar and sets
        /// _eventPrePosTimeSet, so PlayStored in limited mode does not send them again.
        /// </summary>
        public virtual DateTime StoredDateAndTime
        {
            get { return _storedDateAndTime; }
            set
            {
                IsStoredViewer = true;
                _storedDateAndTime = value;
                if (!_eventPrePosTimeSet)
                {
                    _cameraControlBar.SetEventInformation(_storedDateAndTime, _settingsPane.EventPreTime, _settingsPane.EventPostTime);
                    _eventPrePosTimeSet = true;
                }
            }
        }

        // Optional - For systems that can support stored playback from a specified GUID
        public virtual string StoredGUID { get; set; }

        // Optional - For systems which support an event stored recording
        public virtual int StoredPreTime { get; set; }
        /// <summary>
        /// StoredPreTime and StoredPostTime are only stored here; playback timing in this class
        /// reads EventPreTime and EventPostTime from the settings pane instead.
        /// </summary>
        public virtual int StoredPostTime { get; set; }

        public virtual int StoredMinWidth
        {
            get { return DEFAULT_MIN_WIDTH; }
        }

        public virtual int StoredMinHeight
        {
            get { return DEFAULT_MIN_HEIGHT; }
        }

        public virtual int StoredMaxWidth
        {
            get { return DEFAULT_MAX_WIDTH; }
        }

        public virtual int StoredMaxHeight
        {
            get { return DEFAULT_MAX_HEIGHT; }
        }

        #endregion

        public virtual string DVRIdentity { get; set; }

        public virtual string DVRType { get; set; }

        string _dvrConfiguration;

        /// <summary>
        /// Keeps a local copy and forwards each new value to the SDK object when one is set;
        /// Initialize sends an empty string when it is null.
        /// </summary>
        public virtual string DVRConfiguration
        {
            get { return _dvrConfiguration; }
            set
            {
                _dvrConfiguration = value;
                if (this._sdkImpl != null)
                {
                    this._sdkImpl.DVRConfiguration = value;
                }
            }
        }

        string _cameraIdentity;

        /// <summary>
        /// Assigning this is what creates the file logger: ConfigureLogger builds a new VMSLogger
        /// tagged with the identity, and until then WriteToLog only reaches the on-screen display.
        /// </summary>
        public virtual string CameraIdentity
        {
            get { return _cameraIdentity; }
            set
            {
                _cameraIdentity = value;
                ConfigureLogger();
            }
        }

        string _cameraConfiguration;

        /// <summary>
        /// Forwards new XML config to the preset editing pane, when that optional pane is enabled
        /// and GetPTZPresets has built it, and to the SDK object.
        /// </summary>
        public virtual string CameraConfiguration
        {
            get { return _cameraConfiguration; }
            set
            {
                _cameraConfiguration = value;

                if (OptionalUserInterfaces.Contains(VMSOptionalUserInterfaces.SaveXMLPresetsPane) && _xmlPresetsPane != null)
                {
                    _xmlPresetsPane.UpdateConfiguration(_cameraConfiguration);
                }

                if (this._sdkImpl != null)
                {
                    this._sdkImpl.CameraConfiguration = value;
                }
            }
        }

        #endregion

        #region Member variables

        /// <summary>
        /// Modifier state tracked by ProcessKeyPress from key messages and ORed back into the key
        /// before dispatch; the 50 ms release poll also clears _controlKeyDown.
        /// </summary>
        bool _controlKeyDown;
        bool _shiftKeyDown;
        /// <summary>
        /// Set once a tracked key has stayed down for at least a second; the next key-up clears it
        /// and is swallowed, so a hold does not also act as a click.
        /// </summary>
        bool _keyWasHeld;
        /// <summary>
        /// First key-down time for each non-modifier key. Auto-repeat key-downs do not overwrite
        /// it, and the key-up removes it.
        /// </summary>
        Dictionary<Keys, DateTime> _keyDownTimes = new Dictionary<Keys, DateTime>();
        /// <summary>
        /// Message recorded through the SDK's SetLastError event; UpdateViewerStatus shows it when
        /// an action fails and clears it after a success.
        /// </summary>
        string _lastErrorMessage;
        /// <summary>
        /// Bounds of the clip last requested in limited streaming mode. MinValue means there is no
        /// clip, so any later PlayStored time falls outside and opens a new window.
        /// </summary>
        DateTime CurrentStoredClipStartTime = DateTime.MinValue;
        DateTime CurrentStoredClipEndTime = DateTime.MinValue;
        /// <summary>
        /// False when the host process is named CCFT; viewLive and viewStored then show
        /// NOT_SUPPORTED_MSG, and OnHandleDestroyed skips the SDK.
        /// </summary>
        bool _supportedApplication = true;
        /// <summary>
        /// Seconds added on top of the pre and post time when sizing a limited streaming clip.
        /// </summary>
        const int ADDITIONAL_STORED_CLIP_SECS = 2;
        /// <summary>
        /// Makes sure the event pre and post times reach the control bar only once, whether
        /// StoredDateAndTime or PlayStored gets there first.
        /// </summary>
        bool _eventPrePosTimeSet;
        /// <summary>
        /// Signalled by WndProc once the configured number of WM_SIZE messages has passed; the
        /// startup work waits at most one second on it.
        /// </summary>
        private System.Threading.ManualResetEvent _initialresizeComplete = new System.Threading.ManualResetEvent(false);
        /// <summary>
        /// Gate for queued actions: PerformActionAsync waits up to 30 seconds on it, and viewLive
        /// or viewStored sets it after the first play action.
        /// </summary>
        private System.Threading.ManualResetEvent _initializeComplete = new System.Threading.ManualResetEvent(false);
        VMSErrorPanel _errorPanel;
        VMSLightbox _lightbox;
        VMSVideoStatusOverlay _vsOverlay;
        VMSLightboxSettingsPane _settingsPane;
        VMSLightboxPresetsPane _presetsPane;
        VMSLightboxSaveXMLPresetsPane _xmlPresetsPane;
        /// <summary>
        /// Created only when the OSD setting is On; a non-null container is what makes WriteToLog
        /// echo each line on screen.
        /// </summary>
        SplitContainer _osdContainer;
        RichTextBox _osdTextBox;
        Timer _keyReleaseCheckTimer;
        Timer _videoStatusOverlayTimer;
        /// <summary>
        /// Start time and start size of the status overlay's shrink animation, read on each tick of
        /// _videoStatusOverlayTimer.
        /// </summary>
        DateTime _videoStatusAnimationStartTime;
        Size _videoStatusAnimationStartSize;
        /// <summary>
        /// Last speed the overlay showed; StartVideoOverlayAnimation skips an unchanged speed
        /// unless forced.
        /// </summary>
        VmsPlaySpeed _lastOverlaySpeed;

        LicensingInfo _licenseInfo;
        /// <summary>
        /// Result of the license check in viewLive and viewStored; PerformAction refuses every
        /// action while this is false.
        /// </summary>
        bool _licensed;
        /// <summary>
        /// Set only by the remoting constructor. Startup then launches the proxy process, and the
        /// feature queries wait until the proxy has connected.
        /// </summary>
        bool _requiresRemoteServer;
        string _remoteServerProcessName;
        IDVRLicense _dvrLicense;
        IDVRConfigWriter _xmlConfigWriter;
        /// <summary>
        /// Set when the window handle is destroyed; the startup work checks it between steps and
        /// skips the steps that remain.
        /// </summary>
        bool _destroyed;
        /// <summary>
        /// Decides whether ShowAdvancedOptions also opens the fixed panel; while unpinned, the
        /// options sit inside the render-side panel instead.
        /// </summary>
        bool _advancedOptionsPinned;
        /// <summary>
        /// Requested PTZ speeds as signed percentages, plus the last values sent; UpdatePTZSpeeds
        /// calls the SDK only when the two sets differ.
        /// </summary>
        int _panSpeed;
        int _tiltSpeed;
        int _zoomSpeed;
        int _lastSentPanSpeed;
        int _lastSentTiltSpeed;
        int _lastSentZoomSpeed;
        /// <summary>
        /// Set after the Initialize action has run, whatever its result, so startup never
        /// initialises twice; a failure stops startup through the error state instead.
        /// </summary>
        bool _initialized;
        /// <summary>
        /// Last size OnResize handled; the starting value of -1 ensures the first real resize is
        /// processed.
        /// </summary>
        int oldWidth = -1;
        int oldHeight = -1;

        protected VMSLogger _logger;
        IRemoteServerCallbackInterface _remoteServerCallbackObject;
        /// <summary>
        /// Created on first use and then reused, so every ConnectRemoteClient retry hands the proxy
        /// the same handler, which carries the settings file and the config-save delegates.
        /// </summary>
        IRemoteServerCallbackInterface RemoteServerCallbackObject
        {
            get
            {
                if (_remoteServerCallbackObject == null)
                    _remoteServerCallbackObject = new RemoteServerCallbackHandler<T>(this, this.SettingsFileName, new VMSDelegates.SaveXMLConfig(this.SaveDVRConfig), new VMSDelegates.SaveXMLConfig(this.SaveCameraConfig));

                return _remoteServerCallbackObject;
            }
        }

        /// <summary>
        /// SDK object supplied to the constructor; every playback, PTZ, preset and config call goes
        /// to it.
        /// </summary>
        protected ISDKInterface _sdkImpl;
        protected abstract string LoggerFileName { get; }
        protected abstract string SettingsFileName { get; }

        /// <summary>
        /// Defaults a derived viewer can override; ConfigureViewer writes them into a new settings
        /// file and passes them to the settings pane.
        /// </summary>
        protected virtual int PreDefault { get { return PRE_POST_DEFAULT; } }
        protected virtual int PostDefault { get { return PRE_POST_DEFAULT; } }
        protected virtual VmsLogVerbosity LogVerbosityDefault { get { return VmsLogVerbosity.General; } }
        protected virtual VmsEventPlaybackMode EventDefault { get { return VmsEventPlaybackMode.Loop; } }
        protected virtual int PtzDefault { get { return DEFAULT_PTZ_SPEED_PERCENTAGE; } }
        protected virtual VideoProxyMode ProxyModeDefault { get { return VideoProxyMode.PerWindowsSession; } }
        protected virtual int ProxyIdleTimeoutDefault { get { return PROXY_INFINITE_TIMEOUT; } }

        /// <summary>
        /// Per-user log folder under local application data, used as the default log path.
        /// </summary>
        protected virtual string LogPathDefault { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zalmelin", "Command Centre", "CCVMS"); } }

        /// <summary>
        /// When true, stored playback runs as bounded clips: the control bar gets pre and post
        /// times and a trackbar window, and Continue event mode is replaced with Loop.
        /// </summary>
        protected virtual bool LimitedStreamingMode { get { return false; } }

        /// <summary>
        /// Get the clip length of a recording in limited streaming mode for the specified settings file.
        /// </summary>
        public static int GetLimitedStreamModeClipSeconds(string settingsFileName)
        {
            // Reads the pre and post seconds from the settings file, falling back to 15 each, and
            // adds the 2 spare seconds; PreTime 10 and PostTime 20 give 32.
            int preTime = VMSConfigAccess.ReadSettingFromConfigFile(settingsFileName, "PreTime", PRE_POST_DEFAULT);
            int postTime = VMSConfigAccess.ReadSettingFromConfigFile(settingsFileName, "PostTime", PRE_POST_DEFAULT);
            return preTime + postTime + ADDITIONAL_STORED_CLIP_SECS;
        }

        /// <summary>
        /// PlayStored never starts closer to now than this, so a request for 3 seconds ago is moved
        /// back to 10 seconds ago.
        /// </summary>
        protected virtual int MinStoredGapMilli { get { return 10000; } }

        /// <summary>
        /// WndProc lets this many WM_SIZE messages pass before signalling the initial resize; the
        /// value comes from the ResizesToIgnore setting, with 4 as the default.
        /// </summary>
        int _resizesToIgnore;
        int _sizeMessagesReceived;

        VmsLogVerbosity _logVerbosity;
        /// <summary>
        /// The verbosity is read from the settings pane on the first log write only and cached, so
        /// later changes to the setting do not reach this instance.
        /// </summary>
        bool _logVerbositySet;

        /// <summary>
        /// Runs asynchronous actions one after another off the UI thread; it is disposed when the
        /// handle is destroyed.
        /// </summary>
        BackgroundThreadQueue _bgThreadQueue;

        VmsPlaySpeed _playSpeed;
        protected VmsPlaySpeed PlaySpeed
        {
            get { return _playSpeed; }
            set { _playSpeed = value; }
        }

        /// <summary>
        /// Percentage applied to PTZ moves from buttons and keys; it is 100 until the settings pane
        /// exists.
        /// </summary>
        protected int PTZSpeedPercentage
        {
            get
            {
                if (_settingsPane == null)
                {
                    return DEFAULT_PTZ_SPEED_PERCENTAGE;
                }
                return _settingsPane.PTZSpeedPercentage;
            }
        }

        /// <summary>
        /// Optional panes a derived viewer opts into; the list is empty by default.
        /// InstallOptionalUIComponents throws for any value other than the two it knows.
        /// </summary>
        protected virtual VMSOptionalUserInterfaces[] OptionalUserInterfaces { get { return new VMSOptionalUserInterfaces[] { }; } }

        #endregion

        /// <summary>
        /// Bit masks tested by HasRecordPrivilege, HasPTZPrivilege and HideCameraControls.
        /// </summary>
        const int RECORD_PRIVILEGE_BIT = 1;
        const int PTZ_PRIVILEGE_BIT = 2;
        const int CONTROLS_PRIVILEGE_BIT = 4;

        /// <summary>
        /// In-process SDK: ConfigureViewer queries its features straight away, and no proxy is
        /// started.
        /// </summary>
        public VMSViewerBaseGeneric(ISDKInterface sdkImpl, LicensingInfo licensingInfo)
        {
            ConfigureViewer(sdkImpl, licensingInfo);
        }

        /// <summary>
        /// Remoting SDK: StartRemoteServer launches the named proxy process during viewLive or
        /// viewStored, before Initialize.
        /// </summary>
        public VMSViewerBaseGeneric(string remoteServerProcessName, RemotingSDKImplBase<T> sdkImpl, LicensingInfo licensingInfo)
        {
            _requiresRemoteServer = true;
            _remoteServerProcessName = remoteServerProcessName;
            ConfigureViewer(sdkImpl, licensingInfo);
        }

        /// <summary>
        /// Builds and wires the control. Reading Handle first forces the window to exist so its
        /// extended style can be changed; InitializeComponent then builds the split panels. SDK
        /// events are hooked to UI handlers, the settings file is created with defaults if it is
        /// absent, the settings pane is built from it, and the optional OSD, timers and overlay are
        /// prepared. Handles are created near the end, so Invoke calls and WM_SIZE counting work
        /// before viewLive or viewStored runs.
        /// </summary>
        private void ConfigureViewer(ISDKInterface sdkImpl, LicensingInfo licensingInfo)
        {
            // Remove the WS_EX_CONTROLPARENT extended style from the window
            int exStyle = NativeMethods.GetWindowLong(this.Handle, GWL_EXSTYLE) & ~WS_EX_CONTROLPARENT;
            NativeMethods.SetWindowLong(this.Handle, GWL_EXSTYLE, exStyle);

            this.InitializeComponent();

            _cameraControlBar.LimitedStreamingMode = this.LimitedStreamingMode;

            // The viewer refuses to play when the host process is named CCFT.
            _supportedApplication = Process.GetCurrentProcess().ProcessName != "CCFT";

            _licenseInfo = licensingInfo;

            _bgThreadQueue = new BackgroundThreadQueue();

            _cameraControlBar.SetPerformActionDelegate(this.PerformActionAsync);
            // The control bar asks for the live state through this delegate when it needs it,
            // reading _sdkImpl at that time; _sdkImpl is assigned a few lines below.
            _cameraControlBar.SetIsLiveDelegate(() => this._sdkImpl.IsLive);
            _advancedOptions.Initialize(this.PerformActionAsync);

            // Subscribed before any playback starts, so frame times, errors, last-error text and
            // config saves from the SDK reach this control from the start.
            _sdkImpl = sdkImpl;
            _sdkImpl.SetFrameTime += this._cameraControlBar.SetFrameTime;
            _sdkImpl.GetRenderArea += this.GetRenderArea;
            _sdkImpl.WriteToLog += this.WriteToLog;
            _sdkImpl.OnError += this.ShowErrorDialog;
            _sdkImpl.OnResumeFromError += this.HideErrorDialog;
            _sdkImpl.SetLastError += this.SetLastError;
            _sdkImpl.SaveDVRConfiguration += this.SaveDVRConfig;
            _sdkImpl.SaveCameraConfiguration += this.SaveCameraConfig;

            // Hide the advanced options initially
            this._innerSplitPanel.FixedPanelVisible = false;
            // Both fixed panels start hidden; a privilege setter reveals the control bar later
            // unless the hide-controls bit is set.
            this._outerSplitPanel.FixedPanelVisible = false;

            _cameraControlBar.SetAdvancedOptionsCollapsedCB(this.HideAdvancedOptions);
            _cameraControlBar.SetAdvancedOptionsExpandedCB(this.ShowAdvancedOptions);
            _cameraControlBar.SetSettingsButtonClickedDelegate(this.OnSettingsButtonClicked);
            _cameraControlBar.SetGetCurrentPlaybackSpeedDelegate(() => this.PlaySpeed);

            // Query to determine whether certain UI elements are supported by the VMS plugin
            if (!_requiresRemoteServer)
            {
                // Only an in-process SDK is queried here; a remoting SDK can only answer after the
                // proxy connects, so StartRemoteServer repeats these queries.
                bool featureSupported;
                _sdkImpl.IsFeatureSupported(SupportedFeature.FrameStepping, out featureSupported);
                _cameraControlBar.FrameSteppingEnabled = featureSupported;

                _sdkImpl.IsFeatureSupported(SupportedFeature.SlowPlay, out featureSupported);
                _cameraControlBar.SlowPlayEnabled = featureSupported;
            }

            // Set the minimum resize panel sizes
            _outerSplitPanel.FixedPanelMinWidth = 350;
            // Together with the width above, these 350 by 200 limits also decide when hotkeys are
            // ignored in ProcessControlBarKeyboardShortcuts.
            _outerSplitPanel.FixedPanelMinHeight = 200;
            _renderArea._perfAction += this.PerformActionAsync;
            // Render area resizes go straight to the SDK object.
            _renderArea.Resize += this._sdkImpl.OnRenderAreaResized;

            this._innerSplitPanel.PanelDock = PanelDockMode.Bottom;
            _advancedOptionsPinned = true;

            // Writes a file only if none exists, so an existing settings file keeps its values.
            VMSConfigAccess.CreateDefaultConfigFileIfNotExists(
                SettingsFileName, PreDefault, PostDefault, LogPathDefault, LogVerbosityDefault.ToString(),
                EventDefault.ToString(), PtzDefault, ProxyModeDefault.ToString(), ProxyIdleTimeoutDefault);

            _settingsPane = new VMSLightboxSettingsPane(SettingsFileName, PreDefault, PostDefault, LogPathDefault, LogVerbosityDefault, EventDefault, PtzDefault, LimitedStreamingMode);
            this.PlaySpeed = VmsPlaySpeed.Forward;

            VmsEventPlaybackMode startMode = _settingsPane.DefaultEventMode;

            // A limited streaming clip cannot continue past its end, so Continue is turned into
            // Loop; the other modes pass through unchanged.
            if (this.LimitedStreamingMode && startMode == VmsEventPlaybackMode.Continue) startMode = VmsEventPlaybackMode.Loop;

            // Write the current event mode to the camera control bar
            _cameraControlBar.SetEventPlaybackMode(startMode);

            // The default of 4 means WndProc signals the initial resize on the fifth WM_SIZE
            // message.
            _resizesToIgnore = VMSConfigAccess.ReadSettingFromConfigFile(SettingsFileName, "ResizesToIgnore", 4);

            // With OSD on, the render area moves into the upper half of a fixed horizontal split,
            // and a read-only text box in the lower half receives every WriteToLog line.
            if (VMSConfigAccess.ReadSettingFromConfigFile(SettingsFileName, "OSD", "Off") == "On")
            {
                this._osdTextBox = new RichTextBox();
                this._osdTextBox.ReadOnly = true;
                this._osdTextBox.Dock = DockStyle.Fill;

                this._osdContainer = new SplitContainer();
                this._osdContainer.Dock = DockStyle.Fill;
                this._osdContainer.IsSplitterFixed = true;
                this._osdContainer.SplitterDistance = this._osdContainer.Height / 2;
                this._osdContainer.Orientation = Orientation.Horizontal;
                this._innerSplitPanel.ResizingPanel = this._osdContainer;

                this._osdContainer.Panel1.Controls.Add(this._renderArea);
                this._osdContainer.Panel2.Controls.Add(this._osdTextBox);
            }

            // Polls every 50 ms so hotkey hints disappear once Ctrl is released, even when the
            // key-up never reaches this control.
            _keyReleaseCheckTimer = new Timer();
            _keyReleaseCheckTimer.Interval = 50;
            _keyReleaseCheckTimer.Tick += this.KeyReleaseCheckTimer_Tick;
            _keyReleaseCheckTimer.Enabled = true;

            // Drives the overlay's shrink animation; only StartVideoOverlayAnimation enables it,
            // and the tick disables it when the animation ends.
            _videoStatusOverlayTimer = new Timer();
            _videoStatusOverlayTimer.Interval = 50;
            _videoStatusOverlayTimer.Tick += this.VideoStatusOverlayTimer_Tick;
            _videoStatusOverlayTimer.Enabled = false;

            _vsOverlay = new VMSVideoStatusOverlay();
            _vsOverlay.Visible = false;

            // Create the handle and controls
            if (!this.Created)
                this.CreateControl();

            // Handles for this control and the render area are created here if needed, so startup
            // Invoke calls and size counting work before the control is first shown.
            if (!_renderArea.Created)
                _renderArea.CreateControl();

            InstallOptionalUIComponents();
        }

        /// <summary>
        /// Adds toolbar entries for the optional panes listed by the derived viewer.
        /// </summary>
        void InstallOptionalUIComponents()
        {
            // Only AdjustPTZPresetsPane adds a toolbar button; SaveXMLPresetsPane (the pane that
            // button opens) is created in GetPTZPresets. Any other value throws here.
            if (this.OptionalUserInterfaces == null) return;

            Assembly asm = Assembly.GetExecutingAssembly();

            foreach (var optionalUi in this.OptionalUserInterfaces)
            {
                switch (optionalUi)
                {
                    case VMSOptionalUserInterfaces.AdjustPTZPresetsPane:
                        {
                            // The icon is read from a resource embedded in this assembly; the new
                            // button queues ShowAdjustPTZPresetsLightbox through
                            // PerformActionAsync.
                            Image toolbarImage = Image.FromStream(asm.GetManifestResourceStream("Zalmelin.Security.CCVMS.Resources.AdjustPTZIcon.png"));
                            this.AddToolbarButton(new VMSToolbarItem(VmsToolbarId.PTZ, VmsToolbarItemId.AdjustPTZPresets, VmsViewerAction.ShowAdjustPTZPresetsLightbox, toolbarImage, this.PerformActionAsync, "Adjust PTZ Presets"));
                            break;
                        }
                    case VMSOptionalUserInterfaces.SaveXMLPresetsPane:
                        break;
                    default: throw new NotImplementedException("Unsupported interface option: " + optionalUi);
                }
            }
        }

        #region UI

        /// <summary>
        /// Runs on the pool thread started by viewLive or viewStored and blocks it until the proxy
        /// has been launched, connected and logged in. The work runs in a Task while this thread
        /// polls every 50 ms; after 500 ms a loading panel appears on the UI thread and is removed
        /// when the task ends. Any outcome other than a successful login logs the task fault, if
        /// there is one, and shows an error panel when the control is created, which sets the error
        /// state that stops the caller.
        /// </summary>
        private void StartRemoteServer()
        {
            DateTime start = DateTime.UtcNow;
            bool shown = false;
            ActionResult loginResult = ActionResult.Failed;

            // To avoid spawning and killing a remote process when the Viewer control is used in the client, we start it up at this time.
            Task remoteServerTask = Task.Run(() =>
            {
                // The proxy launch mode comes from the VideoProxyMode setting; text that names no
                // mode makes Enum.Parse throw, which faults the task.
                VideoProxyMode proxyMode = (VideoProxyMode)Enum.Parse(typeof(VideoProxyMode), VMSConfigAccess.ReadSettingFromConfigFile(SettingsFileName, "VideoProxyMode", VideoProxyMode.PerWindowsSession.ToString()));

                VideoProxyLaunchOptions launchOptions;

                switch (proxyMode)
                {
                    case VideoProxyMode.PerWindowsSession:
                        launchOptions = VideoProxyLaunchOptions.PerWindowsSession(_licenseInfo.LicenseText);
                        break;
                    case VideoProxyMode.PerServerAddress:
                        // The live address is preferred, and the stored address is used when no
                        // live one is set; the login below uses the same live-then-stored order
                        // for credentials.
                        launchOptions = VideoProxyLaunchOptions.PerServerAddress(_licenseInfo.LicenseText, (this.LiveDVRAddress ?? this.StoredDVRAddress));
                        break;
                    case VideoProxyMode.PerExternalSystem:
                        launchOptions = VideoProxyLaunchOptions.PerExternalSystem(_licenseInfo.LicenseText, this.DVRIdentity);
                        break;
                    default:
                        throw new NotImplementedException();
                }

                // There is a potential for a race condition on occassion, when trying to connect to the process we've started
                // The solution to this is to try again (require up to 3 attempts)
                int attemptNum = 1;
                // The counter rises before each try, so three tries run. The first two failures
                // log attempts 2 and 3 and wait 500 ms; the third shows the error panel and ends
                // the task.
                while (attemptNum <= 3)
                {
                    attemptNum++;
                    try
                    {
                        // Each try launches the proxy and then connects to it; a failure in either
                        // step is retried.
                        RemoteServerLauncher.LaunchRemoteServer(this.GetType(), _remoteServerProcessName, launchOptions);

                        ((RemotingSDKImplBase<T>)_sdkImpl).ConnectRemoteClient(RemoteServerCallbackObject, _licenseInfo.LicenseText, launchOptions);
                    }
                    catch (Exception e)
                    {
                        if (attemptNum > 3)
                        {
                            string err = string.Format("Unable to connect to video proxy process after {0} attempts", 3);
                            // UI work is marshalled with Invoke because this code runs on a pool
                            // thread.
                            this.Invoke((MethodInvoker)(() =>
                            {
                                WriteToLog(err, VmsLogType.ERROR);
                                WriteToLog(e.Message, VmsLogType.ERROR);

                                ShowErrorDialog(err);
                            }));
                            // Leaving here keeps loginResult at Failed, so the caller reports a
                            // login failure after the wait loop.
                            return;
                        }

                        this.Invoke((MethodInvoker)(() =>
                        {
                            WriteToLog(string.Format("Error connecting to video proxy process. Retrying in 500ms. Attempt: {0}", attemptNum), VmsLogType.WARNING);
                            WriteToLog(e.Message, VmsLogType.WARNING);
                        }));

                        System.Threading.Thread.Sleep(500);
                        continue;
                    }
                    break;
                }

                // When we know what DVR this is, query the feature support
                bool featureSupported;
                // Remoting viewers query feature support here, after the connection, instead of in
                // ConfigureViewer.
                _sdkImpl.IsFeatureSupported(SupportedFeature.FrameStepping, out featureSupported);
                _cameraControlBar.FrameSteppingEnabled = featureSupported;

                _sdkImpl.IsFeatureSupported(SupportedFeature.SlowPlay, out featureSupported);
                _cameraControlBar.SlowPlayEnabled = featureSupported;

                // Logs in with the live-or-stored address, username and password; a null password
                // is sent as an empty string.
                loginResult = ((RemotingSDKImplBase<T>)_sdkImpl).LoginDVRServer((this.LiveDVRAddress ?? this.StoredDVRAddress), (this.LiveDVRUsername ?? this.StoredDVRUsername), (this.LiveDVRPassword ?? this.StoredDVRPassword) ?? "");
            });

            // Wait for the remote server task to complete
            while (!remoteServerTask.IsCompleted)
            {
                // We want to give the thread a response time even if its extremely quick
                System.Threading.Thread.Sleep(50);

                // Otherwise, show a blurb to let the user know what's going on after 500ms
                if ((DateTime.UtcNow - start).TotalMilliseconds > 500 && !shown)
                {
                    // The loading panel appears only after 500 ms, only once, and only when the
                    // control has a handle for Invoke.
                    if (this.Created)
                    {
                        this.Invoke((MethodInvoker)(() =>
                        {
                            ShowErrorDialog("Waiting for response from video server (this may take a few seconds)", VMSErrorPaneImage.Loading);
                        }));
                    }

                    shown = true;
                }
            }

            // Removes whatever panel is showing, normally the loading one, because ShowErrorDialog
            // keeps the first panel and would otherwise drop the failure message below.
            if (shown && this.Created)
            {
                this.Invoke((MethodInvoker)(() => { HideErrorDialog(); }));
            }

            if (loginResult != ActionResult.Succeeded)
            {
                // A fault inside the task is logged with its cause.
                if (remoteServerTask.IsFaulted)
                {
                    WriteToLog(remoteServerTask.Exception.GetBaseException().Message, VmsLogType.ERROR);
                }

                if (this.Created)
                {
                    this.Invoke((MethodInvoker)(() => { ShowErrorDialog("Failed to login to video server"); }));
                }

                return;
            }
        }

        /// <summary>
        /// Queues the action on the background queue. There it waits up to 30 seconds for startup
        /// to open the gate, then calls PerformAction whether or not the gate opened.
        /// </summary>
        public void PerformActionAsync(VmsViewerAction action, params object[] args)
        {
            _bgThreadQueue.QueueTask(() =>
                        {
                            _initializeComplete.WaitOne(30000);
                            PerformAction(action, args);
                        });
        }

        /// <summary>
        /// Sends one action to the SDK and shows the result. It may run on the background queue or
        /// a pool thread, so UI changes go through Invoke. An unlicensed viewer shows an error and
        /// does nothing. After the switch, UpdateViewerStatus runs on the UI thread with the SDK's
        /// PTZ state. Any exception is shown in an error panel and logged, and a failure while
        /// reporting it is swallowed.
        /// </summary>
        public virtual void PerformAction(VmsViewerAction action, params object[] args)
        {
            try
            {
                // Both branches do the same UI work; the split only decides whether Invoke is
                // needed first.
                if (!_licensed)
                {
                    if (this.InvokeRequired)
                    {
                        this.Invoke((MethodInvoker)(() =>
                        {
                            this._cameraControlBar.InErrorState = true;

                            ShowErrorDialog("Viewer is currently not licensed");
                            WriteToLog("Viewer is currently not licensed", VmsLogType.ERROR);
                        }));
                    }
                    else
                    {
                        this._cameraControlBar.InErrorState = true;

                        ShowErrorDialog("Viewer is currently not licensed");
                        WriteToLog("Viewer is currently not licensed", VmsLogType.ERROR);
                    }
                    return;
                }

                ActionResult result = ActionResult.Failed;

                // The trace line lists the action and its joined arguments, and it reaches the
                // file only at Trace verbosity.
                WriteToLog("PerformAction(" + action + ", [" + string.Join(",", args) + "]);", VmsLogType.TRACE);

                switch (action)
                {
                    case VmsViewerAction.Initialize:
                        // Each field prefers the live value and falls back to the stored one; a
                        // missing password or config becomes an empty string.
                        var config = new DVRConfiguration(this.LiveDVRAddress ?? this.StoredDVRAddress, this.LiveDVRUsername ?? this.StoredDVRUsername, this.LiveDVRPassword ?? this.StoredDVRPassword ?? "", this.DVRIdentity, this.LiveCameraIdentity ?? this.StoredCameraIdentity, this.DVRConfiguration ?? "", this.CameraConfiguration ?? "", HasPTZPrivilege, RawViewerFlags);

                        result = this._sdkImpl.Initialize(config);

                        // The presets pane is built whatever the result, because IsButtonEnabled
                        // reads it; presets are fetched only after a successful Initialize.
                        _presetsPane = new VMSLightboxPresetsPane();
                        _presetsPane.PerformAction = this.PerformActionAsync;
                        if (result == ActionResult.Succeeded)
                        {
                            GetPTZPresets();
                        }

                        _initialized = true;
                        break;
                    case VmsViewerAction.PlayLive:
                        result = _sdkImpl.PlayLive();
                        PlaySpeed = VmsPlaySpeed.Forward;

                        // Going back to live clears the clip bounds, so the next PlayStored opens
                        // a new clip window, and moves the trackbar to the event time minus the
                        // pre time.
                        if (LimitedStreamingMode)
                        {
                            CurrentStoredClipStartTime = DateTime.MinValue;
                            CurrentStoredClipEndTime = DateTime.MinValue;
                            // For example, an event at 10:00:30 with a 15 s pre time puts the
                            // window at 10:00:15; this step is skipped when no stored time was
                            // ever set.
                            if (_storedDateAndTime != DateTime.MinValue)
                                _cameraControlBar.SetTrackbarWindowDisplayTime(_storedDateAndTime.Subtract(new TimeSpan(0, 0, _settingsPane.EventPreTime)));
                        }

                        this.Invoke((MethodInvoker)(() =>
                        {
                            this.StartVideoOverlayAnimation(true);
                        }));

                        break;
                    case VmsViewerAction.PlayStored:
                        // PlayStored takes its start time in args[0]; any other type makes the
                        // cast throw, and the exception is reported by the catch below.
                        if (args.Length < 1)
                            throw new ArgumentOutOfRangeException("args", "DateTime must be specified when calling PlayStored()");

                        DateTime playTime = (DateTime)args[0];

                        // A start inside the last MinStoredGapMilli is moved back; now minus 4 s
                        // becomes now minus 10 s.
                        if ((DateTime.UtcNow - playTime).TotalMilliseconds < MinStoredGapMilli)
                            playTime = DateTime.UtcNow.AddMilliseconds(-MinStoredGapMilli);

                        result = _sdkImpl.PlayStored(playTime);
                        // Reapplies the current speed, so a pause or reverse chosen earlier still
                        // holds after the seek.
                        _sdkImpl.SetPlaySpeed(PlaySpeed);

                        if (LimitedStreamingMode)
                        {
                            if (!_eventPrePosTimeSet)
                            {
                                _cameraControlBar.SetPrePostTime(_settingsPane.EventPreTime, _settingsPane.EventPostTime);
                                _eventPrePosTimeSet = true;
                            }
                            // Only a time outside the current clip starts a new one, while times
                            // inside it just seek. With no clip yet the bounds are MinValue, so
                            // this always runs. Example: for a clip from 10:00:00 to 10:00:32, a
                            // seek to 10:00:40 opens a new window from 10:00:40 to 10:01:12.
                            if (playTime <= CurrentStoredClipStartTime || playTime >= CurrentStoredClipEndTime)
                            {
                                // Set the trackbar window start tight around the clip
                                _cameraControlBar.SetTrackbarWindowDisplayTime(playTime);

                                // Update clip metrics
                                this.CurrentStoredClipStartTime = playTime;
                                this.CurrentStoredClipEndTime = playTime.AddSeconds(GetLimitedStreamModeClipSeconds(SettingsFileName));
                            }
                        }
                        this.Invoke((MethodInvoker)(() =>
                        {
                            this.StartVideoOverlayAnimation(true);
                        }));
                        break;
                    case VmsViewerAction.PlayFastBackward:
                        // Reverse speeds need stored video, so a live viewer first switches to
                        // stored playback at now, which PlayStored moves 10 s back.
                        if (_sdkImpl.IsLive)
                            this.PerformAction(VmsViewerAction.PlayStored, DateTime.UtcNow);

                        // Faster reverse speeds compare lower. From any speed above Reverse_x2,
                        // the first press jumps to Reverse_x2. Later presses step to the next
                        // lower value, wrap to Reverse below Reverse_x64, and skip speeds the SDK
                        // does not list.
                        if (PlaySpeed > VmsPlaySpeed.Reverse_x2)
                        {
                            PlaySpeed = VmsPlaySpeed.Reverse_x2;
                            result = _sdkImpl.SetPlaySpeed(PlaySpeed);
                            this.StartVideoOverlayAnimation();
                        }
                        else
                        {
                            do
                            {
                                PlaySpeed--;
                                if (PlaySpeed < VmsPlaySpeed.Reverse_x64)
                                {
                                    PlaySpeed = VmsPlaySpeed.Reverse;
                                }
                            } while (!SupportsSpeed(this.PlaySpeed));


                            result = _sdkImpl.SetPlaySpeed(PlaySpeed);
                            this.StartVideoOverlayAnimation();
                        }
                        break;

                    case VmsViewerAction.PlayBackwards:
                        if (_sdkImpl.IsLive)
                            this.PerformAction(VmsViewerAction.PlayStored, DateTime.UtcNow);
                        PlaySpeed = VmsPlaySpeed.Reverse;
                        result = _sdkImpl.SetPlaySpeed(PlaySpeed);
                        this.StartVideoOverlayAnimation();
                        break;

                    case VmsViewerAction.PlaySlowBackward:
                        if (_sdkImpl.IsLive)
                            this.PerformAction(VmsViewerAction.PlayStored, DateTime.UtcNow);

                        PlaySpeed = VmsPlaySpeed.SlowReverse;
                        result = _sdkImpl.SetPlaySpeed(PlaySpeed);
                        this.StartVideoOverlayAnimation();
                        break;

                    case VmsViewerAction.PausePlay:
                        if (_sdkImpl.IsLive)
                            this.PerformAction(VmsViewerAction.PlayStored, DateTime.UtcNow);

                        PlaySpeed = VmsPlaySpeed.Pause;
                        result = _sdkImpl.SetPlaySpeed(PlaySpeed);
                        this.StartVideoOverlayAnimation();
                        break;

                    case VmsViewerAction.PlaySlowForward:
                        PlaySpeed = VmsPlaySpeed.SlowForward;
                        result = _sdkImpl.SetPlaySpeed(PlaySpeed);
                        this.StartVideoOverlayAnimation();
                        break;

                    case VmsViewerAction.PlayForwards:
                        PlaySpeed = VmsPlaySpeed.Forward;
                        result = _sdkImpl.SetPlaySpeed(PlaySpeed);
                        this.StartVideoOverlayAnimation();
                        break;

                    case VmsViewerAction.PlayFastForward:
                        // Mirrors fast backward: below Forward_x2 the first press jumps to
                        // Forward_x2, and then each press steps up, wrapping to Forward on
                        // reaching Max and skipping unsupported speeds.
                        if (PlaySpeed < VmsPlaySpeed.Forward_x2)
                        {
                            PlaySpeed = VmsPlaySpeed.Forward_x2;
                            result = _sdkImpl.SetPlaySpeed(PlaySpeed);
                            this.StartVideoOverlayAnimation();
                        }
                        else
                        {
                            do
                            {
                                PlaySpeed++;
                                if (PlaySpeed == VmsPlaySpeed.Max)
                                {
                                    PlaySpeed = VmsPlaySpeed.Forward;
                                }
                            } while (!SupportsSpeed(this.PlaySpeed));

                            result = _sdkImpl.SetPlaySpeed(PlaySpeed);
                            this.StartVideoOverlayAnimation();
                        }
                        break;

                    case VmsViewerAction.TakeSnapshot:
                        result = this._sdkImpl.TakeSnapshot();
                        break;

                    // Button PTZ sets one axis to a signed percentage: at 60%, PanLeft gives pan
                    // -60 while tilt and zoom keep their values.
                    case VmsViewerAction.PanLeft:
                        _panSpeed = -PTZSpeedPercentage;
                        result = this.UpdatePTZSpeeds();
                        break;

                    case VmsViewerAction.PanRight:
                        _panSpeed = PTZSpeedPercentage;
                        result = this.UpdatePTZSpeeds();
                        break;

                    case VmsViewerAction.StopPan:
                        _panSpeed = 0;
                        result = this.UpdatePTZSpeeds();
                        break;

                    case VmsViewerAction.TiltUp:
                        _tiltSpeed = -PTZSpeedPercentage;
                        result = this.UpdatePTZSpeeds();
                        break;

                    case VmsViewerAction.TiltDown:
                        _tiltSpeed = PTZSpeedPercentage;
                        result = this.UpdatePTZSpeeds();
                        break;

                    case VmsViewerAction.StopTilt:
                        _tiltSpeed = 0;
                        result = this.UpdatePTZSpeeds();
                        break;

                    case VmsViewerAction.ZoomIn:
                        _zoomSpeed = PTZSpeedPercentage;
                        result = this.UpdatePTZSpeeds();
                        break;

                    case VmsViewerAction.ZoomOut:
                        _zoomSpeed = -PTZSpeedPercentage;
                        result = this.UpdatePTZSpeeds();
                        break;

                    case VmsViewerAction.StopZoom:
                        _zoomSpeed = 0;
                        result = this.UpdatePTZSpeeds();
                        break;

                    // Sets pan and tilt together from args[0] and args[1], which must both be
                    // ints.
                    case VmsViewerAction.SetPanTilt:
                        _panSpeed = (int)args[0];
                        _tiltSpeed = (int)args[1];
                        result = this.UpdatePTZSpeeds();
                        break;

                    // The wheel delta goes to the SDK only when PTZ is enabled; otherwise the
                    // action still counts as a success.
                    case VmsViewerAction.MouseWheelZoom:
                        result = this._sdkImpl.PtzEnabled ? this._sdkImpl.PerformMouseWheelZoom((int)args[0]) : ActionResult.Succeeded;
                        break;

                    // The pane is built on the UI thread because it reads the control bar's
                    // current frame time.
                    case VmsViewerAction.ShowDateSelectionLightbox:
                        VMSLightboxTimeJumpPane pane = null;
                        if (this.InvokeRequired)
                        {
                            this.Invoke((MethodInvoker)(() =>
                            {
                                pane = new VMSLightboxTimeJumpPane(this._cameraControlBar.GetFrameTimeUTC());
                            }));
                        }
                        else
                        {
                            pane = new VMSLightboxTimeJumpPane(this._cameraControlBar.GetFrameTimeUTC());
                        }
                        this.ShowLightbox(pane);
                        result = ActionResult.Succeeded;
                        break;

                    // The pinned flag changes after the move, so ShowAdvancedOptions knows where
                    // the options now sit.
                    case VmsViewerAction.UnpinAdvancedOptions:
                        result = this.UnpinAdvancedOptions();
                        _advancedOptionsPinned = false;
                        break;

                    case VmsViewerAction.PinAdvancedOptions:
                        result = this.PinAdvancedOptions();
                        _advancedOptionsPinned = true;
                        break;

                    // Stepping backwards from live first switches to stored video. Both step
                    // actions leave the speed at Pause, so the overlay shows the pause symbol.
                    case VmsViewerAction.StepBackwards:
                        if (_sdkImpl.IsLive)
                            this.PerformAction(VmsViewerAction.PlayStored, DateTime.UtcNow);
                        result = this._sdkImpl.StepBackward();
                        PlaySpeed = VmsPlaySpeed.Pause;
                        this.StartVideoOverlayAnimation();
                        break;

                    case VmsViewerAction.StepForwards:
                        result = this._sdkImpl.StepForward();
                        PlaySpeed = VmsPlaySpeed.Pause;
                        this.StartVideoOverlayAnimation();
                        break;

                    case VmsViewerAction.ShowSettingsLightbox:
                        ShowLightbox(_settingsPane);
                        result = ActionResult.Succeeded;
                        break;

                    // The options control's current visibility decides which way the toggle goes.
                    case VmsViewerAction.ToggleAdvancedOptionsOpen:
                        if (_advancedOptions.Visible)
                        {
                            HideAdvancedOptions(this, new EventArgs());
                        }
                        else
                        {
                            ShowAdvancedOptions(this, new EventArgs());
                        }
                        result = ActionResult.Succeeded;
                        break;

                    case VmsViewerAction.ShowPresetsLightbox:
                        ShowLightbox(_presetsPane);
                        result = ActionResult.Succeeded;
                        break;

                    // Shows the XML preset editing pane, which exists only when SaveXMLPresetsPane
                    // is opted in and Initialize succeeded.
                    case VmsViewerAction.ShowAdjustPTZPresetsLightbox:
                        ShowLightbox(_xmlPresetsPane);
                        result = ActionResult.Succeeded;
                        break;

                    case VmsViewerAction.GotoPreset:
                        result = this._sdkImpl.GotoPreset((string)args[0]);
                        break;

                    // The args are the title, the camera-specific flag and the setting name; the
                    // SDK supplies the items offered in the pane.
                    case VmsViewerAction.ShowCustomSettingLightbox:
                        var title = (string)args[0];
                        var isCameraSpecific = (bool)args[1];
                        var settingName = (string)args[2];
                        string[] items;
                        this._sdkImpl.GetCustomSetting(title, out items);
                        this.ShowLightbox(new VMSLightboxCustomSettingPane(title, items, settingName, isCameraSpecific));
                        result = ActionResult.Succeeded;
                        break;

                    // Saves args[0] and args[1] as a setting, tied to the current live-or-stored
                    // camera identity when the flag in args[2] is true.
                    case VmsViewerAction.SaveCustomSetting:
                        if ((bool)args[2])
                        {
                            // Camera Specific
                            VMSConfigAccess.SavePerCameraCustomSetting(this.SettingsFileName, (string)args[0], (this.LiveCameraIdentity ?? this.StoredCameraIdentity), (string)args[1]);
                        }
                        else
                        {
                            VMSConfigAccess.SaveGeneralCustomSetting(this.SettingsFileName, (string)args[0], (string)args[1]);
                        }
                        result = ActionResult.Succeeded;
                        break;

                    // args[0] names the custom action, and the remaining args are copied out and
                    // forwarded; for example ["X", 2, true] sends "X" with [2, true].
                    case VmsViewerAction.CustomAction:
                        {
                            object[] remainingArgs = new object[args.Length - 1];

                            System.Array.Copy(args, 1, remainingArgs, 0, remainingArgs.Length);
                            result = this._sdkImpl.CustomAction((string)args[0], remainingArgs);
                            break;
                        }
                    default:
                        throw new NotImplementedException("Undefined behaviour for viewer action: " + action);
                }

                // PTZ state is read after the action has run, so the status update reflects any
                // change the action made.
                bool ptzEnabled = _sdkImpl.PtzEnabled;

                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)(() =>
                    {
                        this.UpdateViewerStatus(action, result, ptzEnabled);
                    }));
                }
                else
                {
                    this.UpdateViewerStatus(action, result, ptzEnabled);
                }
            }
            catch (Exception e)
            {
                // Any failure while reporting is swallowed, so no exception leaves PerformAction.
                try
                {
                    if (this.InvokeRequired)
                    {
                        this.Invoke((MethodInvoker)(() =>
                        {
                            this.ShowErrorDialogAndLogError(action, e);
                        }));
                    }
                    else
                    {
                        this.ShowErrorDialogAndLogError(action, e);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// A VMSException message is shown as it is, while any other exception gets a generic
        /// message naming the action; every exception is logged with its message and stack trace.
        /// </summary>
        private void ShowErrorDialogAndLogError(VmsViewerAction action, Exception e)
        {
            if (e is VMSException)
            {
                ShowErrorDialog(e.Message, VMSErrorPaneImage.Error);
            }
            else
            {
                ShowErrorDialog("Command " + action.GetEnumDescription() + " failed to execute successfully");
            }

            WriteToLog("Exception caught when performing action: " + action.GetEnumDescription(), VmsLogType.ERROR);
            WriteToLog(e.Message, VmsLogType.ERROR);
            WriteToLog(e.StackTrace, VmsLogType.ERROR);

        }

        /// <summary>
        /// Refreshes status on the UI thread after each action. A failure enters the error state
        /// and shows the last SDK error, or a generic message when none was recorded. A success
        /// clears the error state and the last error only when no error panel is showing, so a
        /// visible error stays until it is hidden. PTZ needs both device support and the PTZ
        /// privilege.
        /// </summary>
        private void UpdateViewerStatus(VmsViewerAction action, ActionResult result, bool ptzEnabled)
        {
            if (result != ActionResult.Succeeded)
            {
                this._cameraControlBar.InErrorState = true;
                string lastError = GetLastError();
                if (string.IsNullOrEmpty(lastError))
                    lastError = "Command " + action.GetEnumDescription() + " failed to execute successfully";
                ShowErrorDialog(lastError);
                WriteToLog(lastError, VmsLogType.ERROR);

                WriteToLog("Failed to perform action: " + action.GetEnumDescription(), VmsLogType.ERROR);
            }
            else if (_errorPanel == null)
            {
                _cameraControlBar.InErrorState = false;
                SetLastError(null);
            }

            // Enabling of PTZ is a combination of if the device supports it, and if the user has access to it
            _renderArea.PtzEnabled = ptzEnabled && HasPTZPrivilege;

            if (_presetsPane != null)
            {
                _presetsPane.PTZEnabled = _renderArea.PtzEnabled;
            }

            UpdateButtonStatuses();
        }

        /// <summary>
        /// Starts live viewing. The license is checked on the calling thread and the rest runs on a
        /// pool thread: wait up to 1 s for the initial resize (a timeout is logged and startup goes
        /// on), start the proxy if one is needed, initialise once, then play live. Each step is
        /// skipped once the handle is destroyed, and the sequence stops when the control bar is in
        /// an error state. Opening _initializeComplete releases the queued user actions.
        /// </summary>
        public void viewLive()
        {
            WriteToLog("viewLive()", VmsLogType.GENERAL);

            if (!this._supportedApplication)
            {
                this._renderArea.Controls.Clear();
                this.ShowErrorDialog(NOT_SUPPORTED_MSG);
                return;
            }

            // Validate license
            _licensed = LicensingAPI.IsLicenseValid(_dvrLicense, _licenseInfo, this.GetType()) == 1;

            // The startup work runs on a pool thread, so the waits for resize and login do not
            // block the caller.
            System.Threading.ThreadPool.QueueUserWorkItem((_) =>
            {
                if (!_initialresizeComplete.WaitOne(1000))
                {
                    WriteToLog("Timed out waiting got resize to complete in viewLive()", VmsLogType.ERROR);
                }

                if (_requiresRemoteServer && !this._destroyed)
                {
                    WriteToLog("viewLive() - starting remote server", VmsLogType.GENERAL);
                    StartRemoteServer();
                }

                // An error state left by a failed proxy start, or by a failed Initialize through
                // UpdateViewerStatus, ends startup here.
                if (_cameraControlBar.InErrorState)
                    return;

                if (!this._initialized && !this._destroyed)
                {
                    WriteToLog("viewLive() - Initialize", VmsLogType.GENERAL);
                    PerformAction(VmsViewerAction.Initialize);
                }

                if (_cameraControlBar.InErrorState)
                    return;

                if (!this._destroyed)
                {
                    WriteToLog("viewLive() - PlayLive", VmsLogType.GENERAL);
                    PerformAction(VmsViewerAction.PlayLive);

                    // let PerformActionAsync calls through
                    this._initializeComplete.Set();
                }

                // If the handle went away during startup, the SDK is told here, with null event
                // args.
                if (this._destroyed)
                    _sdkImpl.OnHandleDestroyed(null);
            });
        }

        /// <summary>
        /// Same sequence as viewLive, but it ends with PlayStored at the stored time minus the
        /// event pre time. The clock value is kept and marked UTC without any conversion:
        /// StoredDateAndTime 09:00:00 with a 15 s pre time starts playback at 08:59:45 UTC.
        /// </summary>
        public void viewStored()
        {
            WriteToLog("viewStored()", VmsLogType.GENERAL);

            if (!this._supportedApplication)
            {
                this._renderArea.Controls.Clear();
                this.ShowErrorDialog(NOT_SUPPORTED_MSG);
                return;
            }

            // Validate license
            _licensed = LicensingAPI.IsLicenseValid(_dvrLicense, _licenseInfo, this.GetType()) == 1;

            System.Threading.ThreadPool.QueueUserWorkItem((_) =>
            {
                if (!_initialresizeComplete.WaitOne(1000))
                {
                    WriteToLog("Timed out waiting got resize to complete in viewStored()", VmsLogType.ERROR);
                }
                if (_requiresRemoteServer && !this._destroyed)
                {
                    WriteToLog("viewStored() - starting remote server", VmsLogType.GENERAL);
                    StartRemoteServer();
                }

                if (_cameraControlBar.InErrorState)
                    return;

                if (!this._initialized && !this._destroyed)
                {
                    WriteToLog("viewStored() - initialize", VmsLogType.GENERAL);
                    PerformAction(VmsViewerAction.Initialize);
                }

                if (_cameraControlBar.InErrorState)
                    return;

                if (!this._destroyed)
                {
                    WriteToLog("viewStored() - PlayStored", VmsLogType.GENERAL);
                    PerformAction(VmsViewerAction.PlayStored, new DateTime(this.StoredDateAndTime.AddSeconds(-_settingsPane.EventPreTime).Ticks, DateTimeKind.Utc));

                    // let PerformActionAsync calls through
                    this._initializeComplete.Set();
                }

                if (this._destroyed)
                    _sdkImpl.OnHandleDestroyed(null);
            });

        }

        /// <summary>
        /// Marks the viewer destroyed so pending startup steps stop, disposes the action queue and
        /// the key poll, and tells the SDK only when the host application is supported.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            WriteToLog("OnHandleDestroyed()", VmsLogType.GENERAL);
            this._destroyed = true;

            _bgThreadQueue?.Dispose();
            // The key release poll goes with the window too, as it ticks against child controls.
            _keyReleaseCheckTimer?.Dispose();

            if (_supportedApplication)
                _sdkImpl.OnHandleDestroyed(e);

            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// The log file and settings names are set on the VMSLogger type, so all viewers share
        /// them; each call replaces this viewer's logger with a new one.
        /// </summary>
        private void ConfigureLogger()
        {
            VMSLogger.LogFileName = LoggerFileName;
            VMSLogger.SettingFileName = SettingsFileName;

            this._logger = new VMSLogger();
            this._logger.Identity = this.CameraIdentity;
        }

        /// <summary>
        /// Colors for OSD lines by log category; general and trace lines share blue.
        /// </summary>
        static private System.Drawing.Color OsdNormal = Color.Blue;
        static private System.Drawing.Color OsdWarning = Color.Orange;
        static private System.Drawing.Color OsdError = Color.Red;
        static private System.Drawing.Color OsdVerbose = Color.Blue;

        /// <summary>
        /// Appends a colored line to the end of the OSD box: it selects an empty range at the end,
        /// sets its color, appends, then restores the default color. It needs the OSD box to exist
        /// and must run on the UI thread.
        /// </summary>
        protected void WriteToOSD(string text, VmsLogType category)
        {
            // Set the current caret position to the end
            this._osdTextBox.SelectionStart = this._osdTextBox.TextLength;
            // Ensure that no text is highlighted
            this._osdTextBox.SelectionLength = 0;

            switch (category)
            {
                case VmsLogType.GENERAL: _osdTextBox.SelectionColor = VMSViewerBaseGeneric<T>.OsdNormal; break;
                case VmsLogType.WARNING: _osdTextBox.SelectionColor = VMSViewerBaseGeneric<T>.OsdWarning; break;
                case VmsLogType.ERROR: _osdTextBox.SelectionColor = VMSViewerBaseGeneric<T>.OsdError; break;
                case VmsLogType.TRACE: _osdTextBox.SelectionColor = VMSViewerBaseGeneric<T>.OsdVerbose; break;
                default: throw new NotImplementedException();
            }
            _osdTextBox.AppendText(text + Environment.NewLine);
            _osdTextBox.SelectionColor = _osdTextBox.ForeColor;
        }

        /// <summary>
        /// Echoes every line to the OSD when it is enabled, marshalling to the UI thread, then
        /// filters what reaches the log file by verbosity.
        /// </summary>
        protected void WriteToLog(string text, VmsLogType category)
        {
            // Write to display
            if (this._osdContainer != null)
            {
                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)(() =>
                    {
                        this.WriteToOSD(text, category);
                    }));
                }
                else
                {
                    this.WriteToOSD(text, category);
                }
            }

            // If we're not being displayed as a control, then file recording is disabled
            if (this._logger == null)
                return;

            if (!_logVerbositySet)
            {
                _logVerbosity = _settingsPane.LogVerbosity;
                _logVerbositySet = true;
            }

            bool writeToFile = false;

            // General and error lines always reach the file; warnings need Verbose or higher, and
            // trace lines need exactly Trace.
            switch (category)
            {
                case VmsLogType.TRACE:
                    if (_logVerbosity == VmsLogVerbosity.Trace)
                        writeToFile = true;
                    break;
                case VmsLogType.WARNING:
                    if (_logVerbosity >= VmsLogVerbosity.Verbose)
                        writeToFile = true;
                    break;
                case VmsLogType.GENERAL:
                case VmsLogType.ERROR:
                    writeToFile = true;
                    break;
                default:
                    throw new NotImplementedException();
            }

            if (writeToFile)
                this._logger.WriteLine(text, category);
        }

        /// <summary>
        /// Refreshes the built-in playback and PTZ buttons, then each toolbar installed in the
        /// advanced options.
        /// </summary>
        private void UpdateButtonStatuses()
        {
            UpdateToolbarEnabledState(VmsToolbarId.PTZ);
            UpdateToolbarEnabledState(VmsToolbarId.GeneralPlayback);

            UpdateToolbarVisibleState(VmsToolbarId.GeneralPlayback);

            UpdateToolbarHighlightState(VmsToolbarId.GeneralPlayback);


            foreach (VmsToolbarId id in _advancedOptions.GetInstalledToolbars())
            {
                UpdateToolbarEnabledState(id);
                UpdateToolbarVisibleState(id);
            }
        }

        /// <summary>
        /// Sends the three axis speeds only when one of them differs from the last set sent, so
        /// repeated key-downs add no SDK calls; holding Left sends pan -100 once. With PTZ disabled
        /// nothing is sent, and the action still succeeds.
        /// </summary>
        private ActionResult UpdatePTZSpeeds()
        {
            if (this._sdkImpl.PtzEnabled == false)
                return ActionResult.Succeeded;

            if (this._lastSentPanSpeed != this._panSpeed ||
                this._lastSentTiltSpeed != this._tiltSpeed ||
                this._lastSentZoomSpeed != this._zoomSpeed)
            {
                var result = this._sdkImpl.ChangePanTiltZoomSpeed(_panSpeed, _tiltSpeed, _zoomSpeed);
                _lastSentPanSpeed = this._panSpeed;
                _lastSentTiltSpeed = this._tiltSpeed;
                _lastSentZoomSpeed = this._zoomSpeed;

                return result;
            }

            return ActionResult.Succeeded;
        }

        protected bool SupportsSpeed(VmsPlaySpeed speed)
        {
            return this._sdkImpl.SupportedSpeeds.Contains(speed);
        }

        /// <summary>
        /// Fast rewind means any supported speed below Reverse, and fast forward any supported
        /// speed above Forward.
        /// </summary>
        protected bool SupportsAnyFastRewind()
        {
            return this._sdkImpl.SupportedSpeeds.Any(x => x < VmsPlaySpeed.Reverse);
        }

        protected bool SupportsAnyFastForward()
        {
            return this._sdkImpl.SupportedSpeeds.Any(x => x > VmsPlaySpeed.Forward);
        }

        protected bool IsInErrorState()
        {
            return this._cameraControlBar.InErrorState;
        }

        /// <summary>
        /// The built-in toolbars map to control bar buttons; any other toolbar id is an advanced
        /// options toolbar, whose installed items are updated one by one.
        /// </summary>
        private void UpdateToolbarEnabledState(VmsToolbarId id)
        {
            switch (id)
            {
                case VmsToolbarId.GeneralPlayback:
                    _cameraControlBar.SetButtonEnabledState(VmsToolbarItemId.FastRewind, IsButtonEnabled(VmsToolbarItemId.FastRewind));
                    _cameraControlBar.SetButtonEnabledState(VmsToolbarItemId.PlayBackwards, IsButtonEnabled(VmsToolbarItemId.PlayBackwards));
                    _cameraControlBar.SetButtonEnabledState(VmsToolbarItemId.SlowRewind, IsButtonEnabled(VmsToolbarItemId.SlowRewind));
                    _cameraControlBar.SetButtonEnabledState(VmsToolbarItemId.Pause, IsButtonEnabled(VmsToolbarItemId.Pause));
                    _cameraControlBar.SetButtonEnabledState(VmsToolbarItemId.SlowPlay, IsButtonEnabled(VmsToolbarItemId.SlowPlay));
                    _cameraControlBar.SetButtonEnabledState(VmsToolbarItemId.Play, IsButtonEnabled(VmsToolbarItemId.Play));
                    _cameraControlBar.SetButtonEnabledState(VmsToolbarItemId.FastForward, IsButtonEnabled(VmsToolbarItemId.FastForward));

                    // Legacy Toolbar
                    _cameraControlBar.SetButtonEnabledState(VmsToolbarItemId.SlowPlay, IsButtonEnabled(VmsToolbarItemId.SlowPlay));
                    _cameraControlBar.SetButtonEnabledState(VmsToolbarItemId.Play, IsButtonEnabled(VmsToolbarItemId.Play));
                    _cameraControlBar.SetButtonEnabledState(VmsToolbarItemId.FastForward, IsButtonEnabled(VmsToolbarItemId.FastForward));
                    break;
                case VmsToolbarId.PTZ:
                    _cameraControlBar.SetButtonEnabledState(VmsToolbarItemId.PTZPresets, IsButtonEnabled(VmsToolbarItemId.PTZPresets));
                    break;
                default:
                    foreach (VmsToolbarItemId installedItem in _advancedOptions.GetButtonsInToolbar(id))
                    {
                        _advancedOptions.SetToolbarItemEnabledState(installedItem, IsButtonEnabled(installedItem));
                    }
                    break;
            }
        }

        /// <summary>
        /// Playback buttons are enabled only for stored video and only when the SDK lists a
        /// matching speed. An override must cover any other installed item, because unlisted ids
        /// throw.
        /// </summary>
        protected virtual bool IsButtonEnabled(VmsToolbarItemId id)
        {
            switch (id)
            {
                case VmsToolbarItemId.FastRewind:
                    return !this._sdkImpl.IsLive && SupportsAnyFastRewind();
                case VmsToolbarItemId.PlayBackwards:
                    return !this._sdkImpl.IsLive && this._sdkImpl.SupportedSpeeds.Contains(VmsPlaySpeed.Reverse);
                case VmsToolbarItemId.SlowRewind:
                    return !this._sdkImpl.IsLive && this._sdkImpl.SupportedSpeeds.Contains(VmsPlaySpeed.SlowReverse);
                case VmsToolbarItemId.Pause:
                    return !this._sdkImpl.IsLive && this._sdkImpl.SupportedSpeeds.Contains(VmsPlaySpeed.Pause);
                case VmsToolbarItemId.SlowPlay:
                    return !this._sdkImpl.IsLive && this._sdkImpl.SupportedSpeeds.Contains(VmsPlaySpeed.SlowForward);
                case VmsToolbarItemId.Play:
                    return !this._sdkImpl.IsLive && this._sdkImpl.SupportedSpeeds.Contains(VmsPlaySpeed.Forward);
                case VmsToolbarItemId.FastForward:
                    return !this._sdkImpl.IsLive && SupportsAnyFastForward();
                case VmsToolbarItemId.PTZPresets:
                    // Relies on the presets pane that the Initialize action creates.
                    return _presetsPane.PTZEnabled;
                case VmsToolbarItemId.Snapshot:
                case VmsToolbarItemId.DateSelection:
                case VmsToolbarItemId.Unpin:
                    return true;
                default:
                    throw new NotImplementedException("IsButtonEnabled(" + id + "); not handled!");
            }
        }

        private void UpdateToolbarVisibleState(VmsToolbarId id)
        {
            switch (id)
            {
                case VmsToolbarId.GeneralPlayback:
                    _cameraControlBar.SetButtonVisibleState(VmsToolbarItemId.FastRewind, IsButtonVisible(VmsToolbarItemId.FastRewind));
                    _cameraControlBar.SetButtonVisibleState(VmsToolbarItemId.PlayBackwards, IsButtonVisible(VmsToolbarItemId.PlayBackwards));
                    _cameraControlBar.SetButtonVisibleState(VmsToolbarItemId.SlowRewind, IsButtonVisible(VmsToolbarItemId.SlowRewind));
                    _cameraControlBar.SetButtonVisibleState(VmsToolbarItemId.Pause, IsButtonVisible(VmsToolbarItemId.Pause));
                    _cameraControlBar.SetButtonVisibleState(VmsToolbarItemId.SlowPlay, IsButtonVisible(VmsToolbarItemId.SlowPlay));
                    _cameraControlBar.SetButtonVisibleState(VmsToolbarItemId.Play, IsButtonVisible(VmsToolbarItemId.Play));
                    _cameraControlBar.SetButtonVisibleState(VmsToolbarItemId.FastForward, IsButtonVisible(VmsToolbarItemId.FastForward));
                    break;
                case VmsToolbarId.PTZ:
                    _cameraControlBar.SetButtonVisibleState(VmsToolbarItemId.PTZPresets, IsButtonVisible(VmsToolbarItemId.PTZPresets));
                    break;
                default:
                    foreach (VmsToolbarItemId installedItem in _advancedOptions.GetButtonsInToolbar(id))
                    {
                        _advancedOptions.SetToolbarItemVisibleState(installedItem, IsButtonVisible(installedItem));
                    }
                    break;
            }
        }

        /// <summary>
        /// All built-in playback and preset buttons are visible. PTZ control items and any unlisted
        /// id throw, so a viewer that installs them overrides this method.
        /// </summary>
        protected virtual bool IsButtonVisible(VmsToolbarItemId id)
        {
            switch (id)
            {
                case VmsToolbarItemId.FastRewind:
                case VmsToolbarItemId.PlayBackwards:
                case VmsToolbarItemId.SlowRewind:
                case VmsToolbarItemId.SlowPlay:
                case VmsToolbarItemId.Pause:
                case VmsToolbarItemId.Play:
                case VmsToolbarItemId.FastForward:
                case VmsToolbarItemId.Snapshot:
                case VmsToolbarItemId.DateSelection:
                case VmsToolbarItemId.Unpin:
                case VmsToolbarItemId.PTZPresets:
                    return true;
                case VmsToolbarItemId.PlusFive:
                case VmsToolbarItemId.PTZSpeedSlider:
                case VmsToolbarItemId.PTZLeft:
                case VmsToolbarItemId.PTZRight:
                case VmsToolbarItemId.PTZUp:
                case VmsToolbarItemId.PTZDown:
                case VmsToolbarItemId.PTZIn:
                case VmsToolbarItemId.PTZOut:
                default:
                    throw new NotImplementedException("IsButtonEnabled(" + id + "); not handled!");
            }
        }

        /// <summary>
        /// Live video highlights only Play. Stored video highlights the button matching PlaySpeed;
        /// every speed at or below Reverse_x2 lights Fast Rewind, and every speed at or above
        /// Forward_x2 lights Fast Forward.
        /// </summary>
        private void UpdateToolbarHighlightState(VmsToolbarId id)
        {
            switch (id)
            {
                case VmsToolbarId.GeneralPlayback:
                    if (_sdkImpl.IsLive)
                    {
                        _cameraControlBar.SetButtonHighlightState(VmsToolbarItemId.FastRewind, false);
                        _cameraControlBar.SetButtonHighlightState(VmsToolbarItemId.PlayBackwards, false);
                        _cameraControlBar.SetButtonHighlightState(VmsToolbarItemId.SlowRewind, false);
                        _cameraControlBar.SetButtonHighlightState(VmsToolbarItemId.Pause, false);
                        _cameraControlBar.SetButtonHighlightState(VmsToolbarItemId.SlowPlay, false);
                        _cameraControlBar.SetButtonHighlightState(VmsToolbarItemId.Play, true);
                        _cameraControlBar.SetButtonHighlightState(VmsToolbarItemId.FastForward, false);
                    }
                    else
                    {
                        _cameraControlBar.SetButtonHighlightState(VmsToolbarItemId.FastRewind, PlaySpeed <= VmsPlaySpeed.Reverse_x2);
                        _cameraControlBar.SetButtonHighlightState(VmsToolbarItemId.PlayBackwards, this.PlaySpeed == VmsPlaySpeed.Reverse);
                        _cameraControlBar.SetButtonHighlightState(VmsToolbarItemId.SlowRewind, this.PlaySpeed == VmsPlaySpeed.SlowReverse);
                        _cameraControlBar.SetButtonHighlightState(VmsToolbarItemId.Pause, this.PlaySpeed == VmsPlaySpeed.Pause);
                        _cameraControlBar.SetButtonHighlightState(VmsToolbarItemId.SlowPlay, this.PlaySpeed == VmsPlaySpeed.SlowForward);
                        _cameraControlBar.SetButtonHighlightState(VmsToolbarItemId.Play, this.PlaySpeed == VmsPlaySpeed.Forward);
                        _cameraControlBar.SetButtonHighlightState(VmsToolbarItemId.FastForward, this.PlaySpeed >= VmsPlaySpeed.Forward_x2);
                    }
                    break;
                default:
                    throw new NotImplementedException("UpdateToolbarEnabledState(" + id + "); not handled by control bar");
            }
        }

        protected void AddCustomActionButton(CustomActionButton button)
        {
            this.AddToolbarButton(button.ToolbarItem);
        }

        /// <summary>
        /// Any added button activates the advanced toolbar on the control bar and docks to the left
        /// in the options strip.
        /// </summary>
        protected void AddToolbarButton(VMSToolbarItem item)
        {
            _cameraControlBar.ActivateAdvancedToolbar();
            _advancedOptions.AddButton(item, ButtonDockStyle.Left);
        }

        private VMSRenderArea GetRenderArea()
        {
            return this._renderArea;
        }

        /// <summary>
        /// Re-enters itself on the UI thread when needed. The fixed panel opens only while pinned;
        /// unpinned, the options already sit in the render-side panel and just become visible.
        /// </summary>
        private void ShowAdvancedOptions(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() =>
                {
                    ShowAdvancedOptions(sender, e);
                }));
                return;
            }
            if (_advancedOptionsPinned)
            {
                _innerSplitPanel.FixedPanelVisible = true;
            }
            _advancedOptions.Visible = true;
        }

        /// <summary>
        /// Can be called from any thread because it re-enters itself via Invoke; it closes the
        /// fixed panel and hides both the options and their hotkey hints.
        /// </summary>
        private void HideAdvancedOptions(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() =>
                {
                    HideAdvancedOptions(sender, e);
                }));
                return;
            }
            _innerSplitPanel.FixedPanelVisible = false;
            _advancedOptions.Visible = false;
            _advancedOptions.HotkeysVisible = false;
        }

        private void OnSettingsButtonClicked(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                ShowLightbox(_settingsPane);
            }
        }

        bool _lightboxOpen;

        /// <summary>
        /// Each call builds a new lightbox over the whole control and keeps it in _lightbox;
        /// _lightboxOpen makes ProcessKeyPress pass Enter and Escape to it.
        /// </summary>
        protected virtual void ShowLightbox(LightboxPaneBase pane)
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() =>
                {
                    ShowLightbox(pane);
                }));
                return;
            }
            _lightboxOpen = true;
            _lightbox = new VMSLightbox(pane, this, this.PerformActionAsync, this.CloseLightboxCallback);
            Controls.Add(_lightbox);
            _lightbox.BringToFront();
            _lightbox.ShowWithAnimation();
        }

        // Callback passed to the VMSLightbox
        protected virtual void CloseLightboxCallback()
        {
            _lightbox.HideWithAnimation();
            _lightboxOpen = false;

        }

        /// <summary>
        /// Only one panel shows at a time, and later messages are dropped while one is up. The
        /// panel is centered on the render area, so a 200x100 panel on 583x296 lands at (191, 98),
        /// and both bars enter the error state.
        /// </summary>
        protected virtual void ShowErrorDialog(string message, VMSErrorPaneImage image = VMSErrorPaneImage.Error)
        {
            if (_errorPanel != null)
            {
                return;
            }

            _errorPanel = new VMSErrorPanel(image);
            _errorPanel.Message = message;

            _errorPanel.Left = (_renderArea.Width - _errorPanel.Width) / 2;
            _errorPanel.Top = (_renderArea.Height - _errorPanel.Height) / 2;
            _renderArea.Parent.Controls.Add(_errorPanel);
            _errorPanel.BringToFront();
            this._advancedOptions.InErrorState = this._cameraControlBar.InErrorState = true;
        }

        /// <summary>
        /// Removes and disposes the panel and clears the error state on both bars, after which
        /// ShowErrorDialog can show a new one.
        /// </summary>
        protected virtual void HideErrorDialog()
        {
            _renderArea.Parent.Controls.Remove(_errorPanel);
            _errorPanel.Dispose();
            _errorPanel = null;
            this._advancedOptions.InErrorState = this._cameraControlBar.InErrorState = false;
        }

        /// <summary>
        /// Moves the options control out of the fixed panel into the render-side panel, undocked.
        /// </summary>
        private ActionResult UnpinAdvancedOptions()
        {
            _innerSplitPanel.FixedPanelVisible = false;
            _advancedOptions.Dock = DockStyle.None;
            _innerSplitPanel.ResizingPanel.Controls.Add(_advancedOptions);
            _advancedOptions.UnPin();
            return ActionResult.Succeeded;
        }

        /// <summary>
        /// Reverses unpinning: it docks the options back into the fixed panel and shows that panel.
        /// </summary>
        private ActionResult PinAdvancedOptions()
        {
            _innerSplitPanel.ResizingPanel.Controls.Remove(_advancedOptions);
            _advancedOptions.Dock = DockStyle.Fill;
            _innerSplitPanel.FixedPanel = _advancedOptions;
            _innerSplitPanel.FixedPanelVisible = true;
            _advancedOptions.Pin();
            return ActionResult.Succeeded;
        }

        /// <summary>
        /// Ignores a resize that leaves the size unchanged. Otherwise it stretches the outer split
        /// panel over the control, recenters any error panel and keeps the OSD split at half
        /// height.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            if (oldWidth == this.Width && oldHeight == this.Height)
                return;

            base.OnResize(e);

            // Resize the outer split panel to match the rest of the control
            _outerSplitPanel.Bounds = new Rectangle(new Point(0, 0), new Size(this.Width, this.Height));

            if (_errorPanel != null)
            {
                _errorPanel.Location = new Point((_renderArea.Width - _errorPanel.Width) / 2, (_renderArea.Height - _errorPanel.Height) / 2);
                _errorPanel.BringToFront();
                _errorPanel.Show();
            }

            if (_osdContainer != null)
            {
                _osdContainer.SplitterDistance = _osdContainer.Height / 2;
            }

            oldWidth = this.Width;
            oldHeight = this.Height;
        }

        /// <summary>
        /// Lightbox hotkey hints show only while Ctrl is part of the key.
        /// </summary>
        private void ProcessLightboxKeyboardShortcuts(Keys keyData)
        {
            // Check lightbox keyboard shortcuts
            if ((keyData & Keys.Control) == 0)
            {
                _lightbox.HotkeysVisible = false;
                return;
            }

            _lightbox.HotkeysVisible = true;
        }

        /// <summary>
        /// Shows control bar hotkeys and passes the key on only when Ctrl is held, no lightbox is
        /// open, there is no error, the control meets the minimum size and privileges do not hide
        /// the controls. The advanced options also get the key while they are visible.
        /// </summary>
        private void ProcessControlBarKeyboardShortcuts(Keys keyData, bool held)
        {
            if (_lightboxOpen || (keyData & Keys.Control) == 0 || _cameraControlBar.InErrorState)
            {
                _cameraControlBar.HotkeysVisible = false;
                return;
            }

            // Bail out if the user has resized past the threshold were we should display hot keys
            if (Width < _outerSplitPanel.FixedPanelMinWidth || Height < _outerSplitPanel.FixedPanelMinHeight)
                return;

            if (this.HideCameraControls)
                return;

            _cameraControlBar.HotkeysVisible = true;
            _cameraControlBar.ProcessKeyDown(keyData, held);

            if (_advancedOptions.Visible)
            {
                _advancedOptions.HotkeysVisible = true;
                _advancedOptions.ProcessKeyDown(keyData, held);
            }
        }

        /// <summary>
        /// GetKeyState returns a negative value while a key is down; once Ctrl is up, all hotkey
        /// hints are cleared.
        /// </summary>
        private void KeyReleaseCheckTimer_Tick(object sender, EventArgs e)
        {
            if ((NativeMethods.GetKeyState((int)Keys.ControlKey) < 0))
                return;

            _controlKeyDown = false;
            _cameraControlBar.HotkeysVisible = false;
            _advancedOptions.HotkeysVisible = false;
        }

        /// <summary>
        /// Handles one key-down or key-up. With the PTZ privilege, arrow and +/- key-downs start a
        /// move, and those keys' key-ups always stop that axis. Other keys update the modifier
        /// flags and hold timing, let an open lightbox take Enter or Escape, and reach the hotkey
        /// handlers on key-up, after a one second hold, or on a comma, period or Ctrl key-down.
        /// Example: with Ctrl held, the P key-up arrives as Ctrl+P.
        /// </summary>
        private void ProcessKeyPress(ref Message m, Keys key)
        {
            Keys modifiedKey = key;

            // Update held flags
            if (m.Msg == WM_KEYDOWN)
            {
                // See if they are on the viewer and we can actually start moving
                if (HasPTZPrivilege)
                {
                    // Directional keys only for pan/tilt/zoom - the KeyDown is enough
                    if (key == Keys.Left)
                    {
                        PerformActionAsync(VmsViewerAction.PanLeft);
                        return;
                    }
                    else if (key == Keys.Right)
                    {
                        PerformActionAsync(VmsViewerAction.PanRight);
                        return;
                    }
                    else if (key == Keys.Up)
                    {
                        PerformActionAsync(VmsViewerAction.TiltUp);
                        return;
                    }
                    else if (key == Keys.Down)
                    {
                        PerformActionAsync(VmsViewerAction.TiltDown);
                        return;
                    }
                    else if (key == Keys.Add)
                    {
                        PerformActionAsync(VmsViewerAction.ZoomIn);
                        return;
                    }
                    else if (key == Keys.Subtract)
                    {
                        PerformActionAsync(VmsViewerAction.ZoomOut);
                        return;
                    }
                }

                // Ctrl and Shift only set flags; any other key records its first key-down time so
                // holds can be detected.
                if (key == Keys.ControlKey)
                    _controlKeyDown = true;
                else if (key == Keys.ShiftKey)
                    _shiftKeyDown = true;
                else if (!_keyDownTimes.ContainsKey(key))
                    _keyDownTimes[key] = DateTime.UtcNow;
            }
            else
            {
                // Stop actions go out on key-up whatever the privilege; the axis speed becomes 0,
                // and UpdatePTZSpeeds sends it only if PTZ is enabled.
                if (key == Keys.Left || key == Keys.Right)
                {
                    PerformActionAsync(VmsViewerAction.StopPan);
                    return;
                }
                else if (key == Keys.Up || key == Keys.Down)
                {
                    PerformActionAsync(VmsViewerAction.StopTilt);
                    return;
                }
                else if (key == Keys.Add || key == Keys.Subtract)
                {
                    PerformActionAsync(VmsViewerAction.StopZoom);
                    return;
                }

                _keyDownTimes.Remove(key);
                // The low byte of WParam is the virtual key code of the released key.
                if (((int)m.WParam & 0xFF) == (int)Keys.ControlKey)
                    _controlKeyDown = false;
                if (((int)m.WParam & 0xFF) == (int)Keys.ShiftKey)
                    _shiftKeyDown = false;
            }

            // Add the control/shift keys back in to the key event to get modified `keyData`
            if (_controlKeyDown)
                modifiedKey |= Keys.Control;

            if (_shiftKeyDown)
                modifiedKey |= Keys.Shift;

            // Handle the lightbox being visible
            if (_lightboxOpen)
            {
                // Enter closes through the accept button and Escape closes without it; either way,
                // later keys stop going to the lightbox.
                if (modifiedKey == Keys.Return)
                {
                    _lightbox.CloseViaAcceptButton();
                    _lightboxOpen = false;
                }
                else if (modifiedKey == Keys.Escape)
                {
                    _lightbox.HideWithAnimation();
                    _lightboxOpen = false;
                }
            }

            // Set the `held` status
            if (_keyDownTimes.ContainsKey(key))
            {
                 // A key counts as held after at least 1000 ms since its first key-down, so
                 // auto-repeat key-downs after that reach the handlers with held set to true.
                 if (DateTime.UtcNow >= _keyDownTimes[key].AddMilliseconds(1000)) // Held
                    this._keyWasHeld = true;
            }

            // Handle changing the key release status
            if (m.Msg == WM_KEYUP && this._keyWasHeld)
            {
                // Detect the key being 'released' (or the control key being pressed) while the button has been held
                this._keyWasHeld = false;
                return;
            }

            // Send status off to the keyboard handlers
            if (this._keyWasHeld || m.Msg == WM_KEYUP ||
                key == Keys.Oemcomma || key == Keys.OemPeriod ||
                key == Keys.ControlKey)
            {
                // Key-downs other than comma, period and Ctrl reach the handlers only once held.
                ProcessControlBarKeyboardShortcuts(modifiedKey, this._keyWasHeld);

                if (_lightboxOpen) ProcessLightboxKeyboardShortcuts(modifiedKey);
            }
        }

        /// <summary>
        /// Only bare arrow and +/- keys, with no modifiers, go to ProcessKeyPress here, and the
        /// base handling still runs afterwards.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Left || keyData == Keys.Right ||
                keyData == Keys.Up || keyData == Keys.Down ||
                keyData == Keys.Add || keyData == Keys.Subtract)
            {
                ProcessKeyPress(ref msg, keyData);
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Key messages bound for child controls are previewed here, so shortcuts work while a
        /// child has focus; the base preview still runs afterwards.
        /// </summary>
        protected override bool ProcessKeyPreview(ref Message m)
        {
            if (m.Msg == WM_KEYDOWN || m.Msg == WM_KEYUP)
            {
                ProcessKeyPress(ref m, (Keys)((int)m.WParam & 0xFF));
            }

            return base.ProcessKeyPreview(ref m);
        }

        /// <summary>
        /// Counts WM_SIZE messages: with ResizesToIgnore at 4, messages 1 to 4 raise the count to
        /// 4, and the fifth and every later one signal the initial resize.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == NativeMethods.WM_SIZE)
            {
                if (_sizeMessagesReceived == _resizesToIgnore)
                {
                    _initialresizeComplete.Set();
                }
                else
                {
                    _sizeMessagesReceived++;
                }
            }
            base.WndProc(ref m);
        }

        #endregion

        #region UI broker

        /// <summary>
        /// Wheel zoom goes through the queue with the signed delta, and the base handler is not
        /// called.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            this.PerformActionAsync(VmsViewerAction.MouseWheelZoom, e.Delta);
        }

        /// <summary>
        /// Shrinks the overlay from its start size toward zero over 600 ms and recenters it on each
        /// tick; 150 ms in, the scale is 0.75, so 59 px becomes 44 px. Once the end time passes,
        /// the overlay moves off screen and the timer stops.
        /// </summary>
        private void VideoStatusOverlayTimer_Tick(object sender, EventArgs e)
        {
            DateTime animationEnd = _videoStatusAnimationStartTime.Add(_videoStatusAnimationLength);
            if (DateTime.Now >= animationEnd)
            {
                _vsOverlay.Location = new Point(-9999, -9999);
                _renderArea.Invalidate();
                _videoStatusOverlayTimer.Enabled = false;
            }

            double animationLength = _videoStatusAnimationLength.TotalMilliseconds;
            double millisecondsIntoAnimation = animationLength - (animationEnd - DateTime.Now).TotalMilliseconds;
            double percentageIntoAnimation = (animationLength - millisecondsIntoAnimation) / animationLength;

            _vsOverlay.Size = new Size((int)(_videoStatusAnimationStartSize.Width * percentageIntoAnimation),
                 (int)(_videoStatusAnimationStartSize.Height * percentageIntoAnimation));
            _vsOverlay.Location = new Point((_renderArea.Width - _vsOverlay.Width) / 2,
                (_renderArea.Height - _vsOverlay.Height) / 2);

            _vsOverlay.Invalidate();
        }
        static readonly TimeSpan _videoStatusAnimationLength = TimeSpan.FromMilliseconds(600);

        /// <summary>
        /// Shows a square overlay with a symbol for the current speed over the render area, sized
        /// to 20% of its smaller side, then starts the shrink timer. It runs on the render area's
        /// thread and skips an unchanged speed unless forceShow is set. A 583x296 render area gives
        /// a 59 px square at (262, 118).
        /// </summary>
        private void StartVideoOverlayAnimation(bool forceShow = false)
        {
            if (_renderArea.InvokeRequired)
            {
                _renderArea.Invoke((MethodInvoker)(() =>
                 {
                     StartVideoOverlayAnimation(forceShow);
                 }));
                return;
            }

            if (PlaySpeed == _lastOverlaySpeed && !forceShow)
                return;
            _lastOverlaySpeed = PlaySpeed;

            string text = "";
            switch (PlaySpeed)
            {
                case VmsPlaySpeed.Forward_x64:
                case VmsPlaySpeed.Reverse_x64:
                    text = "x64";
                    break;
                case VmsPlaySpeed.Forward_x32:
                case VmsPlaySpeed.Reverse_x32:
                    text = "x32";
                    break;
                case VmsPlaySpeed.Forward_x16:
                case VmsPlaySpeed.Reverse_x16:
                    text = "x16";
                    break;
                case VmsPlaySpeed.Forward_x8:
                case VmsPlaySpeed.Reverse_x8:
                    text = "x8";
                    break;
                case VmsPlaySpeed.Forward_x4:
                case VmsPlaySpeed.Reverse_x4:
                    text = "x4";
                    break;
                case VmsPlaySpeed.Forward_x2:
                case VmsPlaySpeed.Reverse_x2:
                    text = "x2";
                    break;
                case VmsPlaySpeed.Reverse:
                    text = "◄";
                    break;
                case VmsPlaySpeed.SlowReverse:
                    text = "I◄";
                    break;
                case VmsPlaySpeed.Pause:
                    text = "II";
                    break;
                case VmsPlaySpeed.SlowForward:
                    text = "►I";
                    break;
                case VmsPlaySpeed.Forward:
                    text = "►";
                    break;
                default:
                    break;
            }

            _renderArea.Controls.Add(_vsOverlay);
            int viewableMin = _renderArea.Height < _renderArea.Width ? _renderArea.Height : _renderArea.Width;
            _vsOverlay.Height = _vsOverlay.Width = (int)(0.2 * viewableMin);

            _vsOverlay.Left = (_renderArea.Width - _vsOverlay.Width) / 2;
            _vsOverlay.Top = (_renderArea.Height - _vsOverlay.Height) / 2;

            _vsOverlay.Text = text;
            _vsOverlay.Show();
            _vsOverlay.BringToFront();
            _videoStatusAnimationStartSize = _vsOverlay.Size;

            _videoStatusAnimationStartTime = DateTime.Now;
            _videoStatusOverlayTimer.Enabled = true;
        }
        #endregion

        /// <summary>
        /// Passed to the XML presets pane so it can adjust presets through the SDK.
        /// </summary>
        private ActionResult AdjustPTZPreset(AdjustPTZAction action, string presetName, out string presetData)
        {
            return this._sdkImpl.AdjustPTZPreset(action, presetName, out presetData);
        }

        /// <summary>
        /// With the XML presets option, a new editing pane reads presets from the camera
        /// configuration and links to the presets pane. Otherwise each preset name from the SDK
        /// becomes a key with empty data; a null list counts as empty, and duplicate names collapse
        /// into one entry.
        /// </summary>
        private void GetPTZPresets()
        {
            if (this.OptionalUserInterfaces.Contains(VMSOptionalUserInterfaces.SaveXMLPresetsPane))
            {
                _xmlPresetsPane = new VMSLightboxSaveXMLPresetsPane(CameraConfiguration, this._licenseInfo.LicenseText, this.SaveCameraConfig, this.AdjustPTZPreset, this._presetsPane);
            }
            else
            {
                string[] presets;
                this._sdkImpl.GetPTZPresets(out presets);
                if (presets == null)
                {
                    presets = new string[0];
                }
                Dictionary<string, string> presetsData = new Dictionary<string, string>();
                foreach (string preset in presets)
                {
                    presetsData[preset] = "";
                }
                this._presetsPane.PTZPresets = presetsData;
            }
        }

        private string GetLastError()
        {
            return _lastErrorMessage;
        }

        private void SetLastError(string error)
        {
            this._lastErrorMessage = error;
        }

        #region IDVRLive implementation

        /// <summary>
        /// Only the first license object is kept, and later calls are ignored; viewLive and
        /// viewStored pass it to the license check.
        /// </summary>
        public void DVRInitialise(IDVRLicense dvrLicense)
        {
            if (this._dvrLicense == null)
                this._dvrLicense = dvrLicense;
        }
        #endregion

        #region IDVRConfig implementation

        /// <summary>
        /// Writer used by SaveDVRConfig and SaveCameraConfig, so it has to be set before either of
        /// them runs.
        /// </summary>
        public void InitialiseConfigWriter(IDVRConfigWriter configWriter)
        {
            _xmlConfigWriter = configWriter;
        }

        #endregion

        #region Data setters

        /// <summary>
        /// Called by the SDK or the remote callback from any thread, and re-enters itself on the UI
        /// thread. The property setter also forwards the value to the SDK. A fault from the writer
        /// is rethrown with its line breaks turned into spaces.
        /// </summary>
        protected void SaveDVRConfig(string newConfig)
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() =>
                {
                    SaveDVRConfig(newConfig);
                }));
                return;
            }
            this.DVRConfiguration = newConfig;
            try
            {
                this._xmlConfigWriter.SaveDVRConfig(newConfig);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.ServiceModel.FaultException(e.Message.Replace("\r\n", " "));
            }
        }

        /// <summary>
        /// Writes the backing field, so unlike the CameraConfiguration setter it does not forward
        /// the value to the SDK or the presets pane; it then saves through the writer and flattens
        /// line breaks in any fault message.
        /// </summary>
        protected void SaveCameraConfig(string newConfig)
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() =>
                {
                    SaveCameraConfig(newConfig);
                }));
                return;
            }
            this._cameraConfiguration = newConfig;
            try
            {
                this._xmlConfigWriter.SaveCameraConfig(newConfig);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.ServiceModel.FaultException(e.Message.Replace("\r\n", " "));
            }
        }

        #endregion

    }

}

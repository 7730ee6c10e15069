using System.ComponentModel;

namespace Zalmelin.Security.CCVMS.Core
{
    /// <summary>
    /// Actions a viewer performs through PerformAction. The description is the text shown to the
    /// user when an action fails.
    /// </summary>
    public enum VmsViewerAction
    {
        /// <summary>No action; used where a toggle item has no action for a state.</summary>
        Unknown = 0,
        [Description("Initialize")] Initialize,
        [Description("Play live")] PlayLive,
        [Description("Play stored")] PlayStored,
        [Description("Play forwards")] PlayForwards,
        [Description("Play backwards")] PlayBackwards,
        [Description("Pause")] PausePlay,
        [Description("Slow forward")] PlaySlowForward,
        [Description("Slow backward")] PlaySlowBackward,
        [Description("Fast forward")] PlayFastForward,
        [Description("Fast backward")] PlayFastBackward,
        [Description("Step forwards")] StepForwards,
        [Description("Step backwards")] StepBackwards,
        [Description("Take snapshot")] TakeSnapshot,
        [Description("Pan left")] PanLeft,
        [Description("Pan right")] PanRight,
        [Description("Stop pan")] StopPan,
        [Description("Tilt up")] TiltUp,
        [Description("Tilt down")] TiltDown,
        [Description("Stop tilt")] StopTilt,
        [Description("Zoom in")] ZoomIn,
        [Description("Zoom out")] ZoomOut,
        [Description("Stop zoom")] StopZoom,
        [Description("Set pan/tilt")] SetPanTilt,
        [Description("Mouse wheel zoom")] MouseWheelZoom,
        [Description("Go to preset")] GotoPreset,
        [Description("Show presets")] ShowPresetsLightbox,
        [Description("Adjust PTZ presets")] ShowAdjustPTZPresetsLightbox,
        [Description("Show date selection")] ShowDateSelectionLightbox,
        [Description("Show settings")] ShowSettingsLightbox,
        [Description("Show custom setting")] ShowCustomSettingLightbox,
        [Description("Save custom setting")] SaveCustomSetting,
        [Description("Toggle advanced options")] ToggleAdvancedOptionsOpen,
        [Description("Pin advanced options")] PinAdvancedOptions,
        [Description("Unpin advanced options")] UnpinAdvancedOptions,
        [Description("Custom action")] CustomAction,
    }

    /// <summary>
    /// Play speeds. The order is relied on: fast rewind steps down (--) through
    /// Reverse_x2..Reverse_x64 and wraps below Reverse_x64, fast forward steps up (++) through
    /// Forward_x2..Forward_x64 and wraps at Max, and everything slower than fast lies between
    /// Reverse and Forward. Each run is consecutive. The values cross the proxy boundary.
    /// </summary>
    public enum VmsPlaySpeed
    {
        None = 0,
        Reverse_x64,
        Reverse_x32,
        Reverse_x16,
        Reverse_x8,
        Reverse_x4,
        Reverse_x2,
        Reverse,
        SlowReverse,
        Pause,
        SlowForward,
        Forward,
        Forward_x2,
        Forward_x4,
        Forward_x8,
        Forward_x16,
        Forward_x32,
        Forward_x64,
        Max,
    }

    /// <summary>
    /// The toolbars that hold viewer buttons.
    /// </summary>
    public enum VmsToolbarId
    {
        GeneralPlayback,
        PTZ,
        Snapshot,
        CustomAction,
    }

    /// <summary>
    /// Ids of toolbar items. Custom action buttons take ids counting up from CustomButtonStart,
    /// so it must stay the highest value.
    /// </summary>
    public enum VmsToolbarItemId
    {
        FastRewind,
        PlayBackwards,
        SlowRewind,
        Pause,
        SlowPlay,
        Play,
        FastForward,
        PTZPresets,
        Snapshot,
        DateSelection,
        Unpin,
        PlusFive,
        PTZSpeedSlider,
        PTZLeft,
        PTZRight,
        PTZUp,
        PTZDown,
        PTZIn,
        PTZOut,
        AdjustPTZPresets,
        Zoom,
        Ptz,
        DateTimeControl,
        StepControls,
        PlaySpeed,
        CustomButtonStart,
    }

    /// <summary>
    /// Category of a log line. The name is written into the log.
    /// </summary>
    public enum VmsLogType
    {
        GENERAL,
        WARNING,
        ERROR,
        TRACE,
    }

    /// <summary>
    /// How much is logged. Each level includes the ones below it; Trace must stay the highest.
    /// Stored by name in the settings file.
    /// </summary>
    public enum VmsLogVerbosity
    {
        General,
        Verbose,
        Debug,
        Trace,
    }

    /// <summary>
    /// What stored (event) playback does when it reaches the end of the event window. Stored by
    /// name in the settings file.
    /// </summary>
    public enum VmsEventPlaybackMode
    {
        Loop,
        Continue,
        Pause,
    }

    /// <summary>
    /// Image shown on the error panel.
    /// </summary>
    public enum VMSErrorPaneImage
    {
        Error,
        Loading,
    }

    /// <summary>
    /// Optional user interface parts a viewer can opt into.
    /// </summary>
    public enum VMSOptionalUserInterfaces
    {
        AdjustPTZPresetsPane,
        SaveXMLPresetsPane,
    }

    /// <summary>
    /// Result of an SDK action. Crosses the proxy boundary.
    /// </summary>
    public enum ActionResult
    {
        Succeeded,
        Failed,
        Error,
    }

    /// <summary>
    /// Optional features an SDK may support.
    /// </summary>
    public enum SupportedFeature
    {
        FrameStepping,
        SlowPlay,
    }

    /// <summary>
    /// Changes that can be made to a PTZ preset through the SDK.
    /// </summary>
    public enum AdjustPTZAction
    {
        SetToCurrentLocation,
    }

    /// <summary>
    /// Which viewers share one video proxy process. Stored by name in the settings file and
    /// passed to the proxy on its command line.
    /// </summary>
    public enum VideoProxyMode
    {
        PerWindowsSession,
        PerServerAddress,
        PerExternalSystem,
    }
}

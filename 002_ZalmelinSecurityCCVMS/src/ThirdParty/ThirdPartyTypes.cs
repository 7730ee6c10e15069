using System.ComponentModel;
using Zalmelin.Security.CCVMS.Core;

namespace Zalmelin.Security.CCVMS.ThirdParty
{
    /// <summary>
    /// Commands handled by a camera's worker thread.
    /// </summary>
    public enum Command
    {
        CMD_INIT,
        CMD_ACT,
        CMD_EXIT,
    }

    /// <summary>
    /// Camera actions queued by CameraBase. The description names a failed action in LastError.
    /// </summary>
    public enum ActionType
    {
        [Description("Play live")] PlayLive,
        [Description("Play stored")] PlayStored,
        [Description("Set play speed")] SetPlaySpeed,
        [Description("Snapshot")] Snapshot,
        [Description("Step forward")] StepForward,
        [Description("Step backward")] StepBackward,
        [Description("Get presets")] GetPresets,
        [Description("Set preset")] SetPreset,
        [Description("Go to preset")] GotoPreset,
        [Description("Adjust PTZ preset")] AdjustPTZPreset,
        [Description("Pan/tilt/zoom")] PTZ,
        [Description("Action")] Action,
        [Description("Custom action")] CustomAction,
    }

    /// <summary>
    /// Privileges of the viewing user, from the viewer's privilege bits (1 record, 2 PTZ,
    /// 4 hide controls).
    /// </summary>
    public enum VMSPrivilege
    {
        Record = 1,
        PTZ = 2,
        Controls = 4,
    }

    /// <summary>
    /// What a session is playing.
    /// </summary>
    public enum VideoPlayMode
    {
        None,
        Live,
        Stored,
    }

    /// <summary>
    /// Raised by a camera when a command on its worker thread has completed.
    /// </summary>
    public delegate void CameraActionComplete(int id, Command cmd, object parameter, bool result, uint resultInt);

    /// <summary>
    /// The SDK side of a plug-in: creates a camera for each session. SimpleSDKProcessor is the
    /// base implementation.
    /// </summary>
    public interface ISDKProcessor
    {
        ActionResult Initialize();
        void Destroy();
        ActionResult IsFeatureSupported(SupportedFeature feature, out bool isSupported);
        ActionResult LoginDVRServer(string ipAddress, string username, string password);
        ActionResult OnSessionCreate(SessionInfo info);
        ActionResult OnSessionEnd(SessionInfo info);
        CameraBase CreateCamera(SessionInfo sessionInfo);
    }
}

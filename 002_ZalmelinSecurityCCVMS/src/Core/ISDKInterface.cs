using System;
using Zalmelin.Security.CCVMS.UserInterface;

namespace Zalmelin.Security.CCVMS.Core
{
    /// <summary>
    /// The video back end a viewer drives: in-process (VideoLocalImpl) or through the video proxy
    /// (RemotingSDKImplBase). Actions are called from the viewer's background action thread.
    /// </summary>
    public interface ISDKInterface
    {
        /// <summary>Current video frame time, as a UTC DateTime (handled by VMSCameraControlBar.SetFrameTime).</summary>
        event Action<DateTime> SetFrameTime;
        /// <summary>Asks the viewer for the control video is shown in.</summary>
        event Func<VMSRenderArea> GetRenderArea;
        event Action<string, VmsLogType> WriteToLog;
        /// <summary>Shows the error panel; raise on the UI thread.</summary>
        event Action<string, VMSErrorPaneImage> OnError;
        /// <summary>Hides the error panel shown by OnError; raise on the UI thread.</summary>
        event Action OnResumeFromError;
        /// <summary>The SDK's error text; raise before returning Failed.</summary>
        event Action<string> SetLastError;
        event VMSDelegates.SaveXMLConfig SaveDVRConfiguration;
        event VMSDelegates.SaveXMLConfig SaveCameraConfiguration;

        bool IsLive { get; }
        bool PtzEnabled { get; }
        VmsPlaySpeed[] SupportedSpeeds { get; }
        string DVRConfiguration { set; }
        string CameraConfiguration { set; }

        ActionResult IsFeatureSupported(SupportedFeature feature, out bool isSupported);
        ActionResult Initialize(DVRConfiguration config);
        ActionResult PlayLive();
        ActionResult PlayStored(DateTime timeUTC);
        ActionResult SetPlaySpeed(VmsPlaySpeed speed);
        ActionResult TakeSnapshot();
        ActionResult StepForward();
        ActionResult StepBackward();
        ActionResult PerformMouseWheelZoom(int delta);
        ActionResult ChangePanTiltZoomSpeed(int panSpeed, int tiltSpeed, int zoomSpeed);
        ActionResult GotoPreset(string presetName);
        ActionResult GetPTZPresets(out string[] presetNames);
        ActionResult AdjustPTZPreset(AdjustPTZAction action, string presetName, out string presetData);
        ActionResult GetCustomSetting(string settingName, out string[] options);
        ActionResult CustomAction(string action, object[] args);

        void OnRenderAreaResized(object sender, EventArgs e);
        /// <summary>Ends the session; may be called more than once and with null.</summary>
        void OnHandleDestroyed(EventArgs e);
    }
}

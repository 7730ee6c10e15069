/*
 * Fixed names for the integration: a process name, logger and settings file names, and the three
 * action strings that VxCamera.DoCustomAction switches on.
 */
namespace CCVMSVxSDKIntegration
{
    /// <summary>
    /// Constants used by the SDK.
    /// </summary>
    static class Constants
    {
        public const string REMOTE_SERVER_PROCESS_NAME = "dalronexMockSDKProxy";
        public const string LOGGER_FILE_NAME = "MockThirdPartyCCVMSPlayer";
        public const string SETTINGS_FILE_NAME = "MockThirdPartyCCVMSSettings";
        public const string PATTERNS_ACTION = "PatternsAction";
        public const string EXPORT_ACTION = "ExportAction";
        public const string STREAMING_ACTION = "StreamingAction";
    }
}

namespace Zalmelin.Security.CCVMS.Core
{
    /// <summary>
    /// Delegates shared by the viewer and its user interface parts.
    /// </summary>
    public static class VMSDelegates
    {
        /// <summary>Asks the viewer to perform an action (bound to PerformActionAsync).</summary>
        public delegate void PerformActionDelegate(VmsViewerAction action, params object[] args);

        /// <summary>Closes the open lightbox.</summary>
        public delegate void CloseLightbox();

        /// <summary>Hands new configuration XML to the host to save. May throw FaultException.</summary>
        public delegate void SaveXMLConfig(string newConfig);

        /// <summary>Changes a PTZ preset through the SDK; presetData receives the preset's new data.</summary>
        public delegate ActionResult AdjustPTZPreset(AdjustPTZAction action, string presetName, out string presetData);
    }
}

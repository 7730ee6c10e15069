/*
 * Builds a COM-visible viewer that plugs a VxSDKProcessor into VMSViewerBase, along with the play
 * speeds it supports and two custom toolbar buttons. The constructor stores the processor, puts
 * the GStreamer bin folder at the front of this process's PATH, loads embedded button images, and
 * then creates and registers the Pattern and Export buttons. The enable and visibility overrides
 * answer for those two buttons and hand every other toolbar id to the base class. The Pattern
 * button's state follows whichever camera the processor holds when the toolbar asks.
 */
using Zalmelin.Security.CCVMS.Core;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Zalmelin.Security.CCVMS.ThirdParty;
using System.IO;

namespace CCVMSVxSDKIntegration
{
    /// <summary>
    /// A fixed GUID gives the COM class the same identity on every registration.
    /// </summary>
    [Guid("ED93C8E1-6456-424F-9A67-632075FB894B")]
    [ComVisible(true)]
    public class CCVMSVxSDK : VMSViewerBase
    {
        #region  Default strings
        protected override string LoggerFileName { get { return Constants.LOGGER_FILE_NAME; } }
        protected override string SettingsFileName { get { return Constants.SETTINGS_FILE_NAME; } }
        #endregion

        #region Class Variables
        /// <summary>
        /// This is static because it is passed in the base constructor call, where instance fields
        /// cannot yet be referenced.
        /// </summary>
        private static readonly VmsPlaySpeed[] _supportedPlaySpeeds = new VmsPlaySpeed[]
        {
            VmsPlaySpeed.Reverse,
            VmsPlaySpeed.SlowReverse,
            VmsPlaySpeed.Pause,
            VmsPlaySpeed.SlowForward,
	        VmsPlaySpeed.Forward,
            VmsPlaySpeed.Forward_x2,
            VmsPlaySpeed.Forward_x4,
            VmsPlaySpeed.Forward_x8,
            VmsPlaySpeed.Forward_x16,
        };
        // The buttons send no arguments besides their action name.
        private static readonly object[] PatternsAction = new object[0];
        private static readonly object[] ExportAction = new object[0];
        /// <summary>
        /// Both buttons are kept so the overrides below can compare incoming toolbar ids against
        /// theirs.
        /// </summary>
        private readonly CustomActionButton _patternsButton;
        private readonly CustomActionButton _exportButton;
        /// <summary>
        /// This is the same object handed to the base class, kept here with its concrete type so
        /// its Camera can be read.
        /// </summary>
        private VxSDKProcessor _vxSdkprocessor;
        #endregion
        #region Constructor
        /// <summary>
        /// A public parameterless constructor lets COM clients create the class, and it supplies a
        /// fresh processor.
        /// </summary>
        public CCVMSVxSDK()
            : this(new VxSDKProcessor())
        {
        }

        /// <summary>
        /// Constructor overload that takes a VXSdkProcessor
        /// </summary>
        /// <param name="processor"></param>
        public CCVMSVxSDK(VxSDKProcessor processor) 
            : base(processor, _supportedPlaySpeeds, LicensingInfo.ThirdPartyInfo)
        {
            _vxSdkprocessor = processor;
            // This runs during construction so the GStreamer folder is searched first whenever
            // PATH is used later in the process.
            SetGStreamerPath();

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Resource names are the default namespace plus folder plus file name; a mismatch
            // yields a null stream and Image.FromStream then throws, failing construction.
            var patternImage = System.Drawing.Image.FromStream(assembly.GetManifestResourceStream("CCVMSVxSDKIntegration.Resources.patterns_btn.png"));
            var exportImage = System.Drawing.Image.FromStream(assembly.GetManifestResourceStream("CCVMSVxSDKIntegration.Resources.export_btn.png"));
            var streamImage = System.Drawing.Image.FromStream(assembly.GetManifestResourceStream("CCVMSVxSDKIntegration.Resources.stream_btn.png"));
            // Each button carries its action name, the shared empty argument array, an image and a
            // label.
            _patternsButton = new CustomActionButton(this, Constants.PATTERNS_ACTION, PatternsAction, patternImage, "Pattern");
            _exportButton = new CustomActionButton(this, Constants.EXPORT_ACTION, ExportAction, exportImage, "Export");
            AddCustomActionButton(_patternsButton);
            AddCustomActionButton(_exportButton);
        }
        #endregion

        private void SetGStreamerPath()
        {
            // For example, if GSTREAMER_BIN names an existing D:\gst\bin, PATH becomes
            // "D:\gst\bin;" followed by the old PATH.
            var gstreamerPath = GetGStreamerPath();
            var processPath = System.Environment.GetEnvironmentVariable("PATH");
            var newProcessPath = $"{gstreamerPath};{processPath}";
            // Changes PATH for this process only; a later construction finds the folder already
            // first and leaves PATH as it is.
            if (processPath == null || !processPath.StartsWith(gstreamerPath + ";"))
                System.Environment.SetEnvironmentVariable("PATH", newProcessPath);
        }

        /// <summary>
        /// Prefers the folder named by GSTREAMER_BIN and otherwise uses a fixed install folder. It
        /// returns the full path only if that folder exists, and otherwise traces an error and
        /// returns an empty string.
        /// </summary>
        private string GetGStreamerPath()
        {
            var gstreamerBinPath = string.Empty;
            var gstreamerPath = string.Empty;
            try
            {
                gstreamerBinPath = System.Environment.GetEnvironmentVariable("GSTREAMER_BIN");
            } catch { }

            // An unset variable gives null, which passes the first test, but Directory.Exists
            // returns false for null, so the fixed folder is used instead.
            if (gstreamerBinPath != string.Empty && Directory.Exists(gstreamerBinPath))
            {
                gstreamerPath = gstreamerBinPath;
            }
            else
            {
                gstreamerPath = @"C:\GStreamer\1.8.1\x86\gstreamer_runtime\bin";
            }
            // FullName turns a relative folder into an absolute path before it goes onto PATH.
            var directory = new DirectoryInfo(gstreamerPath);
            if (directory.Exists == true)
            {
                return directory.FullName;
            }
            System.Diagnostics.Trace.WriteLine("CCVMSVxSDK Error: Cannot locate GStreamer");
            return string.Empty;
        }

        #region Enable/Disable PTZ and Export Buttons based on PTZ and Export support
        /// <summary>
        /// Enables Pattern only when the processor has a current camera that reports PTZ support,
        /// and Export unconditionally.
        /// </summary>
        protected override bool IsButtonEnabled(VmsToolbarItemId id)
        {
            if (id == _patternsButton.ToolbarItemID)
            {
                // With no current camera the null check short-circuits, so Pattern is disabled
                // instead of throwing.
                if (_vxSdkprocessor.Camera != null && _vxSdkprocessor.Camera.IsPTZSupported)
                {
                    return true;
                }
                return false;
            }

            if (id == _exportButton.ToolbarItemID)
            {
                return true;
            }

            return base.IsButtonEnabled(id);
        }

        /// <summary>
        /// Mirrors IsButtonEnabled, so without PTZ the Pattern button is hidden rather than just
        /// disabled.
        /// </summary>
        protected override bool IsButtonVisible(VmsToolbarItemId id)
        {
            if (id == _patternsButton.ToolbarItemID)
            {
                if (_vxSdkprocessor.Camera != null && _vxSdkprocessor.Camera.IsPTZSupported)
                {
                    return true;
                }
                return false;
            }
            if (id == _exportButton.ToolbarItemID)
            {
                return true;
            }
            return base.IsButtonVisible(id);
        }
        #endregion
    }
}

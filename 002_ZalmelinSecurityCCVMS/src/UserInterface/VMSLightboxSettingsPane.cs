#pragma warning disable 1591
using System;
using System.IO;
using System.Security.AccessControl;
using System.Xml;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Security.Principal;

using Zalmelin.Security.CCVMS.Core;


namespace Zalmelin.Security.CCVMS.UserInterface
{	
	/// <summary>
	/// A lightbox settings pane for changing the event Pre/Post-Time
    /// Modifies the settings file for the VMS which must be saved under the CurrentUser account
	/// </summary>
    internal class VMSLightboxSettingsPane : Zalmelin.Security.CCVMS.UserInterface.LightboxPaneBase
	{        
        /// <summary>
        /// Both NumericUpDown controls take their Maximum from PRE_POST_TIME_MAX. Their Minimum is
        /// written as 0 in InitializeComponent, so a change to PRE_POST_TIME_MIN must also be made
        /// there.
        /// </summary>
        private const int PRE_POST_TIME_MIN = 0;
        private const int PRE_POST_TIME_MAX = 300;

        #region Private Fields
        string _settingsFileName;

        int _preDefault;
        int _postDefault;
        string _logPathDefault;
        VmsLogVerbosity _logVerbosityDefault;
        VmsEventPlaybackMode _eventDefault;
        int _ptzDefault;
        bool _isLimitedStreamingMode;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.NumericUpDown udPostTime;
        private System.Windows.Forms.Button cmdBrowse;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cmbVerbosity;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txtLogPath;
        private System.Windows.Forms.NumericUpDown udPreTime;
        private System.Windows.Forms.ComboBox cmbEvMode;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TrackBar ptzTrackbar;
        private System.Windows.Forms.FolderBrowserDialog folderBrowser;
        private System.Windows.Forms.Label lblSaveError;
        private System.Windows.Forms.Panel pnlLogBorder;
        private System.Windows.Forms.Panel pnlTxtPadder;
        private System.Windows.Forms.ToolTip _logPathErrorToolTip;

        #endregion
        
        /// <summary>
        /// Override the base TitleText, we should says 'VMS Settings'
        /// </summary>
		public override string TitleText
        {
            get { return "VMS Settings"; }
        }


        /// <summary>
        /// The current value from the settings file or the default value.
        /// </summary>
        public int EventPreTime
		{
			// Each read goes back to the file, may rewrite an out-of-range value and pushes the
			// value into the control. If that changes the control, its handler records a pending
			// edit.
			get { return ReadValidatePreTime(); }
		}


		/// <summary>
		/// The current value from the settings file or the default value.
		/// </summary>
		public int EventPostTime
		{
			get { return ReadValidatePostTime(); }
		}

        /// <summary>
        /// The PTZ command speed percentage value
        /// </summary>
        public Int32 PTZSpeedPercentage
        {
            get { return ReadValidatePTZSpeed(); }
        }

        /// <summary>
        /// The current event logging verbosity.
        /// </summary>
        public VmsLogVerbosity LogVerbosity
        {
            get { return ReadValidateLogVerbosity(); }
        }

        /// <summary>
        /// The current default playback mode.
        /// </summary>
        public VmsEventPlaybackMode DefaultEventMode
        {
            get 
            {
                VmsEventPlaybackMode vmsEvent = ReadValidateEventMode();
                // As a special case, when in limited streaming mode, we should convert Continue, which is not supported, to Pause. In any otherm case, return the configured value.
                if (_isLimitedStreamingMode && vmsEvent == Core.VmsEventPlaybackMode.Continue) { vmsEvent = VmsEventPlaybackMode.Pause; }
                return vmsEvent; 
            }
        }

		/// <summary>
		/// The current log path.
		/// </summary>
		public string LogPath
		{
			get { return ReadValidateLogPath(); }
		}


        /// <summary>
        /// The fixed size of this pane (349x184).
        /// </summary>
        public override System.Drawing.Size RequestedSize
        {
            get
            {
                // Size adjusted for the log path button moving
                return new System.Drawing.Size(349, 184);
            }
        }

        /// <summary>
        /// By default focus the pre-time control when shown
        /// </summary>
        public override Control DefaultFocusedControl
        {
            get { return this.udPreTime; }
        }


        #region Save Changes
        /// <summary>
        /// Keys are element names in the settings file and values are the text to write, one entry
        /// per changed setting.
        /// </summary>
        private Dictionary<string, string> _pendingSettingsEdits = new Dictionary<string, string>();

        /// <summary>
        /// Show the save button on this pane
        /// </summary>
        public override bool ShowCommandButton
        {
            get { return true; }
        }

        /// <summary>
        /// Default disabled
        /// </summary>
        public override bool CommandButtonDefaultEnabled
        {
            get { return false; }
        }

        /// <summary>
        /// The word 'Save'
        /// </summary>
        public override string CommandButtonText
        {
            get { return "Save"; }
        }

        /// <summary>
        /// The word 'Cancel'
        /// </summary>
        public override string CloseButtonText
        {
            get { return "Cancel"; }
        }
        #endregion

        #region Constructor        
        /// <summary>
        /// Create the lightbox makeable and app settings reader
        /// </summary>
        /// <param name="settingsFileName"></param>
		/// <param name="preDefault">Used if we fail in any way.</param>
        /// <param name="postDefault">Used if we fail in any way.</param>
        /// <param name="logPathDefault"></param>
        /// <param name="logVerbosityDefault"></param>
        /// <param name="eventDefault"></param>
        /// <param name="ptzDefault">PTZ speed default</param>
        /// <param name="isLimitedStreamingMode">Indicates whether the application is signed with a signature that prevents continuous streaming playback.</param>
        public VMSLightboxSettingsPane(string settingsFileName, int preDefault, int postDefault, string logPathDefault, 
            VmsLogVerbosity logVerbosityDefault, VmsEventPlaybackMode eventDefault, Int32 ptzDefault, bool isLimitedStreamingMode)            
        {
            InitializeComponent();
            _isLimitedStreamingMode = isLimitedStreamingMode;
            // Continue is replaced here so that _eventDefault is never Continue in limited mode.
            // The catch in ReadValidateEventMode writes that field back to the file.
            if (_isLimitedStreamingMode && eventDefault == VmsEventPlaybackMode.Continue) { eventDefault = VmsEventPlaybackMode.Pause; }

            // Make sure the provided PTZSpeed default value is within range
            if (ptzDefault < 0 || ptzDefault > 100)
            {
                // ReadValidatePTZSpeed enforces the same 0-100 range on stored values. A default
                // outside it is rejected here rather than clamped.
                throw new Exception("PTZ speed default must be between 0 and 100");
            }

            var eventModes = new List<string>(Enum.GetNames(typeof(VmsEventPlaybackMode)));
            // The combo box is filled from this list, so in limited mode Continue cannot be
            // picked.
            if (_isLimitedStreamingMode) { eventModes.Remove(VmsEventPlaybackMode.Continue.ToString()); }

            cmbVerbosity.Items.AddRange(Enum.GetNames(typeof(VmsLogVerbosity)));
            cmbEvMode.Items.AddRange(eventModes.ToArray());

            OnLightboxCommandButtonClicked += new EventHandler<EventArgs>(OnSaveSettings);
            OnLightboxShow += new EventHandler<EventArgs>(OnShow);

			_settingsFileName = settingsFileName;
			_preDefault = preDefault;
			_postDefault = postDefault;
			_logPathDefault = logPathDefault;
            _logVerbosityDefault = logVerbosityDefault;
            _eventDefault = eventDefault;
            _ptzDefault = ptzDefault;

            // Values are loaded before the change handlers below are attached. Filling the
            // controls here therefore neither records pending edits nor enables the Save button.
            InitialiseSettingsValues();

            udPreTime.ValueChanged += new EventHandler(udPreTime_ValueChanged);
            udPostTime.ValueChanged += new EventHandler(udPostTime_ValueChanged);
			txtLogPath.TextChanged += new EventHandler(txtLogPath_TextChanged);
            cmbVerbosity.SelectedIndexChanged += new EventHandler(cmbVerbosity_SelectedIndexChanged);
            cmbEvMode.SelectedIndexChanged += new EventHandler(cmbEvMode_SelectedIndexChanged);
            ptzTrackbar.ValueChanged += new EventHandler(ptzTrackbar_ValueChanged);
		}

        /// <summary>
        /// Read all settings from the settings file
        /// </summary>
        private void InitialiseSettingsValues()
        {
            ReadValidatePreTime();
            ReadValidatePostTime();
            ReadValidateLogPath();
            ReadValidateLogVerbosity();
            ReadValidateEventMode();
            ReadValidatePTZSpeed();
        }

		/// <summary>
		/// Reads and validates the PreTime setting from the config file.
		/// If the value is out of range, it resets it.
		/// </summary>
		/// <returns>The value from the config file, or if out of range, the nearest limit which is also saved.</returns>
		int ReadValidatePreTime() {			
			int settingValue = Core.VMSConfigAccess.ReadSettingFromConfigFile(_settingsFileName, "PreTime", _preDefault);

			// A stored -5 is rewritten as 0 and 0 is returned, and a stored 400 becomes 300.
			if (settingValue < PRE_POST_TIME_MIN)
			{
				SaveChangeToConfigFile("PreTime", PRE_POST_TIME_MIN);
				udPreTime.Value = PRE_POST_TIME_MIN;
				return PRE_POST_TIME_MIN;
			}

			if (settingValue > PRE_POST_TIME_MAX)
			{
                SaveChangeToConfigFile("PreTime", PRE_POST_TIME_MAX);
				udPreTime.Value = PRE_POST_TIME_MAX;
				return PRE_POST_TIME_MAX;
			}					

			// This line is reached only when the value is in range. NumericUpDown.Value throws
			// ArgumentOutOfRangeException outside Minimum..Maximum, so the clamps above must come
			// first. When a value is clamped, the control shows the limit.
			udPreTime.Value = settingValue;
			return settingValue;
		}
		
		/// <summary>
		/// Reads and validates the PostTime setting from the config file.
		/// If the value is out of range, it resets it.
		/// </summary>
		/// <returns>The value from the config file, or if out of range, the nearest limit which is also saved.</returns>
		int ReadValidatePostTime() {						
			int settingValue = Core.VMSConfigAccess.ReadSettingFromConfigFile(_settingsFileName, "PostTime", _postDefault);

			if (settingValue < PRE_POST_TIME_MIN)
			{
                SaveChangeToConfigFile("PostTime", PRE_POST_TIME_MIN);
				udPostTime.Value = PRE_POST_TIME_MIN;
				return PRE_POST_TIME_MIN;
			}

			if (settingValue > PRE_POST_TIME_MAX)
			{
                SaveChangeToConfigFile("PostTime", PRE_POST_TIME_MAX);
				udPostTime.Value = PRE_POST_TIME_MAX;
				return PRE_POST_TIME_MAX;
			}			

			udPostTime.Value = settingValue;
			return settingValue;			
		}

        /// <summary>
        /// Reads and validates the PTZSpeedPercentage setting from the config file.
        /// If the value is invalid, it resets it.
        /// This value will always be between 0-100
        /// </summary>
        /// <returns>The PTZSpeedPercentage value from the config file or the restored value</returns>
        Int32 ReadValidatePTZSpeed()
        {
            Int32 settingValue = Core.VMSConfigAccess.ReadSettingFromConfigFile(_settingsFileName, "PTZSpeedPercentage", _ptzDefault);

            if (settingValue < 0)
            {
                SaveChangeToConfigFile("PTZSpeedPercentage", 0);
                this.ptzTrackbar.Value = 0;
                return 0;
            }

            if (settingValue > 100)
            {
                SaveChangeToConfigFile("PTZSpeedPercentage", 100);
                this.ptzTrackbar.Value = 100;
                return 100;
            }

            // The trackbar runs from 0 to 100 and its Value setter throws outside that range, so
            // the clamps above must come first. A stored 150 is saved and returned as 100.
            this.ptzTrackbar.Value = settingValue;
            return settingValue;
        }

        /// <summary>
        /// Reads and validates the LogVerbosity setting from the config file.
        /// If the value is invalid, it resets it.
        /// </summary>
        /// <returns>The enum value.</returns>
        VmsLogVerbosity ReadValidateLogVerbosity()
        {
            VmsLogVerbosity returnValue;
            try
            {
                // Enum.Parse here is case-sensitive and also accepts numeric strings, so a stored
                // "7" parses even when no member has that value. A null or an unknown name throws
                // and falls to the catch.
                returnValue = (VmsLogVerbosity)Enum.Parse(typeof(VmsLogVerbosity), Core.VMSConfigAccess.ReadSettingFromConfigFile(_settingsFileName, "LogVerbosity", _logVerbosityDefault.ToString()));
            }
            catch
            { 
                // No enum, create one with defaults
                returnValue = _logVerbosityDefault;
                // This writes the default over the bad stored value so the next read parses.
                SaveChangeToConfigFile("LogVerbosity", _logVerbosityDefault.ToString());
            }

            cmbVerbosity.Text = returnValue.ToString();
            return returnValue;
        }

        /// <summary>
        /// Reads and validates the DefaultEventMode setting from the config file.
        /// If the value is invalid, it resets it.
        /// </summary>
        /// <returns>The enum value.</returns>
        VmsEventPlaybackMode ReadValidateEventMode()
        {
            VmsEventPlaybackMode returnValue;
            try
            {
                returnValue = (VmsEventPlaybackMode)Enum.Parse(typeof(VmsEventPlaybackMode), Core.VMSConfigAccess.ReadSettingFromConfigFile(_settingsFileName, "DefaultEventMode", _eventDefault.ToString()));
            }
            catch
            {
                // No enum, create one with defaults
                returnValue = _eventDefault;
                SaveChangeToConfigFile("DefaultEventMode", _eventDefault.ToString());
            }

            cmbEvMode.Text = returnValue.ToString();
            return returnValue;
        }

        /// <summary>
        /// Reads and validates the LogPath setting from the config file.
        /// If the value is invalid, it resets it.
        /// </summary>
        /// <returns>The path.</returns>
        string ReadValidateLogPath()
        {
            string returnValue = Core.VMSConfigAccess.ReadSettingFromConfigFile(_settingsFileName, "LogPath", _logPathDefault);
            // An empty stored value falls back to the default without writing it back.
            if (string.IsNullOrEmpty(returnValue))
            {
                returnValue = _logPathDefault;
            }

            try
            {
                // Validate the path
                FileInfo fi = new FileInfo(returnValue);
            }
            catch
            {
                // Invalid, create
                returnValue = _logPathDefault;
                SaveChangeToConfigFile("LogPath", _logPathDefault);
            }

            txtLogPath.Text = returnValue;
            return returnValue;
        }
#endregion

        #region Config File Access
        /// <summary>
        /// An integer version of <see cref="SaveChangeToConfigFile(string, string)"/> 
        /// </summary>
        /// <param name="node">The name of the node</param>
        /// <param name="value">the value to set</param>
        bool SaveChangeToConfigFile(string node, Int32 value)
        {
            return SaveChangeToConfigFile(node, value.ToString());
        }

        /// <summary>
        /// Save the value of the specified node to the settings file using 
        /// <see cref="SaveChangesToConfigFile"/>
        /// </summary>
        bool SaveChangeToConfigFile(string node, string value)
        {
            return SaveChangesToConfigFile(new List<KeyValuePair<string, string>>{
                new KeyValuePair<string,string>(node, value)
            });
        }

        /// <summary>
        /// All edits are applied in one load and one save, and any exception gives false. When the
        /// file does not exist yet, it is created with every setting instead.
        /// </summary>
        bool SaveChangesToConfigFile(List<KeyValuePair<string, string>> edits)
        {
            try
            {
                var file = Path.Combine(VMSConfigAccess.SettingsFolder, this._settingsFileName + ".conf");

                XmlDocument xDoc = new XmlDocument();
                // A null resolver stops Load from fetching external DTDs or entities referenced by
                // the file.
                xDoc.XmlResolver = null;
                XmlElement xmlRoot;

                if (File.Exists(file))
                {
                    // If the file exists, edit it
                    xDoc.Load(file);

                    xmlRoot = xDoc.DocumentElement;
                    foreach (var keyValuePair in edits)
                    {
                        // SelectSingleNode returns null when the element is absent, and the next
                        // line then throws. The catch turns that into a false result and nothing
                        // is saved, because the file is written only after every edit is applied.
                        XmlNode xmlNode = xmlRoot.SelectSingleNode(keyValuePair.Key);
                        // The value is written as text, so characters such as & or < are escaped
                        // rather than parsed as markup.
                        xmlNode.InnerText = keyValuePair.Value;
                    }
                }
                // Otherwise if the file doesn't exist, Create a new file
                else
                {
                    // For a new file the edits list is not read, and every element is written from
                    // the controls' current values. On Save the change handlers have already
                    // copied those same values into the pending edits, so the two agree.
                    XmlDeclaration declaration;
                    declaration = xDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                    // A new XmlDocument has no DocumentElement, so xmlRoot is null here.
                    // InsertBefore then appends the declaration as the first child, ahead of the
                    // root added next.
                    xmlRoot = xDoc.DocumentElement;

                    xDoc.InsertBefore(declaration, xmlRoot);

                    // this will create the root element <settings></settings>
                    XmlElement doc = xDoc.CreateElement(string.Empty, "settings", string.Empty);
                    xDoc.AppendChild(doc);

                    // this will create inner nodes of the parent node and insert outer xml accordingly  
                    XmlElement PreTimePane = xDoc.CreateElement(string.Empty, "PreTime", string.Empty);
                    PreTimePane.AppendChild(xDoc.CreateTextNode(udPreTime.Value.ToString()));
                    doc.AppendChild(PreTimePane);

                    // this will create inner nodes of the parent node and insert outer xml accordingly  
                    XmlElement PostTimePane = xDoc.CreateElement(string.Empty, "PostTime", string.Empty);
                    PostTimePane.AppendChild(xDoc.CreateTextNode(udPostTime.Value.ToString()));
                    doc.AppendChild(PostTimePane);

                    // this will create inner nodes of the parent node and insert outer xml accordingly  
                    XmlElement LogPathPane = xDoc.CreateElement(string.Empty, "LogPath", string.Empty);
                    LogPathPane.AppendChild(xDoc.CreateTextNode(txtLogPath.Text));
                    doc.AppendChild(LogPathPane);

                    // this will create inner nodes of the parent node and insert outer xml accordingly  
                    XmlElement LogVerbosityPane = xDoc.CreateElement(string.Empty, "LogVerbosity", string.Empty);
                    LogVerbosityPane.AppendChild(xDoc.CreateTextNode(cmbVerbosity.Text));
                    doc.AppendChild(LogVerbosityPane);

                    // this will create inner nodes of the parent node and insert outer xml accordingly  
                    XmlElement DefaultEventModePane = xDoc.CreateElement(string.Empty, "DefaultEventMode", string.Empty);
                    DefaultEventModePane.AppendChild(xDoc.CreateTextNode(cmbEvMode.Text));
                    doc.AppendChild(DefaultEventModePane);

                    // this will create inner nodes of the parent node and insert outer xml accordingly  
                    XmlElement PTZPercentPane = xDoc.CreateElement(string.Empty, "PTZSpeedPercentage", string.Empty);
                    PTZPercentPane.AppendChild(xDoc.CreateTextNode(this.ptzTrackbar.Value.ToString()));
                    doc.AppendChild(PTZPercentPane);
                }

                // Save document & Flush
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                xDoc.Save(file);

                return true;
            }
            catch
            {
                // Any failure to read, edit or write gives false, and the caller then shows
                // lblSaveError.
                return false;
            }
        }
        #endregion

        #region Events
        // Track changes made to the settings
        void ptzTrackbar_ValueChanged(object sender, EventArgs e)
        {
            _pendingSettingsEdits["PTZSpeedPercentage"] = ptzTrackbar.Value.ToString();
            EnableCommandButton();
        }
        void cmbEvMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            _pendingSettingsEdits["DefaultEventMode"] = cmbEvMode.Text;
            EnableCommandButton();
        }
        void cmbVerbosity_SelectedIndexChanged(object sender, EventArgs e)
        {
            _pendingSettingsEdits["LogVerbosity"] = cmbVerbosity.Text;
            EnableCommandButton();
        }
        void txtLogPath_TextChanged(object sender, EventArgs e)
        {
            _pendingSettingsEdits["LogPath"] = this.txtLogPath.Text;
            EnableCommandButton();
        }
        void udPostTime_ValueChanged(object sender, EventArgs e)
        {
            _pendingSettingsEdits["PostTime"] = this.udPostTime.Value.ToString();
            EnableCommandButton();
        }
        void udPreTime_ValueChanged(object sender, EventArgs e)
        {
            _pendingSettingsEdits["PreTime"] = this.udPreTime.Value.ToString();
            EnableCommandButton();   
        }
        private void cmdBrowse_Click(object sender, System.EventArgs e)
        {
            // The dialog starts at the current path. On Cancel the text box keeps its value.
            folderBrowser.SelectedPath = txtLogPath.Text;
            if (folderBrowser.ShowDialog() == DialogResult.OK)
            {
                // Setting Text fires txtLogPath_TextChanged, which records the edit and enables
                // Save.
                txtLogPath.Text = folderBrowser.SelectedPath;
            }
        }

        /// <summary>
        /// Determines whether the access rules of a given directory grant write access. Cycles through
        /// the entire access ruleset and returns false if any 'deny rule' was set, otherwise returns
        /// true if an 'allow rule' was found.
        /// 
        /// https://msdn.microsoft.com/en-us/library/exh2k0ck(v=vs.110).aspx
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        static bool HasWritePermissionOnDir(string path)
        {
            var hasWriteAccess = false;
            var isDenied = false;

            try
            {
                // Get the directory access controls
                var securityInfo = Directory.GetAccessControl(path);
                if (securityInfo == null)
                    return false;
                // This includes both explicit and inherited rules.
                var accessControlList = securityInfo.GetAccessRules(true, true, typeof(SecurityIdentifier));
                if (accessControlList == null)
                    return false;

                foreach (FileSystemAccessRule accessRule in accessControlList)
                {
                    // Only rules that include all of the write rights (278) are considered.
                    if ((FileSystemRights.Write & accessRule.FileSystemRights) != FileSystemRights.Write)
                    {
                        continue;
                    }

                    // DENY rules ALWAYS take precedence.
                    if (accessRule.AccessControlType == AccessControlType.Deny)
                    {
                        isDenied = true;
                    }
                    else if (accessRule.AccessControlType == AccessControlType.Allow)
                    {
                        // Keep iterating, we could still have a DENY rule.
                        hasWriteAccess = true;
                    }
                }

                // A matching deny overrides any allow, whatever order the rules come in. With no
                // matching rule at all, the result is false.
                return (hasWriteAccess && !isDenied);
            }
            catch (PlatformNotSupportedException)
            {
                // Without ACLs (Mono on Unix), the system's own check for write access answers.
                return NativeMethods.Access(path, 2) == 0;
            }
            catch
            {
                // An ACL that cannot be read, or a missing directory, counts as no write access.
                return false;
            }
        }


        /// <summary>
        /// This will create a tooltip onscreen and highlight the log path border in red
        /// </summary>
        private void ShowLogPathErrorToolTip()
        {
            // The tooltip of an earlier failed save is released before a new one is made.
            if (_logPathErrorToolTip != null)
            {
                _logPathErrorToolTip.Dispose();
            }
            _logPathErrorToolTip = new System.Windows.Forms.ToolTip
            {
                IsBalloon = true,
                ToolTipIcon = System.Windows.Forms.ToolTipIcon.Error,
            };

            // Get rid of any stale UI 
            _logPathErrorToolTip.Show(string.Empty, this.txtLogPath, 0);
            _logPathErrorToolTip.Show("Unable to write to specified directory.", this.txtLogPath, 2000);
            // The red border stays until OnShow resets it to black.
            pnlLogBorder.BackColor = Color.Red;
        }

        private void OnSaveSettings(object sender, EventArgs e)
        {
            // Save the change to the directory before writing the file
            // This save point only needs to be active when the path is specified, if it's not there & the path is default we do not do anything here.
            if (txtLogPath.Text != _logPathDefault && !Directory.Exists(txtLogPath.Text))
            {

                // Try to create the directory with the changes if it doesn't already exist
                try
                {
                    Directory.CreateDirectory(txtLogPath.Text);
                }
                catch
                {
                    ShowLogPathErrorToolTip();
                    this.lblSaveError.Visible = true;
                    this.lblSaveError.BringToFront();
                    // Returning here keeps the pending edits and leaves the pane open, so the
                    // operator can correct the path and save again.
                    return;
                }

                // Validate if we can actually write files to the specified directory.
                if (!HasWritePermissionOnDir(txtLogPath.Text))
                {
                    ShowLogPathErrorToolTip();
                    this.lblSaveError.Visible = true;
                    this.lblSaveError.BringToFront();
                    return;
                }
            }

            // Flush out all the pending edits once we know that we can save them.
            var pendingEdits = new List<KeyValuePair<string, string>>();
            // Each element name appears once because the handlers overwrite by key, so each
            // element is set at most once per save.
            foreach (var edit in _pendingSettingsEdits)
            {
                pendingEdits.Add(edit);
            }

            // On failure the pending edits are kept, so a retry sends them all again.
            if (SaveChangesToConfigFile(pendingEdits))
            {
                lblSaveError.Visible = false;
                _pendingSettingsEdits.Clear();
                CloseLightbox();
            }
            else
            {
                lblSaveError.Visible = true;
                lblSaveError.BringToFront();
            }
        }

        void OnShow(object sender, EventArgs e)
        {
            // Clearing first drops edits left from a session closed with Cancel, so they are not
            // written on the next Save.
            _pendingSettingsEdits.Clear();
            InitialiseSettingsValues();
            // This comes after InitialiseSettingsValues because refilling the controls fires their
            // change handlers. Those handlers record pending edits and enable the button.
            DisableCommandButton();
            pnlLogBorder.BackColor = Color.Black;
        }

        #endregion

        #region Dispose and Init
        /// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            if (disposing)
            {                
                if (components != null)
                {
                    components.Dispose();
                }
                if (_logPathErrorToolTip != null)
                {
                    _logPathErrorToolTip.Dispose();
                }
            }
			base.Dispose( disposing );
		}

		#region Windows generated form section
        // NOTE: The following procedure is required by the Windows Forms Designer
        // It can be modified using the Windows Forms Designer.  
        // Do not modify it using the code editor.
		private void InitializeComponent()
		{
            this.udPostTime = new System.Windows.Forms.NumericUpDown();
            this.cmdBrowse = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.cmbVerbosity = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtLogPath = new System.Windows.Forms.TextBox();
            this.udPreTime = new System.Windows.Forms.NumericUpDown();
            this.cmbEvMode = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.ptzTrackbar = new System.Windows.Forms.TrackBar();
            this.folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            this.lblSaveError = new System.Windows.Forms.Label();
            this.pnlLogBorder = new System.Windows.Forms.Panel();
            this.pnlTxtPadder = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.udPostTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.udPreTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ptzTrackbar)).BeginInit();
            this.pnlLogBorder.SuspendLayout();
            this.pnlTxtPadder.SuspendLayout();
            this.SuspendLayout();
            // 
            // udPostTime
            // 
            this.udPostTime.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.udPostTime.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.udPostTime.Location = new System.Drawing.Point(133, 31);
            this.udPostTime.Minimum = new decimal(new int[] {
                            0,
                            0,
                            0,
                            0});
            this.udPostTime.Maximum = new decimal(new int[] {
                            PRE_POST_TIME_MAX,
                            0,
                            0,
                            0});
            this.udPostTime.Name = "udPostTime";
            this.udPostTime.Size = new System.Drawing.Size(44, 20);
            this.udPostTime.TabIndex = 2;
            // 
            // cmdBrowse
            // 
            this.cmdBrowse.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.cmdBrowse.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdBrowse.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdBrowse.ForeColor = System.Drawing.Color.Black;
            this.cmdBrowse.Location = new System.Drawing.Point(306, 57);
            this.cmdBrowse.Name = "cmdBrowse";
            this.cmdBrowse.Size = new System.Drawing.Size(27, 21);
            this.cmdBrowse.TabIndex = 4;
            this.cmdBrowse.Text = "...";
            this.cmdBrowse.UseVisualStyleBackColor = true;
            this.cmdBrowse.Click += new System.EventHandler(this.cmdBrowse_Click);
            // 
            // label7
            // 
            this.label7.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label7.AutoSize = true;
            this.label7.Enabled = false;
            this.label7.Font = Zalmelin.Security.CCVMS.Core.VMSFonts.Segoe_9_Regular;
            this.label7.ForeColor = System.Drawing.Color.Black;
            this.label7.Location = new System.Drawing.Point(180, 31);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(51, 15);
            this.label7.TabIndex = 39;
            this.label7.Text = "Seconds";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label4
            // 
            this.label4.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label4.AutoSize = true;
            this.label4.Enabled = false;
            this.label4.Font = Zalmelin.Security.CCVMS.Core.VMSFonts.Segoe_9_Regular;
            this.label4.ForeColor = System.Drawing.Color.Black;
            this.label4.Location = new System.Drawing.Point(36, 5);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(91, 15);
            this.label4.TabIndex = 28;
            this.label4.Text = "Event Pre-Time:";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label6
            // 
            this.label6.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label6.AutoSize = true;
            this.label6.Enabled = false;
            this.label6.Font = Zalmelin.Security.CCVMS.Core.VMSFonts.Segoe_9_Regular;
            this.label6.ForeColor = System.Drawing.Color.Black;
            this.label6.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label6.Location = new System.Drawing.Point(180, 5);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(51, 15);
            this.label6.TabIndex = 38;
            this.label6.Text = "Seconds";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label2.AutoSize = true;
            this.label2.Enabled = false;
            this.label2.Font = Zalmelin.Security.CCVMS.Core.VMSFonts.Segoe_9_Regular;
            this.label2.ForeColor = System.Drawing.Color.Black;
            this.label2.Location = new System.Drawing.Point(30, 31);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(97, 15);
            this.label2.TabIndex = 29;
            this.label2.Text = "Event Post-Time:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label3
            // 
            this.label3.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label3.AutoSize = true;
            this.label3.Enabled = false;
            this.label3.Font = Zalmelin.Security.CCVMS.Core.VMSFonts.Segoe_9_Regular;
            this.label3.ForeColor = System.Drawing.Color.Black;
            this.label3.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label3.Location = new System.Drawing.Point(46, 59);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(81, 15);
            this.label3.TabIndex = 30;
            this.label3.Text = "Logging Path:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cmbVerbosity
            // 
            this.cmbVerbosity.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.cmbVerbosity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbVerbosity.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.cmbVerbosity.FormattingEnabled = true;
            this.cmbVerbosity.Location = new System.Drawing.Point(133, 83);
            this.cmbVerbosity.Name = "cmbVerbosity";
            this.cmbVerbosity.Size = new System.Drawing.Size(200, 21);
            this.cmbVerbosity.TabIndex = 5;
            // 
            // label5
            // 
            this.label5.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label5.AutoSize = true;
            this.label5.Enabled = false;
            this.label5.Font = Zalmelin.Security.CCVMS.Core.VMSFonts.Segoe_9_Regular;
            this.label5.ForeColor = System.Drawing.Color.Black;
            this.label5.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label5.Location = new System.Drawing.Point(21, 85);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(106, 15);
            this.label5.TabIndex = 31;
            this.label5.Text = "Logging Verbosity:";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtLogPath
            // 
            this.txtLogPath.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtLogPath.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtLogPath.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtLogPath.Location = new System.Drawing.Point(3, 3);
            this.txtLogPath.Name = "txtLogPath";
            this.txtLogPath.Size = new System.Drawing.Size(166, 13);
            this.txtLogPath.TabIndex = 3;
            // 
            // udPreTime
            // 
            this.udPreTime.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.udPreTime.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.udPreTime.Location = new System.Drawing.Point(133, 5);
            this.udPreTime.Minimum = new decimal(new int[] {
                            0,
                            0,
                            0,
                            0});
            this.udPreTime.Maximum = new decimal(new int[] {
                            PRE_POST_TIME_MAX,
                            0,
                            0,
                            0});
            this.udPreTime.Name = "udPreTime";
            this.udPreTime.Size = new System.Drawing.Size(44, 20);
            this.udPreTime.TabIndex = 1;
            // 
            // cmbEvMode
            // 
            this.cmbEvMode.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.cmbEvMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbEvMode.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.cmbEvMode.FormattingEnabled = true;
            this.cmbEvMode.Location = new System.Drawing.Point(133, 109);
            this.cmbEvMode.Name = "cmbEvMode";
            this.cmbEvMode.Size = new System.Drawing.Size(200, 21);
            this.cmbEvMode.TabIndex = 6;
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label1.AutoSize = true;
            this.label1.Enabled = false;
            this.label1.Font = Zalmelin.Security.CCVMS.Core.VMSFonts.Segoe_9_Regular;
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label1.Location = new System.Drawing.Point(13, 109);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(114, 15);
            this.label1.TabIndex = 40;
            this.label1.Text = "Default Event Mode:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label8
            // 
            this.label8.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label8.AutoSize = true;
            this.label8.Enabled = false;
            this.label8.Font = Zalmelin.Security.CCVMS.Core.VMSFonts.Segoe_9_Regular;
            this.label8.ForeColor = System.Drawing.Color.Black;
            this.label8.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label8.Location = new System.Drawing.Point(61, 132);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(66, 15);
            this.label8.TabIndex = 42;
            this.label8.Text = "PTZ Speed:";
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ptzTrackbar
            // 
            this.ptzTrackbar.Location = new System.Drawing.Point(133, 131);
            this.ptzTrackbar.Maximum = 100;
            this.ptzTrackbar.Name = "ptzTrackbar";
            this.ptzTrackbar.Size = new System.Drawing.Size(200, 45);
            this.ptzTrackbar.TabIndex = 7;
            this.ptzTrackbar.TickFrequency = 0;
            this.ptzTrackbar.TickStyle = System.Windows.Forms.TickStyle.None;
            // 
            // lblSaveError
            // 
            this.lblSaveError.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.lblSaveError.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblSaveError.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSaveError.Location = new System.Drawing.Point(27, 157);
            this.lblSaveError.Name = "lblSaveError";
            this.lblSaveError.Size = new System.Drawing.Size(296, 19);
            this.lblSaveError.TabIndex = 43;
            this.lblSaveError.Text = "Failed to save one or more settings";
            this.lblSaveError.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblSaveError.Visible = false;
            // 
            // pnlLogBorder
            // 
            this.pnlLogBorder.BackColor = System.Drawing.Color.Black;
            this.pnlLogBorder.Controls.Add(this.pnlTxtPadder);
            this.pnlLogBorder.Location = new System.Drawing.Point(133, 57);
            this.pnlLogBorder.Name = "pnlLogBorder";
            this.pnlLogBorder.Padding = new System.Windows.Forms.Padding(1, 1, 0, 1);
            this.pnlLogBorder.Size = new System.Drawing.Size(173, 21);
            this.pnlLogBorder.TabStop = false;
            this.pnlLogBorder.TabIndex = 44;
            // 
            // pnlTxtPadder
            // 
            this.pnlTxtPadder.BackColor = System.Drawing.Color.White;
            this.pnlTxtPadder.Controls.Add(this.txtLogPath);
            this.pnlTxtPadder.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlTxtPadder.Location = new System.Drawing.Point(1, 1);
            this.pnlTxtPadder.Name = "pnlTxtPadder";
            this.pnlTxtPadder.Padding = new System.Windows.Forms.Padding(3);
            this.pnlTxtPadder.Size = new System.Drawing.Size(172, 19);
            this.pnlLogBorder.TabStop = false;
            this.pnlTxtPadder.TabIndex = 45;
            // 
            // VMSLightboxSettingsPane
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.udPreTime);
            this.Controls.Add(this.udPostTime);
            this.Controls.Add(this.pnlLogBorder);
            this.Controls.Add(this.cmdBrowse);
            this.Controls.Add(this.cmbVerbosity);
            this.Controls.Add(this.cmbEvMode);
            this.Controls.Add(this.ptzTrackbar);
            this.Controls.Add(this.lblSaveError);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label5);
            this.Name = "VMSLightboxSettingsPane";
            this.Size = new System.Drawing.Size(349, 184);
            ((System.ComponentModel.ISupportInitialize)(this.udPostTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.udPreTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ptzTrackbar)).EndInit();
            this.pnlLogBorder.ResumeLayout(false);
            this.pnlTxtPadder.ResumeLayout(false);
            this.pnlTxtPadder.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
		#endregion
        #endregion
	}
}

namespace Zalmelin.Security.CCVMS.ThirdParty
{
    partial class RemoteDiagnosticControl : System.Windows.Forms.UserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabVideo = new System.Windows.Forms.TabPage();
            this.tabInfo = new System.Windows.Forms.TabPage();
            this.label4 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.listActionsSupport = new System.Windows.Forms.ListBox();
            this.ckbHasPtzPrivilege = new System.Windows.Forms.CheckBox();
            this.ckbPtzEnabled = new System.Windows.Forms.CheckBox();
            this.ckbIsPtz = new System.Windows.Forms.CheckBox();
            this.textSessionToken = new System.Windows.Forms.TextBox();
            this.textDvrSystemId = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.textDvrPassword = new System.Windows.Forms.TextBox();
            this.textSdkThreadId = new System.Windows.Forms.TextBox();
            this.textDvrUsername = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.textStoredHwnd = new System.Windows.Forms.TextBox();
            this.textLiveHwnd = new System.Windows.Forms.TextBox();
            this.textDvrServerAddress = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.textCameraId = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.tabConfig = new System.Windows.Forms.TabPage();
            this.btnSaveDVRConfig = new System.Windows.Forms.Button();
            this.btnSaveCameraConfig = new System.Windows.Forms.Button();
            this.textCameraConfiguration = new System.Windows.Forms.TextBox();
            this.textDVRConfiguration = new System.Windows.Forms.TextBox();
            this.label15 = new System.Windows.Forms.Label();
            this.labelDVRConfiguration = new System.Windows.Forms.Label();
            this.tabSettings = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnPause = new System.Windows.Forms.Button();
            this.rbtnFilterDelete = new System.Windows.Forms.RadioButton();
            this.rbtnFilterShow = new System.Windows.Forms.RadioButton();
            this.ckbMessageKeywords = new System.Windows.Forms.CheckBox();
            this.ckbMessageTime = new System.Windows.Forms.CheckBox();
            this.ckbMessageTypes = new System.Windows.Forms.CheckBox();
            this.dtpTime = new System.Windows.Forms.DateTimePicker();
            this.textKeywords = new System.Windows.Forms.TextBox();
            this.btnApplyFilter = new System.Windows.Forms.Button();
            this.btnRemoveMessageType = new System.Windows.Forms.Button();
            this.btnAddMessageType = new System.Windows.Forms.Button();
            this.cmbTimeType = new System.Windows.Forms.ComboBox();
            this.cmbKeywordOperator = new System.Windows.Forms.ComboBox();
            this.cmbMessageTypes = new System.Windows.Forms.ComboBox();
            this.listMessageTypes = new System.Windows.Forms.ListBox();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.tabControl.SuspendLayout();
            this.tabInfo.SuspendLayout();
            this.tabConfig.SuspendLayout();
            this.tabSettings.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(0, 0);
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.tabControl);
            this.splitContainer.Size = new System.Drawing.Size(604, 500);
            this.splitContainer.SplitterDistance = 315;
            this.splitContainer.TabIndex = 0;
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabVideo);
            this.tabControl.Controls.Add(this.tabInfo);
            this.tabControl.Controls.Add(this.tabConfig);
            this.tabControl.Controls.Add(this.tabSettings);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(604, 315);
            this.tabControl.TabIndex = 0;
            // 
            // tabVideo
            // 
            this.tabVideo.Location = new System.Drawing.Point(4, 22);
            this.tabVideo.Name = "tabVideo";
            this.tabVideo.Padding = new System.Windows.Forms.Padding(3);
            this.tabVideo.Size = new System.Drawing.Size(596, 289);
            this.tabVideo.TabIndex = 0;
            this.tabVideo.Text = "Video";
            this.tabVideo.UseVisualStyleBackColor = true;
            // 
            // tabInfo
            // 
            this.tabInfo.Controls.Add(this.label4);
            this.tabInfo.Controls.Add(this.label2);
            this.tabInfo.Controls.Add(this.label1);
            this.tabInfo.Controls.Add(this.listActionsSupport);
            this.tabInfo.Controls.Add(this.ckbHasPtzPrivilege);
            this.tabInfo.Controls.Add(this.ckbPtzEnabled);
            this.tabInfo.Controls.Add(this.ckbIsPtz);
            this.tabInfo.Controls.Add(this.textSessionToken);
            this.tabInfo.Controls.Add(this.textDvrSystemId);
            this.tabInfo.Controls.Add(this.label8);
            this.tabInfo.Controls.Add(this.label3);
            this.tabInfo.Controls.Add(this.textDvrPassword);
            this.tabInfo.Controls.Add(this.textSdkThreadId);
            this.tabInfo.Controls.Add(this.textDvrUsername);
            this.tabInfo.Controls.Add(this.label7);
            this.tabInfo.Controls.Add(this.label9);
            this.tabInfo.Controls.Add(this.label6);
            this.tabInfo.Controls.Add(this.textStoredHwnd);
            this.tabInfo.Controls.Add(this.textLiveHwnd);
            this.tabInfo.Controls.Add(this.textDvrServerAddress);
            this.tabInfo.Controls.Add(this.label5);
            this.tabInfo.Controls.Add(this.textCameraId);
            this.tabInfo.Controls.Add(this.label10);
            this.tabInfo.Location = new System.Drawing.Point(4, 22);
            this.tabInfo.Name = "tabInfo";
            this.tabInfo.Padding = new System.Windows.Forms.Padding(3);
            this.tabInfo.Size = new System.Drawing.Size(596, 289);
            this.tabInfo.TabIndex = 4;
            this.tabInfo.Text = "Information";
            this.tabInfo.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(11, 133);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(79, 13);
            this.label4.TabIndex = 27;
            this.label4.Text = "Stored HWND:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(11, 110);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(68, 13);
            this.label2.TabIndex = 27;
            this.label2.Text = "Live HWND:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 156);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(85, 13);
            this.label1.TabIndex = 26;
            this.label1.Text = "Actions Support:";
            // 
            // listActionsSupport
            // 
            this.listActionsSupport.FormattingEnabled = true;
            this.listActionsSupport.Location = new System.Drawing.Point(122, 158);
            this.listActionsSupport.Name = "listActionsSupport";
            this.listActionsSupport.Size = new System.Drawing.Size(162, 95);
            this.listActionsSupport.TabIndex = 25;
            // 
            // ckbHasPtzPrivilege
            // 
            this.ckbHasPtzPrivilege.AutoSize = true;
            this.ckbHasPtzPrivilege.Location = new System.Drawing.Point(465, 88);
            this.ckbHasPtzPrivilege.Name = "ckbHasPtzPrivilege";
            this.ckbHasPtzPrivilege.Size = new System.Drawing.Size(112, 17);
            this.ckbHasPtzPrivilege.TabIndex = 24;
            this.ckbHasPtzPrivilege.Text = "Has PTZ Privilege";
            this.ckbHasPtzPrivilege.UseVisualStyleBackColor = true;
            // 
            // ckbPtzEnabled
            // 
            this.ckbPtzEnabled.AutoSize = true;
            this.ckbPtzEnabled.Location = new System.Drawing.Point(360, 111);
            this.ckbPtzEnabled.Name = "ckbPtzEnabled";
            this.ckbPtzEnabled.Size = new System.Drawing.Size(89, 17);
            this.ckbPtzEnabled.TabIndex = 24;
            this.ckbPtzEnabled.Text = "PTZ Enabled";
            this.ckbPtzEnabled.UseVisualStyleBackColor = true;
            // 
            // ckbIsPtz
            // 
            this.ckbIsPtz.AutoSize = true;
            this.ckbIsPtz.Location = new System.Drawing.Point(360, 87);
            this.ckbIsPtz.Name = "ckbIsPtz";
            this.ckbIsPtz.Size = new System.Drawing.Size(58, 17);
            this.ckbIsPtz.TabIndex = 24;
            this.ckbIsPtz.Text = "Is PTZ";
            this.ckbIsPtz.UseVisualStyleBackColor = true;
            // 
            // textSessionToken
            // 
            this.textSessionToken.Location = new System.Drawing.Point(122, 14);
            this.textSessionToken.Name = "textSessionToken";
            this.textSessionToken.Size = new System.Drawing.Size(225, 20);
            this.textSessionToken.TabIndex = 23;
            // 
            // textDvrSystemId
            // 
            this.textDvrSystemId.Location = new System.Drawing.Point(122, 38);
            this.textDvrSystemId.Name = "textDvrSystemId";
            this.textDvrSystemId.Size = new System.Drawing.Size(225, 20);
            this.textDvrSystemId.TabIndex = 23;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(11, 15);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(47, 13);
            this.label8.TabIndex = 22;
            this.label8.Text = "Session:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(11, 41);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(107, 13);
            this.label3.TabIndex = 22;
            this.label3.Text = "DVR System Identity:";
            // 
            // textDvrPassword
            // 
            this.textDvrPassword.Location = new System.Drawing.Point(447, 61);
            this.textDvrPassword.Name = "textDvrPassword";
            this.textDvrPassword.Size = new System.Drawing.Size(121, 20);
            this.textDvrPassword.TabIndex = 18;
            // 
            // textSdkThreadId
            // 
            this.textSdkThreadId.Location = new System.Drawing.Point(447, 12);
            this.textSdkThreadId.Name = "textSdkThreadId";
            this.textSdkThreadId.Size = new System.Drawing.Size(121, 20);
            this.textSdkThreadId.TabIndex = 19;
            // 
            // textDvrUsername
            // 
            this.textDvrUsername.Location = new System.Drawing.Point(447, 38);
            this.textDvrUsername.Name = "textDvrUsername";
            this.textDvrUsername.Size = new System.Drawing.Size(121, 20);
            this.textDvrUsername.TabIndex = 19;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(357, 64);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(82, 13);
            this.label7.TabIndex = 14;
            this.label7.Text = "DVR Password:";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(357, 15);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(83, 13);
            this.label9.TabIndex = 15;
            this.label9.Text = "SDK Thread ID:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(357, 41);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(84, 13);
            this.label6.TabIndex = 15;
            this.label6.Text = "DVR Username:";
            // 
            // textStoredHwnd
            // 
            this.textStoredHwnd.Location = new System.Drawing.Point(122, 134);
            this.textStoredHwnd.Name = "textStoredHwnd";
            this.textStoredHwnd.Size = new System.Drawing.Size(162, 20);
            this.textStoredHwnd.TabIndex = 20;
            // 
            // textLiveHwnd
            // 
            this.textLiveHwnd.Location = new System.Drawing.Point(122, 110);
            this.textLiveHwnd.Name = "textLiveHwnd";
            this.textLiveHwnd.Size = new System.Drawing.Size(162, 20);
            this.textLiveHwnd.TabIndex = 20;
            // 
            // textDvrServerAddress
            // 
            this.textDvrServerAddress.Location = new System.Drawing.Point(122, 86);
            this.textDvrServerAddress.Name = "textDvrServerAddress";
            this.textDvrServerAddress.Size = new System.Drawing.Size(162, 20);
            this.textDvrServerAddress.TabIndex = 20;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(11, 87);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(108, 13);
            this.label5.TabIndex = 16;
            this.label5.Text = "DVR Server Address:";
            // 
            // textCameraId
            // 
            this.textCameraId.Location = new System.Drawing.Point(122, 62);
            this.textCameraId.Name = "textCameraId";
            this.textCameraId.Size = new System.Drawing.Size(225, 20);
            this.textCameraId.TabIndex = 21;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(11, 64);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(83, 13);
            this.label10.TabIndex = 17;
            this.label10.Text = "Camera Identity:";
            // 
            // tabConfig
            // 
            this.tabConfig.Controls.Add(this.btnSaveDVRConfig);
            this.tabConfig.Controls.Add(this.btnSaveCameraConfig);
            this.tabConfig.Controls.Add(this.textCameraConfiguration);
            this.tabConfig.Controls.Add(this.textDVRConfiguration);
            this.tabConfig.Controls.Add(this.label15);
            this.tabConfig.Controls.Add(this.labelDVRConfiguration);
            this.tabConfig.Location = new System.Drawing.Point(4, 22);
            this.tabConfig.Name = "tabConfig";
            this.tabConfig.Padding = new System.Windows.Forms.Padding(3);
            this.tabConfig.Size = new System.Drawing.Size(596, 289);
            this.tabConfig.TabIndex = 3;
            this.tabConfig.Text = "Configuration";
            this.tabConfig.UseVisualStyleBackColor = true;
            // 
            // btnSaveDVRConfig
            // 
            this.btnSaveDVRConfig.Location = new System.Drawing.Point(403, 15);
            this.btnSaveDVRConfig.Name = "btnSaveDVRConfig";
            this.btnSaveDVRConfig.Size = new System.Drawing.Size(154, 23);
            this.btnSaveDVRConfig.TabIndex = 12;
            this.btnSaveDVRConfig.Text = "Save DVR Configuration";
            this.btnSaveDVRConfig.UseVisualStyleBackColor = true;
            // 
            // btnSaveCameraConfig
            // 
            this.btnSaveCameraConfig.Location = new System.Drawing.Point(124, 15);
            this.btnSaveCameraConfig.Name = "btnSaveCameraConfig";
            this.btnSaveCameraConfig.Size = new System.Drawing.Size(160, 23);
            this.btnSaveCameraConfig.TabIndex = 12;
            this.btnSaveCameraConfig.Text = "Save Camera Configuration";
            this.btnSaveCameraConfig.UseVisualStyleBackColor = true;
            // 
            // textCameraConfiguration
            // 
            this.textCameraConfiguration.Location = new System.Drawing.Point(28, 44);
            this.textCameraConfiguration.Multiline = true;
            this.textCameraConfiguration.Name = "textCameraConfiguration";
            this.textCameraConfiguration.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textCameraConfiguration.Size = new System.Drawing.Size(256, 195);
            this.textCameraConfiguration.TabIndex = 7;
            // 
            // textDVRConfiguration
            // 
            this.textDVRConfiguration.Location = new System.Drawing.Point(303, 44);
            this.textDVRConfiguration.Multiline = true;
            this.textDVRConfiguration.Name = "textDVRConfiguration";
            this.textDVRConfiguration.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textDVRConfiguration.Size = new System.Drawing.Size(254, 195);
            this.textDVRConfiguration.TabIndex = 9;
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(7, 20);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(111, 13);
            this.label15.TabIndex = 2;
            this.label15.Text = "Camera Configuration:";
            // 
            // labelDVRConfiguration
            // 
            this.labelDVRConfiguration.AutoSize = true;
            this.labelDVRConfiguration.Location = new System.Drawing.Point(300, 20);
            this.labelDVRConfiguration.Name = "labelDVRConfiguration";
            this.labelDVRConfiguration.Size = new System.Drawing.Size(98, 13);
            this.labelDVRConfiguration.TabIndex = 4;
            this.labelDVRConfiguration.Text = "DVR Configuration:";
            // 
            // tabSettings
            // 
            this.tabSettings.Controls.Add(this.groupBox1);
            this.tabSettings.Location = new System.Drawing.Point(4, 22);
            this.tabSettings.Name = "tabSettings";
            this.tabSettings.Padding = new System.Windows.Forms.Padding(3);
            this.tabSettings.Size = new System.Drawing.Size(596, 289);
            this.tabSettings.TabIndex = 1;
            this.tabSettings.Text = "Settings";
            this.tabSettings.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnPause);
            this.groupBox1.Controls.Add(this.rbtnFilterDelete);
            this.groupBox1.Controls.Add(this.rbtnFilterShow);
            this.groupBox1.Controls.Add(this.ckbMessageKeywords);
            this.groupBox1.Controls.Add(this.ckbMessageTime);
            this.groupBox1.Controls.Add(this.ckbMessageTypes);
            this.groupBox1.Controls.Add(this.dtpTime);
            this.groupBox1.Controls.Add(this.textKeywords);
            this.groupBox1.Controls.Add(this.btnApplyFilter);
            this.groupBox1.Controls.Add(this.btnRemoveMessageType);
            this.groupBox1.Controls.Add(this.btnAddMessageType);
            this.groupBox1.Controls.Add(this.cmbTimeType);
            this.groupBox1.Controls.Add(this.cmbKeywordOperator);
            this.groupBox1.Controls.Add(this.cmbMessageTypes);
            this.groupBox1.Controls.Add(this.listMessageTypes);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(590, 283);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Log Filter:";
            // 
            // btnPause
            // 
            this.btnPause.Location = new System.Drawing.Point(438, 239);
            this.btnPause.Name = "btnPause";
            this.btnPause.Size = new System.Drawing.Size(75, 23);
            this.btnPause.TabIndex = 8;
            this.btnPause.Text = "Pause";
            this.btnPause.UseVisualStyleBackColor = true;
            // 
            // rbtnFilterDelete
            // 
            this.rbtnFilterDelete.AutoSize = true;
            this.rbtnFilterDelete.Location = new System.Drawing.Point(176, 20);
            this.rbtnFilterDelete.Name = "rbtnFilterDelete";
            this.rbtnFilterDelete.Size = new System.Drawing.Size(101, 17);
            this.rbtnFilterDelete.TabIndex = 7;
            this.rbtnFilterDelete.TabStop = true;
            this.rbtnFilterDelete.Text = "Delete Matched";
            this.rbtnFilterDelete.UseVisualStyleBackColor = true;
            // 
            // rbtnFilterShow
            // 
            this.rbtnFilterShow.AutoSize = true;
            this.rbtnFilterShow.Location = new System.Drawing.Point(21, 20);
            this.rbtnFilterShow.Name = "rbtnFilterShow";
            this.rbtnFilterShow.Size = new System.Drawing.Size(97, 17);
            this.rbtnFilterShow.TabIndex = 7;
            this.rbtnFilterShow.TabStop = true;
            this.rbtnFilterShow.Text = "Show Matched";
            this.rbtnFilterShow.UseVisualStyleBackColor = true;
            // 
            // ckbMessageKeywords
            // 
            this.ckbMessageKeywords.AutoSize = true;
            this.ckbMessageKeywords.Location = new System.Drawing.Point(21, 212);
            this.ckbMessageKeywords.Name = "ckbMessageKeywords";
            this.ckbMessageKeywords.Size = new System.Drawing.Size(72, 17);
            this.ckbMessageKeywords.TabIndex = 6;
            this.ckbMessageKeywords.Text = "Keywords";
            this.ckbMessageKeywords.UseVisualStyleBackColor = true;
            // 
            // ckbMessageTime
            // 
            this.ckbMessageTime.AutoSize = true;
            this.ckbMessageTime.Location = new System.Drawing.Point(21, 183);
            this.ckbMessageTime.Name = "ckbMessageTime";
            this.ckbMessageTime.Size = new System.Drawing.Size(49, 17);
            this.ckbMessageTime.TabIndex = 6;
            this.ckbMessageTime.Text = "Time";
            this.ckbMessageTime.UseVisualStyleBackColor = true;
            // 
            // ckbMessageTypes
            // 
            this.ckbMessageTypes.AutoSize = true;
            this.ckbMessageTypes.Location = new System.Drawing.Point(21, 55);
            this.ckbMessageTypes.Name = "ckbMessageTypes";
            this.ckbMessageTypes.Size = new System.Drawing.Size(55, 17);
            this.ckbMessageTypes.TabIndex = 6;
            this.ckbMessageTypes.Text = "Types";
            this.ckbMessageTypes.UseVisualStyleBackColor = true;
            // 
            // dtpTime
            // 
            this.dtpTime.CustomFormat = "dd MMM, yyyy, HH:mm:ss";
            this.dtpTime.Enabled = false;
            this.dtpTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpTime.Location = new System.Drawing.Point(197, 182);
            this.dtpTime.Name = "dtpTime";
            this.dtpTime.Size = new System.Drawing.Size(161, 20);
            this.dtpTime.TabIndex = 5;
            // 
            // textKeywords
            // 
            this.textKeywords.Enabled = false;
            this.textKeywords.Location = new System.Drawing.Point(197, 210);
            this.textKeywords.Name = "textKeywords";
            this.textKeywords.Size = new System.Drawing.Size(317, 20);
            this.textKeywords.TabIndex = 4;
            // 
            // btnApplyFilter
            // 
            this.btnApplyFilter.Location = new System.Drawing.Point(21, 240);
            this.btnApplyFilter.Name = "btnApplyFilter";
            this.btnApplyFilter.Size = new System.Drawing.Size(75, 23);
            this.btnApplyFilter.TabIndex = 3;
            this.btnApplyFilter.Text = "Apply";
            this.btnApplyFilter.UseVisualStyleBackColor = true;
            // 
            // btnRemoveMessageType
            // 
            this.btnRemoveMessageType.Enabled = false;
            this.btnRemoveMessageType.Location = new System.Drawing.Point(237, 153);
            this.btnRemoveMessageType.Name = "btnRemoveMessageType";
            this.btnRemoveMessageType.Size = new System.Drawing.Size(75, 23);
            this.btnRemoveMessageType.TabIndex = 3;
            this.btnRemoveMessageType.Text = "Remove";
            this.btnRemoveMessageType.UseVisualStyleBackColor = true;
            // 
            // btnAddMessageType
            // 
            this.btnAddMessageType.Enabled = false;
            this.btnAddMessageType.Location = new System.Drawing.Point(237, 83);
            this.btnAddMessageType.Name = "btnAddMessageType";
            this.btnAddMessageType.Size = new System.Drawing.Size(75, 23);
            this.btnAddMessageType.TabIndex = 3;
            this.btnAddMessageType.Text = "Add";
            this.btnAddMessageType.UseVisualStyleBackColor = true;
            // 
            // cmbTimeType
            // 
            this.cmbTimeType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTimeType.Enabled = false;
            this.cmbTimeType.FormattingEnabled = true;
            this.cmbTimeType.Location = new System.Drawing.Point(97, 182);
            this.cmbTimeType.Name = "cmbTimeType";
            this.cmbTimeType.Size = new System.Drawing.Size(86, 21);
            this.cmbTimeType.TabIndex = 2;
            // 
            // cmbKeywordOperator
            // 
            this.cmbKeywordOperator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbKeywordOperator.Enabled = false;
            this.cmbKeywordOperator.FormattingEnabled = true;
            this.cmbKeywordOperator.Location = new System.Drawing.Point(97, 210);
            this.cmbKeywordOperator.Name = "cmbKeywordOperator";
            this.cmbKeywordOperator.Size = new System.Drawing.Size(86, 21);
            this.cmbKeywordOperator.TabIndex = 2;
            // 
            // cmbMessageTypes
            // 
            this.cmbMessageTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbMessageTypes.Enabled = false;
            this.cmbMessageTypes.FormattingEnabled = true;
            this.cmbMessageTypes.Location = new System.Drawing.Point(237, 55);
            this.cmbMessageTypes.Name = "cmbMessageTypes";
            this.cmbMessageTypes.Size = new System.Drawing.Size(121, 21);
            this.cmbMessageTypes.TabIndex = 2;
            // 
            // listMessageTypes
            // 
            this.listMessageTypes.Enabled = false;
            this.listMessageTypes.FormattingEnabled = true;
            this.listMessageTypes.Location = new System.Drawing.Point(97, 55);
            this.listMessageTypes.Name = "listMessageTypes";
            this.listMessageTypes.Size = new System.Drawing.Size(134, 121);
            this.listMessageTypes.TabIndex = 1;
            // 
            // RemoteDiagnosticControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer);
            this.Name = "RemoteDiagnosticControl";
            this.Size = new System.Drawing.Size(604, 500);
            this.splitContainer.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.tabControl.ResumeLayout(false);
            this.tabInfo.ResumeLayout(false);
            this.tabInfo.PerformLayout();
            this.tabConfig.ResumeLayout(false);
            this.tabConfig.PerformLayout();
            this.tabSettings.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        public System.Windows.Forms.TabPage tabConfig;
        public System.Windows.Forms.Button btnSaveDVRConfig;
        public System.Windows.Forms.Button btnSaveCameraConfig;
        public System.Windows.Forms.TextBox textCameraConfiguration;
        public System.Windows.Forms.TextBox textDVRConfiguration;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label labelDVRConfiguration;
        public System.Windows.Forms.TabPage tabVideo;
        public System.Windows.Forms.TabControl tabControl;
        public System.Windows.Forms.TabPage tabSettings;
        public System.Windows.Forms.TabPage tabInfo;
        public System.Windows.Forms.TextBox textDvrSystemId;
        private System.Windows.Forms.Label label3;
        public System.Windows.Forms.TextBox textDvrPassword;
        public System.Windows.Forms.TextBox textDvrUsername;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        public System.Windows.Forms.TextBox textDvrServerAddress;
        private System.Windows.Forms.Label label5;
        public System.Windows.Forms.TextBox textCameraId;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.CheckBox ckbIsPtz;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListBox listActionsSupport;
        private System.Windows.Forms.Label label2;
        public System.Windows.Forms.TextBox textLiveHwnd;
        private System.Windows.Forms.Label label4;
        public System.Windows.Forms.TextBox textStoredHwnd;
        private System.Windows.Forms.CheckBox ckbPtzEnabled;
        private System.Windows.Forms.CheckBox ckbHasPtzPrivilege;
        protected System.Windows.Forms.SplitContainer splitContainer;
        public System.Windows.Forms.TextBox textSessionToken;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ListBox listMessageTypes;
        private System.Windows.Forms.Button btnAddMessageType;
        private System.Windows.Forms.ComboBox cmbMessageTypes;
        private System.Windows.Forms.Button btnRemoveMessageType;
        private System.Windows.Forms.ComboBox cmbKeywordOperator;
        private System.Windows.Forms.TextBox textKeywords;
        private System.Windows.Forms.Button btnApplyFilter;
        private System.Windows.Forms.DateTimePicker dtpTime;
        private System.Windows.Forms.ComboBox cmbTimeType;
        private System.Windows.Forms.CheckBox ckbMessageTypes;
        private System.Windows.Forms.CheckBox ckbMessageTime;
        private System.Windows.Forms.CheckBox ckbMessageKeywords;
        private System.Windows.Forms.Label label9;
        public System.Windows.Forms.TextBox textSdkThreadId;
        private System.Windows.Forms.RadioButton rbtnFilterDelete;
        private System.Windows.Forms.RadioButton rbtnFilterShow;
        private System.Windows.Forms.Button btnPause;
    }
}

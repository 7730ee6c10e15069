namespace Zalmelin.Security.CCVMS.Core
{
    partial class VMSViewerBaseGeneric<T>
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
            _outerSplitPanel = new Zalmelin.Security.CCVMS.UserInterface.DockableSplitPanel();
            _cameraControlBar = new Zalmelin.Security.CCVMS.UserInterface.VMSCameraControlBar();
            _innerSplitPanel = new Zalmelin.Security.CCVMS.UserInterface.DockableSplitPanel();
            _advancedOptions = new Zalmelin.Security.CCVMS.UserInterface.VMSAdvancedOptions();
            _renderArea = new Zalmelin.Security.CCVMS.UserInterface.VMSRenderArea();
            this.SuspendLayout();
            // 
            // _outerSplitPanel
            // 
            _outerSplitPanel.Anchor = System.Windows.Forms.AnchorStyles.None;
            _outerSplitPanel.FixedPanel = _cameraControlBar;
            _outerSplitPanel.FixedPanelMinHeight = 0;
            _outerSplitPanel.FixedPanelMinWidth = 0;
            _outerSplitPanel.FixedPanelSize = 60;
            _outerSplitPanel.FixedPanelVisible = true;
            _outerSplitPanel.Location = new System.Drawing.Point(0, 0);
            _outerSplitPanel.Name = "_outerSplitPanel";
            _outerSplitPanel.Panel1BackColor = System.Drawing.Color.Empty;
            _outerSplitPanel.Panel2BackColor = System.Drawing.Color.Empty;
            _outerSplitPanel.PanelDock = Zalmelin.Security.CCVMS.UserInterface.PanelDockMode.Bottom;
            _outerSplitPanel.ResizingPanel = _innerSplitPanel;
            _outerSplitPanel.Size = new System.Drawing.Size(583, 386);
            _outerSplitPanel.TabIndex = 0;
            // 
            // _cameraControlBar
            // 
            _cameraControlBar.BackColor = System.Drawing.Color.White;
            _cameraControlBar.Dock = System.Windows.Forms.DockStyle.Fill;
            _cameraControlBar.FrameSteppingEnabled = false;
            _cameraControlBar.SlowPlayEnabled = false;
            _cameraControlBar.InErrorState = false;
            _cameraControlBar.Location = new System.Drawing.Point(0, 0);
            _cameraControlBar.Name = "_cameraControlBar";
            _cameraControlBar.Size = new System.Drawing.Size(583, 60);
            _cameraControlBar.TabIndex = 0;
            // 
            // _innerSplitPanel
            // 
            _innerSplitPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            _innerSplitPanel.FixedPanel = _advancedOptions;
            _innerSplitPanel.FixedPanelMinHeight = 0;
            _innerSplitPanel.FixedPanelMinWidth = 0;
            _innerSplitPanel.FixedPanelSize = 30;
            _innerSplitPanel.FixedPanelVisible = false;
            _innerSplitPanel.Location = new System.Drawing.Point(0, 0);
            _innerSplitPanel.Name = "_innerSplitPanel";
            _innerSplitPanel.Panel1BackColor = System.Drawing.Color.Empty;
            _innerSplitPanel.Panel2BackColor = System.Drawing.Color.Empty;
            _innerSplitPanel.PanelDock = Zalmelin.Security.CCVMS.UserInterface.PanelDockMode.Bottom;
            _innerSplitPanel.ResizingPanel = _renderArea;
            _innerSplitPanel.Size = new System.Drawing.Size(583, 326);
            _innerSplitPanel.TabIndex = 0;
            // 
            // _advancedOptions
            // 
            _advancedOptions.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            _advancedOptions.Dock = System.Windows.Forms.DockStyle.Fill;
            _advancedOptions.Location = new System.Drawing.Point(0, 0);
            _advancedOptions.Name = "_advancedOptions";
            _advancedOptions.Size = new System.Drawing.Size(583, 30);
            _advancedOptions.TabIndex = 0;
            // 
            // _renderArea
            // 
            _renderArea.BackColor = System.Drawing.Color.White;
            _renderArea.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            _renderArea.Dock = System.Windows.Forms.DockStyle.Fill;
            _renderArea.Location = new System.Drawing.Point(0, 0);
            _renderArea.Name = "_renderArea";
            _renderArea.PtzEnabled = false;
            _renderArea.Size = new System.Drawing.Size(583, 296);
            _renderArea.TabIndex = 0;
            // 
            // VMSViewerBaseGeneric
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(_outerSplitPanel);
            this.Name = "VMSViewerBase";
            this.Size = new System.Drawing.Size(583, 386);
            this.ResumeLayout(false);
        }

        #endregion
        private UserInterface.VMSCameraControlBar _cameraControlBar;
        private UserInterface.DockableSplitPanel _innerSplitPanel;
        private UserInterface.DockableSplitPanel _outerSplitPanel;
        private UserInterface.VMSRenderArea _renderArea;
        private UserInterface.VMSAdvancedOptions _advancedOptions;
    }
}

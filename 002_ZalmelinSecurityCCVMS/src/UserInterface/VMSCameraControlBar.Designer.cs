using Zalmelin.Security.CCVMS.Core;

namespace Zalmelin.Security.CCVMS.UserInterface
{
    partial class VMSCameraControlBar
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
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._trackbar = new VMSTrackbar();
            this._buttonTable = new System.Windows.Forms.TableLayoutPanel();
            this._leftButtons = new System.Windows.Forms.FlowLayoutPanel();
            this._playbackButtons = new System.Windows.Forms.FlowLayoutPanel();
            this._rightButtons = new System.Windows.Forms.FlowLayoutPanel();
            this._dateSelectionButton = new VMSToolbarItem(VmsToolbarId.GeneralPlayback, VmsToolbarItemId.DateSelection, VmsViewerAction.ShowDateSelectionLightbox, PlaceholderImage(), null, "Play From Time");
            this._ptzPresetsButton = new VMSToolbarItem(VmsToolbarId.PTZ, VmsToolbarItemId.PTZPresets, VmsViewerAction.ShowPresetsLightbox, PlaceholderImage(), null, "PTZ Presets");
            this._stepBackwardsButton = new VMSToolbarTapItem(VmsToolbarId.GeneralPlayback, VmsToolbarItemId.StepControls, VmsViewerAction.StepBackwards, PlaceholderImage(), VmsViewerAction.PausePlay, null, "Step Backward");
            this._fastRewindButton = new VMSToolbarItem(VmsToolbarId.GeneralPlayback, VmsToolbarItemId.FastRewind, VmsViewerAction.PlayFastBackward, PlaceholderImage(), null, "Fast Rewind");
            this._playBackwardsButton = new VMSToolbarItem(VmsToolbarId.GeneralPlayback, VmsToolbarItemId.PlayBackwards, VmsViewerAction.PlayBackwards, PlaceholderImage(), null, "Play Backwards");
            this._slowRewindButton = new VMSToolbarItem(VmsToolbarId.GeneralPlayback, VmsToolbarItemId.SlowRewind, VmsViewerAction.PlaySlowBackward, PlaceholderImage(), null, "Slow Rewind");
            this._pauseButton = new VMSToolbarItem(VmsToolbarId.GeneralPlayback, VmsToolbarItemId.Pause, VmsViewerAction.PausePlay, PlaceholderImage(), null, "Pause");
            this._slowPlayButton = new VMSToolbarItem(VmsToolbarId.GeneralPlayback, VmsToolbarItemId.SlowPlay, VmsViewerAction.PlaySlowForward, PlaceholderImage(), null, "Slow Play");
            this._playButton = new VMSToolbarItem(VmsToolbarId.GeneralPlayback, VmsToolbarItemId.Play, VmsViewerAction.PlayForwards, PlaceholderImage(), null, "Play");
            this._fastForwardButton = new VMSToolbarItem(VmsToolbarId.GeneralPlayback, VmsToolbarItemId.FastForward, VmsViewerAction.PlayFastForward, PlaceholderImage(), null, "Fast Forward");
            this._stepForwardsButton = new VMSToolbarTapItem(VmsToolbarId.GeneralPlayback, VmsToolbarItemId.StepControls, VmsViewerAction.StepForwards, PlaceholderImage(), VmsViewerAction.PausePlay, null, "Step Forward");
            this._unpinButton = new VMSToolbarToggleItem(VmsToolbarId.GeneralPlayback, VmsToolbarItemId.Unpin, VmsViewerAction.UnpinAdvancedOptions, PlaceholderImage(), VmsViewerAction.PinAdvancedOptions, PlaceholderImage(), null, "Unpin Advanced Options", "Pin Advanced Options");
            this._settingsButton = new ImageButton(PlaceholderImage());
            this._expanderButton = new ExpanderButton();
            this._buttonTable.SuspendLayout();
            this.SuspendLayout();
            // 
            // _trackbar
            // 
            this._trackbar.Dock = System.Windows.Forms.DockStyle.Top;
            this._trackbar.Location = new System.Drawing.Point(0, 0);
            this._trackbar.Name = "_trackbar";
            this._trackbar.Size = new System.Drawing.Size(583, 28);
            this._trackbar.TabIndex = 0;
            this._trackbar.DragCompleted += new System.EventHandler<VMSTrackbar.DragCompletedEventArgs>(this.Trackbar_DragCompleted);
            this._trackbar.ChangedState += new System.EventHandler<VMSTrackbar.ChangedStateEventArgs>(this.Trackbar_ChangedState);
            // 
            // _buttonTable
            // 
            this._buttonTable.ColumnCount = 3;
            this._buttonTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this._buttonTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this._buttonTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this._buttonTable.RowCount = 1;
            this._buttonTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this._buttonTable.Controls.Add(this._leftButtons, 0, 0);
            this._buttonTable.Controls.Add(this._playbackButtons, 1, 0);
            this._buttonTable.Controls.Add(this._rightButtons, 2, 0);
            this._buttonTable.Dock = System.Windows.Forms.DockStyle.Fill;
            this._buttonTable.Location = new System.Drawing.Point(0, 28);
            this._buttonTable.Margin = new System.Windows.Forms.Padding(0);
            this._buttonTable.Name = "_buttonTable";
            this._buttonTable.Size = new System.Drawing.Size(583, 32);
            this._buttonTable.TabIndex = 1;
            // 
            // _leftButtons
            // 
            this._leftButtons.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this._leftButtons.AutoSize = true;
            this._leftButtons.Controls.Add(this._dateSelectionButton);
            this._leftButtons.Controls.Add(this._ptzPresetsButton);
            this._leftButtons.Name = "_leftButtons";
            this._leftButtons.WrapContents = false;
            // 
            // _playbackButtons
            // 
            this._playbackButtons.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._playbackButtons.AutoSize = true;
            this._playbackButtons.Controls.Add(this._stepBackwardsButton);
            this._playbackButtons.Controls.Add(this._fastRewindButton);
            this._playbackButtons.Controls.Add(this._playBackwardsButton);
            this._playbackButtons.Controls.Add(this._slowRewindButton);
            this._playbackButtons.Controls.Add(this._pauseButton);
            this._playbackButtons.Controls.Add(this._slowPlayButton);
            this._playbackButtons.Controls.Add(this._playButton);
            this._playbackButtons.Controls.Add(this._fastForwardButton);
            this._playbackButtons.Controls.Add(this._stepForwardsButton);
            this._playbackButtons.Name = "_playbackButtons";
            this._playbackButtons.WrapContents = false;
            // 
            // _rightButtons
            // 
            this._rightButtons.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this._rightButtons.AutoSize = true;
            this._rightButtons.Controls.Add(this._unpinButton);
            this._rightButtons.Controls.Add(this._settingsButton);
            this._rightButtons.Controls.Add(this._expanderButton);
            this._rightButtons.Name = "_rightButtons";
            this._rightButtons.WrapContents = false;
            // 
            // _settingsButton
            // 
            this._settingsButton.Name = "_settingsButton";
            this._settingsButton.MouseClick += new System.Windows.Forms.MouseEventHandler(this.SettingsButton_MouseClick);
            // 
            // _expanderButton
            // 
            this._expanderButton.Name = "_expanderButton";
            // 
            // VMSCameraControlBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._buttonTable);
            this.Controls.Add(this._trackbar);
            this.Name = "VMSCameraControlBar";
            this.Size = new System.Drawing.Size(583, 60);
            this._buttonTable.ResumeLayout(false);
            this._buttonTable.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private VMSTrackbar _trackbar;
        private System.Windows.Forms.TableLayoutPanel _buttonTable;
        private System.Windows.Forms.FlowLayoutPanel _leftButtons;
        private System.Windows.Forms.FlowLayoutPanel _playbackButtons;
        private System.Windows.Forms.FlowLayoutPanel _rightButtons;
        private VMSToolbarItem _dateSelectionButton;
        private VMSToolbarItem _ptzPresetsButton;
        private VMSToolbarTapItem _stepBackwardsButton;
        private VMSToolbarItem _fastRewindButton;
        private VMSToolbarItem _playBackwardsButton;
        private VMSToolbarItem _slowRewindButton;
        private VMSToolbarItem _pauseButton;
        private VMSToolbarItem _slowPlayButton;
        private VMSToolbarItem _playButton;
        private VMSToolbarItem _fastForwardButton;
        private VMSToolbarTapItem _stepForwardsButton;
        private VMSToolbarToggleItem _unpinButton;
        private ImageButton _settingsButton;
        private ExpanderButton _expanderButton;
    }
}

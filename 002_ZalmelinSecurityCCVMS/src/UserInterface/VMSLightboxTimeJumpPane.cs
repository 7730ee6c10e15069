/*
 * Lightbox pane that asks for a date and time and, when its Play command button is pressed,
 * switches the viewer to live video or to stored playback from that moment, then closes. The
 * constructor fills the date-time control with the current play time and wires the command button
 * to the jump handler. Showing and hiding hot keys is passed to the child control as well as to
 * the base pane.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Zalmelin.Security.CCVMS.Core;

namespace Zalmelin.Security.CCVMS.UserInterface
{
    internal class VMSLightboxTimeJumpPane : LightboxPaneBase
    {
        private IContainer components = null;

        private VMSDateTimeControl dtControl;

        public override string TitleText { get { return "Play From Time"; } }
        public override bool ShowCommandButton { get { return true; } }
        public override string CommandButtonText { get { return "Play"; } }
        public override Size RequestedSize { get { return new Size(354, 210); } }
        public override Control DefaultFocusedControl { get { return dtControl; } }

        public VMSLightboxTimeJumpPane(DateTime currPlayTimeUTC)
        {
            InitializeComponent();
            OnLightboxCommandButtonClicked += OnJumpToTime;
            dtControl.SetTime(currPlayTimeUTC);
        }
        #region Event Handlers
        /// <summary>
        /// If the entered text cannot be read, the lightbox stays open. A time at or after the
        /// present, compared in UTC, plays live; an earlier time starts stored playback at that UTC
        /// time.
        /// </summary>
        private void OnJumpToTime(object sender, EventArgs e)
        {
            DateTime dateTimeOut;
            if (!dtControl.GetSelectedDate(out dateTimeOut))
            {
                return;    // parse failed ~ ignore
            }
            DateTime utc = dateTimeOut.ToUniversalTime();
            if (utc >= DateTime.UtcNow)
            {
                PerformAction(VmsViewerAction.PlayLive);
            }
            else
            {
                PerformAction(VmsViewerAction.PlayStored, utc);
            }
            CloseLightbox();
        }
        #endregion

        /// <summary>
        /// The child control's hot keys are shown first, then the pane's own through the base
        /// class; HideHotKeys keeps the same order.
        /// </summary>
        protected override void ShowHotKeys()
        {
            dtControl.ShowHotKeys();
            base.ShowHotKeys();
        }
        protected override void HideHotKeys()
        {
            dtControl.HideHotKeys();
            base.HideHotKeys();
        }

        #region Boilerplate

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.dtControl = new VMSDateTimeControl();
            this.SuspendLayout();
            // 
            // dtControl
            // 
            this.dtControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dtControl.Location = new System.Drawing.Point(0, 0);
            this.dtControl.Name = "dtControl";
            this.dtControl.Size = new System.Drawing.Size(354, 210);
            this.dtControl.TabIndex = 0;
            // 
            // VMSLightboxTimeJumpPane
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.dtControl);
            this.Name = "VMSLightboxTimeJumpPane";
            this.Size = new System.Drawing.Size(354, 210);
            this.ResumeLayout(false);

        }
        #endregion
    }
}

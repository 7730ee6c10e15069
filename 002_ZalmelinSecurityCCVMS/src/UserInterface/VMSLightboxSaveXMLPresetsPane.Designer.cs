namespace Zalmelin.Security.CCVMS.UserInterface
{
    partial class VMSLightboxSaveXMLPresetsPane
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
            this.setPresetsControl = new VMSSetPresetsControl();
            this.SuspendLayout();
            // 
            // setPresetsControl
            // 
            this.setPresetsControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.setPresetsControl.Items = new string[0];
            this.setPresetsControl.Location = new System.Drawing.Point(0, 0);
            this.setPresetsControl.Name = "vmsSetPresetsControl1";
            this.setPresetsControl.Size = new System.Drawing.Size(345, 207);
            this.setPresetsControl.TabIndex = 0;
            // 
            // VMSLightboxSaveXMLPresetsPane
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.setPresetsControl);
            this.Name = "VMSLightboxSaveXMLPresetsPane";
            this.Size = new System.Drawing.Size(345, 207);
            this.ResumeLayout(false);

        }

        #endregion

        private VMSSetPresetsControl setPresetsControl;
    }
}

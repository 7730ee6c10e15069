namespace Zalmelin.Security.CCVMS.UserInterface
{
    partial class VMSLightboxPresetsPane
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
            this.listPresets = new System.Windows.Forms.ListBox();
            this.errorMsg = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // listPresets
            // 
            this.listPresets.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listPresets.FormattingEnabled = true;
            this.listPresets.Items.AddRange(new object[] {
            "Door",
            "Fire Escape"});
            this.listPresets.Location = new System.Drawing.Point(0, 0);
            this.listPresets.Name = "listPresets";
            this.listPresets.Size = new System.Drawing.Size(182, 148);
            this.listPresets.TabIndex = 0;
            // 
            // errorMsg
            // 
            this.errorMsg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.errorMsg.Visible = false;
            this.Font = new System.Drawing.Font("Segoe UI", 8F, System.Drawing.FontStyle.Regular);
            this.errorMsg.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.errorMsg.Text = "";
            // 
            // VMSLightboxPresetsPane
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listPresets);
            this.Controls.Add(this.errorMsg);
            this.Name = "VMSLightboxPresetsPane";
            this.Size = new System.Drawing.Size(250, 150);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListBox listPresets;
        private System.Windows.Forms.Label errorMsg;
    }
}

namespace Zalmelin.Security.CCVMS.UserInterface
{
    partial class VMSLightboxCustomSettingPane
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
            this.listModels = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // listModels
            // 
            this.listModels.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listModels.FormattingEnabled = true;
            this.listModels.Items.AddRange(new object[] {
            "Door",
            "Fire Escape"});
            this.listModels.Location = new System.Drawing.Point(0, 0);
            this.listModels.Name = "listModels";
            this.listModels.Size = new System.Drawing.Size(182, 148);
            this.listModels.TabIndex = 0;
            // 
            // VMSLightboxModelSelectPane
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listModels);
            this.Name = "VMSLightboxModelSelectPane";
            this.Size = new System.Drawing.Size(250, 150);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListBox listModels;
    }
}

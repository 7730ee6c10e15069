/*
 * Shows a list of text options in a lightbox and saves the picked one as a named setting through
 * the PerformAction callback, which the container sets when it loads the pane. The constructor
 * replaces the designer's list items with the given options. It wires the command button and a
 * double-click to the same save-then-close path.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Zalmelin.Security.CCVMS.Core;

namespace Zalmelin.Security.CCVMS.UserInterface
{
    /// <summary>
    /// Lightbox pane for saving a custom text config setting
    /// </summary>
    internal partial class VMSLightboxCustomSettingPane : LightboxPaneBase
    {
        public VMSLightboxCustomSettingPane(string title, string[] options, string settingName, 
            bool isPerCamerasetting)
        {
            InitializeComponent();

            // Clearing first drops the two designer entries, so only the supplied options are
            // shown.
            listModels.Items.Clear();

            _title = title;
            _settingName = settingName;
            _isPerCamerasetting = isPerCamerasetting;
            listModels.Items.AddRange(options);

            OnLightboxCommandButtonClicked += OnModelSelected;
            listModels.DoubleClick += OnListModels_DoubleClick;
        }

        public override string TitleText
        {
            get { return _title; }
        }

        public override Size RequestedSize
        {
            get { return new Size(250, 150); }
        }

        public override Control DefaultFocusedControl
        {
            get { return listModels; }
        }

        public override string CommandButtonText
        {
            get { return "Select"; }
        }

        public override bool ShowCommandButton
        {
            get
            {
                return true;
            }
        }

        private void OnListModels_DoubleClick(object sender, EventArgs e)
        {
            SaveModel();
            CloseLightbox();
        }

        private void OnModelSelected(object sender, EventArgs e)
        {
            SaveModel();
            CloseLightbox();
        }

        /// <summary>
        /// With nothing selected, no action is sent, but both callers still close the lightbox
        /// afterwards.
        /// </summary>
        private void SaveModel()
        {
            if (listModels.SelectedItem == null)
                return;

            // The selected item is sent as text, together with the setting name and whether it
            // applies per camera.
            PerformAction(VmsViewerAction.SaveCustomSetting, _settingName, listModels.SelectedItem.ToString(),
                _isPerCamerasetting);
        }

        string _title;
        string _settingName;
        bool _isPerCamerasetting;
    }
}

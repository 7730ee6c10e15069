using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;

using Zalmelin.Security.CCVMS.Core;

namespace Zalmelin.Security.CCVMS.UserInterface
{
    /// <summary>
    /// Scope of this lightbox is to select a preset for the current PTZ enabled camera.
    /// </summary>
    internal partial class VMSLightboxPresetsPane : LightboxPaneBase
    {
        /// <summary>
        /// Comparer class for preset names that displays presets in a "natural" order, i.e.
        /// [2, 5, 10] instead of [10, 2, 5].
        /// </summary>
        private class PresetComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                // StrCmpLogicalW compares runs of digits as numbers, so "Preset 2" sorts before
                // "Preset 10".
                return NativeMethods.StrCmpLogicalW(x, y);
            }
        }

        /// <summary>
        /// Determines whether we pass the preset name or value over to the VMS,
        /// used in the context of the set preset lightbox pane
        /// </summary>
        public VMSPresetTransmitType PresetTransmitType = VMSPresetTransmitType.Name;

        public VMSLightboxPresetsPane()
        {
            InitializeComponent();

            // Clear the list as the Visual Designer adds dummy listings though the test run will work.
            listPresets.Items.Clear();
            OnLightboxCommandButtonClicked += OnPresetSelected;
            listPresets.DoubleClick += OnListPresets_DoubleClick;
        }

        public override string TitleText
        {
            get { return "PTZ Presets"; }
        }

        public override Size RequestedSize
        {
            get { return new Size(250, 150); }
        }

        public override Control DefaultFocusedControl
        {
            get { return listPresets; }
        }

        public override string CommandButtonText
        {
            get { return "Go to"; }
        }

        public override bool ShowCommandButton
        {
            // The container reads this once in LoadPane, so PTZEnabled must be set before the pane
            // is loaded.
            get { return _showCommandButton; }
        }

        private bool _showCommandButton = true;

        /// <summary>
        /// Used to indicate if the camera selected is PTZ enabled.
        /// <remarks>
        /// Sets the _showCommandButton to false if the camera is not PTZ enabled
        /// </remarks>
        /// </summary>
        public bool PTZEnabled
        {
            get { return _ptzEnabled; }
            set
            {
                _ptzEnabled = value;
                // This reads the list count at the moment of assignment, so PTZPresets must be set
                // first. An empty list shows the message even for a PTZ camera.
                if (_ptzEnabled && listPresets.Items.Count > 0)
                { 
                    listPresets.Visible = true;
                    errorMsg.Visible = false;
                    _showCommandButton = true;
                }
                else
                {
                    errorMsg.Text = "There are currently no presets available for this camera.";
                    listPresets.Visible = false;
                    errorMsg.Visible = true;
                    _showCommandButton = false;
                }
            }
        }

        bool _ptzEnabled;

        /// <summary>
        /// A dictionary where key is the preset's name.
        /// </summary>
        Dictionary<string, string> _ptzPresets;

        /// <summary>
        /// Defines the presets available for the selected preset enabled camera.
        /// Sets the list of pan-tilt-zoom presets for the selected camera, in natural order by name.
        /// </summary>
        public Dictionary<string, string> PTZPresets
        {
            get { return _ptzPresets; }
            set
            {
                // A null dictionary throws here. Only the names are listed. For example, keys "10"
                // and "2" show as 2, 10.
                var arr = value.Keys
                               .OrderBy(p => p, new PresetComparer())
                               .ToArray();

                listPresets.Items.Clear();
                if (arr.Length > 0)
                {
                    listPresets.Items.AddRange(arr);

                    // The first preset is preselected so the command button works without a click.
                    listPresets.SelectedIndex = 0;
                }

                // The caller's dictionary is kept by reference, and later changes to it are seen
                // by GotoPreset.
                _ptzPresets = value;
            }
        }

        /// <summary>
        /// Handles a preset being double-clicked in the list.
        /// </summary>
        private void OnListPresets_DoubleClick(object sender, EventArgs e)
        {
            GotoPreset();

            CloseLightbox();
        }

        private void OnPresetSelected(object sender, EventArgs e)
        {
            GotoPreset();

            CloseLightbox();
        }

        private void GotoPreset()
        {
            int index = listPresets.SelectedIndex;

            // An index of -1 means nothing is selected, so no action is sent.
            if (index == -1)
                return;

            GotoPreset((string)listPresets.Items[index]);
        }

        public void GotoPreset(string presetName)
        {

            // In Value mode the name is replaced by its stored data. The name must be a key in
            // PTZPresets or the lookup throws KeyNotFoundException.
            if (PresetTransmitType == VMSPresetTransmitType.Value)
                presetName = _ptzPresets[presetName];

            PerformAction(VmsViewerAction.GotoPreset, presetName);
        }
    }
}

/*
 * Shows a list of named presets that the user can create, rename, delete and set to the current
 * position, and reports each change to the host through events. _presetNames is kept alongside the
 * ListView's item texts so that Items can be read and duplicate names checked. Label editing
 * drives the flow: cmdNew_Click adds a placeholder and sets CreatingNew before starting the edit,
 * BeforeLabelEdit marks any other edit as EditingExisting, and AfterLabelEdit settles the edit by
 * mode, raises the matching event and resets the mode to None. The host can show outcomes through
 * FlashSuccessMessage and FlashErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Zalmelin.Security.CCVMS.Properties;

namespace Zalmelin.Security.CCVMS.UserInterface
{
    internal class VMSSetPresetsControl : UserControl
    {
        /// <summary>
        /// How long, in milliseconds, each flashed success or error message stays before fading
        /// out.
        /// </summary>
        private const int MESSAGE_FLASH_MILLI = 3000;

        /// <summary>
        /// Which kind of label edit is in progress; it is None between edits, and cmdNew_Click uses
        /// it to refuse a second new preset while one is being edited.
        /// </summary>
        private PresetEditMode _editMode;
        /// <summary>
        /// Name the item had when its edit began; for a new preset this is the generated
        /// placeholder, so it can be removed or replaced once the real label is known.
        /// </summary>
        private string _editedItemsInitialName;
        /// <summary>
        /// Preset names in display order, used for Items and for the duplicate-name check in
        /// AfterLabelEdit.
        /// </summary>
        private List<string> _presetNames = new List<string>();

        public event EventHandler<PresetAddedEventArgs> OnPresetAdded;
        public event EventHandler<PresetRemovedEventArgs> OnPresetRemoved;
        public event EventHandler<PresetReplacedEventArgs> OnPresetReplaced;
        public event EventHandler<PresetSetPositionEventArgs> OnPresetSetPosition;

        public string[] Items
        {
            get
            {
                // Returns an array built from the list, so callers cannot change the control's
                // state through it.
                return _presetNames.ToArray();
            }
            set
            {
                // Both collections are cleared and refilled together so they stay index-aligned.
                _presetNames.Clear();
                listPresets.Items.Clear();
                foreach (var v in value)
                {
                    _presetNames.Add(v);
                    listPresets.Items.Add(v);
                }
            }
        }

        public VMSSetPresetsControl()
        {
            InitializeComponent();

            lblMessage.Text = "";      
            cmdNew.Cursor = Cursors.Hand;
            cmdDelete.Cursor = Cursors.Hand;
            cmdSetPosition.Cursor = Cursors.Hand;
            // Label editing is the only way names are entered, and single selection lets
            // cmdSetPosition_Click use just the first selected item.
            listPresets.LabelEdit = true;
            listPresets.MultiSelect = false;
            listPresets.HideSelection = true;
            listPresets.View = System.Windows.Forms.View.List;
            listPresets.ItemActivate += new System.EventHandler(listPresets_ItemActivate);
            listPresets.BeforeLabelEdit += new System.Windows.Forms.LabelEditEventHandler(listPresets_BeforeLabelEdit);
            listPresets.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(listPresets_AfterLabelEdit);
        }

        /// <summary>
        /// Forwards focus to the list so the keyboard acts on presets at once.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            listPresets.Focus();
        }

        void listPresets_BeforeLabelEdit(object sender, LabelEditEventArgs e)
        {
            // When cmdNew_Click has already set CreatingNew, the placeholder name it recorded is
            // kept rather than overwritten here.
            if (_editMode == PresetEditMode.None)
            {
                _editMode = PresetEditMode.EditingExisting;
                _editedItemsInitialName = listPresets.Items[e.Item].Text;
            }
        }

        private void FlashMessage(string message, Color c, int milliTimeout)
        {
            lblMessage.ShowWithAnimatedFadeOut(c, message, milliTimeout);
        }

        public void FlashSuccessMessage(string message)
        {
            FlashMessage(message, Color.LimeGreen, MESSAGE_FLASH_MILLI);
        }

        public void FlashErrorMessage(string message)
        {
            FlashMessage(message, Color.Red, MESSAGE_FLASH_MILLI);
        }

        void listPresets_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            // A label equal to any current name is refused; for a new preset the placeholder stays
            // in both lists, so OnPresetAdded still reports it under that placeholder name.
            if (e.Label != null && _presetNames.Contains(e.Label))
            {
                FlashErrorMessage($"Specified Preset '{e.Label}' already exists");
                e.CancelEdit = true;

                if (_editMode == PresetEditMode.CreatingNew && OnPresetAdded != null)
                {
                    OnPresetAdded(this, new PresetAddedEventArgs(_editedItemsInitialName));
                }

                _editMode = PresetEditMode.None;
            }
            else if (String.IsNullOrWhiteSpace(e.Label))
            {
                // No label. That means we cancelled.
                // OR the user directly deleted the text of an extant label. 

                // ordinary cancel: EDIT MODE
                if (_editMode == PresetEditMode.EditingExisting)
                {
                    e.CancelEdit = true;
                    _editMode = PresetEditMode.None;
                }

                // cancelled new entry: REMOVE FROM LIST!
                else
                {
                    // A new entry's placeholder was already added to both lists in cmdNew_Click,
                    // so an empty label removes it from both instead of leaving an unnamed item.
                    // The edit is cancelled, so the list writes no label to the removed index.
                    _presetNames.Remove(_editedItemsInitialName);
                    listPresets.Items.RemoveAt(e.Item);
                    e.CancelEdit = true;
                    _editMode = PresetEditMode.None;
                }
            }
            else if (_editMode == PresetEditMode.CreatingNew)
            {
                // Removing and then adding puts the new name at the end of _presetNames; the
                // ListView item keeps the typed label because the edit is not cancelled.
                _presetNames.Remove(_editedItemsInitialName);
                _presetNames.Add(e.Label);

                if (OnPresetAdded != null)
                {
                    OnPresetAdded(this, new PresetAddedEventArgs(e.Label));
                }
            }
            else if (_editMode == PresetEditMode.EditingExisting)
            {
                // The new name takes the old one's place, so the order stays as displayed.
                _presetNames[_presetNames.IndexOf(_editedItemsInitialName)] = e.Label;

                if (OnPresetReplaced != null)
                {
                    OnPresetReplaced(this, new PresetReplacedEventArgs(_editedItemsInitialName, e.Label));
                }
            }
            else
            {
                // Reached only if an edit ends with the mode still None and a non-empty, unused
                // label.
                throw new NotImplementedException("unsupported edit mode: " + _editMode);
            }

            // Every branch that does not throw leaves the control ready for the next edit.
            _editMode = PresetEditMode.None;
        }

        /// <summary>
        /// Activating an item starts renaming it, which goes through BeforeLabelEdit as an existing
        /// edit.
        /// </summary>
        void listPresets_ItemActivate(object sender, EventArgs e)
        {
            listPresets.FocusedItem.BeginEdit();
        }

        void cmdDelete_Click(object sender, EventArgs e)
        {
            var item = listPresets.FocusedItem;
            
            if (item != null)
            {
                // item.Text is still read after removal, both to drop the name from _presetNames
                // and to report it.
                item.Remove();
                _presetNames.Remove(item.Text);

                if (OnPresetRemoved != null)
                {
                    OnPresetRemoved(this, new PresetRemovedEventArgs(item.Text));
                }
            }
        }

        void cmdNew_Click(object sender, EventArgs e)
        {
            if (_editMode != PresetEditMode.None)
            {
                return;
            }

            // Picks the lowest free "New Preset N" starting from 1; with "New Preset 1" and "New
            // Preset 3" present, 1 is taken and 2 is free, so the result is "New Preset 2".
            var idx = 0;
            var suggestedName = "";
            var exists = false;

            do
            {
                idx++;
                suggestedName = string.Format("New Preset {0}", idx);

                // With an empty list, exists stays false and the first name is used without
                // searching.
                if (listPresets.Items.Count > 0)
                {
                    // Exact-text search from the first item, not a prefix match, so "New Preset 1"
                    // does not match "New Preset 10".
                    exists = listPresets.FindItemWithText(suggestedName, true, 0, false) != null;
                }
            }
            while (exists);

            var item = listPresets.Items.Add(suggestedName);
            _presetNames.Add(suggestedName);
            _editedItemsInitialName = suggestedName;
            // The mode is set before BeginEdit so BeforeLabelEdit sees CreatingNew and does not
            // treat the placeholder as an existing preset.
            _editMode = PresetEditMode.CreatingNew;
            item.BeginEdit();
        }

        void cmdSetPosition_Click(object sender, EventArgs e)
        {
            // Uses the first selected item; nothing is raised when nothing is selected or no
            // handler is attached.
            var selection = listPresets.SelectedItems;
            if (selection != null && selection.Count > 0 && OnPresetSetPosition != null)
            {
                OnPresetSetPosition(this, new PresetSetPositionEventArgs(selection[0].Text));
            }
        }

        #region Designer generated

        /// <summary>
        /// Shared between cmdNew_Click, BeforeLabelEdit and AfterLabelEdit to tell a new preset's
        /// edit from a rename.
        /// </summary>
        private enum PresetEditMode
        {
            None,
            CreatingNew,
            EditingExisting,
        }

        public class PresetAddedEventArgs : EventArgs
        {
            public string Name { get; private set; }

            public PresetAddedEventArgs(string name)
            {
                Name = name;
            }
        }

        public class PresetRemovedEventArgs : EventArgs
        {
            public string Name { get; private set; }

            public PresetRemovedEventArgs(string name)
            {
                Name = name;
            }
        }

        /// <summary>
        /// Carries both names so the host can find the preset under its old name and rename it.
        /// </summary>
        public class PresetReplacedEventArgs : EventArgs
        {
            public string OldName { get; private set; }
            public string NewName { get; private set; }

            public PresetReplacedEventArgs(string oldName, string newName)
            {
                OldName = oldName;
                NewName = newName;
            }
        }

        public class PresetSetPositionEventArgs : EventArgs
        {
            public string Name { get; private set; }

            public PresetSetPositionEventArgs(string name)
            {
                Name = name;
            }
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView listPresets;
        private System.Windows.Forms.PictureBox cmdNew;
        private System.Windows.Forms.PictureBox cmdDelete;
        private System.Windows.Forms.PictureBox cmdSetPosition;
        private System.Windows.Forms.ToolTip newTooltip;
        private VMSFadeLabel lblMessage;

        protected override void Dispose(bool disposing)
        {
            // The components container holds the tooltip, so disposing it releases that as well.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the list, anchored on all sides, with three 30 by 30 picture buttons on the
        /// right at heights 4, 40 and 76 and a hidden message label along the bottom; the
        /// constructor clears that label's text before any message is shown.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.listPresets = new System.Windows.Forms.ListView();
            this.cmdDelete = new System.Windows.Forms.PictureBox();
            this.cmdNew = new System.Windows.Forms.PictureBox();
            this.cmdSetPosition = new System.Windows.Forms.PictureBox();
            this.newTooltip = new System.Windows.Forms.ToolTip(this.components);
            this.lblMessage = new VMSFadeLabel();
            ((System.ComponentModel.ISupportInitialize)(this.cmdDelete)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdNew)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdSetPosition)).BeginInit();
            this.SuspendLayout();
            // 
            // listPresets
            // 
            this.listPresets.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listPresets.Location = new System.Drawing.Point(3, 3);
            this.listPresets.Name = "listPresets";
            this.listPresets.Size = new System.Drawing.Size(275, 168);
            this.listPresets.TabIndex = 2;
            this.listPresets.UseCompatibleStateImageBehavior = false;
            // 
            // cmdDelete
            // 
            this.cmdDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdDelete.Image = global::Zalmelin.Security.CCVMS.Properties.Resources.DeleteIcon;
            this.cmdDelete.Location = new System.Drawing.Point(284, 40);
            this.cmdDelete.Name = "cmdDelete";
            this.cmdDelete.Size = new System.Drawing.Size(30, 30);
            this.cmdDelete.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.cmdDelete.TabIndex = 4;
            this.cmdDelete.TabStop = false;
            this.newTooltip.SetToolTip(this.cmdDelete, "Delete Preset");
            this.cmdDelete.Click += new System.EventHandler(this.cmdDelete_Click);
            // 
            // cmdNew
            // 
            this.cmdNew.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdNew.Image = global::Zalmelin.Security.CCVMS.Properties.Resources.NewIcon;
            this.cmdNew.Location = new System.Drawing.Point(284, 4);
            this.cmdNew.Name = "cmdNew";
            this.cmdNew.Size = new System.Drawing.Size(30, 30);
            this.cmdNew.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.cmdNew.TabIndex = 3;
            this.cmdNew.TabStop = false;
            this.newTooltip.SetToolTip(this.cmdNew, "New Preset");
            this.cmdNew.Click += new System.EventHandler(this.cmdNew_Click);
            // 
            // cmdSetPosition
            // 
            this.cmdSetPosition.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdSetPosition.Image = global::Zalmelin.Security.CCVMS.Properties.Resources.SetLocationIcon;
            this.cmdSetPosition.Location = new System.Drawing.Point(284, 76);
            this.cmdSetPosition.Name = "cmdSetPosition";
            this.cmdSetPosition.Size = new System.Drawing.Size(30, 30);
            this.cmdSetPosition.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.cmdSetPosition.TabIndex = 5;
            this.cmdSetPosition.TabStop = false;
            this.newTooltip.SetToolTip(this.cmdSetPosition, "Set Preset to Current Position");
            this.cmdSetPosition.Click += new System.EventHandler(this.cmdSetPosition_Click);
            // 
            // lblMessage
            // 
            this.lblMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblMessage.Font = new System.Drawing.Font("MS Reference Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMessage.Location = new System.Drawing.Point(2, 174);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(316, 29);
            this.lblMessage.TabIndex = 6;
            this.lblMessage.Text = "The object is already locked by System Operator on host1.example for editing.";
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblMessage.Visible = false;
            // 
            // VMSSetPresetsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.cmdSetPosition);
            this.Controls.Add(this.cmdDelete);
            this.Controls.Add(this.cmdNew);
            this.Controls.Add(this.listPresets);
            this.Name = "VMSSetPresetsControl";
            this.Size = new System.Drawing.Size(319, 204);
            ((System.ComponentModel.ISupportInitialize)(this.cmdDelete)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdNew)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdSetPosition)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}

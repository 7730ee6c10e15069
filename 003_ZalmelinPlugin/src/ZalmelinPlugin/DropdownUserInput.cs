/*
 * A modal pick-list dialog. It shows a dictionary's values in a read-only drop-down, and after
 * Accept sets an OK result it returns the chosen entry's key.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zalmelin.Security.CCVMS.Core;

namespace ZalmelinPlugin
{
    public partial class DropdownUserInput : Form
    {
        public DropdownUserInput(String title, Dictionary<string, string> options)
        {
            InitializeComponent();

            this.Text = title;
            // Binding a dictionary yields KeyValuePair items, which is why getKey casts
            // SelectedItem back to that type.
            comboBox1.DataSource = new BindingSource(options, null);
            comboBox1.DisplayMember = "Value";
            comboBox1.ValueMember = "Key";
            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;

            StartPosition = FormStartPosition.CenterParent; //Centre me!
        }

        private void AcceptClicked(object sender, EventArgs e)
        {
            // Setting DialogResult on a modal form closes it, so ShowDialog returns OK.
            DialogResult = DialogResult.OK;
        }

        public String getKey()
        {
            return ((KeyValuePair<string, string>)comboBox1.SelectedItem).Key;
        }

        private void CancelClicked(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }
    }
}

using System;
using System.Windows.Forms;

using Zalmelin.Security.CCVMS.Core;

namespace Zalmelin.Security.CCVMS.UserInterface
{
    /// <summary>
    /// Hosts lightbox panels and calls methods on the back-end as needed.
    /// </summary>
    internal partial class VMSLightboxContainer : UserControl
    {
        /// <summary>
        /// The close and action callbacks are stored here and handed to every pane loaded later.
        /// </summary>
        public VMSLightboxContainer(VMSDelegates.CloseLightbox closeCB,
            VMSDelegates.PerformActionDelegate perfActionCB)
        {
            InitializeComponent();

            _closeLightboxCallback = closeCB;
            _performActionCallback = perfActionCB;
        }

        /// <summary>
        /// Loads and displays specified pane in the control.
        /// </summary>
        public void LoadPane(LightboxPaneBase pane)
        {
            // The pane switches the shared command button through these callbacks, so it never
            // needs a reference to the container.
            pane.DisableCommandButton = () => cmdCommand.Enabled = false;
            pane.EnableCommandButton = () => cmdCommand.Enabled = true;

            // Each pane starts the button in its own default state, whatever the last pane left.
            cmdCommand.Enabled = pane.CommandButtonDefaultEnabled;

            if (pane.ShowCommandButton)
            {
                cmdCommand.Text = pane.CommandButtonText;
                cmdCommand.Visible = true;
            }
            else
                cmdCommand.Visible = false;


            cmdClose.Text = pane.CloseButtonText;

            pane.PerformAction = _performActionCallback;
            pane.CloseLightbox = _closeLightboxCallback;

            if (pane.OnLightboxCommandButtonClicked != null)
            {
                _commandClickHandler = pane.OnLightboxCommandButtonClicked.Invoke;
                cmdCommand.Click += _commandClickHandler;
            }

            pnlContent.Controls.Add(pane);

            lblTitle.Text = pane.TitleText;

            lblTitle.Visible = true;
            pnlContent.Visible = true;
            cmdClose.Visible = true;

            // This is raised last, so the pane sees its title, buttons and callbacks already in
            // place.
            if (pane.OnLightboxShow != null)
                pane.OnLightboxShow(this, new EventArgs());
        }

        /// <summary>
        /// Removes the currently displayed pane.
        /// </summary>
        public void UnloadPane()
        {
            // Clear takes the pane out of the panel but does not dispose it. Its command handler
            // is taken off the button, so a later pane's click runs only that pane's action.
            pnlContent.Controls.Clear();
            cmdCommand.Click -= _commandClickHandler;
            lblTitle.Visible = false;
            pnlContent.Visible = false;
            cmdClose.Visible = false;
            cmdCommand.Visible = false;
        }

        private void cmdClose_Click(object sender, EventArgs e)
        {
            _closeLightboxCallback();
        }

        VMSDelegates.CloseLightbox _closeLightboxCallback;
        VMSDelegates.PerformActionDelegate _performActionCallback;
        EventHandler _commandClickHandler;
    }
}

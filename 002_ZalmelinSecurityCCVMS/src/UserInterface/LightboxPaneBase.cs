/*
 * Provides the base UserControl for lightbox panes. Subclasses override the virtual properties to
 * supply the title, the command and close button text, the size and the initially focused control.
 * The host wires the public delegate fields to run actions, close the lightbox and toggle the
 * command button. Hotkey tooltips that subclasses put into _tooltips are shown or hidden through
 * HotkeysVisible.
 */
namespace Zalmelin.Security.CCVMS.UserInterface
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    using Zalmelin.Security.CCVMS.Core;

    /// <summary>
    /// Base class for CCVMS lightbox controls.
    /// </summary>
    public class LightboxPaneBase : UserControl
    {
        public delegate void DisableCommandButtonCB();
        public delegate void EnableCommandButtonCB();
        
        /// <summary>
        /// Callbacks set by the pane's owner; the base class never invokes them, and invoking one
        /// that is unassigned throws.
        /// </summary>
        public VMSDelegates.PerformActionDelegate PerformAction;
        public VMSDelegates.CloseLightbox CloseLightbox;
        
        public DisableCommandButtonCB DisableCommandButton;
        public EnableCommandButtonCB EnableCommandButton;

        public EventHandler<EventArgs> OnLightboxCommandButtonClicked;

        public EventHandler<EventArgs>  OnLightboxShow;

        public virtual string TitleText
        {
            get { return ""; }
        }

        /// <summary>
        /// The defaults describe a pane with no command button and a close button labelled Close;
        /// subclasses override only what differs.
        /// </summary>
        public virtual bool ShowCommandButton
        {
            get { return false; }
        }

        public virtual string CommandButtonText
        {
            get { return ""; }
        }

        public virtual bool CommandButtonDefaultEnabled
        {
            get { return true; }
        }

        public virtual string CloseButtonText
        {
            get { return "Close"; }
        }

        public virtual Size RequestedSize { get; protected set; }

        public virtual Control DefaultFocusedControl { get; protected set; }
        
        protected List<VMSToolTip> _tooltips = new List<VMSToolTip>();

        private bool _hotkeysVisible;
        
        /// <summary>
        /// Whether to display the lightbox pane's hotkeys.
        /// </summary>
        public bool HotkeysVisible
        {
            get { return _hotkeysVisible; }
            set 
            {
                // Unchanged values return early, so setting true twice does not show the tooltips
                // twice.
                if ( _hotkeysVisible == value )
                    return;

                _hotkeysVisible = value;
                
                if ( _hotkeysVisible )
                {
                    ShowHotKeys();
                }
                else
                {
                    HideHotKeys();
                }
            }
        }

        protected virtual void ShowHotKeys()
        {
            for (int x = 0; x < _tooltips.Count; x++)
                ShowInactiveWindow.ShowInactive(_tooltips[x]);

        }
        
        protected virtual void HideHotKeys()
        {
            for (int x = 0; x < _tooltips.Count; x++)
                _tooltips[x].Hide();

            // Hiding empties the list, so a later show displays only tooltips added after this
            // call.
            _tooltips.Clear();
        }
        
        public LightboxPaneBase()
        {           
        }
    }
}

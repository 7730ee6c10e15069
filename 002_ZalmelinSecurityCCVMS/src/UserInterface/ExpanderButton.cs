using System;
using System.ComponentModel;
using System.Drawing;

namespace Zalmelin.Security.CCVMS.UserInterface
{
    /// <summary>
    /// A variation of the <see cref="ImageButton"/> that toggles between two images when clicked
    /// </summary>
    internal class ExpanderButton : ImageButton
    {
        private bool m_expanded;
        /// <summary>
        /// An event that is raised when the expander is expanded
        /// </summary>
        public EventHandler<EventArgs> OnExpanded;
        /// <summary>
        /// An event that is raised when the expander is collapsed
        /// </summary>
        public EventHandler<EventArgs> OnCollapsed;

        /// <summary>
        /// Gets or sets if the control is in its Expanded state or not
        /// </summary>
        /// <remarks>
        /// Toggles the image of the control between the collapsed and expanded images
        /// </remarks>
        public bool Expanded
        {
            get { return m_expanded; }
            set
            {
                // Handlers run before m_expanded is updated, so reading Expanded inside OnExpanded
                // or OnCollapsed still returns the previous state.
                if (value)
                {
                    // raise the expanded event
                    if (OnExpanded != null) OnExpanded(this, new EventArgs());
                }
                else
                {
                    // raise the collapsed event
                    if (OnCollapsed != null) OnCollapsed(this, new EventArgs());
                }
                // Assigning the same value again still raises the matching event.
                m_expanded = value;

                // change the image
                ComponentResourceManager resources = new ComponentResourceManager(typeof(ExpanderButton));
                // The image is chosen from the new state, and the one it replaces is released.
                Image previousImage = Image;
                Image = Expanded
                        ? (Image)resources.GetObject("Expander_expanded")
                        : (Image)resources.GetObject("Expander_collapsed");
                previousImage.Dispose();
                Invalidate();
            }
        }

        /// <summary>
        /// The control always starts collapsed with the collapsed image, which matches m_expanded
        /// being false.
        /// </summary>
        public ExpanderButton()
            : base((Image)new ComponentResourceManager(typeof(ExpanderButton)).GetObject("Expander_collapsed"))
        {
            m_expanded = false;
        }

        /// <summary>
        /// Simulates a click on the control
        /// </summary>
        public void PerformClick()
        {
            // A disabled expander ignores simulated clicks, so neither the state nor the image
            // changes.
            if (Enabled) OnClick(new EventArgs());
        }

        #region Overridden event methods

        /// <summary>
        /// Overriden OnClicK event handler. Calls the base OnClick, then toggles the Expanded state and the appropriate image
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClick(EventArgs e)
        {
            // Click handlers run before the toggle, so they see the state from before the click.
            base.OnClick(e);
            // toggle the expanded state, which also changes the image
            Expanded = !Expanded;
        }

        /// <summary>
        /// Overriden OnMouseEnter event handler. Calls the base OnMouseEnter and repaints the control to show the hovering state
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            Invalidate();
        }

        /// <summary>
        /// Overriden OnMouseLeave event handler. Calls the base OnMouseLeave and repaints the control to show the hovering state
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            Invalidate();
        }

        #endregion
    }
}

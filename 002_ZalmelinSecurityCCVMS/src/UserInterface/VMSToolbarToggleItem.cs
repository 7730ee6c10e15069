/*
 * Makes a two-state toolbar button that alternates between a main action and a toggled action, and
 * flips its state, tooltip and icon on each click. The action is chosen from the state before the
 * flip.
 */
using Zalmelin.Security.CCVMS.Core;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zalmelin.Security.CCVMS.UserInterface
{
    public sealed class VMSToolbarToggleItem : VMSToolbarItem
    {
        public VmsViewerAction ToggledAction { get; private set; }
        /// <summary>
        /// Setting this directly changes which action the next click runs, but not the icon or
        /// tooltip, which are only updated on click.
        /// </summary>
        public bool Toggled { get; set; }
        private Image _toggledIcon;
        private string _origTooltip;
        private string _toggledTooltip;

        public VMSToolbarToggleItem(VmsToolbarId toolbarId, VmsToolbarItemId id, VmsViewerAction action, Image image, VmsViewerAction toggledAction, Image toggledImage, VMSDelegates.PerformActionDelegate performActionCallback, string tooltip, string toggledTooltip, object[] actionArgs = null)
            : base(toolbarId, id, action, image, performActionCallback, tooltip, actionArgs)
        {
            ToggledAction = toggledAction;
            _toggledIcon = toggledImage;
            _origTooltip = tooltip;
            _toggledTooltip = toggledTooltip;
        }

        protected override void OnClick(EventArgs e)
        {
            if (e != null)
            {
                if (this.PerformActionCallback != null)
                {
                    // With Toggled false, the main Action runs and the button becomes toggled. The
                    // next click runs ToggledAction, or Action again if ToggledAction is Unknown,
                    // and returns the button to untoggled. ActionArgs are never passed.
                    this.PerformActionCallback(this.Toggled && ToggledAction != VmsViewerAction.Unknown ? ToggledAction : Action);
                }
                this.Toggled = !this.Toggled;

                if (Toggled)
                    _tooltipText = _toggledTooltip;
                else
                    _tooltipText = _origTooltip;

                // Without a toggled image, the original icon stays in both states.
                if (this.Toggled && _toggledIcon != null)
                {
                    this.Image = _toggledIcon;
                }
                else
                {
                    this.Image = _icon;
                }
            }

            base.OnClick(null);
        }
    }
}

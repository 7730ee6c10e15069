/*
 * Makes a press-and-hold toolbar button: pressing the mouse runs the main action and releasing it
 * runs the release action, while a click runs nothing. ActionArgs are passed to neither call.
 */
using Zalmelin.Security.CCVMS.Core;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zalmelin.Security.CCVMS.UserInterface
{
    public sealed class VMSToolbarTapItem : VMSToolbarItem
    {
        public VmsViewerAction ReleaseAction { get; private set; }

        public VMSToolbarTapItem(VmsToolbarId toolbarId, VmsToolbarItemId id, VmsViewerAction action, Image image, VmsViewerAction releaseAction, VMSDelegates.PerformActionDelegate performActionCallback, string tooltip, object[] actionArgs = null)
            : base(toolbarId, id, action, image, performActionCallback, tooltip, actionArgs)
        {
            ReleaseAction = releaseAction;
        }

        protected override void OnClick(EventArgs e)
        {
            // Null makes the base skip its callback, so a click, including one from PerformClick,
            // adds no third action after the press and the release.
            base.OnClick(null);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // There is no check of which mouse button was pressed, so any button triggers the
            // action.
            if (this.PerformActionCallback != null)
            {
                this.PerformActionCallback(Action);
            }

            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (this.PerformActionCallback != null)
            {
                this.PerformActionCallback(ReleaseAction);
            }

            base.OnMouseUp(e);
        }
    }
}

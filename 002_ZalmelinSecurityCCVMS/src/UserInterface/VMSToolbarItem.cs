/*
 * Defines an image button for a viewer toolbar that passes its viewer action, with optional
 * arguments, to a callback supplied by its owner when clicked, and shows a tooltip on hover.
 * Subclasses change what a click does by overriding OnClick and calling the base with null, which
 * the base override treats as a signal to skip the callback while still calling ImageButton's
 * OnClick.
 */
using Zalmelin.Security.CCVMS.Core;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zalmelin.Security.CCVMS.UserInterface
{
    public class VMSToolbarItem : ImageButton
    {
        protected Image _icon;

        public VMSDelegates.PerformActionDelegate PerformActionCallback;

        private ToolTip _tooltip;
        /// <summary>
        /// Text the hover tooltip actually shows. It starts equal to TooltipText but is stored
        /// separately, so later changes to TooltipText do not reach the hover text, while
        /// subclasses replace this field when their state changes.
        /// </summary>
        protected string _tooltipText;

        public bool AvailableForUse { get; set; }

        public VmsToolbarId ToolbarId { get; private set; }
        public VmsToolbarItemId Id { get; private set; }
        public VmsViewerAction Action { get; private set; }
        public object[] ActionArgs { get; private set; }

        public VMSToolTip Tooltip { get; set; }
        public string TooltipText { get; set; }

        public VMSToolbarItem(VmsToolbarId toolbarId, VmsToolbarItemId id, VmsViewerAction action, Image image, VMSDelegates.PerformActionDelegate performActionCallback, string tooltip, object[] actionArgs = null) : base(image)
        {
            this.AvailableForUse = true;
            this.Enabled = true;
            this.ToolbarId = toolbarId;
            this.Id = id;
            this.Action = action;
            this.ActionArgs = actionArgs;
            this.TooltipText = tooltip;
            _icon = image;
            PerformActionCallback = performActionCallback;
            _tooltip = new ToolTip();
            _tooltipText = tooltip;

            this.MouseHover += VMSToolbarItem_MouseHover;
        }

        private void VMSToolbarItem_MouseHover(object sender, EventArgs e)
        {
            _tooltip.Show(_tooltipText, this);
        }

        /// <summary>
        /// Runs a click only while enabled, and passes a non-null EventArgs so that the callback
        /// runs.
        /// </summary>
        public void PerformClick()
        {
            if (this.Enabled)
                this.OnClick(new EventArgs());
        }

        protected override void OnClick(EventArgs e)
        {
            if (e != null)
            {
                if (this.PerformActionCallback != null)
                {
                    // With no arguments set, the action is passed alone instead of with a null
                    // array.
                    if (this.ActionArgs == null)
                    {
                        this.PerformActionCallback(Action);
                    }
                    else
                    {
                        this.PerformActionCallback(Action, ActionArgs);
                    }
                }
            }

            base.OnClick(e);
        }
    }
}

/*
 * Makes a toolbar button that steps through a fixed list of options, one per click, running the
 * chosen option's action and taking on that option's tooltip and image. The button's own settings
 * form the first option and the supplied extra items follow; those items are used only as holders
 * of action, arguments, tooltip and image.
 */
using Zalmelin.Security.CCVMS.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Zalmelin.Security.CCVMS.UserInterface
{
    public sealed class VMSToolbarCycleItem : VMSToolbarItem
    {
        private List<VMSToolbarItem> _buttons = new List<VMSToolbarItem>();
        private int _selectedIdx = 0;

        public VMSToolbarCycleItem(VmsToolbarId toolbarId, VmsToolbarItemId id, VmsViewerAction action, Image image, VMSDelegates.PerformActionDelegate performActionCallback, string tooltip, VMSToolbarItem[] additionalOptions, object[] actionArgs = null)
            : base(toolbarId, id, action, image, performActionCallback, tooltip, actionArgs)
        {
            _buttons.Add(new VMSToolbarItem(toolbarId, id, action, image, performActionCallback, tooltip, actionArgs));
            // additionalOptions must not be null, since List.AddRange throws on a null collection.
            _buttons.AddRange(additionalOptions);
        }

        protected override void OnClick(EventArgs e)
        {
            if (e != null)
            {
                // Wraps to 0 after the last option: with two extra options the index runs 0, 1, 2,
                // 0, so the first click runs option 1 rather than the button's own action.
                if (_selectedIdx == _buttons.Count - 1)
                    _selectedIdx = 0;
                else
                    _selectedIdx++;

                _buttons[_selectedIdx].PerformActionCallback(_buttons[_selectedIdx].Action, _buttons[_selectedIdx].ActionArgs ?? new object[0]);
                this._tooltipText = _buttons[_selectedIdx].TooltipText;
                this.Image = _buttons[_selectedIdx].Image;
            }

            // Passing null makes the base class skip its own callback, so the action is not run a
            // second time.
            base.OnClick(null);
        }
    }
}

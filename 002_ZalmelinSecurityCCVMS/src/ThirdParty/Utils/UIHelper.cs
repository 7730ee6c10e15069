/*
 * Runs an action with window redraw switched off on a control, then switches redraw back on and
 * repaints, so the action's changes appear at once.
 */
using System;
using System.Windows.Forms;
using Zalmelin.Security.CCVMS.Core;

namespace Zalmelin.Security.CCVMS.ThirdParty.Utils
{
    internal static class UIHelper
    {
        private const uint WM_SETREDRAW = 0x0B;

        public static void SuspendDrawing(Control control, Action action)
        {
            NativeMethods.SendMessage(control.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);

            action();

            var enableDrawing = new IntPtr(1);
            NativeMethods.SendMessage(control.Handle, WM_SETREDRAW, enableDrawing, IntPtr.Zero);
            // Repaint is needed because updates made while redraw was off were never drawn.
            control.Refresh();
        }
    }    
}

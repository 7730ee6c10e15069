/*
 * A form whose window is placed far off-screen and shown, then hidden, once in its constructor, so
 * its window handle exists while it stays out of view.
 */
using System.Windows.Forms;

namespace Zalmelin.Security.CCVMS.UserInterface
{
    class TrackbarTooltip : Form
    {
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.X = cp.Y = -999999;
                return cp;
            }
        }

        public TrackbarTooltip()
        {
            Show();
            Hide();
        }
    }
}

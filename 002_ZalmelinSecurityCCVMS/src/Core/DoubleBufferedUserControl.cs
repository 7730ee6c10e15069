/*
 * A user control with double buffering switched on to reduce flicker while painting.
 */
using System.Windows.Forms;

namespace Zalmelin.Security.CCVMS.Core {
    public sealed class DoubleBufferedUserControl : UserControl {
        public DoubleBufferedUserControl() {
            DoubleBuffered = true;
        }
    }
}

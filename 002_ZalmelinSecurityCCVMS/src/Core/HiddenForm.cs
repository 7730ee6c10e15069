/*
 * Builds a borderless, fully transparent tool window that stays out of the taskbar, does not take
 * activation and opens far off-screen at -999999, so it can own a message loop unseen.
 */
using System.Windows.Forms;

namespace Zalmelin.Security.CCVMS.Core {
	public sealed class HiddenForm : Form {
		protected override CreateParams CreateParams {
			get {
				var _params = base.CreateParams;

				_params.Style |= unchecked( (int)0x80000000L ); // WS_POPUP
				_params.Style |= 0x20000000; // WS_MINIMIZE
				_params.ExStyle |= 0x08000000; // WS_EX_NOACTIVATE
				_params.ExStyle |= 0x00000080;  // WS_EX_TOOLWINDOW
				_params.X = -999999;
				_params.Y = -999999;

				return _params;
			}
		}

		public HiddenForm() {
			FormBorderStyle = FormBorderStyle.None;
			Opacity = 0;
			ShowInTaskbar = false;
		}
	}
}

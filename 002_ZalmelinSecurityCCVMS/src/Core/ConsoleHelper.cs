/*
 * Allocates or frees the process console through native calls, returning 0 on success or the last
 * Win32 error code on failure.
 */
using System;
using System.Runtime.InteropServices;

namespace Zalmelin.Security.CCVMS.Core {
	class ConsoleHelper {
		public static Int32 Create() {
			if( NativeMethods.AllocConsole() ) {
				return 0;
			} else {
				return Marshal.GetLastWin32Error();
			}
		}

		public static Int32 Destroy() {
			if( NativeMethods.FreeConsole() ) {
				return 0;
			} else {
				return Marshal.GetLastWin32Error();
			}
		}
	}
}

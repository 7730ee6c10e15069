using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Zalmelin.Security.CCVMS.Core
{
    /// <summary>
    /// Win32 calls used by the viewer. On Windows they go to user32/gdi32/kernel32/shlwapi.
    /// Elsewhere (Mono) most of those entry points do not exist, so each call is given the same
    /// effect with managed code.
    /// </summary>
    internal static class NativeMethods
    {
        public const int WM_SIZE = 0x0005;
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_KEYUP = 0x0101;
        private const int WM_SYSKEYDOWN = 0x0104;
        private const int WM_SYSKEYUP = 0x0105;

        private static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        static NativeMethods()
        {
            // Key tracking for GetKeyState starts with the first viewer, not the first query.
            if (!IsWindows)
                KeyStateFilter.Instance.ToString();
        }

        private static class Win32
        {
            [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
            public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

            [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
            public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

            [DllImport("user32.dll")]
            public static extern short GetKeyState(int nVirtKey);

            [DllImport("user32.dll")]
            public static extern IntPtr SetCapture(IntPtr hWnd);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool ReleaseCapture();

            [DllImport("gdi32.dll")]
            public static extern IntPtr CreateRoundRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidthEllipse, int nHeightEllipse);

            [DllImport("kernel32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool AllocConsole();

            [DllImport("kernel32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool FreeConsole();

            [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
            public static extern int StrCmpLogicalW(string psz1, string psz2);
        }

        /// <summary>
        /// Unix access(2), for where the platform has no ACLs: 0 when the calling user may use the
        /// path in the given mode (2 is write).
        /// </summary>
        [DllImport("libc", EntryPoint = "access")]
        public static extern int Access(string path, int mode);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Only for a video proxy process's window, which exists on Windows only (the proxy mode
        /// needs Windows); a window of this process is moved as a Control instead.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int nWidth, int nHeight, [MarshalAs(UnmanagedType.Bool)] bool bRepaint);

        /// <summary>
        /// Mono's WinForms keeps no native extended window styles (there is no dialog manager to
        /// act on WS_EX_CONTROLPARENT), so there is no style to read there.
        /// </summary>
        public static int GetWindowLong(IntPtr hWnd, int nIndex)
        {
            return IsWindows ? Win32.GetWindowLong(hWnd, nIndex) : 0;
        }

        public static int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong)
        {
            return IsWindows ? Win32.SetWindowLong(hWnd, nIndex, dwNewLong) : 0;
        }

        /// <summary>
        /// High bit set (negative) while the key is down. Outside Windows the modifier keys come
        /// from Control.ModifierKeys and the other keys from the key messages seen by the
        /// application's message loop.
        /// </summary>
        public static short GetKeyState(int nVirtKey)
        {
            if (IsWindows)
                return Win32.GetKeyState(nVirtKey);

            Keys key = (Keys)nVirtKey;
            bool down;
            if (key == Keys.ControlKey || key == Keys.LControlKey || key == Keys.RControlKey)
                down = (Control.ModifierKeys & Keys.Control) != 0;
            else if (key == Keys.ShiftKey || key == Keys.LShiftKey || key == Keys.RShiftKey)
                down = (Control.ModifierKeys & Keys.Shift) != 0;
            else if (key == Keys.Menu || key == Keys.LMenu || key == Keys.RMenu)
                down = (Control.ModifierKeys & Keys.Alt) != 0;
            else
                down = KeyStateFilter.Instance.IsDown(key);
            return down ? unchecked((short)0x8000) : (short)0;
        }

        private static Control _capturedControl;

        public static IntPtr SetCapture(IntPtr hWnd)
        {
            if (IsWindows)
                return Win32.SetCapture(hWnd);

            IntPtr previous = _capturedControl != null && _capturedControl.Capture ? _capturedControl.Handle : IntPtr.Zero;
            _capturedControl = Control.FromHandle(hWnd);
            if (_capturedControl != null)
                _capturedControl.Capture = true;
            return previous;
        }

        public static bool ReleaseCapture()
        {
            if (IsWindows)
                return Win32.ReleaseCapture();

            if (_capturedControl != null)
            {
                _capturedControl.Capture = false;
                _capturedControl = null;
            }
            return true;
        }

        private static readonly object _regionLock = new object();
        private static Region _lastRoundRectRegion;

        /// <summary>
        /// Returns a region handle for Region.FromHrgn. Outside Windows the handle is that of a
        /// managed Region, which Region.FromHrgn copies; it stays valid until the next call.
        /// </summary>
        public static IntPtr CreateRoundRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidthEllipse, int nHeightEllipse)
        {
            if (IsWindows)
                return Win32.CreateRoundRectRgn(nLeftRect, nTopRect, nRightRect, nBottomRect, nWidthEllipse, nHeightEllipse);

            int width = nRightRect - nLeftRect;
            int height = nBottomRect - nTopRect;
            int ellipseWidth = Math.Max(1, Math.Min(nWidthEllipse, width));
            int ellipseHeight = Math.Max(1, Math.Min(nHeightEllipse, height));

            Region region;
            using (GraphicsPath path = new GraphicsPath())
            {
                if (width <= 0 || height <= 0)
                {
                    path.AddRectangle(new Rectangle(nLeftRect, nTopRect, 0, 0));
                }
                else
                {
                    path.AddArc(nLeftRect, nTopRect, ellipseWidth, ellipseHeight, 180, 90);
                    path.AddArc(nRightRect - ellipseWidth, nTopRect, ellipseWidth, ellipseHeight, 270, 90);
                    path.AddArc(nRightRect - ellipseWidth, nBottomRect - ellipseHeight, ellipseWidth, ellipseHeight, 0, 90);
                    path.AddArc(nLeftRect, nBottomRect - ellipseHeight, ellipseWidth, ellipseHeight, 90, 90);
                    path.CloseFigure();
                }
                region = new Region(path);
            }

            lock (_regionLock)
            {
                if (_lastRoundRectRegion != null)
                    _lastRoundRectRegion.Dispose();
                _lastRoundRectRegion = region;
                return region.GetHrgn(null);
            }
        }

        /// <summary>
        /// Outside Windows a process's console is the terminal it was started from, which it
        /// always has; so there is nothing to allocate or free.
        /// </summary>
        public static bool AllocConsole()
        {
            return IsWindows ? Win32.AllocConsole() : true;
        }

        public static bool FreeConsole()
        {
            return IsWindows ? Win32.FreeConsole() : true;
        }

        /// <summary>
        /// Compares strings with runs of digits compared as numbers, so "Preset 2" sorts before
        /// "Preset 10"; the rest compares case-insensitively.
        /// </summary>
        public static int StrCmpLogicalW(string psz1, string psz2)
        {
            if (IsWindows)
                return Win32.StrCmpLogicalW(psz1, psz2);

            if (psz1 == null || psz2 == null)
                return psz1 == psz2 ? 0 : (psz1 == null ? -1 : 1);

            int i = 0, j = 0;
            while (i < psz1.Length && j < psz2.Length)
            {
                if (char.IsDigit(psz1[i]) && char.IsDigit(psz2[j]))
                {
                    int startI = i, startJ = j;
                    while (i < psz1.Length && char.IsDigit(psz1[i])) i++;
                    while (j < psz2.Length && char.IsDigit(psz2[j])) j++;
                    string numberI = psz1.Substring(startI, i - startI).TrimStart('0');
                    string numberJ = psz2.Substring(startJ, j - startJ).TrimStart('0');
                    if (numberI.Length != numberJ.Length)
                        return numberI.Length < numberJ.Length ? -1 : 1;
                    int digits = string.CompareOrdinal(numberI, numberJ);
                    if (digits != 0)
                        return digits < 0 ? -1 : 1;
                }
                else
                {
                    int chars = string.Compare(psz1, i, psz2, j, 1, CultureInfo.CurrentCulture, CompareOptions.IgnoreCase);
                    if (chars != 0)
                        return chars < 0 ? -1 : 1;
                    i++;
                    j++;
                }
            }
            if (i < psz1.Length)
                return 1;
            if (j < psz2.Length)
                return -1;
            return 0;
        }

        /// <summary>
        /// Tracks which keys are down from the key messages passing through the message loop.
        /// </summary>
        private sealed class KeyStateFilter : IMessageFilter
        {
            public static readonly KeyStateFilter Instance = new KeyStateFilter();

            private readonly HashSet<Keys> _keysDown = new HashSet<Keys>();

            private KeyStateFilter()
            {
                Application.AddMessageFilter(this);
            }

            public bool IsDown(Keys key)
            {
                lock (_keysDown)
                    return _keysDown.Contains(key);
            }

            public bool PreFilterMessage(ref Message m)
            {
                if (m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN)
                {
                    lock (_keysDown)
                        _keysDown.Add((Keys)(m.WParam.ToInt64() & 0xFFFF));
                }
                else if (m.Msg == WM_KEYUP || m.Msg == WM_SYSKEYUP)
                {
                    lock (_keysDown)
                        _keysDown.Remove((Keys)(m.WParam.ToInt64() & 0xFFFF));
                }
                return false;
            }
        }
    }
}

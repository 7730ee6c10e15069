/*
 * User control that turns mouse and keyboard input over the video into viewer actions, sent
 * through the _perfAction delegate. Wheel turns are sent as zoom. A left-button drag with
 * PtzEnabled set captures the mouse. A 50 ms timer reads the arrow keys and the numeric keypad
 * plus and minus keys to start and stop pan, tilt and zoom. Flags record what has been started, so
 * each stop action is sent once when its input ends; a drag ends as soon as a move arrives without
 * the left button or with PTZ off.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Zalmelin.Security.CCVMS.Core;

namespace Zalmelin.Security.CCVMS.UserInterface
{
    public sealed class VMSRenderArea : UserControl
    {
        // The wheel delta is sent raw (120 per notch), as the viewer's own wheel handler does;
        // the SDK side turns it into notches.
        private IContainer components = null;
        /// <summary>
        /// Set by the owner. Every handler invokes it without a null check, so it must be assigned
        /// before video mouse events or a focused, PTZ-enabled timer tick can arrive.
        /// </summary>
        public VMSDelegates.PerformActionDelegate _perfAction = null;
                
        public bool PtzEnabled { get; set; }

        /// <summary>
        /// When set, StopPTZ sends SetPanTilt with zero speeds and clears it.
        /// </summary>
        private bool _hasPTZed = false;
        private Timer _keyboardPTZTimer;
        /// <summary>
        /// Each of these three flags is true while its axis is driven from the keyboard, so the
        /// axis's stop action is sent once on release and not on every idle tick.
        /// </summary>
        private bool _keyboardPanning;
        private bool _keyboardTilting;
        private bool _keyboardZooming;

        private bool _hasMouseCaptured = false;

        public VMSRenderArea()
        {
            InitializeComponent();         
            _keyboardPTZTimer = new Timer(components);
            // Polls keys every 50 ms, about 20 times a second, for the whole life of the control;
            // being in components, it is stopped and released when the control is disposed.
            _keyboardPTZTimer.Interval = 50;
            _keyboardPTZTimer.Tick += KeyboardPTZTimer_Tick;
            _keyboardPTZTimer.Enabled = true;
        }

        private double GetRadians(Point mousePt)
        {
            Point pt = new Point(mousePt.X - Width/2, mousePt.Y - Height/2);
            return (Math.Atan2(pt.Y, pt.X) + 2.5*Math.PI) % (2 *Math.PI);
        }
        private void InitiatePanTilt(Point mousePt)
        {
        }
        private void SetCursor(Point mousePt)
        {
            if (!PtzEnabled)
            {
                Cursor = Cursors.Default;
                return;
            }           
        }
        /// <summary>
        /// Ends a mouse drag by giving back the capture taken in OnVideoMouseMove and, if pan-tilt
        /// was flagged, sending zero speeds. Both flags are cleared, so calling it again sends
        /// nothing.
        /// </summary>
        private void StopPTZ()
        {
            if (_hasMouseCaptured)
            {
                NativeMethods.ReleaseCapture();
                _hasMouseCaptured = false;
            }
            if (_hasPTZed)
            {
                _perfAction(VmsViewerAction.SetPanTilt, 0, 0);
                _hasPTZed = false;
            }
        }

        #region Event Handlers

        public void OnVideoMouseWheel(object sender, MouseEventArgs e)
        {
            _perfAction(VmsViewerAction.MouseWheelZoom, e.Delta);
        }
        public void OnVideoMouseMove(object sender, MouseEventArgs e)
        {
            SetCursor(e.Location);

            // Any move without the left button, or with PTZ off, ends the drag; this is how a
            // button release is noticed.
            if (!PtzEnabled || e.Button != MouseButtons.Left)
            {
                StopPTZ();
                return;
            }
            // Capture goes to the sending control's window, so moves outside it keep arriving
            // during the drag. It is taken once and released in StopPTZ.
            if (!_hasMouseCaptured)
            {
                NativeMethods.SetCapture((sender as Control).Handle);
                _hasMouseCaptured = true;
            }
            InitiatePanTilt(e.Location);
        }

        private void KeyboardPTZTimer_Tick(object sender, EventArgs e)
        {
            // Keys are read only while this control's parent holds focus, so arrows pressed for
            // other windows do not move the camera.
            if (Parent == null || !Parent.ContainsFocus || !PtzEnabled)
            {
                return;
            }
            // GetKeyState returns a negative value while the key is held down.
            bool leftKey = NativeMethods.GetKeyState((int)Keys.Left) < 0;
            bool rightKey = NativeMethods.GetKeyState((int)Keys.Right) < 0;
            bool upKey = NativeMethods.GetKeyState((int)Keys.Up) < 0;
            bool downKey = NativeMethods.GetKeyState((int)Keys.Down) < 0;

            bool plusKey = NativeMethods.GetKeyState((int)Keys.Add) < 0;
            bool minusKey = NativeMethods.GetKeyState((int)Keys.Subtract) < 0;
            
            // While a key stays held, its start action is sent again on every tick. Left wins when
            // both left and right are held, and releasing both sends StopPan once.
            if (_keyboardPanning && !leftKey && !rightKey)
            {
                _perfAction(VmsViewerAction.StopPan);
                _keyboardPanning = false;
            }
            else if (leftKey)
            {
                _perfAction(VmsViewerAction.PanLeft);
                _keyboardPanning = true;
            }
            else if (rightKey)
            {
                _perfAction(VmsViewerAction.PanRight);
                _keyboardPanning = true;
            }

            if (_keyboardTilting && !upKey && !downKey)
            {
                _perfAction(VmsViewerAction.StopTilt);
                _keyboardTilting = false;
            }
            else if (upKey)
            {
                _perfAction(VmsViewerAction.TiltUp);
                _keyboardTilting = true;
            }
            else if (downKey)
            {
                _perfAction(VmsViewerAction.TiltDown);
                _keyboardTilting = true;
            }

            // Zoom follows the same pattern with the numeric keypad plus and minus keys.
            if (_keyboardZooming && !plusKey && !minusKey)
            {
                _perfAction(VmsViewerAction.StopZoom);
                _keyboardZooming = false;
            }
            else if (plusKey)
            {
                _perfAction(VmsViewerAction.ZoomIn);
                _keyboardZooming = true;
            }
            else if (minusKey)
            {
                _perfAction(VmsViewerAction.ZoomOut);
                _keyboardZooming = true;
            }           
        }

        #endregion

        #region Boilerplate
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
        #endregion

    }
}

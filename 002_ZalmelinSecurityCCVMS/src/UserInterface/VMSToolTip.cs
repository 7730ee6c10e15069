using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zalmelin.Security.CCVMS.UserInterface
{
    /// <summary>
    /// A small borderless topmost window that shows a hotkey beside a control. It is placed either
    /// at a pixel offset from the control, or at a percentage position on it (centred there).
    /// Show it with ShowInactiveWindow.ShowInactive, then call Reposition.
    /// </summary>
    public class VMSToolTip : Form
    {
        private readonly string _text;
        private readonly Control _target;
        private readonly Control _container;
        private readonly bool _relative;
        private readonly int _x;
        private readonly int _y;
        private readonly Label _label;

        private VMSToolTip(string text, Control target, Control container, bool relative, int x, int y)
        {
            _text = text;
            _target = target;
            _container = container;
            _relative = relative;
            _x = x;
            _y = y;

            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            BackColor = Color.FromArgb(255, 255, 225);
            Opacity = 0.9;

            _label = new Label
            {
                Text = text,
                AutoSize = true,
                Font = new Font(FontFamily.GenericSansSerif, 8.25f, FontStyle.Bold),
                ForeColor = Color.Black,
                Location = new Point(2, 1),
            };
            Controls.Add(_label);
            Size preferred = _label.GetPreferredSize(Size.Empty);
            ClientSize = new Size(preferred.Width + 4, preferred.Height + 2);
            MinimumSize = Size.Empty;
        }

        protected override bool ShowWithoutActivation { get { return true; } }

        /// <summary>
        /// A tooltip at (xOffset, yOffset) pixels from the target's top left corner. It is hidden
        /// while the target lies outside the container's visible area.
        /// </summary>
        public static VMSToolTip CreateTooltipAbsolute(string text, Control target, Control container, int xOffset, int yOffset)
        {
            return new VMSToolTip(text, target, container, false, xOffset, yOffset);
        }

        /// <summary>
        /// A tooltip centred at (xPercent, yPercent) of the target's width and height.
        /// </summary>
        public static VMSToolTip CreateTooltipRelative(string text, Control target, int xPercent, int yPercent)
        {
            return new VMSToolTip(text, target, null, true, xPercent, yPercent);
        }

        public string GetText()
        {
            return _text;
        }

        /// <summary>
        /// Moves the tooltip to its place beside the target.
        /// </summary>
        public void Reposition()
        {
            if (_target.IsDisposed || !_target.IsHandleCreated)
                return;

            Point location;
            if (_relative)
            {
                Point anchor = _target.PointToScreen(new Point(_target.Width * _x / 100, _target.Height * _y / 100));
                location = new Point(anchor.X - Width / 2, anchor.Y - Height / 2);
            }
            else
            {
                Point origin = _target.PointToScreen(Point.Empty);
                location = new Point(origin.X + _x, origin.Y + _y);

                if (_container != null && _container.IsHandleCreated)
                {
                    Rectangle visibleArea = _container.RectangleToScreen(_container.ClientRectangle);
                    Rectangle targetArea = new Rectangle(origin, _target.Size);
                    if (!_target.Visible || !visibleArea.IntersectsWith(targetArea))
                    {
                        Hide();
                        return;
                    }
                }
            }
            Location = location;
        }
    }
}

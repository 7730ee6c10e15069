/*
 * Draws a clock face for choosing an hour, minute or second, and turns clicks or drags on it into
 * a value. Painting goes to an off-screen bitmap: the face is filled, labels are placed around one
 * or two rings, and a wedge marks the current value. HandleClick runs the reverse path. It turns a
 * point into an angle from twelve o'clock and, in Hour mode, picks a ring by distance from the
 * centre. It then stores the clamped value and calls ValueChanged. Setting TimeValue, TimeMode,
 * Font or a colour repaints the face.
 */
using Zalmelin.Security.CCVMS.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Zalmelin.Security.CCVMS.UserInterface
{
    /// <summary>
    /// Clock-face picker. In Hour mode the 24 hours sit on two rings: outer 0 and 13–23, inner 12
    /// and 1–11. Any other mode shows 60 steps, with a label every 5.
    /// </summary>
    internal class VMSTimePicker : UserControl
    {
        /// <summary>
        /// Receives the mode and the value as a two-digit string, for example "07".
        /// </summary>
        public delegate void TimeValueChanged(VmsTimePickerMode mode, string value);

        public bool HighlightSelection { get; set; }

        public int TimeValue
        {
            get { return _timeValue; }
            set
            {
                // Out-of-range values are clamped, not rejected: 25 in Hour mode becomes 23, and
                // -3 becomes 0.
                _timeValue = (TimeMode == VmsTimePickerMode.Hour) ? 
                             Math.Min(Math.Max(0, value), 23) :
                             Math.Min(Math.Max(0, value), 59);
                Invalidate(OuterRectangle);
            }
        }

        public VmsTimePickerMode TimeMode
        {
            get { return _timeMode; }
            set
            {
                _timeMode = value;
                // The mode is stored first, so this re-clamp turns a minute value such as 45 into
                // 23 on switching to Hour. Switching away from Hour needs no change, because 0 to
                // 23 already lies within 0 to 59.
                if (value == VmsTimePickerMode.Hour)
                {
                    TimeValue = Math.Min(Math.Max(0, TimeValue), 23);
                }
                Invalidate(OuterRectangle);
            }
        }

        public override Font Font
        {
            get { return base.Font; }
            set
            {
                base.Font = value;
                // The inner-ring font is bold and one point larger, and is rebuilt on every Font
                // change; the one it replaces is released unless it is the shared default.
                if (_innerFont != VMSFonts.Segoe_12_Bold) _innerFont.Dispose();
                _innerFont = new Font(base.Font.FontFamily, base.Font.Size + 1, FontStyle.Bold);
                Invalidate(OuterRectangle);
            }
        }

        public Color HilightColour
        {
            get { return hilightColour_; }
            set
            {
                // Any alpha passed in is replaced by 128, so the highlight is always drawn half
                // transparent over the face.
                hilightColour_ = Color.FromArgb(128, value.R, value.G, value.B);
                Invalidate(OuterRectangle);
            }
        }

        public Color CircleColour
        {
            get { return circleColour_; }
            set
            {
                circleColour_ = value;
                Invalidate(OuterRectangle);
            }
        }
        /// <summary>
        /// The wedge is 30 degrees wide in Hour mode, one of 12 positions per ring, and 6 degrees
        /// otherwise, one of 60 steps.
        /// </summary>
        private const int SELECTION_CENTRE_DOT_SIZE = 6;
        private const int SELECTION_DEGREES_HOUR = 30;
        private const int SELECTION_DEGREES_MINUTE_SECOND = 6;

        /// <summary>
        /// Each list runs clockwise from twelve o'clock and the index is the position. 15 at index
        /// 3 sits at three o'clock on the outer ring, and 3 at the same place on the inner ring.
        /// </summary>
        private static List<int> HourOuterValues = new List<int>(new int[] { 0, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23 });
        private static List<int> HourInnerValues = new List<int>(new int[] { 12, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 });
        private static List<int> MinuteSecondValues = new List<int>(new int[] { 0, 5, 10, 15, 20, 25, 30, 35, 40, 45, 50, 55 });

        private static Color hilightColour_ = Color.FromArgb(128, 255, 192, 128);
        private static Color circleColour_ = Color.WhiteSmoke;

        private Font _innerFont = VMSFonts.Segoe_12_Bold;

        private VmsTimePickerMode _timeMode;

        /// <summary>
        /// Starts at the local hour when the picker is created.
        /// </summary>
        private int _timeValue = DateTime.Now.Hour;

        /// <summary>
        /// Set between mouse down and mouse up; while it is set, every mouse move selects the value
        /// under the pointer.
        /// </summary>
        private bool _dragging = false;

        private IContainer components = null;

        public VMSTimePicker.TimeValueChanged ValueChanged;

        public VMSTimePicker()
        {
            InitializeComponent();
            HighlightSelection = true;
        }

        /// <summary>
        /// The largest square centred in the control. At the default 226 by 160 size it is 160
        /// wide, at x 33 and y 0.
        /// </summary>
        private Rectangle OuterRectangle
        {
            get
            {
                int size = (Width < Height) ? Width : Height;
                return new Rectangle((Width - size) / 2, (Height - size) / 2, size, size);
            }
        }

        /// <summary>
        /// Same centre, shrunk by twice the font size plus 19 pixels; with a 9-point font the 160
        /// square becomes 123 wide. Its radius also separates inner from outer clicks in
        /// HandleClick.
        /// </summary>
        private Rectangle InnerRectangle
        {
            get
            {
                int size = ((Width < Height) ? Width : Height) - (int)(Font.Size * 2 + 19);
                return new Rectangle((Width - size) / 2, (Height - size) / 2, size, size);
            }
        }

        /// <summary>
        /// Runs the click path for a point in client coordinates, so the value changes and
        /// ValueChanged fires just as for a real click.
        /// </summary>
        public void FakeClick(int x, int y)
        {
            HandleClick(x, y);
        }

        #region Drawing

        /// <summary>
        /// Left empty because OnPaint fills the whole bitmap with BackColor itself.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // do nothing
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // All drawing goes to a bitmap the size of the control, which is copied to the screen
            // in one step at the end.
            using (Bitmap buffer = new Bitmap(Width, Height))
            {
                using (Graphics g = Graphics.FromImage(buffer))
                {
                    using (Pen backgroundPen = new Pen(BackColor))
                    {
                        using (Pen circlePen = new Pen(CircleColour))
                        {
                            using (Pen hilightPen = new Pen(HilightColour, 3))
                            {
                                using (Pen normalPen = new Pen(HilightColour))
                                {
                                    g.FillRectangle(backgroundPen.Brush, new RectangleF(0, 0, buffer.Width, buffer.Height));
                                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                                    g.SmoothingMode = SmoothingMode.AntiAlias;

                                    g.FillEllipse(circlePen.Brush, OuterRectangle);
                                    if (TimeMode == VmsTimePickerMode.Hour)
                                    {
                                        DrawTimes(OuterRectangle, g, Font, HourOuterValues);
                                        DrawTimes(InnerRectangle, g, _innerFont, HourInnerValues, false);
                                    }
                                    else
                                    {
                                        DrawTimes(OuterRectangle, g, Font, MinuteSecondValues);
                                    }

                                    Rectangle hilightRect = GetRectForValue(TimeValue, g);
                                    if (HighlightSelection)
                                    {
                                        Rectangle useRect = OuterRectangle;
                                        if (TimeMode == VmsTimePickerMode.Hour && HourInnerValues.Contains(TimeValue))
                                        {
                                            useRect = InnerRectangle;
                                        }
                                        // GetAngleForValue measures clockwise from twelve o'clock,
                                        // while FillPie starts at three o'clock, hence the
                                        // 90-degree shift; half the sweep is also taken off to
                                        // centre the wedge. Hour 15 gives 90 − 90 − 15 = −15, a
                                        // wedge from −15 to 15 degrees around three o'clock.
                                        int degreesAngle = (int)(GetAngleForValue(TimeValue) * 180 / Math.PI);
                                        int degreesSelect = (TimeMode == VmsTimePickerMode.Hour) ? SELECTION_DEGREES_HOUR : SELECTION_DEGREES_MINUTE_SECOND;
                                        g.FillPie(hilightPen.Brush, useRect, degreesAngle - 90 - (degreesSelect / 2), degreesSelect);
                                        g.FillEllipse(normalPen.Brush, new Rectangle((this.Width - SELECTION_CENTRE_DOT_SIZE) / 2,
                                                                                     (this.Height - SELECTION_CENTRE_DOT_SIZE) / 2,
                                                                                     SELECTION_CENTRE_DOT_SIZE, SELECTION_CENTRE_DOT_SIZE));

                                    }

                                    e.Graphics.DrawImageUnscaled(buffer, 0, 0);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns radians clockwise from twelve o'clock. In Hour mode the angle comes from the
        /// value's place in its ring list, so 15 and 3 both give π/2. Otherwise it is value/60 of a
        /// turn, so 15 also gives π/2.
        /// </summary>
        private double GetAngleForValue(int value)
        {
            double angle;
            if (TimeMode == VmsTimePickerMode.Hour)
            {
                if (HourOuterValues.Contains(value))
                {
                    angle = (double)HourOuterValues.IndexOf(value) / HourOuterValues.Count;
                }
                else
                {
                    angle = (double)HourInnerValues.IndexOf(value) / HourInnerValues.Count;
                }
            }
            else
            {
                angle = (double)value / 60;
            }
            return angle * 2 * Math.PI;
        }

        /// <summary>
        /// Finds the bounds of a value's label the same way DrawTimes places labels. It takes the
        /// ring radius less the control font size, uses sine for x and minus cosine for y because
        /// screen y grows downward, and centres the result on the measured text. Minute and second
        /// mode measures with the inner font.
        /// </summary>
        private Rectangle GetRectForValue(int value, Graphics g)
        {
            Point centre = new Point(this.Width / 2, this.Height / 2);
            double angle = GetAngleForValue(value);
            Font hilightFont;
            Rectangle ellipseRect;
            bool isInner = false;
            if (TimeMode == VmsTimePickerMode.Hour)
            {
                isInner = HourInnerValues.Contains(value);
                ellipseRect = isInner ? InnerRectangle : OuterRectangle;
                hilightFont = (isInner) ? _innerFont : Font;
            }
            else
            {
                ellipseRect = OuterRectangle;
                hilightFont = _innerFont;
            }

            double outerWidth = (ellipseRect.Height / 2) - Font.Size;
            SizeF textSize = g.MeasureString(isInner ? value.ToString() : value.ToString("00"), hilightFont);
            int x = (int)((Math.Sin(angle) * outerWidth) - (textSize.Width / 2));
            int y = (int)((-Math.Cos(angle) * outerWidth) - (textSize.Height / 2));
            return new Rectangle(centre.X + x, centre.Y + y, (int)textSize.Width, (int)textSize.Height);
        }

        private void DrawTimes(Rectangle ellipseRect, Graphics g, Font font, List<int> textItems, bool outer = true)
        {
            PointF centre = new PointF(this.Width * 0.5f, this.Height * 0.5f);
            // Labels sit the control font's size in from the ring edge, whatever font is passed
            // for the text.
            double outerWidth = (ellipseRect.Height / 2) - Font.Size;
            using (Pen boldPen = new Pen(ForeColor))
            {
                // Unselected labels use the foreground at two thirds of its alpha. Only a label
                // equal to TimeValue is drawn at full strength, so in minute mode a value such as
                // 7 leaves every label dim.
                Pen dimPen = new Pen(Color.FromArgb(ForeColor.A * 2 / 3, ForeColor.R, ForeColor.G, ForeColor.B));
                try
                {
                    for (int idx = 0; idx < textItems.Count; idx++)
                    {
                        string text = outer ? textItems[idx].ToString("00") : textItems[idx].ToString();
                        SizeF textSize = g.MeasureString(text, font);
                        // The angle comes from the list index, as in GetAngleForValue, so each
                        // list's order is its clockwise layout.
                        double angle = ((double)idx * 2 * Math.PI) / textItems.Count;
                        float x = (float)(Math.Sin(angle) * outerWidth) - (textSize.Width / 2);
                        float y = (float)(-Math.Cos(angle) * outerWidth) - (textSize.Height / 2);

                        Brush drawBrush = (textItems[idx] == TimeValue) ? boldPen.Brush : dimPen.Brush;
                        g.DrawString(text, font, drawBrush, new PointF(centre.X + x, centre.Y + y));
                    }
                }
                finally
                {
                    if (dimPen != null) dimPen.Dispose();
                }
            }
        }

        #endregion

        private void HandleClick(int x, int y)
        {
            Point centre = new Point(this.Width / 2, this.Height / 2);
            Point pt = new Point(x - centre.X, y - centre.Y);
            // Atan2 counts from three o'clock and, because screen y points down, turns clockwise;
            // adding 2.5π and wrapping moves zero to twelve o'clock. A point straight above the
            // centre gives −π/2 + 2.5π = 2π, which wraps to 0.
            double angle = (Math.Atan2(pt.Y, pt.X) + 2.5 * Math.PI) % (2 * Math.PI);

            int valueIdx = 0;
            if (TimeMode == VmsTimePickerMode.Hour)
            {
                int distanceSquared = pt.X * pt.X + pt.Y * pt.Y;

                // Rounds to the nearest of 12 positions. Angles within 15 degrees left of twelve
                // round to 12, which wraps to 0.
                valueIdx = (int)Math.Round(angle / (2 * Math.PI) * 12);
                if (valueIdx >= 12) valueIdx = 0;

                // Points farther from the centre than the inner circle's radius pick from the
                // outer ring. A click right of centre gives index 3, so it selects 15 outside that
                // radius and 3 inside it.
                if (distanceSquared > (InnerRectangle.Width / 2) * (InnerRectangle.Width / 2))
                {
                    TimeValue = HourOuterValues[valueIdx];
                }
                else
                {
                    TimeValue = HourInnerValues[valueIdx];
                }
            }
            else
            {
                // The same rounding over 60 steps lets every minute or second be picked, though
                // only every fifth is labelled.
                valueIdx = (int)Math.Round(angle / (2 * Math.PI) * 60);
                if (valueIdx >= 60) valueIdx = 0;
                TimeValue = valueIdx;
            }
            // Fires on every click or drag step, even when the value has not changed.
            if (ValueChanged != null)
            {
                ValueChanged(TimeMode, TimeValue.ToString("00"));
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);

            // A click carries no position, so the current mouse position is read and converted to
            // client coordinates.
            Point pt = PointToClient(Control.MousePosition);
            HandleClick(pt.X, pt.Y);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            _dragging = true;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _dragging = false;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_dragging)
            {
                HandleClick(e.X, e.Y);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The inner font is released unless it is still the shared default, matching the Font
            // setter.
            if (disposing && _innerFont != VMSFonts.Segoe_12_Bold) _innerFont.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // VMSTimePicker
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "VMSTimePicker";
            this.Size = new System.Drawing.Size(226, 160);
            this.ResumeLayout(false);
        }
    }
}

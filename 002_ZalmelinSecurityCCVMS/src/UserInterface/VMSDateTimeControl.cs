/*
 * A date and time picker control with a day-month-year text box and hour, minute and second boxes
 * in a centred row, and below them either a month calendar or a time picker. Entering a box calls
 * SetSelectionMode, which shows the matching picker and loads it from that box's text. Edits in a
 * valid box are pushed into the picker, and picker selections are written back into the boxes, so
 * the two stay in step. OnPaint frames each box grey when valid and red when not. GetSelectedDate
 * joins the calendar's day with the three time boxes, and SetTime fills all four boxes from a UTC
 * value shown in local time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Zalmelin.Security.CCVMS.Core;

namespace Zalmelin.Security.CCVMS.UserInterface
{
    /// <summary>
    /// Date and time picker control
    /// </summary>
    internal class VMSDateTimeControl : UserControl
    {
        /// <summary>
        /// Gap in pixels between the date box and the hour box, used by OnResize when it centres
        /// the row.
        /// </summary>
        private const int DATE_TIME_PXL_GAP = 16;
        /// <summary>
        /// Gap between the hour, minute and second boxes; OnResize counts it twice because there
        /// are two such gaps.
        /// </summary>
        private const int TIME_PXL_GAP = 5;

        /// <summary>
        /// The culture's short date pattern, read once. It formats calendar picks and the initial
        /// date, and SetTime uses it as the base for its padded format.
        /// </summary>
        private readonly string _dateFormat;
        /// <summary>
        /// ShowHotKeys shows each entry, and HideHotKeys hides and then removes each one.
        /// </summary>
        private readonly List<VMSToolTip> _tooltips = new List<VMSToolTip>();

        /// <summary>
        /// The constructor
        /// </summary>
        public VMSDateTimeControl()
        {
            // Must run first, because it creates the calendar, the boxes and the time picker that
            // the following lines use.
            InitializeComponent();

            // Has to be read before the boxes are filled below, since the current date is
            // formatted with it.
            _dateFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            // screen out all the dates that this control doesnt support
            calendar.MinDate = VMSConstants.DATE_MIN_VALUE;
            // Limits which days the calendar can select to the application's supported range.
            calendar.MaxDate = VMSConstants.DATE_MAX_VALUE;

            // The date box feeds the calendar, while the three time boxes share one handler that
            // feeds the time picker.
            txtDayMonthYr.OnValueChanged += OnDayMonthYearChanged;
            txtHr.OnValueChanged += OnDateBoxValueChanged;
            txtMin.OnValueChanged += OnDateBoxValueChanged;
            txtSec.OnValueChanged += OnDateBoxValueChanged;

            // Calendar and picker selections flow back into the boxes, which closes the two-way
            // link.
            calendar.DateSelected += OnCalendarDateSelected;

            timePicker.ValueChanged += OnTimePickerValueChanged;

            // Reading the clock once means the date, hour, minute and second all come from the
            // same instant.
            var now = DateTime.Now;
            txtDayMonthYr.Text = now.ToString(_dateFormat);
            // The "00" format pads to two digits, so hour 7 becomes "07".
            txtHr.Text = now.Hour.ToString("00");
            txtMin.Text = now.Minute.ToString("00");
            txtSec.Text = now.Second.ToString("00");
            // The control starts in date mode: the calendar is shown, the time picker is hidden,
            // and the calendar is loaded from the date box.
            SetSelectionMode(VMSDateSelectionMode.DayMonthYear);

        }

        /// <summary>
        /// Called when a date is selected on the calendar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnCalendarDateSelected(object sender, DateRangeEventArgs e)
        {
            // Only the range start is used; with MaxSelectionCount set to 1 in
            // InitializeComponent, that is the single picked day. The culture pattern keeps the
            // text parseable by OnDayMonthYearChanged.
            txtDayMonthYr.Text = e.Start.ToString(_dateFormat);
            // The repaint lets OnPaint redraw the box frames for the new text.
            Invalidate();
        }

        /// <summary>
        /// Called when the timeline emits a timechanged event
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="value"></param>
        private void OnTimePickerValueChanged(VmsTimePickerMode mode, string value)
        {
            // The picker reports which unit changed, and its value is written as text into the box
            // for that unit.
            switch (mode)
            {
                case VmsTimePickerMode.Hour:
                    txtHr.Text = value;
                    break;
                case VmsTimePickerMode.Minute:
                    txtMin.Text = value;
                    break;
                case VmsTimePickerMode.Second:
                    txtSec.Text = value;
                    break;
                default:
                    // Any mode other than hour, minute or second throws.
                    throw new NotImplementedException();
            }
            Invalidate();
        }

        /// <summary>
        /// Called when the date day box value is changed in the UI
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnDayMonthYearChanged(object sender, EventArgs e)
        {
            // Invalid text is not parsed, so the calendar keeps its last selection and OnPaint
            // marks the box red.
            if (txtDayMonthYr.IsValid)
            {
                // Parsing with the current culture matches the pattern the box was filled with.
                calendar.SelectionStart = DateTime.Parse(txtDayMonthYr.Text, CultureInfo.CurrentCulture.DateTimeFormat);
            }
            Invalidate();
        }

        /// <summary>
        /// Called when the hour,minute,second box is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnDateBoxValueChanged(object sender, EventArgs e)
        {
            // One handler serves all three time boxes, so the sender identifies the box that
            // changed.
            var textbox = (VMSDateTextbox)sender;
            if (textbox.IsValid)
            {
                // The parsed number is given to the time picker in whatever mode it is currently
                // in.
                timePicker.TimeValue = int.Parse(textbox.Text);
            }
            Invalidate();
        }

        /// <summary>
        /// Set the selection mode for the control - selecting day, hours, minutes etc
        /// </summary>
        /// <param name="mode"></param>
        void SetSelectionMode(VMSDateSelectionMode mode)
        {
            // Each branch hides the other picker, sets the picker's unit, loads it from the
            // matching box only when that box is valid, and then shows it.
            switch (mode)
            {
                case VMSDateSelectionMode.DayMonthYear:
                    timePicker.Visible = false;
                    if (txtDayMonthYr.IsValid)
                    {
                        calendar.SelectionStart = DateTime.Parse(txtDayMonthYr.Text, CultureInfo.CurrentCulture.DateTimeFormat);
                    }
                    calendar.Visible = true;
                    break;
                case VMSDateSelectionMode.Hour:
                    calendar.Visible = false;
                    timePicker.TimeMode = VmsTimePickerMode.Hour;
                    if (txtHr.IsValid)
                    {
                        // For example, hour text "09" becomes a picker value of 9.
                        timePicker.TimeValue = int.Parse(txtHr.Text);
                    }
                    timePicker.Visible = true;
                    break;
                case VMSDateSelectionMode.Minute:
                    calendar.Visible = false;
                    timePicker.TimeMode = VmsTimePickerMode.Minute;
                    if (txtMin.IsValid)
                    {
                        timePicker.TimeValue = int.Parse(txtMin.Text);
                    }
                    timePicker.Visible = true;
                    break;
                case VMSDateSelectionMode.Second:
                    calendar.Visible = false;
                    timePicker.TimeMode = VmsTimePickerMode.Second;
                    if (txtSec.IsValid)
                    {
                        timePicker.TimeValue = int.Parse(txtSec.Text);
                    }
                    timePicker.Visible = true;
                    break;
                default:
                    // Any other mode throws.
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Called when the control is resized
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            // The base handler runs before the children are repositioned.
            base.OnResize(e);

            //center the components
            int totalWidth = txtDayMonthYr.Width + txtHr.Width + txtMin.Width + txtSec.Width + DATE_TIME_PXL_GAP + 2 * TIME_PXL_GAP;
            // With the designer widths, the total is 85+19+19+19+16+2×5 = 168, and a width of 296
            // gives left = 64. The date box goes at 64, hour at 165, minute at 189 and second at
            // 213.
            int left = (Width - totalWidth) / 2;
            txtDayMonthYr.Left = left;
            left += txtDayMonthYr.Width + DATE_TIME_PXL_GAP;
            txtHr.Left = left;
            left += txtHr.Width + TIME_PXL_GAP;
            txtMin.Left = left;
            left += txtMin.Width + TIME_PXL_GAP;
            txtSec.Left = left;
            // The calendar and the picker are each centred on their own width, independent of the
            // row.
            calendar.Left = (Width - calendar.Width) / 2;
            timePicker.Left = (Width - timePicker.Width) / 2;
        }

        /// <summary>
        /// Called when the control is painted
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The base paint runs before the frames are composed.
            base.OnPaint(e);

            // Double buffered drawing avoids nasty flicker
            using (var bm = new Bitmap(Width, Height))
            {
                // All four frames go onto the off-screen bitmap, which is then copied to the
                // screen in a single draw.
                using (Graphics g = Graphics.FromImage(bm))
                {
                    // For invalid textboxes: draw them with red rectangles
                    // day month year box
                    g.DrawRectangle(txtDayMonthYr.IsValid ? Pens.LightGray : Pens.Red, GetControlRect(txtDayMonthYr));
                    // hour
                    g.DrawRectangle(txtHr.IsValid ? Pens.LightGray : Pens.Red, GetControlRect(txtHr));
                    // minute
                    g.DrawRectangle(txtMin.IsValid ? Pens.LightGray : Pens.Red, GetControlRect(txtMin));
                    // second
                    g.DrawRectangle(txtSec.IsValid ? Pens.LightGray : Pens.Red, GetControlRect(txtSec));
                }

                // Draw the entire drawing as one image to avoid flickering
                e.Graphics.DrawImageUnscaled(bm, 0, 0);


            }
        }

        /// <summary>
        /// Get the boundaries (electric fence) of the supplied control
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        private Rectangle GetControlRect(Control c)
        {
            // The rectangle starts one pixel left of and above the box and is one pixel wider and
            // taller. For a box at Left 64 and Width 85, the frame spans x 63 to 149 and encloses
            // box pixels 64 to 148.
            return new Rectangle(c.Left - 1, c.Top - 1, c.Width + 1, c.Height + 1);
        }

        /// <summary>
        /// Get the current selected date
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public bool GetSelectedDate(out DateTime time)
        {
            // All four boxes must be valid; otherwise the method returns false and sets time to
            // DateTime.MinValue.
            if (txtDayMonthYr.IsValid && txtHr.IsValid && txtMin.IsValid && txtSec.IsValid)
            {
                // The day comes from the calendar, not from the box text; the two match because a
                // valid date box always updates the calendar.
                var d = calendar.SelectionStart;
                // The time parts are parsed from the boxes' text. The result has Kind Unspecified
                // and holds the local wall-clock time that SetTime displays.
                time = new DateTime(d.Year, d.Month, d.Day, int.Parse(txtHr.Text), int.Parse(txtMin.Text), int.Parse(txtSec.Text));
                return true;
            }
            time = DateTime.MinValue;
            return false;
        }

        /// <summary>
        /// Shows hotkeys onscreen
        /// </summary>
        public void ShowHotKeys()
        {
            PointToScreen(Location);
            
            for (int i = 0; i < _tooltips.Count; i++)
            {
                // The list is left intact here so that HideHotKeys can hide the same tooltips
                // later.
                ShowInactiveWindow.ShowInactive(_tooltips[i]);
            }
        }
        /// <summary>
        /// HIdes any onscreen hotkeys
        /// </summary>
        public void HideHotKeys()
        {
            for (int i = 0; i < _tooltips.Count; i++)
            {
                _tooltips[i].Hide();
            }
            // After clearing, a second HideHotKeys call does nothing, and ShowHotKeys shows
            // nothing until entries are added again.
            _tooltips.Clear();
        }





        #region OnEnter events
        /// <summary>
        /// Called when the hour textbox is selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtHr_Enter(object sender, EventArgs e)
        {
            // Entering a box switches the panel below to the matching picker, and Invalidate
            // refreshes the frames.
            SetSelectionMode(VMSDateSelectionMode.Hour);
            Invalidate();
        }

        /// <summary>
        /// Called when the day month year textbox is selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtDayMonthYr_Enter(object sender, EventArgs e)
        {
            // Returns the panel to the calendar and loads it from the date box.
            SetSelectionMode(VMSDateSelectionMode.DayMonthYear);
            Invalidate();
        }

        /// <summary>
        /// Called when the minutes textbox is selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtMin_Enter(object sender, EventArgs e)
        {
            SetSelectionMode(VMSDateSelectionMode.Minute);
            Invalidate();
        }

        /// <summary>
        /// Called when the second textbox is selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtSec_Enter(object sender, EventArgs e)
        {
            SetSelectionMode(VMSDateSelectionMode.Second);
            Invalidate();
        }
        #endregion

        /// <summary>
        /// Set the time for the control
        /// </summary>
        /// <param name="timeUTC"></param>
        public void SetTime(DateTime timeUTC)
        {
            // The value is converted to local time first, so the boxes and GetSelectedDate both
            // work in local time.
            timeUTC = timeUTC.ToLocalTime();
            // setting the datetime
            // try to make the display use double digit dates and month numbers instead of %d %M
            string format = _dateFormat;
            // A single day letter is doubled; "M/d/yyyy" becomes "M/dd/yyyy", and the month step
            // below then gives "MM/dd/yyyy".
            if (!format.Contains("dd") && format.Contains("d"))
            {
                format = format.Replace("d", "dd");
            }
            if (!format.Contains("MM") && format.Contains("M"))
            {
                format = format.Replace("M", "MM");
            }
            // Two-digit years are widened so the box shows all four digits; a pattern that already
            // has "yyyy" is left unchanged.
            if (!format.Contains("yyyy") && format.Contains("yy"))
            {
                // try to make sure todays date is displayed the format we want it to be
                format = format.Replace("yy", "yyyy");
            }
            txtDayMonthYr.SetText(timeUTC.ToString(format));
            // Each time part is padded to two digits, in the same way as in the constructor.
            txtHr.SetText(timeUTC.Hour.ToString("00"));
            txtMin.SetText(timeUTC.Minute.ToString("00"));
            txtSec.SetText(timeUTC.Second.ToString("00"));
        }

        #region Layout
        /// <summary>
        /// Required by VS designer
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Child components are released only when disposing is true, before the base cleanup
            // runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Create required componentns
        /// </summary>
        private void InitializeComponent()
        {
            this.calendar = new System.Windows.Forms.MonthCalendar();
            this.txtMin = new Zalmelin.Security.CCVMS.UserInterface.VMSDateTextbox();
            this.txtSec = new Zalmelin.Security.CCVMS.UserInterface.VMSDateTextbox();
            this.txtHr = new Zalmelin.Security.CCVMS.UserInterface.VMSDateTextbox();
            this.txtDayMonthYr = new Zalmelin.Security.CCVMS.UserInterface.VMSDateTextbox();
            this.timePicker = new Zalmelin.Security.CCVMS.UserInterface.VMSTimePicker();
            this.SuspendLayout();
            // 
            // calendar
            // 
            this.calendar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.calendar.Location = new System.Drawing.Point(39, 23);
            this.calendar.MaxSelectionCount = 1;
            this.calendar.Name = "calendar";
            this.calendar.ShowToday = false;
            this.calendar.ShowTodayCircle = false;
            this.calendar.TabIndex = 18;
            // 
            // txtMin
            // 
            this.txtMin.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtMin.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtMin.Font = Zalmelin.Security.CCVMS.Core.VMSFonts.SansSerif_12_Regular;
            this.txtMin.ForeColor = System.Drawing.Color.Black;
            this.txtMin.Location = new System.Drawing.Point(184, 5);
            this.txtMin.Mode = Zalmelin.Security.CCVMS.UserInterface.VMSDateSelectionMode.Minute;
            this.txtMin.Name = "txtMin";
            this.txtMin.Size = new System.Drawing.Size(19, 19);
            this.txtMin.TabIndex = 2;
            this.txtMin.Text = "12";
            this.txtMin.Enter += new System.EventHandler(this.txtMin_Enter);
            // 
            // txtSec
            // 
            this.txtSec.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtSec.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtSec.Font = Zalmelin.Security.CCVMS.Core.VMSFonts.SansSerif_12_Regular;
            this.txtSec.ForeColor = System.Drawing.Color.Black;
            this.txtSec.Location = new System.Drawing.Point(209, 5);
            this.txtSec.Mode = Zalmelin.Security.CCVMS.UserInterface.VMSDateSelectionMode.Second;
            this.txtSec.Name = "txtSec";
            this.txtSec.Size = new System.Drawing.Size(19, 19);
            this.txtSec.TabIndex = 3;
            this.txtSec.Text = "12";
            this.txtSec.Enter += new System.EventHandler(this.txtSec_Enter);
            // 
            // txtHr
            // 
            this.txtHr.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtHr.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtHr.Font = Zalmelin.Security.CCVMS.Core.VMSFonts.SansSerif_12_Regular;
            this.txtHr.ForeColor = System.Drawing.Color.Black;
            this.txtHr.Location = new System.Drawing.Point(159, 5);
            this.txtHr.Mode = Zalmelin.Security.CCVMS.UserInterface.VMSDateSelectionMode.Hour;
            this.txtHr.Name = "txtHr";
            this.txtHr.Size = new System.Drawing.Size(19, 19);
            this.txtHr.TabIndex = 1;
            this.txtHr.Text = "12";
            this.txtHr.Enter += new System.EventHandler(this.txtHr_Enter);
            // 
            // txtDayMonthYr
            // 
            this.txtDayMonthYr.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtDayMonthYr.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtDayMonthYr.Font = Zalmelin.Security.CCVMS.Core.VMSFonts.SansSerif_12_Regular;
            this.txtDayMonthYr.ForeColor = System.Drawing.Color.Black;
            this.txtDayMonthYr.Location = new System.Drawing.Point(68, 5);
            this.txtDayMonthYr.Mode = Zalmelin.Security.CCVMS.UserInterface.VMSDateSelectionMode.DayMonthYear;
            this.txtDayMonthYr.Name = "txtDayMonthYr";
            this.txtDayMonthYr.Size = new System.Drawing.Size(85, 19);
            this.txtDayMonthYr.TabIndex = 0;
            this.txtDayMonthYr.Text = "21/05/1996";
            this.txtDayMonthYr.Enter += new System.EventHandler(this.txtDayMonthYr_Enter);
            // 
            // timePicker
            // 
            this.timePicker.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.timePicker.CircleColour = System.Drawing.Color.WhiteSmoke;
            this.timePicker.HighlightSelection = true;
            this.timePicker.HilightColour = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(128)))));
            this.timePicker.Location = new System.Drawing.Point(40, 35);
            this.timePicker.Name = "timePicker";
            this.timePicker.Size = new System.Drawing.Size(226, 160);
            this.timePicker.TabIndex = 19;
            this.timePicker.TimeMode = Zalmelin.Security.CCVMS.UserInterface.VmsTimePickerMode.Hour;
            this.timePicker.TimeValue = 11;
            this.timePicker.Visible = false;
            // 
            // VMSDateTimeControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.txtDayMonthYr);
            this.Controls.Add(this.txtHr);
            this.Controls.Add(this.txtMin);
            this.Controls.Add(this.txtSec);
            this.Controls.Add(this.calendar);
            this.Controls.Add(this.timePicker);
            this.Name = "VMSDateTimeControl";
            this.Size = new System.Drawing.Size(296, 195);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// These are the designer-created children; the calendar and the time picker share the area
        /// below the row, and SetSelectionMode shows only one at a time.
        /// </summary>
        private MonthCalendar calendar;
        private VMSDateTextbox txtMin;
        private VMSDateTextbox txtSec;
        private VMSDateTextbox txtHr;
        private VMSDateTextbox txtDayMonthYr;
        private VMSTimePicker timePicker;
        #endregion
    }
}

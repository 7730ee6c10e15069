/*
 * Provides two input helpers. VMSDateTextbox is an overwrite-only box for a date or for a single
 * hour, minute or second field: it swallows normal key handling, writes each digit over the
 * character at the caret, skips separators, and moves focus to a neighbouring control at either
 * end. It revalidates against the range that Mode chooses whenever its text is assigned.
 * VMSFadeLabel shows a coloured message and then fades it to transparent on a 50 ms timer before
 * hiding.
 */
namespace Zalmelin.Security.CCVMS.UserInterface
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using System.ComponentModel;

    using Zalmelin.Security.CCVMS.UserInterface;
    
    internal class VMSDateTextbox : TextBox
    {
        private readonly string _dateFormat;
        public VMSDateSelectionMode Mode { get; set; }
        public bool IsValid { get; private set; }
        public EventHandler OnValueChanged;
        private IContainer components;
        public override string Text
        {
            get { return base.Text; }
            // Every assignment, including the edits made in OnKeyDown, re-runs Validate, so
            // IsValid follows the text.
            set 
            {
                base.Text = value;
                Validate();
            }
        }
        public VMSDateTextbox()
        {
            InitializeComponent();
            _dateFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            
            BorderStyle = BorderStyle.FixedSingle;

            IsValid = true;
        }

        private void SelectTextFromIdx(int idx)
        {
            Select(idx, Text.Length - idx);
        }
        private void Validate()
        {
            DateTime result;
            int iResult;
            // Each mode checks both parsing and range: dates must parse in the current culture and
            // lie between DATE_MIN_VALUE and DATE_MAX_VALUE, hours must be 0 to 23, and minutes
            // and seconds 0 to 59. For example, 24 in Hour mode parses but fails the range check.
            switch(Mode)
            {
                case VMSDateSelectionMode.DayMonthYear:
                    IsValid = DateTime.TryParse(Text, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat, System.Globalization.DateTimeStyles.None, out result);
                    if (IsValid) 
                        IsValid = result >= Zalmelin.Security.CCVMS.Core.VMSConstants.DATE_MIN_VALUE
                            && result <= Zalmelin.Security.CCVMS.Core.VMSConstants.DATE_MAX_VALUE;
                    break;
                case VMSDateSelectionMode.Hour:
                    IsValid = Int32.TryParse(Text, out iResult);
                    if (IsValid) IsValid = iResult >= 0 && iResult <= 23;
                    break;
                case VMSDateSelectionMode.Minute:
                case VMSDateSelectionMode.Second:
                    IsValid = Int32.TryParse(Text, out iResult);
                    if (IsValid) IsValid = iResult >= 0 && iResult <= 59;
                    break;
            }
        }
        
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Every key is marked handled, so the base TextBox never edits the text itself.
            e.Handled = true;

            KeysConverter kc = new KeysConverter();
            
            string keystring = kc.ConvertToString(e.KeyCode);
            
            keystring = keystring.Replace("NumPad", "");

            int start = SelectionStart;
            bool selctionChanged = true;

            // Backspace deletes nothing and walks left to the previous digit. With 12/05 and the
            // caret at 3, start steps to 2 (the slash) and then to 1, so the selection begins at
            // the 2. At index 0, focus moves to the previous control instead.
            if (e.KeyCode == Keys.Back)
            {
                // non-deleting navigate left
                // Use Backwards to allow for non-editable sections of the Text (such as the seperator)
                do
                {
                    if (start == 0)
                    {
                        var ctrl = Parent.GetNextControl(this, false);
                        if (ctrl != null) ctrl.Focus();
                        return;
                    }
                    start--;
                }
                while (Char.IsDigit(Text[start]) == false);

                if (selctionChanged)
                    SelectTextFromIdx(start);
                
                return;
            }
            else if (e.KeyCode != Keys.Delete && keystring.Length == 1)
            {
                // Attempt to navigate and insert
                    if (char.IsDigit(keystring[0]) == false) return;

                    // A caret at or past the end has no character to overwrite, so the digit is
                    // dropped.
                    if (SelectionStart >= Text.Length) return;

                    // Remove followed by Insert at the same index overwrites one character, which
                    // keeps the length and the separator positions fixed.
                    Text = Text.Remove(SelectionStart, 1);
                    Text = Text.Insert(start, keystring);

                    selctionChanged = true;

                // Navigate (remember, non 0-9's have to be skipped
                do
                {
                    // After the write, the caret advances to the next digit. Typing 7 at index 1
                    // of 12/05 gives 17/05 and selects from index 3.
                    start++;
                    if (start >= Text.Length) 
                    {
                        // Past the end, a Second field raises OnValueChanged itself and other
                        // modes move focus to the next control. This path returns before the
                        // shared notification below.
                        if (Mode == VMSDateSelectionMode.Second)
                        {
                            if (OnValueChanged != null) OnValueChanged(this, new EventArgs());
                        }
                        else
                        {
                            var next = Parent.GetNextControl(this, true);
                            if (next != null) next.Focus();
                        }

                        Validate();
                        return;
                    }
                }
                while (Char.IsDigit(Text[start]) == false);

                if (selctionChanged)
                    SelectTextFromIdx(start);
            }
            else
            {
                // Delete and keys whose name is longer than one character, such as the arrow keys,
                // change nothing.
                return;
            }
            

            Validate();

            if (OnValueChanged != null)
                OnValueChanged(this, new EventArgs());
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Suppressing KeyPress stops typed characters from reaching the text other than
            // through OnKeyDown.
            e.Handled = true;
            return;
        }
        protected override void OnKeyUp(KeyEventArgs e)
        {
            e.Handled = true;
            return;
        }
        protected override void OnClick(EventArgs e)
        {
            SelectTextFromIdx(0);
            base.OnClick(e);
        }
        protected override void OnGotFocus(EventArgs e)
        {
            // Selecting from index 0 means the first digit typed overwrites the first character.
            SelectTextFromIdx(0);
        }

        /// <summary>
        /// Unlike assigning Text directly, this also raises OnValueChanged.
        /// </summary>
        public void SetText(string text)
        {
            Text = text;
            Validate();

            if (OnValueChanged != null)
                OnValueChanged(this, new EventArgs());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }

    internal class VMSFadeLabel : System.Windows.Forms.Label
    {
        private Timer fadeTimer = new Timer();
        private const int TIMER_INTERVAL_MILLI = 50;
        private Color _bgColor = Color.Red;
        private double _opacity;
        private double _decrementValue;
        private IContainer components;

        public VMSFadeLabel()
        {
            fadeTimer.Interval = TIMER_INTERVAL_MILLI;
            fadeTimer.Tick += new EventHandler(fadeTimer_Tick);
            fadeTimer.Enabled = false;

            // WinForms rejects a BackColor with alpha below 255 unless this style is set, and each
            // fade tick assigns such a colour.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            Visible = false;
        }
        
        private void fadeTimer_Tick(object sender, EventArgs e)
        {
            // Opacity runs on a 0 to 100 scale. Once it falls below zero, it is clamped, the timer
            // stops and the label hides.
            _opacity -= _decrementValue;

            if (_opacity < 0)
            {
                _opacity = 0;
                fadeTimer.Enabled = false;
                Visible = false;
            }

            // Alpha is opacity / 100 * 255, so 50 gives 127. It applies to both the chosen
            // background and the black text.
            BackColor = Color.FromArgb((int)(_opacity / 100 * 255), _bgColor);
            ForeColor = Color.FromArgb((int)(_opacity / 100 * 255), Color.Black);
        }

        public void ShowWithAnimatedFadeOut(Color bgColor, string text, int fadeMilli)
        {
            // The duration must be a whole number of ticks: 120 is rejected and 1000 is accepted.
            if (fadeMilli == 0 || fadeMilli % TIMER_INTERVAL_MILLI != 0)
                throw new Exception("Fade time must be a multiple of 50 and non-zero");

            Visible = false;
            _bgColor = bgColor;
            _opacity = 100;
            Visible = true;
            
            Text = text;

            // The 100 opacity points are spread over the tick count, so 1000 ms gives 20 ticks of
            // 5 each.
            _decrementValue = 100.0 / (fadeMilli / TIMER_INTERVAL_MILLI);
            fadeTimer.Enabled = true;
        }

        protected override void Dispose(bool disposing)
        {
            // The fade timer is not in components, so it is stopped and released here.
            if (disposing)
                fadeTimer.Dispose();

            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            Name = "VMSFadeLabel";
            Size = new Size(196, 47);
            ResumeLayout(false);
        }
    }
}

/*
 * A WPF time picker that keeps one time of day as a tick count and shows it as separate hours,
 * minutes and seconds text boxes. Every change, whether a typed digit, an arrow key or an up/down
 * button, ends in the ACRTime setter, which clamps to MinTimeSpan and MaxTimeSpan and then redraws
 * all three boxes through ShowTime. The text-input handlers build a candidate field value from the
 * typed character and the existing text, clamp it, and move the caret or focus forward. The KeyUp
 * handlers move focus between boxes at their edges and step the box's own unit, while the buttons
 * step whichever unit was last focused.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ACR.JR2K
{
    public partial class ACRTimePicker
    {
        public TimeSpan MaxTimeSpan
        {
            get { return _maxTimeSpan; }
            set { _maxTimeSpan = value; }
        }

        public TimeSpan MinTimeSpan
        {
            get { return _minTimeSpan; }
            set { _minTimeSpan = value; }
        }

        /// <summary>
        /// After any up/down step the whole time is rounded down to a multiple of this span.
        /// </summary>
        public TimeSpan Increment
        {
            get { return _increment; }
            set { _increment = value; }
        }

        /// <summary>
        /// A value of zero or less turns off stepping of seconds, because incrementDecrement only
        /// changes a unit when its step is positive.
        /// </summary>
        public int SecondsIncDec
        {
            get { return _secondsIncDec; }
            set { _secondsIncDec = value; }
        }

        public int MinutesIncDec
        {
            get { return _minutesIncDec; }
            set { _minutesIncDec = value; }
        }

        public int HoursIncDec
        {
            get { return _hoursIncDec; }
            set { _hoursIncDec = value; }
        }

        /// <summary>
        /// _tickTime starts at -1 for "never set", and the getter reports that as zero.
        /// </summary>
        public TimeSpan ACRTime
        {
            get
            {
                if (_tickTime > 0)
                    return new TimeSpan(_tickTime);
                return new TimeSpan(0);
            }
            set
            {
                // An unchanged value still redraws the boxes, which a typed key may have emptied.
                if (value.Ticks == _tickTime) { ShowTime(); return; }
                // Max is applied before min, so if MinTimeSpan exceeds MaxTimeSpan the result is
                // MinTimeSpan.
                if (value.Ticks > _maxTimeSpan.Ticks) value = _maxTimeSpan;
                if (value.Ticks < _minTimeSpan.Ticks) value = _minTimeSpan;
                _tickTime = value.Ticks;
                ShowTime();
            }
        }

        TimeSpan _maxTimeSpan = new TimeSpan(23, 59, 59);
        TimeSpan _minTimeSpan = new TimeSpan(0, 0, 0);
        TimeSpan _increment = new TimeSpan(0, 0, 1);
        int _secondsIncDec = 1;
        int _minutesIncDec = 1;
        int _hoursIncDec = 1;
        /// <summary>
        /// Unit index taken from the focused box's Tag; 0, 1 and 2 select hours, minutes and
        /// seconds in incrementDecrement, and it stays 0 (hours) until a box gains focus.
        /// </summary>
        int _selected;
        TextBox _selectedTextBox;
        long _tickTime = -1;

        public ACRTimePicker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ACRTime is set only after InitializeComponent because its setter writes into the text
        /// boxes.
        /// </summary>
        public ACRTimePicker(TimeSpan ts)
        {
            InitializeComponent();
            ACRTime = ts;
        }

        void ShowTime()
        {
            txtHours.Text = ACRTime.Hours.ToString();
            txtMins.Text = ACRTime.Minutes.ToString();
            txtSecs.Text = ACRTime.Seconds.ToString();
        }

        /// <summary>
        /// Steps one unit with no carry into the next unit, clamping it within its own range; for
        /// example 10:30:58 plus 5 seconds gives 63 seconds, clamped to 59, so the result is
        /// 10:30:59.
        /// </summary>
        void incrementDecrement(int unit, bool incrOrDecr)
        {
            int hour, minute, second;
            TimeSpan ts;

            ts = ACRTime;
            hour = ts.Hours;
            minute = ts.Minutes;
            second = ts.Seconds;

            switch (unit)
            {
                case 0:
                    if (_hoursIncDec > 0)
                    {
                        hour = incrOrDecr ? hour + _hoursIncDec : hour - _hoursIncDec;
                        if (hour < 0) hour = 0;
                        if (hour > 23) hour = 23;
                    }
                    break;
                case 1:
                    if (_minutesIncDec > 0)
                    {
                        minute = incrOrDecr ? minute + _minutesIncDec : minute - _minutesIncDec;
                        if (minute < 0) minute = 0;
                        if (minute > 59) minute = 59;
                    }
                    break;
                case 2:
                    if (_secondsIncDec > 0)
                    {
                        second = incrOrDecr ? second + _secondsIncDec : second - _secondsIncDec;
                        if (second < 0) second = 0;
                        if (second > 59) second = 59;
                    }
                    break;
                default:
                    break;
            }
            ts = new TimeSpan(hour, minute, second);
            // Floors to a multiple of _increment; with a 15-minute increment, 10:07:00 becomes
            // 10:00:00, and this rounding runs even when the unit's step is turned off.
            long time = (ts.Ticks / _increment.Ticks) * _increment.Ticks;

            ACRTime = new TimeSpan(time);
        }

        /// <summary>
        /// Merges a typed character with the current text by caret position: with two digits, caret
        /// 0 replaces the first ("12", "3" gives "32") and any other caret replaces the second;
        /// with fewer, the character is prepended or appended ("5", caret at end, "7" gives "57").
        /// </summary>
        static string AdjustText(TextBox textBox, string newText)
        {
            if (textBox.Text.Length == 2)
            {
                if (textBox.CaretIndex == 0)
                    return newText + textBox.Text[1];
                else
                    return textBox.Text[0] + newText;
            }
            else
            {
                if (textBox.CaretIndex == 0)
                    return newText + textBox.Text;
                else
                    return textBox.Text + newText;
            }
        }

        void btnDOWN_Click(object sender, RoutedEventArgs e)
        {
            incrementDecrement(_selected, false);
        }

        void btnUP_Click(object sender, RoutedEventArgs e)
        {
            incrementDecrement(_selected, true);
        }

        /// <summary>
        /// Selecting all here means the next typed digit first clears the box in the input handler,
        /// so it starts a new value rather than being merged.
        /// </summary>
        void textbox_GotFocus(object sender, RoutedEventArgs e)
        {
            _selectedTextBox = (TextBox)sender;
            _selected = Int32.Parse(_selectedTextBox.Tag.ToString());
            _selectedTextBox.SelectAll();
        }

        /// <summary>
        /// The caret index is read before the text is altered, since removing the selection and the
        /// redraw through ACRTime both rewrite the text.
        /// </summary>
        void txtHours_TextChanged(object sender, TextCompositionEventArgs e)
        {
            TimeSpan ts;
            int hour, value, caretIndex;

            ts = ACRTime;
            hour = ts.Hours;
            caretIndex = txtHours.CaretIndex;

            // With the whole box selected, "12" becomes empty, so typing "3" makes AdjustText
            // return "3" and the hour becomes 3.
            if (txtHours.SelectionLength > 0)
                txtHours.Text = txtHours.Text.Remove(txtHours.SelectionStart, txtHours.SelectionLength);
            // Input that is not a number keeps the current hour, so the setter only redraws the
            // old value.
            if (Int32.TryParse(AdjustText(txtHours, e.Text), out value))
            {
                if (value < 0) value = 0;
                if (value > 23) value = 23;
            }
            else
                value = hour;
            ACRTime = new TimeSpan(value, ts.Minutes, ts.Seconds);
            // The first digit leaves the caret after itself, ready for a second; typing at any
            // other position finishes the field and moves to minutes.
            if (caretIndex == 0)
                txtHours.CaretIndex = 1;
            else
                txtMins.Focus();

            // Marked handled so the text box never inserts the character itself, since ShowTime
            // has already written the resulting text.
            e.Handled = true;
        }

        /// <summary>
        /// Same steps as the hours handler, clamped to 0–59 and moving to seconds after the second
        /// digit.
        /// </summary>
        void txtMins_TextChanged(object sender, TextCompositionEventArgs e)
        {
            TimeSpan ts;
            int minute, value, caretIndex;

            ts = ACRTime;
            caretIndex = txtMins.CaretIndex;
            minute = ts.Minutes;

            if (txtMins.SelectionLength > 0)
                txtMins.Text = txtMins.Text.Remove(txtMins.SelectionStart, txtMins.SelectionLength);
            if (Int32.TryParse(AdjustText(txtMins, e.Text), out value))
            {
                if (value < 0) value = 0;
                if (value > 59) value = 59;
            }
            else
                value = minute;
            ACRTime = new TimeSpan(ts.Hours, value, ts.Seconds);
            if (caretIndex == 0)
                txtMins.CaretIndex = 1;
            else
                txtSecs.Focus();

            e.Handled = true;
        }

        /// <summary>
        /// Same steps as the minutes handler, but as the last box it has nowhere to move focus
        /// after the second digit.
        /// </summary>
        void txtSecs_TextChanged(object sender, TextCompositionEventArgs e)
        {
            TimeSpan ts;
            int second, value, caretIndex;

            ts = ACRTime;
            caretIndex = txtSecs.CaretIndex;
            second = ts.Seconds;

            if (txtSecs.SelectionLength > 0)
                txtSecs.Text = txtSecs.Text.Remove(txtSecs.SelectionStart, txtSecs.SelectionLength);
            if (Int32.TryParse(AdjustText(txtSecs, e.Text), out value))
            {
                if (value < 0) value = 0;
                if (value > 59) value = 59;
            }
            else
                value = second;
            ACRTime = new TimeSpan(ts.Hours, ts.Minutes, value);
            if (caretIndex == 0) txtSecs.CaretIndex = 1;

            e.Handled = true;
        }

        /// <summary>
        /// Left does nothing because hours is the first box; Up and Down always step hours,
        /// whatever _selected holds.
        /// </summary>
        void txtHours_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Left:
                    break;
                case Key.Right:
                    if (txtHours.CaretIndex == txtHours.Text.Length) txtMins.Focus();
                    break;
                case Key.Up:
                    incrementDecrement(0, true);
                    break;
                case Key.Down:
                    incrementDecrement(0, false);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Left at the start moves back to hours and Right at the end moves on to seconds.
        /// </summary>
        void txtMins_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Left:
                    if (txtMins.CaretIndex == 0) txtHours.Focus();
                    break;
                case Key.Right:
                    if (txtMins.CaretIndex == txtMins.Text.Length) txtSecs.Focus();
                    break;
                case Key.Up:
                    incrementDecrement(1, true);
                    break;
                case Key.Down:
                    incrementDecrement(1, false);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Right does nothing because seconds is the last box.
        /// </summary>
        void txtSecs_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Left:
                    if (txtSecs.CaretIndex == 0)
                        txtMins.Focus();
                    break;
                case Key.Right:
                    break;
                case Key.Up:
                    incrementDecrement(2, true);
                    break;
                case Key.Down:
                    incrementDecrement(2, false);
                    break;
                default:
                    break;
            }
        }
    }
}

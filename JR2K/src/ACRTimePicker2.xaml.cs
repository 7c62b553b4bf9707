/*
 * Edits a time of day in three text boxes for hours, minutes and seconds, with optional AM/PM
 * controls. The value lives in one tick count read and written through ACRTime, whose setter
 * clamps it to the minimum and maximum and then redraws every box through ShowTime. Arrow buttons
 * and Up/Down keys go through incrementDecrement, which rebuilds the time, rounds it down to a
 * multiple of Increment and assigns it back. Typed characters are merged into the box's text by
 * AdjustText, parsed, clamped and assigned, then the caret or focus moves on, and Left/Right keys
 * cross between boxes at their edges.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace ACR.JR2K
{
    public partial class ACRTimePicker2 : UserControl
    {
        #region Fields
        /// <summary>
        /// Upper bound applied by the ACRTime setter: larger values are clamped to it, or shifted
        /// back twelve hours in AM/PM mode.
        /// </summary>
        private TimeSpan _maxTimeSpan = new TimeSpan(23, 59, 59);
        private TimeSpan _minTimeSpan = new TimeSpan(0, 0, 0);
        private bool _isAMPM;
        /// <summary>
        /// Whether the shown time is afternoon; ShowTime sets it from the value, the AM/PM step
        /// flips it, and incrementDecrement rebuilds the hour from it.
        /// </summary>
        private bool _isPM;
        /// <summary>
        /// Grid that stepped times are rounded down to; with 15 minutes, 10:07:30 becomes 10:00:00.
        /// Only incrementDecrement applies it, not typed input.
        /// </summary>
        private TimeSpan _increment = new TimeSpan(0, 0, 1);
        /// <summary>
        /// Step sizes for the arrow buttons and keys; zero or less makes that unit's step do
        /// nothing.
        /// </summary>
        private int _secondsIncDec = 1;
        private int _minutesIncDec = 1;
        private int _hoursIncDec = 1;

        private int _selected;
        private TextBox _selectedTextBox;

        /// <summary>
        /// Current value in ticks; -1 means never set, and the ACRTime getter reports anything not
        /// above zero as zero.
        /// </summary>
        private Int64 _tickTime = -1;
        #endregion

        #region Constructor
        public ACRTimePicker2()
        {
            InitializeComponent();
        }

        public ACRTimePicker2(TimeSpan ts)
        {
            InitializeComponent();
            ACRTime = ts;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Shows or hides the AM/PM text and buttons; the boxes are not redrawn here, so the hour
        /// format changes at the next ShowTime.
        /// </summary>
        public bool IsAMPM
        {
            get { return _isAMPM; }
            set
            {
                _isAMPM = value;

                Visibility ampmVis = Visibility.Collapsed;
                if (_isAMPM)
                    ampmVis = Visibility.Visible;

                btnDOWNAMPM.Visibility = ampmVis;
                btnUPAMPM.Visibility = ampmVis;
                txtAMPM.Visibility = ampmVis;
            }
        }

        public TimeSpan MaxTimeSpan
        {
            get { return _maxTimeSpan; }
            set
            {
                _maxTimeSpan = value;
                // Setting a maximum also clears the twelve-hour flag, so later over-range values
                // clamp to this maximum instead of losing twelve hours.
                _isAMPM = false;
            }
        }

        public TimeSpan Increment
        {
            get { return _increment; }
            set { _increment = value; }
        }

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

        public TimeSpan ACRTime
        {
            get {
                if (_tickTime > 0)
                    return new TimeSpan(_tickTime);
                else
                    return new TimeSpan(0);
            }
            set
            {
                // Assigning the current value only redraws the boxes, which a typed key may have
                // emptied.
                if (value.Ticks != _tickTime)
                {
                    // In AM/PM mode, 25:00 against the default maximum becomes 13:00; otherwise it
                    // is clamped to 23:59:59.
                    if (value.Ticks > _maxTimeSpan.Ticks)
                    {
                        if (_isAMPM)
                            value = value.Subtract(new TimeSpan(12, 0, 0));
                        else
                            value = _maxTimeSpan;
                    }
                    if (value.Ticks < _minTimeSpan.Ticks)
                    {
                        value = _minTimeSpan;
                    }

                    // Store before redrawing, because ShowTime reads the value back through the
                    // getter.
                    _tickTime = value.Ticks;
                    ShowTime();
                }
                else
                    ShowTime();
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Writes the value into the boxes without zero padding, so 9:05:07 shows as 9, 5 and 7.
        /// </summary>
        private void ShowTime()
        {
            if (_isAMPM)
            {
                if (ACRTime >= new TimeSpan(12, 0, 0))
                {
                    txtAMPM.Text = "PM";
                    _isPM = true;
                }
                else
                {
                    txtAMPM.Text = "AM";
                    _isPM = false;
                }

                // Twelve-hour display shows 12:xx as hour 0 with PM and 13:xx as 1 with PM.
                txtHours.Text = (ACRTime.Hours % 12).ToString();
            }
            else
            {
                txtHours.Text = (ACRTime.Hours).ToString();
            }

            txtMins.Text = (ACRTime.Minutes).ToString();
            txtSecs.Text = (ACRTime.Seconds).ToString();
        }

        /// <summary>
        /// Steps the unit up when incrOrDecr is true, down otherwise. Units clamp at their ends
        /// rather than carrying, so 23 hours plus 1 stays 23 and 10 seconds minus 15 becomes 0.
        /// </summary>
        private void incrementDecrement(int unit, bool incrOrDecr)
        {
            // 0 = hr, 1=min, 2=sec, 3=AM/PM
            int[] ints;
            int hrs, mins, secs;

            ints = new int[] { ACRTime.Hours, ACRTime.Minutes, ACRTime.Seconds };
            hrs = ints[0]; mins = ints[1]; secs = ints[2];

            switch (unit)
            {
                case 0: // hrs
                    if (_hoursIncDec > 0)
                    {
                        hrs = incrOrDecr ? hrs + _hoursIncDec : hrs - _hoursIncDec;
                        if (hrs < 0)
                            hrs = 0;
                        if (hrs > 23)
                            hrs = 23;
                    }
                    break;

                case 1: // mins
                    if (_minutesIncDec > 0)
                    {
                        mins = incrOrDecr ? mins + _minutesIncDec : mins - _minutesIncDec;
                        if (mins < 0)
                            mins = 0;
                        if (mins > 59)
                            mins = 59;
                    }
                    break;

                case 2: // secs
                    if (_secondsIncDec > 0)
                    {
                        secs = incrOrDecr ? secs + _secondsIncDec : secs - _secondsIncDec;
                        if (secs < 0)
                            secs = 0;
                        if (secs > 59)
                            secs = 59;
                    }
                    break;
                case 3: // AM/PM

                    // Flipping only the flag is enough, because the hour is rebuilt from it below.
                    _isPM = !_isPM;

                    break;

            }

            if (_isAMPM)
            {
                // Rebuilds the hour from its twelve-hour part and the flag, which keeps hour steps
                // inside the current half of the day: 11 AM plus one hour gives 12, which becomes
                // 0, so 00:00.
                hrs %= 12;
                if (_isPM)
                    hrs += 12;
            }

            TimeSpan newTime = new TimeSpan(hrs, mins, secs);
            // Integer division then multiplication give a whole number of Increment steps;
            // whichever branch runs, the result is rounded down.
            long rem = newTime.Ticks / _increment.Ticks;

            long diff = newTime.Ticks - (rem * _increment.Ticks);

            if (diff > 0)
            {
                rem = rem * _increment.Ticks;
            }
            else
            {
                rem = rem * _increment.Ticks;
            }

            // The setter applies the maximum and minimum and redraws the boxes.
            ACRTime = new TimeSpan(rem);
        }

        /// <summary>
        /// Returns the text the box would hold with newText inserted at the caret, at most two
        /// characters. With two, the typed one replaces the digit at the caret: "12" with caret 0
        /// and "3" gives "32", otherwise "13". With fewer it is prepended or appended: "5" with
        /// caret 1 and "9" gives "59".
        /// </summary>
        private static string AdjustText(TextBox textBox, string newText)
        {
            if (textBox.Text.Length == 2)
            {
                if (textBox.CaretIndex == 0)
                    newText = newText + textBox.Text[1];
                else
                    newText = textBox.Text[0] + newText;
            }
            else
            {
                if (textBox.CaretIndex == 0)
                    newText = newText + textBox.Text;
                else
                    newText = textBox.Text + newText;
            }

            return newText;
        }
        #endregion

        #region Events

        /// <summary>
        /// Each button's Tag holds the unit code incrementDecrement expects.
        /// </summary>
        private void btnDOWN_Click(object sender, RoutedEventArgs e)
        {
            int unit = int.Parse((sender as Button).Tag.ToString());
            incrementDecrement(unit, false);
        }

        private void btnUP_Click(object sender, RoutedEventArgs e)
        {
            int unit = int.Parse((sender as Button).Tag.ToString());
            incrementDecrement(unit, true);
        }

        private void textbox_GotFocus(object sender, RoutedEventArgs e)
        {
            _selectedTextBox = (TextBox)sender;
            _selected = int.Parse(_selectedTextBox.Tag.ToString());
            // Selecting everything means the next typed character replaces the whole value, since
            // the input handlers delete the selection before merging.
            _selectedTextBox.SelectAll();
        }

        /// <summary>
        /// Handles one typed character itself instead of letting the box insert it; the old hours
        /// and the caret are read before the selection is removed.
        /// </summary>
        private void txtHours_TextChanged(object sender, TextCompositionEventArgs e)
        {
            int hr, hrs, caretIndex;

            hrs = ACRTime.Hours;
            caretIndex = txtHours.CaretIndex;

            if (txtHours.SelectionLength > 0)
                txtHours.Text = txtHours.Text.Remove(txtHours.SelectionStart, txtHours.SelectionLength);

            // Non-numeric input falls back to the previous hours, so letters change nothing;
            // numbers clamp to 0–23, e.g. "2" then "9" at caret 1 gives 29, stored as 23.
            if (int.TryParse(AdjustText(txtHours, e.Text), out hr))
            {
                if (hr < 0)
                    hr = 0;
                if (hr > 23)
                    hr = 23;
            }
            else
            {
                hr = hrs;
            }

            // Assigning redraws the box even when the hour is unchanged, replacing what the
            // selection removal left.
            ACRTime = new TimeSpan(hr, ACRTime.Minutes, ACRTime.Seconds);

            // After a digit typed at the start, the caret moves past it for a second digit;
            // otherwise the field is done and focus moves to minutes.
            if (caretIndex == 0)
                txtHours.CaretIndex = 1;
            else
                txtMins.Focus();

            // Marks the input handled so the box does not insert the character on top of the
            // redrawn text.
            e.Handled = true;
        }

        /// <summary>
        /// Same steps as the hours handler, clamped to 0–59 and moving on to the seconds box.
        /// </summary>
        private void txtMins_TextChanged(object sender, TextCompositionEventArgs e)
        {
            int min, caretIndex, mins;

            caretIndex = txtMins.CaretIndex;
            mins = ACRTime.Minutes;

            if (txtMins.SelectionLength > 0)
                txtMins.Text = txtMins.Text.Remove(txtMins.SelectionStart, txtMins.SelectionLength);


            if (int.TryParse(AdjustText(txtMins, e.Text), out min))
            {
                if (min < 0)
                    min = 0;
                if (min > 59)
                    min = 59;
            }
            else
            {
                min = mins;
            }

            ACRTime = new TimeSpan(ACRTime.Hours, min, ACRTime.Seconds);

            if (caretIndex == 0)
                txtMins.CaretIndex = 1;
            else
                txtSecs.Focus();

            e.Handled = true;
        }

        /// <summary>
        /// Same steps for seconds; as the last box it has no next field, so the caret stays put
        /// when not at the start.
        /// </summary>
        private void txtSecs_TextChanged(object sender, TextCompositionEventArgs e)
        {
            int sec, secs, caretIndex;
            caretIndex = txtSecs.CaretIndex;
            secs = ACRTime.Seconds;

            if (txtSecs.SelectionLength > 0)
                txtSecs.Text = txtSecs.Text.Remove(txtSecs.SelectionStart, txtSecs.SelectionLength);


            if (int.TryParse(AdjustText(txtSecs, e.Text), out sec))
            {
                if (sec < 0)
                    sec = 0;
                if (sec > 59)
                    sec = 59;
            }
            else
            {
                sec = secs;
            }

            ACRTime = new TimeSpan(ACRTime.Hours, ACRTime.Minutes, sec);

            if (caretIndex == 0)
                txtSecs.CaretIndex = 1;

            e.Handled = true;
        }


        /// <summary>
        /// Right at the end of the text moves to minutes, Left does nothing in this first box, and
        /// Up/Down step the hours as the buttons do.
        /// </summary>
        private void txtHours_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Right:
                    if (txtHours.CaretIndex == txtHours.Text.Length)
                        txtMins.Focus();
                    break;
                case Key.Left:
                    return;
                case Key.Up:
                    incrementDecrement(0, true);
                    break;
                case Key.Down:
                    incrementDecrement(0, false);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Left at the start returns to hours and Right at the end goes to seconds, so the caret
        /// can cross boxes.
        /// </summary>
        private void txtMins_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Left:
                    if (txtMins.CaretIndex == 0)
                        txtHours.Focus();
                    break;
                case Key.Right:
                    if (txtMins.CaretIndex == txtMins.Text.Length)
                        txtSecs.Focus();
                    break;
                case Key.Up:
                    incrementDecrement(1, true);
                    break;
                case Key.Down:
                    incrementDecrement(1, false);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Mirror of the hours handler: Right is ignored in the last box, and Left at the start
        /// returns to minutes.
        /// </summary>
        private void txtSecs_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Right:
                    return;
                case Key.Left:
                    if (txtSecs.CaretIndex == 0)
                        txtMins.Focus();
                    break;
                case Key.Up:
                    incrementDecrement(2, true);
                    break;
                case Key.Down:
                    incrementDecrement(2, false);
                    break;
                default:
                    return;
            }
        }
        #endregion

    }
}

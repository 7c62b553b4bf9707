using System;
using System.Windows;
using System.Windows.Media;

namespace ACR.JR2K
{
    /// <summary>
    /// Picks the delayed start: opens at the given UTC time shown in local time, and after OK
    /// StartDelay holds the chosen moment in UTC.
    /// </summary>
    public partial class StartDelayPicker : Window
    {
        private readonly DateTime _opened;

        public StartDelayPicker(DateTime utcStart)
        {
            InitializeComponent();
            _opened = utcStart.ToLocalTime();
            dpStartDate.SelectedDate = _opened.Date;
            tpStartTime.ACRTime = _opened.TimeOfDay;
            StartDelay = utcStart;
            DateTimeFormat = "G";
        }

        /// <summary>
        /// Format of the current time shown under the picker.
        /// </summary>
        public string DateTimeFormat
        {
            get { return _dateTimeFormat; }
            set
            {
                _dateTimeFormat = value;
                txtNow.Text = "Now: " + _opened.ToString(value);
            }
        }
        private string _dateTimeFormat;

        public Brush BorderBackground
        {
            get { return MainBorder.Background; }
            set { MainBorder.Background = value; }
        }

        /// <summary>
        /// The chosen start in UTC.
        /// </summary>
        public DateTime StartDelay { get; private set; }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DateTime date = dpStartDate.SelectedDate ?? _opened.Date;
            StartDelay = DateTime.SpecifyKind(date.Date + tpStartTime.ACRTime, DateTimeKind.Local).ToUniversalTime();
            DialogResult = true;
        }
    }
}

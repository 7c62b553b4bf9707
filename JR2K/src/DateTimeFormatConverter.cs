using System;
using System.Windows.Data;
using System.Windows;

namespace ACR.JR2K
{
    /// <summary>
    /// Treats the incoming DateTime as UTC and shows it in local time using OutputFormat. A null
    /// value gives UnsetValue, so the binding falls back to its default.
    /// </summary>
    public class DateTimeFormatConverter : IValueConverter
    {
        /* 
         * use one of the standard .NET format strings for the output,
         * or specify a custom format; the value is shown in local time
         */
        private string _outputFormat = "D";

        public string OutputFormat
        {
            get
            {
                return _outputFormat;
            }
            set
            {
                _outputFormat = value;
            }
        } // use 'D' for dates as well as times


        private bool? _is24Hour = null; // default is use OS-default
        /// <summary>
        /// Reads true only when it was set to true; the unset null state reads false. Convert never
        /// consults it, so only OutputFormat shapes the text.
        /// </summary>
        public bool Is24Hour
        {
            get
            {
                return (_is24Hour == true);
            }
            set
            {
                _is24Hour = value;
            }
         }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, 
            object parameter, 
            System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                DateTime val = (DateTime)value;

                        // now convert the UTC to local time
                        val = val.ToLocalTime();
                // Formats with the current thread culture; the culture argument is not used.
                string sTime = (val.ToString(this._outputFormat));
                return (sTime);
            }
            else
            {
                return (DependencyProperty.UnsetValue);
            }
        }

        public object ConvertBack(object value, 
            Type targetType, 
            object parameter, 
            System.Globalization.CultureInfo culture)
        {
            // doesn't do anything on this end, only the host end can set the date
            // and this is read-only anyway
            throw new NotImplementedException();
        }

        #endregion
    }
}

using System;
using System.Windows.Data;

namespace ACR.JR2K
{
    /// <summary>
    /// This class assumes the incoming date/time is in the UTC TimeZone
    /// and formats it as a string in the local time zone
    /// </summary>
    public class UTC2LocalTimeConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value shows the current local time in the culture's default format rather
            // than an empty cell.
            if (value != null)
            {
                DateTime dt;
                // The text has an abbreviated month name and a 12-hour clock unless the
                // Is24HourMode setting is on. For example, "Mar/05 02:07:09 PM" becomes "Mar/05
                // 14:07:09".
                string sdef = "MMM/dd hh:mm:ss tt";
                if (Properties.Settings.Default.Is24HourMode)
                    sdef = "MMM/dd HH:mm:ss";

                if (value is DateTime)
                {
                    dt = (DateTime)value;
                    dt = dt.ToLocalTime();

                    return (dt.ToString(sdef));
                }
                else
                {
                    // Non-DateTime values are parsed from their text. Text without an offset
                    // parses as Unspecified, which ToLocalTime treats as UTC. Text that cannot be
                    // parsed throws FormatException.
                    dt = System.DateTime.Parse(value.ToString());
                    dt = dt.ToLocalTime();
                    // to convert to the proper offset, we need to parse it back out 
                    // then do a ToLocalTime() to force the conversion.
                    return (dt.ToString(sdef));
                }
            }
            else
            {
                // not set, simply return now
                return (DateTime.Now.ToString());
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}

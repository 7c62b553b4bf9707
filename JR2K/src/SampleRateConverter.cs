/*
 * Turns a whole number of seconds into readable text listing hours, minutes and seconds, for
 * one-way binding.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace ACR.JR2K
{
    public class SampleRateConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int tSecs = (int)value;
            // Example: 3725 seconds gives 62 minutes and 1 hour, then the remainders leave 2
            // minutes and 5 seconds, producing "1 hours, 2 minutes, 5 seconds".
            int tMins = tSecs/60;
            int tHours = tMins / 60;
            tSecs %= 60;
            tMins %= 60;
            string srstr = "";
            // Zero parts are left out and no singular forms are used, so zero or negative input
            // gives an empty string.
            if ( tHours > 0 )
                    srstr = tHours.ToString() + " hours";
            if (tMins > 0)
            {
                  if ( srstr != "") srstr = srstr + ", ";
                  srstr = srstr + tMins.ToString() + " minutes" ;
            }
            if (tSecs > 0)
            {
                if ( srstr != "") srstr = srstr  + ", ";
                srstr = srstr + tSecs.ToString() + " seconds";
            }
            return srstr; 
        }

        public object ConvertBack(object value, Type targetType, 
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw  new NotImplementedException();
        }

        #endregion
    }
}

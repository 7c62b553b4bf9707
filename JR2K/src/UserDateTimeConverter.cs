/*
 * Two-way binding converter that shows a DateTime in local time and stores edits back as UTC.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace ACR.JR2K
{
    public class UserDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ToLocalTime treats an Unspecified kind as UTC and leaves a Local kind unchanged;
            // ToUniversalTime below does the reverse.
            return ((DateTime)value).ToLocalTime();
        }
        public object ConvertBack(object value, 
            Type targetType, object parameter, CultureInfo culture)
        {
            return ((DateTime)value).ToUniversalTime();
        }
    }


}

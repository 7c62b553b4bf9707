using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ACR.JR2K
{
    /// <summary>
    /// An alarm limit, already in the display unit, as editable text in TempConverter's numerical
    /// format (no unit symbol), and typed text back to a number. Text that is not a number
    /// leaves the limit as it was.
    /// </summary>
    public class TempLimitConverter : IValueConverter
    {
        public TemperatureConverter TempConverter { get; set; } = new TemperatureConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? "" : System.Convert.ToDouble(value, culture).ToString(TempConverter.NumericalFormat, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double typed;
            if (!double.TryParse(value as string, NumberStyles.Float, culture, out typed))
            {
                return DependencyProperty.UnsetValue;
            }
            return typed;
        }
    }
}

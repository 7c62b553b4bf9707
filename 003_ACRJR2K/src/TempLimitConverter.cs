using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ACR.JR2K
{
    /// <summary>
    /// An alarm limit in °C shown as a number in the display unit of TempConverter (no unit
    /// symbol, so it can be edited), and typed text taken back to °C.
    /// </summary>
    public class TempLimitConverter : IValueConverter
    {
        public TemperatureConverter TempConverter { get; set; } = new TemperatureConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double shown = TempConverter.Convert(System.Convert.ToDouble(value, culture));
            return shown.ToString(TempConverter.NumericalFormat, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double typed;
            if (!double.TryParse(value as string, NumberStyles.Float, culture, out typed))
            {
                return DependencyProperty.UnsetValue;
            }
            return TempConverter.ConvertBack(typed, targetType, parameter, culture);
        }
    }
}

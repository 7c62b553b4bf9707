using System;
using System.Globalization;
using System.Windows.Data;

namespace ACR.JR2K
{
    /// <summary>
    /// Memory blocks to readings: blocks times ReadingsPerBlock.
    /// </summary>
    public class Blocks2ReadingsConverter : IValueConverter
    {
        public int ReadingsPerBlock { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToInt64(value, culture) * ReadingsPerBlock;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ChangeType(System.Convert.ToInt64(value, culture) / Math.Max(1, ReadingsPerBlock), targetType, culture);
        }
    }
}

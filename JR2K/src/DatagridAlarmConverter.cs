/*
 * Chooses a highlight brush for a numeric cell: the high-alarm brush above HiAlarm, the low-alarm
 * brush below LoAlarm, and otherwise no value, so the normal style applies.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;
using System.Globalization; 

namespace ACR.JR2K
{
    public class DatagridAlarmConverter : IValueConverter
    {
        public Brush HiAlarmColor = Brushes.Red;
        public Brush LoAlarmColor = Brushes.Blue;
        public Nullable<double> HiAlarm;
        public Nullable<double> LoAlarm;

        public object Convert(object value, Type targetType,
            object parameter,
            CultureInfo culture)
        {
            Nullable<double> v;
            // Anything that is not a boxed double, such as a boxed int or null, yields null here
            // and falls through to UnsetValue.
            v = value as Nullable<double>;
            if (v != null)
            {
                // A limit left null is skipped. The high limit is checked first, so a value past
                // both limits gets the high brush, and a value equal to a limit raises no alarm.
                if (HiAlarm != null)
                    if (v > HiAlarm)
                        return HiAlarmColor;
                if (LoAlarm != null)
                    if (v < LoAlarm)
                        return LoAlarmColor;
            }
            // reverts to normal
            return DependencyProperty.UnsetValue; 
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}

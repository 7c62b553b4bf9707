/*
 * Scales a Color's red, green and blue channels by a fixed factor for binding, clamping each
 * result to 0–255 and leaving alpha unchanged.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace ACR.JR2K
{
    public class ColorGradientConverter : IValueConverter
    {
        double _saturation = 1;
        public double Saturation
        {
            get
            {
                return _saturation;
            }
            set
            {
                _saturation = value;
            }
        }

        public ColorGradientConverter(double saturation)
        {
            _saturation = saturation;
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a boxed Color; anything else throws on this cast.
            Color c = (Color)value;
            // Each channel is multiplied, then clamped, before the byte cast truncates it. With
            // saturation 0.5, R = 255 gives 127.5 and becomes 127; with 1.5, 200 gives 300 and is
            // clamped to 255.
            double tmp = c.R*_saturation ;
            if ( tmp < 0 ) tmp = 0;
            if ( tmp > 255 ) tmp = 255 ;
            c.R  = (byte)tmp ;
            tmp = c.G * _saturation ;
            if ( tmp < 0 ) tmp = 0;
            if ( tmp > 255 ) tmp = 255 ;
            c.G = (byte)tmp ;
            tmp = c.B * _saturation ;
            if ( tmp < 0 ) tmp = 0;
            if ( tmp > 255 ) tmp = 255 ;
            c.B  = (byte)tmp ;

            return c;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; converting back throws NotImplementedException.
            throw new NotImplementedException();
        }

        #endregion
    }
}

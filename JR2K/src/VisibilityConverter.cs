/*
 * Maps a bool to Visible or Collapsed for binding, with TrueIsVisible choosing which value shows
 * the element.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace ACR.JR2K
{
    public class VisibilityConverter : IValueConverter
    {
        public bool TrueIsVisible = true;

        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool bVis = (bool)value;
            // Example: with TrueIsVisible false, true becomes Collapsed. Hiding uses Collapsed
            // rather than Hidden, so no layout space is kept.
            if ( !TrueIsVisible ) bVis  = !bVis ;

            return bVis ? Visibility.Visible: Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion

    }
}

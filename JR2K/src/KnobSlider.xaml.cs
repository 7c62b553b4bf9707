/*
 * A WPF user control that builds its visuals from the paired XAML and gives an ellipse left-button
 * and mouse-move handlers, which take no action.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ACR.JR2K
{
    /// <summary>
    /// Interaction logic for KnobSlider.xaml
    /// </summary>
    public partial class KnobSlider : UserControl
    {
        public KnobSlider()
        {
            // This loads the XAML, creating its named elements and attaching the ellipse handlers
            // below, so it must run before any of them is used.
            InitializeComponent();
        }

        private void Ellipse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            
        }

        private void Ellipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
        }

        private void Ellipse_MouseMove(object sender, MouseEventArgs e)
        {
            
        }
    }
}

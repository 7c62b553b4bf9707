/*
 * Shows a modal options window whose settings travel through public fields: the caller sets the
 * fields, Window_Loaded copies them into the controls, and OKButton_Click copies the controls back
 * into the fields before closing. Colour choices are compared and stored as the last
 * space-separated word of each combo item's text, via trimColor. A side list picks which of five
 * panels is visible, and Cancel closes with a false DialogResult without changing any field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ACR.JR2K
{
    /// <summary>
    /// Interaction logic for OptionsDialog.xaml
    /// </summary>
    public partial class OptionsDialog : Window
    {
        /// <summary>
        /// 0 when the temperature checkbox is ticked and 1 when it is not; Window_Loaded ticks the
        /// box only for 0.
        /// </summary>
        public int TempUnits = 0;
        public bool Is24Hour = false;
        public int RealtimeInterval;
        public int Points2Plot;
        public bool ShowCalibration = false;
        public bool ShowCalibrationWizard = false;
        public bool ShowSplash = false;
        /// <summary>
        /// Stored as the decimals combo index minus one, so index 0 gives -1 and index 3 gives 2;
        /// Window_Loaded adds the one back when selecting.
        /// </summary>
        public int DecimalPlaces = 0;
        public bool AutoHide = false;

        /// <summary>
        /// Each colour field holds only the last word of the chosen item's text, which is the form
        /// SetSelected compares against when the window loads.
        /// </summary>
        public string MenuBarBackground;
        public string MenuBarForeground;
        public string LoggerGraphBackground;
        public string TitleBarBackground;
        public bool HideLegend = false;

      
        
        public OptionsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only a left-button press on the title text starts dragging the window; other buttons are
        /// ignored.
        /// </summary>
        private void TitleText_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();     
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Points2Plot = this.updownPoints2Plot.Value;
            RealtimeInterval = this.updownRefreshInterval.Value;
            Is24Hour = this.chkTimeUnits.IsChecked == true;
            TempUnits = (this.chkTempUnits.IsChecked == true) ? 0 : 1;
            ShowCalibration = this.chkShowCalibration.IsChecked == true;
            ShowCalibrationWizard = this.chkShowCalibrationWizard.IsChecked == true;
            ShowSplash = this.chkShowSplash.IsChecked == true;
            // With nothing selected (index -1) DecimalPlaces keeps its previous value instead of
            // becoming -2.
            if (this.cbxDecimals.SelectedIndex > -1)
            {
                DecimalPlaces = this.cbxDecimals.SelectedIndex - 1;
            }
            AutoHide = this.chkbxAutohide.IsChecked == true;
            this.MenuBarBackground = trimColor(this.cboxMenuBarBackground.SelectedItem.ToString());
            this.LoggerGraphBackground = trimColor(this.cboxLoggerGraphBackground.SelectedItem.ToString());
            this.MenuBarForeground = trimColor(this.cboxMenuBarForeground.SelectedItem.ToString());
            this.TitleBarBackground = trimColor(this.cboxTitleBarBackground.SelectedItem.ToString());
            this.HideLegend = this.ckbxHideLegend.IsChecked == true;

            Close();
        }

        /// <summary>
        /// Returns the text after the last space, so "a b Red" gives "Red"; text with no space
        /// comes back whole.
        /// </summary>
        private String trimColor(String color)
        {
            string[] split = color.Split(' ');
            return split[split.Length - 1];
        }

        private void lbSelectOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The UI might not be initialized yet, so double check...
            if (pnlRealtime != null && this.pnlUnits != null)
            {
                // All five panels are hidden first, then the switch shows the one matching the
                // list index; any other index, such as -1 with no selection, leaves every panel
                // hidden.
                this.pnlUnits.Visibility = Visibility.Hidden;
                this.pnlRealtime.Visibility = Visibility.Hidden;
                this.pnlAdvanced.Visibility = Visibility.Hidden;
                this.pnlDisplay.Visibility = Visibility.Hidden;
                this.pnlGraph.Visibility = Visibility.Hidden;


                switch (lbSelectOptions.SelectedIndex)
                {
                    case (0):                                               // Unit options
                        this.pnlUnits.Visibility = Visibility.Visible;
                        break;
                    case (1):
                        this.pnlRealtime.Visibility = Visibility.Visible;   // Realtime options
                        break;
                        
                    case(2):
                        this.pnlAdvanced.Visibility = Visibility.Visible;   // Advanced options
                        break;
                    case (3): this.pnlGraph.Visibility = Visibility.Visible; break;
                    case (4):
                        this.pnlDisplay.Visibility = Visibility.Visible;
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the public fields, so the caller must assign them before the window is shown; the
        /// up-down ranges are 5 to 300 for the refresh interval and 10 to 1000 for the points to
        /// plot.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.chkTempUnits.IsChecked = (TempUnits == 0);
            this.chkTimeUnits.IsChecked = Is24Hour;
            this.updownRefreshInterval.MinValue = 5;
            this.updownRefreshInterval.MaxValue = 300;
            this.updownRefreshInterval.Value = RealtimeInterval;
            this.updownPoints2Plot.MinValue = 10;
            this.updownPoints2Plot.MaxValue = 1000;
            this.updownPoints2Plot.Value = Points2Plot;
            this.chkShowCalibration.IsChecked = ShowCalibration;
            this.chkShowCalibrationWizard.IsChecked = ShowCalibrationWizard;
            this.chkShowSplash.IsChecked = ShowSplash;
            this.cbxDecimals.SelectedIndex = DecimalPlaces + 1;
            this.chkbxAutohide.IsChecked = AutoHide;
            this.SetSelected(this.cboxLoggerGraphBackground, LoggerGraphBackground);
            this.SetSelected(this.cboxMenuBarBackground, MenuBarBackground);
            this.SetSelected(this.cboxMenuBarForeground, MenuBarForeground);
            this.SetSelected(this.cboxTitleBarBackground, TitleBarBackground);
            this.ckbxHideLegend.IsChecked = HideLegend;
        }

        /// <summary>
        /// Selects the first item whose trimmed text equals the stored colour; if none matches, the
        /// combo's current selection is left unchanged.
        /// </summary>
        private void SetSelected(ComboBox cbox, String selected)
        {
            for (int i = 0; i < cbox.Items.Count; i++)
            {
                if (trimColor(cbox.Items[i].ToString()) == selected)
                {
                    cbox.SelectedIndex = i;
                    return;
                }
            }
        }
    }
}

/*
 * Shows a modal message window with a title, a message and optionally a background brush. It is
 * owned by the given window, or else by the application's main window. Each static helper creates
 * a new ACRDialog, fills its TitleText, Message and MainBorder elements, and blocks in ShowDialog
 * until a button handler closes it. The ShowMessage overloads return true only for OK.
 * ShowInfoMessage swaps OK and Cancel for a single Acknowledge button and returns nothing.
 */
using System;
using System.Media;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ACR.JR2K
{
    /// <summary>
    /// Interaction logic for acrdialog.xaml
    /// </summary>
    public partial class ACRDialog : Window
    {
        public ACRDialog()
        {
            InitializeComponent();  
        }

        /// <summary>
        /// A failure while setting the owner is swallowed, so the dialog still shows without one.
        /// Any other failure is rethrown as a new Exception whose message starts with "Error in
        /// ShowMessage:".
        /// </summary>
        static public bool ShowMessage(string title, string message, Brush background, Window owner = null)
        {
            bool BoolResult = false;
            try
            {
                ACRDialog md = new ACRDialog();

                try
                {
                    if (owner == null)
                    {
                        owner = Application.Current.MainWindow;
                    }
                    md.Owner = owner;
                }
                catch
                { }

                md.TitleText.Text = title;
                md.Message.Text = message;
                md.MainBorder.Background = background;

                bool? dialogResult = md.ShowDialog();
                // A null or false result maps to false; this covers Cancel, Acknowledge and
                // closing without a button.
                BoolResult = (dialogResult.HasValue && dialogResult.Value);
            }
            catch (Exception ex)
            {
                throw new Exception("Error in ShowMessage:" + ex.Message);
            }
            return BoolResult;
        }

        /// <summary>
        /// Like the overload above but without a background, so MainBorder keeps its own. With no
        /// try block, an owner that cannot be set throws to the caller.
        /// </summary>
        static public bool ShowMessage(string title, string message, Window owner = null)
        {
            ACRDialog md = new ACRDialog();

            if (owner == null)
            {
                owner = Application.Current.MainWindow;
            }
            md.Owner = owner;

            md.TitleText.Text = title;
            md.Message.Text = message;

            bool? dialogResult = md.ShowDialog();
            if (dialogResult.HasValue && dialogResult.Value)
            {
                return true;
            }
            return false;
        }

        static public void ShowInfoMessage(string title, string message, Brush background, Window owner = null)
        {
            ACRDialog md = new ACRDialog();
            try
            {
                // The buttons are swapped first, so a failing owner assignment cannot skip it.
                md.OKButton.Visibility = Visibility.Collapsed;
                md.CancelButton.Visibility = Visibility.Collapsed;
                md.AcknowlegeButton.Visibility = Visibility.Visible;

                if (owner == null)
                {
                    owner = Application.Current.MainWindow;
                }
                md.Owner = owner;
            }
            catch
            {
            }

            md.TitleText.Text = title;
            md.Message.Text = message;
            md.MainBorder.Background = background;

             // The result is ignored; the call only blocks until the window closes.
             md.ShowDialog();
        }


        private void TitleText_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held, so only a left click on the title starts a
            // drag.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult set on a window opened by ShowDialog becomes ShowDialog's return value,
            // which ShowMessage reads.
            DialogResult = false;
            this.Close();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }

        private void AcknowlegeButton_Click(object sender, RoutedEventArgs e)
        {
            // No DialogResult is set, so ShowDialog returns false.
            this.Close();
        }
    }
}

using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Windows.Threading;

namespace ACR.JR2K
{
    /// <summary>
    /// Interaction logic for TRJRSplash.xaml
    /// </summary>
    public partial class TRJRSplash : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Wizard closing code, read by the caller: 2 opens a file, 3 downloads the logger's data,
        /// 4 saves the setup.
        /// </summary>
        private DispatcherTimer _timer;
        private int _result;
        /// <summary>
        /// Tab index into MainTab: 0 start, 1 logger list, 2 Get Data/Setup, 3 status, 4
        /// descriptions, 5 sample period, 6 alarm limits, 7 save.
        /// </summary>
        private int _currentTab;
        private LoggerVM _lvm;
        private TemperatureConverter _splashTempConverter;
        /// <summary>
        /// Index of the LoggerImage now shown. It starts at 0 because LoggerImage0 is the one
        /// visible by default in the XAML.
        /// </summary>
        private int _LoggerState;

        /// <summary>
        /// Closing result of the wizard
        /// </summary>
        public int Result
        {
            get { return _result; }
        }

        /// <summary>
        /// Logger object being modified
        /// </summary>
        public LoggerVM SelectedLogger
        {
            get { return _lvm; }
        }

        /// <summary>
        /// The logger the wizard's status and inputs are bound to.
        /// </summary>
        public LoggerVM LoggerViewModel
        {
            get { return _lvm; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public TRJRSplash()
        {
            initWindow();
        }

        /// <summary>
        /// Constructor that takes a page to start on
        /// </summary>
        /// <param name="startingPage">Page to start on</param>
        public TRJRSplash(int startingPage)
        {
            // initWindow must run first: MainTab exists only after InitializeComponent.
            initWindow();
            _currentTab = startingPage;
            MainTab.SelectedIndex = _currentTab; 
        }

        /// <summary>
        /// Constructor sub, sets up the window
        /// </summary>
        private void initWindow()
        {
            InitializeComponent();
            TemperatureConverter tempConverter = (TemperatureConverter)FindResource("SplashTempConverter");
            TempLimitConverter tlc = (TempLimitConverter)FindResource("tempLimitConverter");
            tempConverter.OutputType = Properties.Settings.Default.TempOutputUnit;
            String decFormat = "";
            // A negative DecimalPlaces leaves the format empty. For example, 2 gives "F2".
            if (Properties.Settings.Default.DecimalPlaces > -1)
            {
                decFormat = "F" + Properties.Settings.Default.DecimalPlaces.ToString();
            }
            tempConverter.NumericalFormat = decFormat;
            // The limit converter uses the same unit and format as the display converter.
            tlc.TempConverter = tempConverter;
            _timer = new DispatcherTimer();
            // Every 200 ms the tick re-detects loggers and recomputes the navigation buttons.
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            _timer.Tick += MainTimer_Tick;
            _timer.IsEnabled = true;         
        }

        /// <summary>
        /// When the user chooses a detected logger in the logger mode
        /// </summary>
        /// <param name="sender">Invoking object, should be btnShowLogger</param>
        /// <param name="e">Event arguments</param>
        private void btnLoadLogger_Click(Object sender, RoutedEventArgs e)
        {
            // btnShowLogger is visible only while at least one logger is detected, so Items[0]
            // exists. With several loggers, Next on tab 1 replaces this with the user's choice.
            _lvm = (LoggerVM)lbxLoggers.Items[0];
            OnPropertyChanged("LoggerViewModel");
            OnPropertyChanged("SelectedLogger");
            // Tab 1 (the list) is skipped when there is only one logger to choose from.
            if (lbxLoggers.Items.Count > 1)
            {
                _currentTab = 1;
            }
            else
            {
                _currentTab = 2;
            }

            MainTab.SelectedIndex = _currentTab;
        }


        /// <summary>
        /// Instructs the splash to close with a file load
        /// </summary>
        /// <param name="sender">Invoking object, should be btnLoadFile</param>
        /// <param name="e">Event arguments</param>
        private void btnLoadFile_Click(Object sender, RoutedEventArgs e)
        {
            _result = (int)TRJRResults.DisplayAGraph;
            // Setting DialogResult closes the dialog.
            DialogResult = true;
        }

        /// <summary>
        /// When the splash is loaded, load the initial values and set up some functions
        /// on the window components
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Event arguments</param>
        private void Window_Loaded(Object sender, RoutedEventArgs e)
        {
            // Find the measure converter
            _splashTempConverter = (TemperatureConverter)Resources.FindName("SplashTempConverter");
            // This MainVM converter is the one used by ConvertBack for the alarm limit checks.
            // DataContext must be a MainVM, or the cast throws.
            _splashTempConverter =
                ((MainVM)DataContext).MainTempConverter;

            // Must come before the tab 1 check below, which counts these items.
            lbxLoggers.ItemsSource = ((MainVM)DataContext).LoggerViewModels;

            Resources.Add("LoggerViewModel", this.SelectedLogger);

            chkShowSplash.IsChecked = Properties.Settings.Default.ShowSplash;
            // When started on the list page with a single logger, it goes straight to tab 2, as
            // btnLoadLogger_Click does.
            if (_currentTab == 1){
                if (lbxLoggers.Items.Count == 1)
                {
                    _lvm = (LoggerVM)lbxLoggers.Items[0];
                    OnPropertyChanged("LoggerViewModel");
                    OnPropertyChanged("SelectedLogger");
                    _currentTab = 2;
                    MainTab.SelectedIndex = _currentTab;
                }
            }

        }

        /// <summary>
        /// Loads the sample period dropdown, this happens on the first access of the setup page (so only once)
        /// </summary>
        private void LoadSamplePeriods()
        {
            try
            {
                // Reads the logger that btnNext_Click assigns to MainVM just before calling this.
                LoggerVM lvm = ((MainVM)DataContext).SelectedLoggerViewModel;
                List<ACRSampleRateItem> sampleRates = lvm.CreateSamplePeriods();
                // Clearing first keeps repeated calls from doubling the list.
                if (cbxSamplePeriod.HasItems)
                {
                    cbxSamplePeriod.Items.Clear();
                }
                foreach (ACRSampleRateItem samplePeriod in sampleRates)
                {
                    Binding theBind = new Binding();
                    TextBlock tbk = new TextBlock();
                    theBind.Path = new PropertyPath("SampleRateColor");
                    theBind.Source = lvm;
                    // Each entry's text colour follows the logger's SampleRateColor.
                    BindingOperations.SetBinding(tbk, TextBlock.ForegroundProperty, theBind);
                    tbk.Text = samplePeriod.Text;
                    ComboBoxItem cbi = new ComboBoxItem();
                    cbi.Content = tbk;
                    // The Tag holds the period in seconds. RefreshValues and the selection handler
                    // parse it back.
                    cbi.Tag = samplePeriod.Seconds;

                    cbxSamplePeriod.Items.Add(cbi);
                }
            }
            catch (Exception ex)
            {
                ErrMsg("LoadSamplePeriods", ex);
            }

        }
        
        /// <summary>
        /// Main timer tick for checking, at short intervals, the loggers and update visibilities of different components
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Event args</param>
        private void MainTimer_Tick(Object sender, EventArgs e)
        {
            try
            {
                if (DataContext is MainVM)
                {
                    MainVM mvm = (MainVM)DataContext;
                    // Runs on every tick, so the logger list stays current while the wizard is
                    // open.
                    mvm.DetectLoggers();

                    if (mvm.LoggerViewModels.Count > 0)
                    {
                        btnShowLogger.Visibility = Visibility.Visible;
                        txtNoLogger.Visibility = Visibility.Collapsed;
                        // Selects the first logger automatically so Next on tab 1 always has a
                        // selection.
                        if (lbxLoggers.SelectedIndex < 0)
                        {
                            lbxLoggers.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        btnShowLogger.Visibility = Visibility.Collapsed;
                        txtNoLogger.Visibility = Visibility.Visible;
                    }

                    btnBack.Visibility = Visibility.Visible;
                    btnNext.Visibility = Visibility.Visible;
                    if (_currentTab == 0)
                    {
                        btnBack.Visibility = Visibility.Collapsed;
                    }
                    // Tab 0 has its own buttons, tab 2 uses Get Data/Setup (Setup calls
                    // btnNext_Click), and the last tab uses Save. Next is hidden on all three.
                    if ((_currentTab == (MainTab.Items.Count - 1)) ||
                            (_currentTab == 0) || (_currentTab == 2))
                    {
                        btnNext.Visibility = Visibility.Collapsed;
                    }

                    if (_currentTab == 2)
                    {
                        // SelectedLogger must already be set on tab 2. Any exception here is
                        // reported through ErrMsg on each tick.
                        btnGetData.Visibility = SelectedLogger.NumberOfFileReadingsTaken < 3 ?
                            Visibility.Collapsed : Visibility.Visible;
                    }

                    if (_currentTab == 3)
                    {
                        // Find out what to do with the logger status
                        Int32 newLoggerState = 0;

                        txtAlarmActive.Visibility = Visibility.Collapsed;
                        // If the logger is alarming but terminated, the state stays 0 (stopped)
                        // and the alarm text stays hidden.
                        if (SelectedLogger.IsAlarmingFlagged)
                        {
                            if (SelectedLogger.LoggingState != ELoggingStates.StoppedByUser)
                            {
                                newLoggerState = 3;
                                txtAlarmActive.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            if (SelectedLogger.LoggingState == ELoggingStates.Logging)
                            {
                                newLoggerState = 2;
                            }
                            else if (SelectedLogger.LoggingState == ELoggingStates.DelayedStart)
                            {
                                newLoggerState = 1;
                            }
                            else
                            {
                                newLoggerState = 0;
                            }
                        }

                        // Images are swapped only on a change: the old one is hidden and the new
                        // one is shown, so exactly one stays visible.
                        if (newLoggerState != _LoggerState)
                        {
                            this.GetLoggerImageByIndex(_LoggerState).Visibility =
                                Visibility.Collapsed;
                            _LoggerState = newLoggerState;
                            this.GetLoggerImageByIndex(newLoggerState).Visibility =
                                Visibility.Visible;
                        }

                    }

                    if (_currentTab == 6)
                    {
                        // This runs after Next was made visible above, so it can only hide it. A
                        // disabled side keeps its default, 85 or -40.
                        Boolean isEnabled = true;
                        Double hiValue = 85;
                        Double lowValue = -40;

                        if (chkHighAlarmEnable.IsChecked == true)
                        {
                            Double tmpHigh;

                            if (Double.TryParse(txtHighAlarmValue.Text, out tmpHigh))
                            {
                                // Per the existing note, the text is converted back from the
                                // display unit to °C before the range check.
                                hiValue = (Double)(_splashTempConverter.ConvertBack(tmpHigh, null, null, null));
                                if (hiValue > 85)   // Always * convert * C
                                {
                                    isEnabled = false;
                                }
                            }
                            else
                            {
                                isEnabled = false;
                            }
                        }

                        if (chkLowAlarmEnable.IsChecked == true)
                        {
                            Double tmpLow;

                            if (Double.TryParse(txtLowAlarmValue.Text, out tmpLow))
                            {
                                lowValue = (Double)(_splashTempConverter.ConvertBack(tmpLow, null, null, null));
                                if (lowValue < -40)
                                {
                                    isEnabled = false;
                                }
                            }
                            else
                            {
                                isEnabled = false;
                            }
                        }

                        // This applies even with one side disabled. With high unchecked (85) and
                        // low at 90, the limits conflict. Equal limits are allowed.
                        if (hiValue < lowValue)
                        {
                            isEnabled = false;
                        }

                        if (!isEnabled)
                        {
                            btnNext.Visibility = Visibility.Collapsed;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                ErrMsg("MainTimer_Tick", ex);
            }
        }

        /// <summary>
        /// Finds the Logger state image that should be visible for a given logger state
        /// </summary>
        /// <param name="ndx">0-3, representing stopped, starting, running and alarming</param>
        /// <returns></returns>
        private Image GetLoggerImageByIndex(Int32 ndx)
        {
            // Returns null outside 0-3. The tick only passes 0-3.
            Image retImg = null;
            switch (ndx)
            {
                case 0:
                    retImg = LoggerImage0;
                    break;
                case 1:
                    retImg = LoggerImage1;
                    break;
                case 2:
                    retImg = LoggerImage2;
                    break;
                case 3:
                    retImg = LoggerImage3;
                    break;
            }
            return retImg;
        }

        /// <summary>
        /// Stops the main timer when the window is closed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Stops ticks from updating controls of a window that is closing.
            _timer.IsEnabled = false;
            _timer = null;
            if (_lvm != null)
            {
                // Edit setup mode stays on only when closing through Save (_result 4). Every other
                // way out turns it off.
                if (_result != (int)TRJRResults.SelectedANewLogger)
                {
                    _lvm.IsEditSetupMode = false;
                }
            }
        }

        /// <summary>
        /// make the dialog result false when the X is hit
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowBarCloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The window has no system chrome, so this button is the only close control.
            DialogResult = false;
        }

        /// <summary>
        /// When the back button has been pressed, moved to the previous page
        /// </summary>
        /// <param name="sender">Invoking object, should be btnBack</param>
        /// <param name="e">Event arguments</param>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            _currentTab--;
            if (_currentTab == 1)
            {
                // Skips the list page going back, matching the forward skip. With one logger, tab
                // 2 goes back to 0.
                if (lbxLoggers.Items.Count < 2)
                {
                    _currentTab--;
                }
            }
            MainTab.SelectedIndex = _currentTab;
        }

        /// <summary>
        /// When the next button has been pressed, move to the next tab and do any actions required
        /// </summary>
        /// <param name="sender">Invoking object, should be btnNext</param>
        /// <param name="e">Event arguments</param>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            switch (_currentTab)
            {
                case 1:
                    _lvm = (LoggerVM)lbxLoggers.SelectedItem;
                    OnPropertyChanged("LoggerViewModel");
                    break;
                case 2:
                    ((MainVM)DataContext).SelectedLoggerViewModel = _lvm;
                    LoadSamplePeriods();
                    break;
                case 3:
                    // Set the editsetup mode to true, so the window will draw data bound UI features
                    _lvm.IsEditSetupMode = true;
                    _lvm.SWFBlocks = 50;
                    break;
                default:
                    break;
            }
            _currentTab++;
            MainTab.SelectedIndex = _currentTab;
        }

        /// <summary>
        /// Updates the sample time dropdown so it shows the current time per sample
        /// </summary>
        public void RefreshValues()
        {
            try
            {
                if (_lvm != null)
                {
                    // Selects the entry whose Tag equals the logger's current rate. If nothing
                    // matches and nothing was selected, SelectedItem is null and the exception
                    // goes to ErrMsg.
                    for (Int32 i = 0; i < cbxSamplePeriod.Items.Count; i++)
                    {
                        if (_lvm.SampleRate == uint.Parse(((ComboBoxItem)cbxSamplePeriod.Items[i]).Tag.ToString()))
                        {
                            cbxSamplePeriod.SelectedIndex = i;
                            break;
                        }
                    }
                    cbxSamplePeriod.UpdateLayout();

                    Int64 sampleSeconds = Int64.Parse(((ComboBoxItem)cbxSamplePeriod.SelectedItem).Tag.ToString());
                    // TimeSpan counts 100 ns ticks (10,000,000 per second), and the period is
                    // multiplied by 100000. For example, 60 s gives 6,000,000 s, about 69.4 days.
                    // Periods above about 9.2 million seconds overflow Int64.
                    Int64 ticks100Nano = sampleSeconds * 100000L * 10000000L;
                    TimeSpan ts = new TimeSpan(ticks100Nano);

                    // Kept in UTC in the Tag. ReformatEndDateText converts it to local time for
                    // display.
                    txtEndDate.Tag = DateTime.UtcNow + ts;
                    ReformatEndDateText();
                }
            }
            catch (Exception ex)
            {
                ErrMsg("RefreshValues", ex);
            }
        }

        /// <summary>
        /// When the sample period drop down is updated
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Event args</param>
        private void cbxSamplePeriod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if ((_lvm != null) && (cbxSamplePeriod.HasItems))
                {
                    Int32 selIndex = cbxSamplePeriod.SelectedIndex;
                    if (selIndex < 0)
                    {
                        // With no selection (for example, after the items are cleared), the first
                        // entry is used.
                        selIndex = 0;
                    }

                    UInt32 sampleSeconds = uint.Parse(((ComboBoxItem)cbxSamplePeriod.Items[selIndex]).Tag.ToString());
                    // SampleRate is written only when it differs from the chosen entry.
                    if (_lvm.SampleRate != sampleSeconds)
                    {
                        _lvm.SampleRate = sampleSeconds;
                    }
                    Int64 ticks100Nano = sampleSeconds * 100000L * 10000000L;
                    TimeSpan ts = new TimeSpan(ticks100Nano);

                    txtEndDate.Tag = DateTime.UtcNow + ts;
                    ReformatEndDateText();
                }
            }
            catch (Exception ex)
            {
                ErrMsg("cbxSamplePeriod_SelectionChanged", ex);
            }
        }

        /// <summary>
        /// Updates the end date. This function uses a tag on the TextBlock so that it can freely
        /// change formats for showing dates and times.
        /// </summary>
        private void ReformatEndDateText()
        {
            if (txtEndDate.Tag != null)
            {
                DateTime dte = (DateTime)txtEndDate.Tag;
                txtEndDate.Text = dte.ToLocalTime().ToString(Properties.Settings.Default.DateTimeFormat);
            }
        }

        /// <summary>
        /// When the sample select combobox is loaded, set the items
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxSamplePeriod_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshValues();
        }

        /// <summary>
        /// When the SetSetup button is clicked, clear the logger and save the setup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnSaveSettings_Click(object sender, RoutedEventArgs e)
        {
            // The wizard closes only when ClearLogger reports success. On false it stays open on
            // the save page; if the user closed it meanwhile, it has no result left to set.
            if (await ((MainVM)DataContext).ClearLogger(_lvm) && IsVisible)
            {
                _result = (int)TRJRResults.SelectedANewLogger;
                DialogResult = true;
            }
        }

        /// <summary>
        /// Handler for selection changes of the main tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// When the logger has been loaded and has data to show
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnGetData_Click(object sender, RoutedEventArgs e)
        {
            _result = (int)TRJRResults.DownLoadFromNewLogger;
            DialogResult = true;
        }

        /// <summary>
        /// event to validate keypresses, only allow valid doubles to type into the textbox
        /// </summary>
        /// <param name="sender">source control that the double was typed into.</param>
        /// <param name="e">Event args, handle so the keypress doesn't get through</param>
        private void TextBoxValidDouble_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox txtSource = (TextBox)sender;
            int caretIndex = txtSource.CaretIndex;
            int selLength = txtSource.SelectionLength;
            String txt = txtSource.Text;
            String txtPrec = txt.Substring(0, caretIndex);
            String txtSuc = txt.Substring(caretIndex + selLength);
            // This is the text as it would read after the keystroke, with any selection replaced.
            String txtJoin = txtPrec + e.Text + txtSuc;
            Double testValue;

            // A lone "-" or "." is let through so a negative or fractional number can be started.
            // Anything else that does not parse as a double is blocked.
            if (!((txtJoin == "-") || (txtJoin == ".")))
            {
                if (!Double.TryParse(txtJoin, out testValue))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Raises an event with an ACREventArgs to help communicate actions to the hosting library
        /// </summary>
        public event EventHandler<ACREventArgs> ACREvent;

        /// <summary>
        /// Helper function to raise an ACREvent
        /// </summary>
        /// <param name="e">Args to pass to the event</param>
        private void OnACREvent(ACREventArgs e)
        {
            if (ACREvent != null)
            {
                ACREvent(this, e);
            }
        }

        /// <summary>
        /// Global helper to send a message in an ACREvent
        /// </summary>
        /// <param name="msgType">Type of message to send</param>
        /// <param name="msg">Message</param>
        private void PostACRMsg(ACREventTypes msgType, Object msg)
        {
            ACREventArgs newACREvent = new ACREventArgs();
            newACREvent.EventData = msg;
            newACREvent.EventType = msgType;
            this.OnACREvent(newACREvent);
        }

        /// <summary>
        /// Creates an ACREvent that indicates an error message and its header, include a .Message exception to have it formatted and put in an payload arguement to the
        /// event.
        /// </summary>
        /// <param name="hdr">Location in source that the </param>
        /// <param name="msg">Text to be sent as part of the event</param>
        public void ErrMsg(String hdr, String msg)
        {
            // The payload is a two-element array: the header prefixed with the class name, then
            // the message.
            String[] SplashMsg = { "TRJRSplash." + hdr, "ERROR:" + msg };

            PostACRMsg(ACREventTypes.ErrorMsg, SplashMsg);
        }

        /// <summary>
        /// Creates an ACREvent that indicates an error message and its header, include a .Message exception to have it formatted and put in an payload arguement to the
        /// event.
        /// </summary>
        /// <param name="hdr">Location in source that the </param>
        /// <param name="ex">Exception whose message and location are sent as part of the event</param>
        public void ErrMsg(String hdr, Exception ex)
        {
            String[] SplashMsg = { "TRJRSplash." + hdr, "ERROR:" + ex.Message + " at:" + ACREventArgs.getErrLine(ex) };

            PostACRMsg(ACREventTypes.ErrorMsg, SplashMsg);
        }

        /// <summary>
        /// Creates an ACREvent that indicates a debugging message and its header
        /// </summary>
        /// <param name="hdr">Location in source that the </param>
        /// <param name="msg">Text to be sent as part of the event</param>
        public void DebugMsg(String hdr, String msg)
        {
            String[] SplashMsg = { "TRJRSplash." + hdr, msg };

            PostACRMsg(ACREventTypes.DiagnosticMsg, SplashMsg);
        }

        /// <summary>
        /// Creates an ACREvent that indicates a status message and its header
        /// </summary>
        /// <param name="hdr">Location in source that the </param>
        /// <param name="msg">Text to be sent as part of the event</param>
        public void StatusMsg(String hdr, String msg)
        {
            String[] SplashMsg = { "TRJRSplash." + hdr, msg };
            // An empty header sends an empty first element instead of "TRJRSplash.".
            if (hdr == "") {
                SplashMsg[0] = "";
            }
            PostACRMsg(ACREventTypes.Statusmsg, SplashMsg);
        }

    }
}

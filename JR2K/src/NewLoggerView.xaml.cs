/*
 * Code-behind for a WPF logger view bound to a LoggerVM, showing settings, a real-time line chart
 * and a calibration panel that toggle buttons switch between. The first Loaded event wires events
 * both ways with the VM, fills the sample-period combo, builds the chart series and derives the
 * start and end times. VM property changes are marshaled to the UI thread and drive updates to the
 * end time, start text, edit enablement and chart window, while ACR events from the VM change
 * units, time format, legend and panels. Start and end times are kept as DateTime in the Tag of
 * dtpStartText and txtEndDate, and errors go back to the VM as ACREvent string arrays.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Controls.DataVisualization.Charting;
using System.Linq;
using System.Windows.Controls.Primitives;
using ACR.MelveDor;


namespace ACR.JR2K
{
    public partial class NewLoggerView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Last Y-axis minimum and maximum seen by RTChart_LayoutUpdated. Starting them at the
        /// opposite extremes makes the first real axis range count as a change, so the alarm lines
        /// are placed on the first usable layout pass.
        /// </summary>
        double _minRT = double.MaxValue;
        double _maxRT = double.MinValue;
        /// <summary>
        /// Last DelayStart value, in seconds, copied from the VM. The DelayStart handler compares
        /// against it so that a repeated notification with the same value does not reset the
        /// displayed start time.
        /// </summary>
        uint _DelayStartInSeconds;
        /// <summary>
        /// Set at the end of the first successful UserControl_Loaded so the setup runs once. WPF
        /// can raise Loaded again when the control re-enters the visual tree, and repeating the
        /// setup would add a second series and duplicate handlers. If setup throws before the end,
        /// the flag stays false and the next Loaded tries again.
        /// </summary>
        bool zz_IsLoaded = false;
        /// <summary>
        /// Legend style the chart had at load, put back when HideLegendChanged turns the legend on
        /// again.
        /// </summary>
        Style _defaultLegendStyle = null;  
        /// <summary>
        /// When true, the start-time picker is swapped for the dormant-time text.
        /// ReformatDelayStartText turns it on once logging has stopped or errored with no future
        /// start.
        /// </summary>
        bool _showDormant = false;
        /// <summary>
        /// Whether the button panel counts as hovered. ShowButtons reads this field rather than its
        /// argument to choose which buttons and caption to show, so callers assign it first. With
        /// auto-hide off it is kept true, which leaves the buttons shown.
        /// </summary>
        bool _isMouseOver = false;

        public NewLoggerView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (zz_IsLoaded == false)
                {
                    _defaultLegendStyle = RTGraph.LegendStyle;  // Save this for when we use the hide legend feature
                    // Matches the selection to the items in the combo at this moment;
                    // cbxSamplePeriod_Loaded and the SampleRate handler call RefreshValues again
                    // later.
                    RefreshValues();

                    // Hard cast: a null or non-LoggerVM DataContext makes the following steps
                    // throw, the setup is reported through ErrMsg and zz_IsLoaded stays false.
                    LoggerVM myVM = (LoggerVM)this.DataContext;
                    // Weak subscription to the VM's ACREventBelow, so the VM does not keep this
                    // view alive through it; the events arrive in ACREventListener.
                    WeakEventManager<LoggerVM, ACREventArgs>.AddHandler(myVM, "ACREventBelow", ACREventListener);

                    //Setup the propertychanged for watching the Datacontext's changes
                    EnableDisableAll(myVM.IsEditSetupMode);
                    // Unlike the weak subscriptions around it, this is an ordinary handler, so the
                    // VM holds a reference to this view while subscribed.
                    myVM.PropertyChanged += NewVM_PropertyChanged;

                    // The reverse direction: everything PostACRMsg raises, such as errors,
                    // diagnostics, status text and panel changes, reaches the VM's
                    // ACREventListenerBelow from here on.
                    WeakEventManager<NewLoggerView, ACREventArgs>.AddHandler(this, "ACREvent", myVM.ACREventListenerBelow);  // LoggerVM responds to ACREvents from this View

                    // Set the converter, then convert txtSWF's text again: its binding already
                    // converted once with ReadingsPerBlock 0.
                    (this.FindResource("Blocks2ReadingsConverter") as Blocks2ReadingsConverter).ReadingsPerBlock = myVM.ReadingsPerBlock;
                    txtSWF.GetBindingExpression(TextBlock.TextProperty).UpdateTarget();

                    // Builds Series[0], which UpdateXAxis, ACREventListener and
                    // RTChart_LayoutUpdated index directly.
                    CreateLineSeries();

                    DebugMsg("UserControl_Loaded", "start:" + myVM.DelayStartTime.ToString());
                    // Sets dtpStartText.Tag, which ReformatDelayStartText casts to DateTime, so
                    // this must run before a LoggingState change or TimeChanged event reaches that
                    // method.
                    UpdateDelayStart(myVM.DelayStartTime);
                    LoadSamplePeriods();

                    LoadCalibrationValues();
                    // Needs SampleRate, SWFBlocks, ReadingsPerBlock and the start times already in
                    // the VM.
                    UpdateEndTime();
                    btnCalibration.Visibility = (Properties.Settings.Default.ShowCalibration == true) ? Visibility.Visible : Visibility.Collapsed;  // Hide Secret Button
                    pnlCalibrationWizard.Visibility = (Properties.Settings.Default.ShowCalibrationWizard == true) ? Visibility.Visible : Visibility.Collapsed;
                    chkAutoHideToolBar.IsChecked = Properties.Settings.Default.AutoHide;
                    // With auto-hide off, the panel is treated as permanently hovered so the
                    // buttons stay visible. With it on, the panel starts collapsed to its caption.
                    _isMouseOver = !(chkAutoHideToolBar.IsChecked == true);
                    ShowButtons(_isMouseOver);  // Initial state

                    zz_IsLoaded = true;
                }
            }
            catch (Exception ex)
            {
                ErrMsg("UserControl_Loaded", ex);
            }
        }

        /// <summary>
        /// Fills in the combo box with our list of sample periods
        /// </summary>
        private void LoadSamplePeriods()
        {
            try
            {
                LoggerVM vm = this.DataContext as LoggerVM;
                // The VM builds the list; each entry supplies display text and a period in
                // seconds.
                List<ACRSampleRateItem> sampleperiods = vm.CreateSamplePeriods();
                // Clearing first keeps a repeated call from appending a second copy of every
                // period.
                if (cbxSamplePeriod.HasItems)
                {
                    cbxSamplePeriod.Items.Clear();
                }

                foreach (var sp in sampleperiods)
                {
                    ComboBoxItem cbi = new ComboBoxItem();

                    // Each item's text binds its Foreground to the same VM property,
                    // SampleRateColor, so all entries recolor together when that property changes.
                    Binding bind = new Binding();
                    TextBlock tb = new TextBlock();
                    bind.Path = new PropertyPath("SampleRateColor");
                    bind.Source = vm;
                    tb.SetBinding(TextBlock.ForegroundProperty, bind);
                    tb.Text = sp.Text;

                    cbi.Content = tb;
                    // The period in seconds is kept in Tag. RefreshValues and
                    // cbxSamplePeriod_SelectionChanged parse it back with uint.Parse, so it must
                    // format as an unsigned integer.
                    cbi.Tag = sp.Seconds;

                    cbxSamplePeriod.Items.Add(cbi);
                }
                return;
            }
            catch (Exception ex)
            {
                ErrMsg("LoadSamplePeriods", ex);
            }
            return;
        }

        #region MsgHandling
        public event EventHandler<ACREventArgs> ACREvent;
        private void OnACREvent(ACREventArgs e)
        {
            // With no subscriber the message is dropped without notice.
            if (ACREvent != null)
            {
                ACREvent(this, e);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        //create the OnPropertyChanged method to raise the event
        protected void OnPropertyChanged(string propertyName)
        {
            // Raises this view's own change notification; nothing happens if no one has
            // subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region UIFormatting

        /// <summary>
        /// Async void, so callers go on without waiting for the animation. Opening sets the
        /// visibilities before the storyboard runs; closing runs the storyboard first and only then
        /// changes them, so the buttons stay on screen during the close animation.
        /// </summary>
        private async void ShowButtons(bool isVisible)
        {
            if (isVisible)
            {
                // Visibility follows _isMouseOver: when hovered the buttons show and the caption
                // hides, otherwise only the caption shows.
                this.BtnPanelCaption.Visibility = (_isMouseOver == true) ? Visibility.Collapsed : Visibility.Visible;
                this.btnSettings.Visibility = (_isMouseOver == true) ? Visibility.Visible : Visibility.Collapsed;
                this.btnRealtime.Visibility = (_isMouseOver == true) ? Visibility.Visible : Visibility.Collapsed;
                // The calibration button also requires the ShowCalibration setting.
                this.btnCalibration.Visibility = (Properties.Settings.Default.ShowCalibration == true) ? ((_isMouseOver == true) ? Visibility.Visible : Visibility.Collapsed) : Visibility.Collapsed;  // Possibly Hide Secret Button
                Storyboard myStoryboard = this.FindResource("AnimatedOptionBarOpen") as Storyboard;
                // The shared storyboard resource is retargeted at ButtonPanel every time before it
                // starts.
                Storyboard.SetTarget(myStoryboard, ButtonPanel);
                await myStoryboard.BeginAsync();
            }
            else
            {
            
                Storyboard myStoryboard = this.FindResource("AnimatedOptionBarClose") as Storyboard;
                Storyboard.SetTarget(myStoryboard, ButtonPanel);
                await myStoryboard.BeginAsync();
                this.btnSettings.Visibility = (_isMouseOver == true) ? Visibility.Visible : Visibility.Collapsed;
                this.btnRealtime.Visibility = (_isMouseOver == true) ? Visibility.Visible : Visibility.Collapsed;
                this.btnCalibration.Visibility = (Properties.Settings.Default.ShowCalibration == true) ? ((_isMouseOver == true) ? Visibility.Visible : Visibility.Collapsed) : Visibility.Collapsed;  // Possibly Hide Secret Button
                this.BtnPanelCaption.Visibility = (_isMouseOver == true) ? Visibility.Collapsed : Visibility.Visible;
            }

        }

        #endregion
        #region ControlEvents
        public void RefreshValues()
        {
            // A null DataContext is skipped; any other non-LoggerVM context throws at the cast
            // below.
            if (this.DataContext != null)
            {
                LoggerVM vm = (LoggerVM)this.DataContext;
                // Selects the item whose Tag equals the VM's SampleRate, e.g. a SampleRate of 60
                // selects the item tagged 60; with no match the selection stays as it was.
                // Changing SelectedIndex raises cbxSamplePeriod_SelectionChanged, which writes
                // back only a differing rate, so no loop forms.
                for (int i = 0; i < this.cbxSamplePeriod.Items.Count; i++)
                {
                    if (vm.SampleRate == uint.Parse((cbxSamplePeriod.Items[i] as ComboBoxItem).Tag.ToString()))
                    {
                        cbxSamplePeriod.SelectedIndex = i;
                        break;
                    }
                }
                cbxSamplePeriod.UpdateLayout();
            }
        }

        /// <summary>
        /// EnableDisable all of the controls shown on the Logger Settings Page.  Invoked from the VM when
        /// its Setup_mode is enabled/disabled
        /// </summary>
        /// <param name="enable">Whether to enable or disable controls</param>
        public void EnableDisableAll(bool enable)
        {
            // Each editable settings control follows the flag, including the start picker, the
            // data-block inputs, the alarms and the calibration panel.
            txtChannelDescription.IsEnabled = enable;
            txtLoggerDescription.IsEnabled = enable;
            cbLoggingMode.IsEnabled = enable;
            cbxSamplePeriod.IsEnabled = enable;
            dtpStart.IsEnabled = enable;
            txtDataBlocks.IsEnabled = enable;
            txtHighAlarmValue.IsEnabled = enable;
            txtLowAlarmValue.IsEnabled = enable;
            chkEnableHighAlarm.IsEnabled = enable;
            chkEnableLowAlarm.IsEnabled = enable;
            pnlCalibration.IsEnabled = enable;
            sldDataBlocks.IsEnabled = enable;

            AlarmsGroupBoxGrid.IsEnabled = enable;
            gbMiscSettingsGrid.IsEnabled = enable;
            // The button is enabled irregardless of the enable variable
            btnResetLatchedAlarm.IsEnabled = true;

            // The warning is visible exactly when editing is off.
            this.txtblockEnableEditWarning.Visibility = (enable == true) ? Visibility.Collapsed : Visibility.Visible;

            // Only after ReformatDelayStartText has set _showDormant does the edit mode swap the
            // controls: editing shows the start picker, read-only shows the dormant time.
            // Otherwise these controls keep whatever ReformatDelayStartText set.
            if (_showDormant)
            {
                if (enable == false)
                {
                    txbStartTime.Visibility = Visibility.Collapsed;
                    dtpStart.Visibility = Visibility.Collapsed;
                    txbDormant.Visibility = Visibility.Visible;
                    txbDormantTime.Visibility = Visibility.Visible;
                }
                else
                {
                    txbStartTime.Visibility = Visibility.Visible;
                    dtpStart.Visibility = Visibility.Visible;
                    txbDormantTime.Visibility = Visibility.Collapsed;
                    txbDormant.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Respond to various propertychanged events
        /// </summary>
        private void NewVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Dispatcher.Invoke runs the body on the UI thread and blocks the caller until it
                // finishes, so the VM may raise PropertyChanged from a worker thread. Exceptions
                // in the body come back through Invoke to the catch below.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (this.DataContext is LoggerVM)
                    {
                        LoggerVM vm = (LoggerVM)this.DataContext;
                        // A new reading only queues the axis update with BeginInvoke, so it runs
                        // later on the UI thread rather than inside this notification.
                        if ((e.PropertyName == "FirstRTReading") || (e.PropertyName == "NewReadingAdded"))
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                // Relies on Series[0] being the series built in CreateLineSeries.
                                DateTimeAxis dta = ((LineSeries)RTGraph.Series[0]).IndependentAxis as DateTimeAxis;
                                UpdateXAxis(dta, false);
                            }));
                        }
                        else if (e.PropertyName == "IsEditSetupMode")
                        {
                            EnableDisableAll(vm.IsEditSetupMode);
                            if (vm.IsEditSetupMode)
                            {
                                // In edit mode the tool tip is cleared; otherwise it tells the
                                // user how to enable editing.
                                pnlLoggerSettings.ToolTip = "";
                            }
                            else
                            {
                                pnlLoggerSettings.ToolTip = "Press the Enable Edit button to allow editing of these values";
                            }
                            // Re-syncs the combo selection with the VM's SampleRate.
                            RefreshValues();

                        }
                        else if(e.PropertyName == "DelayStart")
                        {
                            // A new value is read as seconds from now, e.g. 300 shows a start five
                            // minutes after UtcNow, and is pushed to the VM's DelayStartTime
                            // before the end time is recomputed.
                            if (vm.DelayStart != _DelayStartInSeconds)
                            {
                                _DelayStartInSeconds = vm.DelayStart;
                                this.UpdateDelayStart(_DelayStartInSeconds);
                                UpdateEndTime();
                            }
                        }
                        else if (e.PropertyName == "LoggingState")
                        {
                            // The same start time is rendered again because its text depends on
                            // the logging state.
                            ReformatDelayStartText();
                        }
                        else if (e.PropertyName == "DelayStartTime")
                        {
                            // DelayStartTime, SWFBlocks, IsStopWhenFullMode and SampleRate all
                            // feed the end-time display, so each one recomputes it.
                            UpdateEndTime();
                        }
                        else if (e.PropertyName == "SWFBlocks")
                        {
                            UpdateEndTime();
                        }
                        else if (e.PropertyName == "IsStopWhenFullMode")
                        {
                            UpdateEndTime();
                        }
                        else if (e.PropertyName == "SampleRate")
                        {
                            UpdateEndTime();
                            // The combo must also follow a rate set from elsewhere.
                            RefreshValues();
                        }
                        else if (e.PropertyName == "SecondsOfDormancy")
                        {
                            // Seconds become ticks so TimeSpan prints hh:mm:ss, with a day prefix
                            // once a day is passed: 3725 gives 01:02:05 and 90000 gives
                            // 1.01:00:00.
                            TimeSpan span = new TimeSpan(vm.SecondsOfDormancy * TimeSpan.TicksPerSecond);
                            txbDormantTime.Text = span.ToString();
                        }
                    }
                    else
                    {
                        // Only reports the property name and the DataContext problem; nothing is
                        // updated.
                        DebugMsg("NewVM_PropertyChanged", "Property:" + e.PropertyName);
                        if (this.DataContext != null)
                        {
                            ErrMsg("NewVM_PropertyChanged", "DataContext is NOT LoggerVM class:" + this.DataContext.GetType().ToString());
                        }
                        else
                        {
                            ErrMsg("NewVM_PropertyChanged", "DataContext is NULL");
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                ErrMsg("NewVM_PropertyChanged", ex);
            }

        }

        private void UpdateEndTime()
        {
            try
            {
                // Cleared first so that a failed calculation or a non-LoggerVM context leaves the
                // text empty rather than stale.
                this.txtEndDate.Text = "";
                if ((this.DataContext != null) && (this.DataContext is LoggerVM))
                {
                    LoggerVM vm = (LoggerVM)this.DataContext;
                    // SampleRate is the period in seconds (the combo tags it with seconds), so the
                    // product is the total logging time in seconds.
                    long totalReadings = (long)vm.SampleRate * vm.SWFBlocks * vm.ReadingsPerBlock;
                    // Split into hours, minutes and seconds; hours can pass 24 because TimeSpan(h,
                    // m, s) accepts that. Example: 60 s × 10 blocks × 64 readings = 38400 s,
                    // giving hh 10, a remainder of 2400, mm 40 and ss 0, a span of 10:40:00.
                    int hh = (int)(totalReadings / 3600);
                    long readingRem = totalReadings - (hh * 3600);
                    int mm = (int)(readingRem / 60);
                    int ss = (int)(readingRem - (mm * 60));
                    TimeSpan spanToEnd = new TimeSpan(hh, mm, ss);
                    // While waiting for a delayed start, the end is measured from the delayed start
                    // time. In any other state it is measured from vm.StartTime.
                    if (vm.LoggingState == ELoggingStates.DelayedStart)
                    {
                        DateTime dtEnd = vm.DelayStartTime + spanToEnd;
                        // The end time is kept in Tag so ReformatEndDateText can render it again
                        // after a format change without recomputing it.
                        this.txtEndDate.Tag = dtEnd;
                    }
                    else
                    {
                        DateTime dtEnd = vm.StartTime + spanToEnd;
                        this.txtEndDate.Tag = dtEnd;
                    }
                    this.ReformatEndDateText();
                }


            }
            catch(Exception ex)
            {
                ErrMsg("UpdateEndTime", ex);
            }
        }

        private void ReformatEndDateText()
        {
            // With no stored end time, the text is left as it is; otherwise the stored time is
            // shown in local time with the configured DateTimeFormat.
            if (this.txtEndDate.Tag != null)
            {
                DateTime dtEnd = (DateTime)this.txtEndDate.Tag;
                this.txtEndDate.Text = dtEnd.ToLocalTime().ToString(Properties.Settings.Default.DateTimeFormat);
            }

        }
        /// <summary>
        /// Shows the datetime that waiting goes until on the UI
        /// </summary>
        private void UpdateDelayStart(uint seconds)
        {
            // Converts a delay in seconds into an absolute UTC start, e.g. 600 gives UtcNow plus
            // ten minutes, then continues in the DateTime overload.
            DateTime dtStart = DateTime.UtcNow + new TimeSpan(0, 0, (int)seconds);
            UpdateDelayStart(dtStart);

            return;
        }

        private void UpdateDelayStart(DateTime startTime)
        {
            try
            {
                // Stored in Tag first because ReformatDelayStartText reads it from there.
                this.dtpStartText.Tag = startTime;
                this.ReformatDelayStartText();

                LoggerVM vm = (LoggerVM)this.DataContext;

                // Writes only a real change, so the VM is not notified of a value it already
                // holds. A resulting DelayStartTime notification recomputes the end time in
                // NewVM_PropertyChanged.
                if (vm.DelayStartTime != startTime)
                {
                    vm.DelayStartTime = startTime;
                }
                return;
            }
            catch (Exception ex)
            {
                ErrMsg("UpdateDelayStart", ex);
            }
        }

        /// <summary>
        /// Displays and reformats the date-time text on the textblock based on settings and state
        /// </summary>
        private void ReformatDelayStartText()
        {
            LoggerVM vm = this.DataContext as LoggerVM;
            // Rounds the stored start down to a multiple of ten seconds and writes it back to Tag,
            // e.g. 14:03:47 becomes 14:03:40; milliseconds are dropped too. The rebuilt value has
            // Kind Unspecified, which ToLocalTime treats as UTC.
            DateTime dt = (DateTime)this.dtpStartText.Tag;
            int ss = dt.Second;
            ss = (int)(ss / 10.0) * 10;
            dt = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, ss);
            this.dtpStartText.Tag = dt;

            // A start still in the future counts as waiting.
            bool isWaitingMode = dt > DateTime.UtcNow;

            string formattedtime = dt.ToLocalTime().ToString(Properties.Settings.Default.DateTimeFormat);

            // A delayed start shows the time itself. While logging or stopped, a future time asks
            // the user to save settings, and logging with a past time reports progress. Any other
            // state blanks the text.
            switch (vm.LoggingState)
            {
                case ELoggingStates.DelayedStart:
                    {
                        this.dtpStartText.Text = formattedtime;
                    }
                    break;

                case ELoggingStates.Logging:
                    {
                        if (isWaitingMode)
                        {
                            this.dtpStartText.Text = "Save Settings to start at " + formattedtime;
                        }
                        else
                        {
                            this.dtpStartText.Text = "Logging in progress";
                        }
                    }
                    break;

                case ELoggingStates.Error:
                case ELoggingStates.StoppedFull:
                case ELoggingStates.StoppedByUser:
                    {
                        if (isWaitingMode)
                        {                            
                            this.dtpStartText.Text = "Save Settings to start at " + formattedtime;
                        }
                        else
                        {
                            // Stopped or errored with no future start switches to the dormant
                            // display and leaves dtpStartText.Text at its previous value. Nothing
                            // in this class sets the flag back to false, so later states keep the
                            // dormant display.
                            this._showDormant = true;
                            TimeSpan span = new TimeSpan(vm.SecondsOfDormancy * TimeSpan.TicksPerSecond);
                            this.txbDormantTime.Text = span.ToString();
                        }
                    }
                    break;
                default:
                    {
                        this.dtpStartText.Text = "";
                    }
                    break;
            }       

            // Same visibility swap as the dormant branch of EnableDisableAll.
            if (this._showDormant)
            {
                this.txbStartTime.Visibility = Visibility.Collapsed;
                this.dtpStart.Visibility = Visibility.Collapsed;
                this.txbDormant.Visibility = Visibility.Visible;
                this.txbDormantTime.Visibility = Visibility.Visible;
            }
            else
            {
                this.txbStartTime.Visibility = Visibility.Visible;
                this.dtpStart.Visibility = Visibility.Visible;
                this.txbDormantTime.Visibility = Visibility.Collapsed;
                this.txbDormant.Visibility = Visibility.Collapsed;
            }

            return;
        }

        /// <summary>
        /// local time to seconds of the startdelay variable
        /// </summary>
        /// <param name="startTime"></param>
        private void ConvertStartTimeToSeconds(DateTime startTime)
        {
            // Uses local DateTime.Now on both sides. A future start gives the whole seconds until
            // then, truncated by the cast (90.7 s gives 90); a start now or in the past gives 0.
            if (startTime > DateTime.Now)
            {
                TimeSpan delay = startTime - DateTime.Now;
                _DelayStartInSeconds = (uint)delay.TotalSeconds;
            }
            else
            {
                _DelayStartInSeconds = 0;
            }
        }

        /// <summary>
        /// Creates a LineSeries and binds the realtimecollection as the datasource.  Also syncs the
        /// XAxis such that we get the same look as LogAnalysis, with self-scaling axis and negative points
        /// allowed
        /// </summary>
        private void CreateLineSeries()
        {
            try
            {
                LineSeries ls = new LineSeries();
                LoggerVM vm = (LoggerVM)this.DataContext;
                // Each item is read as a pair: Key, a DateTime, on X and Value on Y, matching the
                // KeyValuePair<DateTime, double> entries that UpdateXAxis reads.
                ls.IndependentValuePath = "Key";
                ls.DependentValuePath = "Value";

                // The binding has no Source, so ChannelTitle resolves against the DataContext the
                // series inherits.
                Binding bindingTitle = new Binding("ChannelTitle");
                bindingTitle.Mode = BindingMode.TwoWay;
                ls.SetBinding(LineSeries.TitleProperty, bindingTitle);
                ls.IsSelectionEnabled = true;

                LinearAxis la = new LinearAxis();
                la.Orientation = AxisOrientation.Y;
                // The Y axis is titled with the unit symbol; a UnitsChanged event in
                // ACREventListener retitles it.
                la.Title = (this.DataContext as LoggerVM).LocalTempConverter.TypeSymbol;
                la.ShowGridLines = true;
                ls.DependentRangeAxis = la;


                // Set Xaxis to use time and only show the last N points
                int numSec = ((vm.RTPointsToShow - 1) * (int)vm.RTSecondsBetweenCalls);
                // Example: 60 points every 2 s gives 118 s. The window starts at the current local
                // time until UpdateXAxis moves it onto the readings.
                DateTimeAxis dt = new DateTimeAxis();
                dt.Orientation = AxisOrientation.X;
                dt.Minimum = DateTime.Now;
                dt.Maximum = DateTime.Now.AddSeconds(numSec);
                dt.IntervalType = DateTimeIntervalType.Seconds;
                // This 10-second interval is replaced by RecalcXAxisLabels just below.
                dt.Interval = 10;
                dt.Location = AxisLocation.Bottom;
                dt.AxisLabelStyle = GetDateTimeLabelStyle();
                RecalcXAxisLabels(dt);
                ls.IndependentAxis = dt;


                // Zero opacity and a null template hide the per-point markers, leaving only the
                // line.
                Style style = new Style(typeof(LineDataPoint));
                style.Setters.Add(new Setter(UIElement.OpacityProperty, 0d));
                style.Setters.Add(new Setter(Control.BackgroundProperty, new SolidColorBrush(Colors.Red)));
                style.Setters.Add(new Setter(Control.BorderBrushProperty, new SolidColorBrush(Colors.White)));
                style.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0.1)));
                style.Setters.Add(new Setter(Control.TemplateProperty, null));
                ls.DataPointStyle = style;


                // Bound straight to the VM collection, so points appear as the VM adds them; the
                // axis window is moved separately in UpdateXAxis.
                ls.ItemsSource = (this.DataContext as LoggerVM).RealtimeReadingsCollection;
                this.RTGraph.Series.Add(ls);


                // The legend is hidden by swapping in the zeroWidthStyle resource;
                // _defaultLegendStyle brings it back.
                if (Properties.Settings.Default.HideLegend)
                {
                    Style zerowidthstyle = this.FindResource("zeroWidthStyle") as Style;
                    this.RTGraph.LegendStyle = zerowidthstyle;
                }

            }
            catch (Exception ex)
            {
                ErrMsg("CreateLineSeries", ex);
            }
        }

        /// <summary>
        /// Returns a DateTime axis label style object
        /// </summary>
        /// <returns></returns>
        private Style GetDateTimeLabelStyle()
        {
            // Builds a new style on each call: 12-hour with an AM/PM designator, e.g. 02:05:30 PM,
            // by default, or 24-hour, e.g. 14:05:30, when Is24HourMode is set.
            Style dashstyle = new Style(typeof(DateTimeAxisLabel));
            string timeFormat = "{0:hh:mm:ss tt}";
            if (Properties.Settings.Default.Is24HourMode)
            {
                timeFormat = "{0:HH:mm:ss}";
            }
            dashstyle.Setters.Add(new Setter(AxisLabel.StringFormatProperty, timeFormat));

            return dashstyle;
        }
        /// <summary>
        /// Updates the XAxis value whenever a new sample is added
        /// </summary>
        /// <param name="dta"></param>
        private void UpdateXAxis(DateTimeAxis dta, bool doReset)
        {
            try
            {
                LoggerVM vm = (LoggerVM)this.DataContext;
                DateTime dt0, newmin, newmax;

                // An empty collection starts the window at FirstRTReading.
                int cnt = vm.RealtimeReadingsCollection.Count;
                // With no readings, the window is anchored at FirstRTReading with a placeholder
                // value.
                KeyValuePair<DateTime, double> kvp0 = cnt > 0 ? vm.RealtimeReadingsCollection[0] : new KeyValuePair<DateTime, double>(vm.FirstRTReading, 0);
                dt0 = kvp0.Key;
                newmin = (DateTime)dta.Minimum;
                newmax = (DateTime)dta.Maximum;
                // The minimum read from the axis is replaced at once; newmin starts from the first
                // point.
                newmin = dt0;
                DateTime LastRTReadingTime = vm.FirstRTReading;

                // Once the collection holds at least RTPointsToShow items, the window slides so
                // its right edge is the newest reading. Before that, the left edge stays at the
                // first reading and the right edge only grows.
                if ((cnt > 0) && (doReset == false))
                {
                    KeyValuePair<DateTime, double> kvp1 = vm.RealtimeReadingsCollection[cnt - 1];
                    LastRTReadingTime = kvp1.Key;

                    if (cnt >= vm.RTPointsToShow)
                    {
                        newmax = LastRTReadingTime;
                        // The window width is (RTPointsToShow − 0.5) × RTSecondsBetweenCalls, e.g.
                        // 60 points at 2 s gives 119 s before the last reading, half an interval
                        // more than the points span.
                        newmin = LastRTReadingTime - new TimeSpan((long)(((vm.RTPointsToShow) - 0.5) * vm.RTSecondsBetweenCalls * TimeSpan.TicksPerSecond));
                    }
                    else if (LastRTReadingTime > newmax)
                    {
                        newmax = LastRTReadingTime;
                    }
                }
                else
                {
                    // On a reset or an empty collection, the window runs forward from the first
                    // point by the same width, e.g. 119 s.
                    newmax = dt0.AddTicks((long)(((vm.RTPointsToShow) - 0.5) * vm.RTSecondsBetweenCalls * TimeSpan.TicksPerSecond));
                }

                // Minimum and maximum are assigned in an order that keeps minimum ≤ maximum after
                // each step: a window moving down sets the minimum first, any other sets the
                // maximum first.
                if (newmax >= newmin)
                {
                    if (newmin < dta.Minimum)
                    {
                        dta.Minimum = newmin;
                        dta.Maximum = newmax;
                    }
                    else
                    {
                        dta.Maximum = newmax;
                        dta.Minimum = newmin;
                    }
                }
                else
                {
                    ErrMsg("UpdateXAxis", "Max < Min! Max:" + newmax.ToString() + " Min:" + newmin.ToString());
                }

                // The label interval follows the new width.
                RecalcXAxisLabels(dta);
            }
            catch (Exception ex)
            {
                ErrMsg("UpdateXAxis", ex);
            }
        }

        /// <summary>
        /// Recalculates the interval values on the xaxis (time) from the span between its minimum and maximum
        /// </summary>
        /// <param name="axis">The time axis to update</param>
        private void RecalcXAxisLabels(DateTimeAxis axis)
        {
            try
            {
                DateTime min = (DateTime)axis.Minimum;
                DateTime max = (DateTime)axis.Maximum;

                TimeSpan ts = max.Subtract(min);
                DateTimeIntervalType newType = DateTimeIntervalType.Years;
                double newInterval = 1;

                // Picks the coarsest unit the span exceeds five of (150 days for months, 35 days
                // for weeks) and divides so about five labels fit. Example: 120 s is not over 5
                // minutes, so Seconds with interval 24; 8 days gives Days with interval 1. Spans
                // of 1500 days or more keep Years with interval 1.
                if (ts.TotalDays < 1500)
                {
                    if (ts.TotalDays > 150)
                    {
                        newType = DateTimeIntervalType.Months;
                        newInterval = Math.Truncate(ts.TotalDays / 150);
                    }
                    else if (ts.TotalDays > 35)
                    {
                        newType = DateTimeIntervalType.Weeks;
                        newInterval = Math.Truncate(ts.TotalDays / 35);
                    }
                    else if (ts.TotalDays > 5)
                    {
                        newType = DateTimeIntervalType.Days;
                        newInterval = Math.Truncate(ts.TotalDays / 5);
                    }
                    else if (ts.TotalHours > 5)
                    {
                        newType = DateTimeIntervalType.Hours;
                        newInterval = Math.Truncate(ts.TotalHours / 5);
                    }
                    else if (ts.TotalMinutes > 5)
                    {
                        newType = DateTimeIntervalType.Minutes;
                        newInterval = Math.Truncate(ts.TotalMinutes / 5);
                    }
                    else if (ts.TotalSeconds > 5)
                    {
                        newType = DateTimeIntervalType.Seconds;
                        newInterval = Math.Truncate(ts.TotalSeconds / 5);
                    }
                    else
                    {
                        // Spans of 5 s or less are split into five intervals of milliseconds.
                        newType = DateTimeIntervalType.Milliseconds;
                        newInterval = Math.Truncate(ts.TotalMilliseconds / 5);
                    }
                }

                axis.Interval = newInterval;
                axis.IntervalType = newType;
                return;
            }
            catch (Exception ex)
            {
                ErrMsg("RecalcXAxisLabels", ex);
            }
        }
        #endregion



        #region ErrorReporting

        /// <summary>
        /// Sends an ENG error message if enabled.  Only works from the parent top level window
        /// so if this is a control or complex object, it needs to bubble up to the containing
        /// </summary>
        /// <param name="msgType"></param>
        /// <param name="msg"></param>
        private void PostACRMsg(ACREventTypes msgType, Object msg)
        {
            // Wraps the payload in ACREventArgs and raises ACREvent; LoggerVM subscribes to it in
            // UserControl_Loaded.
            ACREventArgs eData = new ACREventArgs();
            eData.EventData = msg;
            eData.EventType = msgType;

            this.OnACREvent(eData);
        }

        /// <summary>
        /// Reports critical error events
        /// </summary>
        /// <param name="hdr"></param>
        /// <param name="msg"></param>
        public void ErrMsg(string hdr, string msg)
        {
            // Messages are two-element string arrays: the origin prefixed with NewLoggerView. and
            // then the text.
            string[] myMsg = { "NewLoggerView." + hdr, "ERROR:" + msg };
            PostACRMsg(ACREventTypes.ErrorMsg, myMsg);
        }

        public void ErrMsg(string hdr, Exception ex)
        {
            // Appends the exception message and whatever ACREventArgs.getErrLine reports for it.
            string[] myMsg = { "NewLoggerView." + hdr, "ERROR:" + ex.Message + " at:" + ACREventArgs.getErrLine(ex) };
            PostACRMsg(ACREventTypes.ErrorMsg, myMsg);
        }

        /// <summary>
        /// Sends a diagnostic msg
        /// </summary>
        /// <param name="hdr"></param>
        /// <param name="msg"></param>
        public void DebugMsg(string hdr, string msg)
        {
            string[] myMsg = { "NewLoggerView." + hdr, msg };
            PostACRMsg(ACREventTypes.DiagnosticMsg, myMsg);
        }

        public void StatusMsg(string hdr, string msg)
        {
            string[] myMsg = { "NewLoggerView." + hdr, msg };
            // An empty header blanks the first element completely, dropping the NewLoggerView.
            // prefix.
            if (hdr == "")
            {
                myMsg[0] = "";
            }

            PostACRMsg(ACREventTypes.Statusmsg, myMsg);
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Opens the control that allows the user to set the runtime delay.  On open, it is initialized 
        /// with the PC local values and this object sets the UTC value when it closes with a 'OK' result
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dtpStart_Click(object sender, RoutedEventArgs e)
        {
            // The dialog starts from the current UTC time. Owner ties it to the main window, and
            // ShowDialog blocks until it closes.
            StartDelayPicker sp = new StartDelayPicker(DateTime.UtcNow);
            sp.Owner = System.Windows.Application.Current.MainWindow;
            sp.DateTimeFormat = Properties.Settings.Default.DateTimeFormat;
            sp.BorderBackground = this.MainGrid.Background;
            bool? result = sp.ShowDialog();
            // Only an OK result changes anything; cancelling keeps the current start time.
            if (result == true)
            {
                DateTime sd = sp.StartDelay;
                // Example: 12:34:57 becomes 12:34:50, matching the rounding in
                // ReformatDelayStartText.
                int ss = sd.Second;
                ss = (int)(ss / 10.0) * 10;
                sd = new DateTime(sd.Year, sd.Month, sd.Day, sd.Hour, sd.Minute, ss);     // Force the seconds to always be divisible by 10  
                DebugMsg("dtpStart_Click", "UTCstart:" + sd.ToLongTimeString());
                // Pushes the chosen time to the Tag, the text and the VM.
                UpdateDelayStart(sd);

            }


            return;
        }


        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            showPanel(1);
        }

        private void btnRealtime_Click(object sender, RoutedEventArgs e)
        {
            showPanel(2);
        }

        private void btnCalibration_Click(object sender, RoutedEventArgs e)
        {
            showPanel(3);
        }

        private void showPanel(int pnl)
        {
            // Resets all three toggle buttons and panels, then shows one: 1 settings, 2 real-time
            // graph, 3 calibration. Any other value leaves every panel collapsed and reports an
            // error. The number is posted as LoggerPanelChanged in every case.
            btnSettings.IsChecked = false;
            btnRealtime.IsChecked = false;
            btnCalibration.IsChecked = false;
            pnlLoggerSettings.Visibility = Visibility.Collapsed;
            pnlRealtimeGraph.Visibility = Visibility.Collapsed;
            pnlCalibration.Visibility = Visibility.Collapsed;

            switch (pnl)
            {
                case 1:
                    btnSettings.IsChecked = true;
                    pnlLoggerSettings.Visibility = Visibility.Visible;
                    break;
                case 2:
                    btnRealtime.IsChecked = true;
                    pnlRealtimeGraph.Visibility = Visibility.Visible;
                    break;
                case 3:
                    btnCalibration.IsChecked = true;
                    // The calibration panel takes this control's own Visibility rather than
                    // Visible.
                    pnlCalibration.Visibility = this.Visibility;
                    break;
                default:
                    ErrMsg("showPanel", "ERROR! Invalid panel choice! value:" + pnl);
                    break;
            }

            PostACRMsg(ACREventTypes.LoggerPanelChanged, pnl);
        }

        /// <summary>
        /// hADLES MOUSE EVENTS OVER THE BUTTON PANEL FOR AUTOHIDE.  USES THE UNDERLYING PARENT CONTROL TO 
        /// DETECT MOUSE STUFF
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonPanel_MouseActivity(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Acts only with auto-hide on and when the hover state really changed, so ordinary
            // mouse moves do not restart the storyboards.
            if ((chkAutoHideToolBar.IsChecked == true) && (_isMouseOver != ((Panel)sender).IsMouseOver))
            {
                _isMouseOver = ((Panel)sender).IsMouseOver;
                ShowButtons(((Panel)sender).IsMouseOver);
            }
        }

        private void cbxSamplePeriod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items.Clear in LoadSamplePeriods also raises this event; with no items it does
            // nothing.
            if (this.DataContext != null)
            {
                LoggerVM vm = (LoggerVM)this.DataContext;
                if (cbxSamplePeriod.HasItems)
                {
                    int idx = cbxSamplePeriod.SelectedIndex;

                    // With no selection, the first item is used, and its rate is written to the VM
                    // if it differs.
                    if (idx < 0)
                    {
                        idx = 0;
                    }

                    uint newsamplerate = uint.Parse((cbxSamplePeriod.Items[idx] as ComboBoxItem).Tag.ToString());

                    // Writes only a real change, so RefreshValues selecting the VM's own rate does
                    // not send it back.
                    if (vm.SampleRate != newsamplerate)
                    {
                        vm.SampleRate = newsamplerate;
                    }
                }
            }
        }

        /// <summary>
        /// The low button stores the raw ADC value in Tag as well as the engineering value in Text;
        /// the mid and high buttons set only Text.
        /// </summary>
        private void btnLowTemp_Click(object sender, RoutedEventArgs e)
        {
            // sets the text box to the current adc value
            txtLowActualBox.Tag = (this.DataContext as LoggerVM).ADCRaw;
            txtLowActualBox.Text = (this.DataContext as LoggerVM).ADCEng.ToString();
        }

        private void btnMidTemp_Click(object sender, RoutedEventArgs e)
        {
            // sets the text box to the current adc value
            txtMidActualBox.Text = (this.DataContext as LoggerVM).ADCEng.ToString();
        }

        private void btnHighTemp_Click(object sender, RoutedEventArgs e)
        {
            // sets the text box to the current adc value
            txtHighActualBox.Text = (this.DataContext as LoggerVM).ADCEng.ToString();
        }

        /// <summary>
        /// Last values parsed by btnCalculateCalibration_Click through out parameters. A box that
        /// fails to parse sets its field to 0, and the fields after it keep the values from an
        /// earlier click.
        /// </summary>
        double _actualLowTemp = 0; double _targetLowTemp = 0;
        double _actualMidTemp = 0; double _targetMidTemp = 0;
        double _actualHighTemp = 0; double _targetHighTemp = 0;

        private void btnCalculateCalibration_Click(object sender, RoutedEventArgs e)
        {


            try
            {
                // Boxes are parsed in order: low target, low actual, mid pair, high pair. The &&
                // chain stops at the first failure, and the calculation is skipped with an error.
                if (true && ValidateTextBoxDouble(txtLowBox, out _targetLowTemp) && ValidateTextBoxDouble(txtLowActualBox, out _actualLowTemp) &&
                  ValidateTextBoxDouble(txtMidBox, out _targetMidTemp) && ValidateTextBoxDouble(txtMidActualBox, out _actualMidTemp) &&
                  ValidateTextBoxDouble(txtHighBox, out _targetHighTemp) && ValidateTextBoxDouble(txtHighActualBox, out _actualHighTemp))
                {

                    iACREquation eq = (this.DataContext as LoggerVM).myEquation;
                    double[] actual = new double[3];
                    double[] target = new double[3];
                    double[] cals = new double[3];


                    // Measured values are converted to raw counts through the equation, while
                    // targets stay in engineering units; both go to CalcCalibrationValues.
                    actual[0] = eq.GetRawVal(_actualLowTemp);
                    target[0] = _targetLowTemp;
                    actual[1] = eq.GetRawVal(_actualMidTemp);
                    target[1] = _targetMidTemp;
                    actual[2] = eq.GetRawVal(_actualHighTemp);
                    target[2] = _targetHighTemp;

                    // The raw values are cast to ushort for GetEngVal, so fractions are truncated.
                    DebugMsg("btnCalculateCalibration_Click", 
                        "Before-low:" + eq.GetEngVal((ushort)actual[0]) +
                        " mid:" + eq.GetEngVal((ushort)actual[1]) +
                        " high:" + eq.GetEngVal((ushort)actual[2]));

                    // On success, the three results fill the text boxes and are written straight
                    // to the equation as floats, with the extension value shown as 0.000. This
                    // view writes the VM's calibration properties in btnValidateCalibration_Click.
                    if ((this.DataContext as LoggerVM).myEquation.CalcCalibrationValues(
                       target,
                       actual, ref cals))
                    {
                        this.LowCalibrationValue.Text = cals[0].ToString();
                        this.MidCalibrationValue.Text = cals[1].ToString();
                        this.HighCalibrationValue.Text = cals[2].ToString();
                        this.ExtCalibrationValue.Text = "0.000";

                        eq.CalibrationLow = (float)cals[0];
                        eq.CalibrationMid = (float)cals[1];
                        eq.CalibrationHigh = (float)cals[2];

                        DebugMsg("btnCalculateCalibration_Click", 
                            "After-low:" + eq.GetEngVal((ushort)actual[0]) +
                            " mid:" + eq.GetEngVal((ushort)actual[1]) +
                            " high:" + eq.GetEngVal((ushort)actual[2]));
                    }
                    else
                    {
                        // A false return is logged as a diagnostic with the equation's ErrorMsg.
                        DebugMsg("btnCalculateCalibration_Click", "Failed to calibrate: " + (this.DataContext as LoggerVM).myEquation.ErrorMsg);
                    }

                }
                else
                {
                    this.ErrMsg("btnCalculateCalibration_Click", "Failed to Validate values");
                }


            }
            catch (Exception ex)
            {
                ErrMsg("btnCalculateCalibration_Click", ex);
            }
        }

        private bool ValidateTextBoxDouble(TextBox tb, out double value)
        {
            bool success = false;
            value = 0;
            try
            {
                // double.TryParse uses the current culture; on failure it returns false and sets
                // value to 0.
                success = double.TryParse(tb.Text, out value);
            }
            catch (Exception ex)
            {
                ErrMsg("ValidateTextBoxDouble", ex);
            }
            return success;
        }

        private void btnValidateCalibration_Click(object sender, RoutedEventArgs e)
        {
            // Each calibration box is parsed as float in the order high, mid, low, extension. An
            // unparsable entry becomes 1, or 0 for the extension. The box is rewritten with the
            // parsed value, e.g. 1.50 becomes 1.5, and the VM property is set.
            LoggerVM vm = (this.DataContext) as LoggerVM;
            float value;

            if (!float.TryParse(this.HighCalibrationValue.Text, out value))
            {
                value = 1;
            }
            this.HighCalibrationValue.Text = value.ToString();
            vm.CalibrationHigh = value;

            if (!float.TryParse(this.MidCalibrationValue.Text, out value))
            {
                value = 1;
            }
            this.MidCalibrationValue.Text = value.ToString();
            vm.CalibrationMid = value;

            if (!float.TryParse(this.LowCalibrationValue.Text, out value))
            {
                value = 1;
            }
            this.LowCalibrationValue.Text = value.ToString();
            vm.CalibrationLow = value;

            if (!float.TryParse(this.ExtCalibrationValue.Text, out value))
            {
                value = 0;
            }
            this.ExtCalibrationValue.Text = value.ToString();
            vm.CalibrationExt = value;

            StatusMsg("", "Calibration values validated");
        }
        private void LoadCalibrationValues()
        {

            // Copies the VM's four calibration values into the text boxes at load.
            LoggerVM vm = (this.DataContext) as LoggerVM;

            this.HighCalibrationValue.Text = vm.CalibrationHigh.ToString();
            this.MidCalibrationValue.Text = vm.CalibrationMid.ToString();
            this.LowCalibrationValue.Text = vm.CalibrationLow.ToString();
            this.ExtCalibrationValue.Text = vm.CalibrationExt.ToString();

        }

        private void txtDataBlocks_ValueChanged(object sender, EventArgs e)
        {
            // Writes the data-block text, as typed, into the stop-when-full caption.
            txtSWF.Text = "Stop When Full (SWF) " + txtDataBlocks.Text + " readings";
        }

        public void ACREventListener(object sender, ACREventArgs e)
        {
            // Handles the events the VM raises as ACREventBelow; all of them are ignored while the
            // DataContext is not a LoggerVM.
            if (this.DataContext is LoggerVM)
            {
                switch (e.EventType)
                {
                    // A change of the real-time refresh needs no work in this view.
                    case ACREventTypes.RTRefreshChanged:
                        break;

                    // A unit change retitles the Y axis with the new symbol.
                    case ACREventTypes.UnitsChanged:
                        ((((LineSeries)RTGraph.Series[0]).DependentRangeAxis as LinearAxis)).Title = (this.DataContext as LoggerVM).LocalTempConverter.TypeSymbol;
                        break;

                    case ACREventTypes.TimeChanged:
                        {
                            DateTimeAxis dta = ((LineSeries)RTGraph.Series[0]).IndependentAxis as DateTimeAxis;
                            // Reapplies the 12- or 24-hour label style. The start and end texts
                            // are then rendered again from their Tags with the current
                            // DateTimeFormat.
                            dta.AxisLabelStyle = this.GetDateTimeLabelStyle();
                            // Fool the graph into redrawing the label text by momentarily making the dta not visible.  Something is missing
                            // in the propertychanged event bubbling, so this is a crutch right now.
                            dta.Visibility = Visibility.Collapsed;
                            RTGraph.UpdateLayout();
                            dta.Visibility = Visibility.Visible;
                            RTGraph.UpdateLayout();

                            this.ReformatDelayStartText();
                            this.ReformatEndDateText();
                        }
                        break;

                    case ACREventTypes.RTPoints2GraphChanged:
                        // A change in the number of points resets the window to start at the first
                        // reading; the update is queued on the dispatcher.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            LineSeries ls = (LineSeries)RTGraph.Series[0];
                            DateTimeAxis dta = ls.IndependentAxis as DateTimeAxis;
                            UpdateXAxis(dta, true);
                        }));
                        break;

                    case ACREventTypes.ShowAdvanced:
                        // EventData must be a bool here and in the cases below; unboxing anything
                        // else throws.
                        if ((bool)e.EventData == true)
                        {
                            btnCalibration.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            btnCalibration.Visibility = Visibility.Collapsed;
                            // Hiding the button while its panel is shown falls back to the
                            // settings panel.
                            if (pnlCalibration.Visibility == Visibility.Visible)
                            {
                                showPanel(1);
                            }
                        }
                        break;

                    case ACREventTypes.ShowWizard:
                        this.pnlCalibrationWizard.Visibility = ((bool)e.EventData == true) ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    case ACREventTypes.AutoHideChanged:
                        // Keeps the checkbox in step and sets the hover state the same way Loaded
                        // does.
                        this.chkAutoHideToolBar.IsChecked = (bool)e.EventData;
                        this._isMouseOver = !(this.chkAutoHideToolBar.IsChecked == true);
                        this.ShowButtons(_isMouseOver);
                        break;

                    case ACREventTypes.HideLegendChanged:
                        // Swaps between the zero-width legend style and the style saved at load.
                        if ((bool)e.EventData)
                        {
                            Style zerowidthstyle = this.FindResource("zeroWidthStyle") as Style;
                            this.RTGraph.LegendStyle = zerowidthstyle;
                        }
                        else
                        {
                            this.RTGraph.LegendStyle = _defaultLegendStyle;
                        }
                        break;
                }
            }
        }

        private void cbxSamplePeriod_Loaded(object sender, RoutedEventArgs e)
        {
            // Re-syncs the selection once the combo itself has loaded.
            RefreshValues();
        }

        private void NumOnly_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the last character of the input is checked: digits (any Unicode number for
            // char.IsNumber), '.' and '-' pass, and everything else is blocked. The position of
            // '-' or repeated dots is judged by NumOnly_TextChanged on the full text.
            char ch = e.Text[e.Text.Length - 1];
            e.Handled = !((char.IsNumber(ch) == true) || (ch == '.')|| (ch == '-'));
        }

        private void NumOnly_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            double nr;

            // Parsable text stores the number in Tag and turns green; unparsable text clears Tag,
            // turns red and sets the error status.
            if (double.TryParse(tb.Text, out nr))
            {
                tb.Tag = nr;
                tb.Foreground = Brushes.Green;
                // When the low, mid and high targets all parse, they must be strictly increasing:
                // 0, 25, 50 clears the status, while 0, 50, 25 shows the ordering hint. If any is
                // missing, the status keeps its previous text.
                if ((txtLowBox.Tag != null) && (txtMidBox.Tag != null) && (txtHighBox.Tag != null))
                {
                    if (((double)txtLowBox.Tag < (double)txtMidBox.Tag) && ((double)txtMidBox.Tag < (double)txtHighBox.Tag))
                    {
                        tbCalibrationStatus.Text = "";
                    }
                    else
                    {
                        tbCalibrationStatus.Text = "Low < Mid < High";
                    }
                }
            }
            else
            {
                tb.Tag = null;
                tb.Foreground = Brushes.Red;
                tbCalibrationStatus.Text = "One or more calibration temperatures are invalid";
            }

            // The three capture buttons are enabled only while no status message is shown.
            var enabled = (tbCalibrationStatus.Text == "");
            btnLowTemp.IsEnabled = enabled;
            btnMidTemp.IsEnabled = enabled;
            btnHighTemp.IsEnabled = enabled;
        }

        private void RTCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The chart is sized to the canvas by hand because a Canvas does not size its
            // children.
            RTGraph.Width = RTCanvas.ActualWidth;
            RTGraph.Height = RTCanvas.ActualHeight;
        }

        private void RTChart_LayoutUpdated(object sender, EventArgs e)
        {
            // Runs on every layout pass of the chart. The alarm lines are moved only once both
            // axes exist and the Y range has changed since the last pass, which _minRT and _maxRT
            // track.
            if ((this.RTGraph.Series.Count > 0) && this.RTGraph.ActualAxes != null && this.RTGraph.ActualAxes.Count > 1)
            {
                
                // Need to draw alarm lines if necessary
                LineSeries ls = (LineSeries)RTGraph.Series[0];
                LinearAxis la = (LinearAxis)ls.DependentRangeAxis;
                bool autoscaled = false;
                // ActualMinimum and ActualMaximum are nullable; a null keeps the cached value.
                if ((la.ActualMinimum != _minRT) && (la.ActualMinimum != null))
                {
                    autoscaled = true;
                    this._minRT = (double)la.ActualMinimum;
                }

                if ((la.ActualMaximum != _maxRT) && (la.ActualMaximum != null))
                {
                    autoscaled = true;
                    this._maxRT = (double)la.ActualMaximum;
                }

                if (autoscaled)
                {
                    // Top-left of the plotted series in canvas coordinates, used to align the
                    // alarm bars.
                    Point p = ls.TransformToAncestor(this.RTCanvas).Transform(new Point(0, 0));

                    LoggerVM vm = (LoggerVM)this.DataContext;
                    double high = (double)vm.HighTempLowAdcAlarmEng;
                    double low = (double)vm.LowTempHighAdcAlarmEng;

                    if (vm.IsLowTempHighAdcAlarmEnabled)
                    {
                        {
                            // A line is drawn only for a value strictly inside the visible range.
                            // Its top is p.Y + height × (1 − ratio): a range of 0–100, a value of
                            // 25 and a series height of 200 give a ratio of 0.25 and a top of p.Y
                            // + 150.
                            if ((_minRT < low) && (low < _maxRT))
                            {
                                double ratio = (low - _minRT) / (_maxRT - _minRT);
                                if (ratio > 1)
                                {
                                    ratio = 1;
                                }

                                this.RTLowAlarm.SetCurrentValue(Canvas.LeftProperty, p.X );
                                this.RTLowAlarm.SetCurrentValue(Canvas.TopProperty, p.Y + (ls.ActualHeight * (1 - ratio)) );
                                this.RTLowAlarm.Width = ls.ActualWidth;
                                // A bar 2 pixels high spanning the width of the series.
                                this.RTLowAlarm.Height = 2;
                                this.RTLowAlarm.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                this.RTLowAlarm.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                    else
                    {
                        this.RTLowAlarm.Visibility = Visibility.Collapsed;
                    }

                    // Same placement and range rule for the high alarm line.
                    if (vm.IsHighTempLowAdcAlarmEnabled)
                    {
                        if ((_minRT < high) && (high < _maxRT))
                        {
                            double ratio = (high - _minRT) / (_maxRT - _minRT);
                            if (ratio > 1)
                            {
                                ratio = 1;
                            }

                            this.RTHighAlarm.SetCurrentValue(Canvas.LeftProperty, p.X );
                            this.RTHighAlarm.SetCurrentValue(Canvas.TopProperty, p.Y + (ls.ActualHeight * (1 - ratio)) );
                            this.RTHighAlarm.Width = ls.ActualWidth;
                            this.RTHighAlarm.Height = 2;
                            this.RTHighAlarm.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.RTHighAlarm.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        this.RTHighAlarm.Visibility = Visibility.Collapsed;
                    }
                }

            }
            return;
        }

        private void btnResetLatchedAlarm_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as LoggerVM).ClearLatchedAlarm();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only reports a null or non-LoggerVM DataContext. The handlers and series set up in
            // UserControl_Loaded are not redone for a new context, and a report made before Loaded
            // may find no ACREvent subscriber and be dropped.
            if (this.DataContext == null)
            {
                ErrMsg("UserControl_DataContextChanged", "DataContext is null");
                return;
            }
            else if (!(this.DataContext is LoggerVM))
            {
                ErrMsg("UserControl_DataContextChanged", "DataContext is not LoggerVM!:" + this.DataContext.GetType().ToString());
            }
            return;
        }

        #endregion
    }
}

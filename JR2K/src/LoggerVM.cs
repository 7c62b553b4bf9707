/*
 * Holds the bindable state of one data logger: it wraps a JR2KComms connection, copies the
 * responses it reads into properties, and raises PropertyChanged for a WPF view. A full read runs
 * a fixed chain of commands (prime settings, settings A, settings B, channel title, clock),
 * parsing each response before sending the next command. A validation pass reads the same groups
 * again and compares them with the properties. Most editable settings keep a REDUX copy that their
 * setters update only outside edit setup mode, so colour properties can show edits and leaving
 * edit mode can copy the REDUX values back. Raw ADC counts go through the equation and the
 * temperature converter for display, and errors and messages leave through the mediator or the ACR
 * event relay.
 */
using ACR;
using ACR.MelveDor;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ACR.JR2K
{
    /// <summary>
    /// Class for a Logger
    /// </summary>
    public class LoggerVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Opened on the device path in the constructor. GetStatusAll, ValidateSettings and
        /// ClearLatchedAlarm send each SetSettingsBuffer command and call the matching Parse or
        /// Validate method only when that command returns true, so the getters on this object are
        /// read right after their response arrives.
        /// </summary>
        public JR2KComms LoggerComms;
        private bool zz_IsSelected = false;
        /// <summary>
        /// Backing field for IsEditSetupMode. While it is true, the settings setters leave their
        /// REDUX copies alone, so edits made in the setup view show as changed and can be rolled
        /// back.
        /// </summary>
        private bool zz_IsEditSetupMode = false;
        /// <summary>
        /// When true, switching IsEditSetupMode off skips RestoreOldSettings, so the current values
        /// stay in place instead of being copied back from the REDUX fields.
        /// ResetConnectionVariables and ResetAllNonConnectionVariables set it around their
        /// IsEditSetupMode = false.
        /// </summary>
        private bool zz_IsEditSetupModeREDUXHOLD = false;
        private bool zz_IsLoggerDetected = false;
        /// <summary>
        /// GetStatusAll and ValidateSettings assign their result straight to this field, and
        /// IsLoggerDetected = false clears it through the property. ParsePrimeSettings loads
        /// calibration from the device only while it is false.
        /// </summary>
        private bool zz_IsLoggerContacted = false;  //Have we successfully contacted THIS logger (not just equipped for)
        private bool zz_IsLoggerCommunicating = false;
        /// <summary>
        /// Turns raw ADC counts into engineering values (GetEngVal) and back (GetRawVal), and
        /// receives the four calibration values from the calibration setters. ADCEng, StoredRTEng,
        /// the alarm Eng properties and those setters need it to be non-null; only the alarm colour
        /// getters check it for null.
        /// </summary>
        public iACREquation myEquation = null;
        /// <summary>
        /// Copied from LoggerComms.GetIsAttached() in the constructor and after each full read;
        /// ResetConnectionVariables sets it false.
        /// </summary>
        private bool zz_IsAvailable;
        private uint zz_SerialNumberUInt = 0;
        private uint zz_FirmwareInfo = 0;
        /// <summary>
        /// Shown inside LoggingStateEng when the logging state is Error.
        /// </summary>
        private EErrorCodes zz_ErrorCode = EErrorCodes.None;
        private bool zz_IsMemoryBusy = false;
        private bool zz_IsWriteProtected = false;
        private bool zz_IsAlarmingFlagged = false;
        /// <summary>
        /// Count of readings in the current file; PercentFull and StartTime are both derived from
        /// it.
        /// </summary>
        private uint zz_NumberOfFileReadingsTaken = 0;
        /// <summary>
        /// Starts as StoppedByUser with no readings, so StartTime on a fresh object steps back zero
        /// seconds and returns the current UTC time.
        /// </summary>
        private ELoggingStates zz_LoggingState = ELoggingStates.StoppedByUser;
        /// <summary>
        /// Delay start is kept as four parts that match the four option lists; DelayStart adds them
        /// into one count of seconds. Each part has a REDUX copy that DelayStartColor and
        /// IsSettingsChanged compare against and RestoreOldSettings copies back.
        /// </summary>
        private uint zz_DelayStartSeconds = 0;
        private uint zz_DelayStartSecondsREDUX = 0;
        private uint zz_DelayStartMinutes = 0;
        private uint zz_DelayStartMinutesREDUX = 0;
        private uint zz_DelayStartHours = 0;
        private uint zz_DelayStartHoursREDUX = 0;
        private uint zz_DelayStartDays = 0;
        private uint zz_DelayStartDaysREDUX = 0;
        /// <summary>
        /// Added to the elapsed time in StartTime when the logger stopped because its memory was
        /// full.
        /// </summary>
        private uint zz_SecondsOfDormancy = 0;
        /// <summary>
        /// The DelayStartTime getter moves a value earlier than UtcNow up to UtcNow and moves the
        /// REDUX copy with it, so a delay that has already passed does not show as a pending edit.
        /// </summary>
        private DateTime zz_DelayStartTime = DateTime.Now;
        private DateTime zz_DelayStartTimeREDUX = DateTime.Now;

        /// <summary>
        /// Each settings flag here has a REDUX copy; the two differ only after a change made in
        /// edit setup mode.
        /// </summary>
        private bool zz_IsStopWhenFullMode = false;
        private bool zz_IsStopWhenFullModeREDUX = false;
        private bool zz_IsApplySpotsToThresholds = false;
        private bool zz_IsApplySpotsToThresholdsREDUX = false;
        private bool zz_IsAlarmLatched = false;
        private bool zz_IsAlarmLatchedREDUX = false;
        /// <summary>
        /// Sample rate is held as hours, minutes and seconds; SampleRate adds them, so 1 h, 5 min
        /// and 0 s give 3900 seconds.
        /// </summary>
        private uint zz_SampleRateSeconds = 0;
        private uint zz_SampleRateSecondsREDUX = 0;
        private uint zz_SampleRateMinutes = 0;
        private uint zz_SampleRateMinutesREDUX = 0;
        private uint zz_SampleRateHours = 0;
        private uint zz_SampleRateHoursREDUX = 0;
        /// <summary>
        /// The logger title is held in two pieces: part 1 takes up to 50 UTF-16 bytes (25
        /// characters) and part 2 up to 14 bytes (7 characters), as SetLoggerTitle splits it.
        /// </summary>
        private string zz_LoggerTitlePart1 = "";
        private string zz_LoggerTitlePart1REDUX = "";
        private string zz_LoggerTitlePart2 = "";
        private string zz_LoggerTitlePart2REDUX = "";
        /// <summary>
        /// Number of memory blocks the file may use; NumberOfFileReadingsMaximum multiplies it by
        /// ReadingsPerBlock, and SWFBlocksCollection offers 1 to 50.
        /// </summary>
        private ushort zz_SWFBlocks = 0;
        private ushort zz_SWFBlocksREDUX = 0;
        /// <summary>
        /// Filled from the clock-settings response by ParseRTCDateTime and cleared by
        /// ResetClockSettingsVariables; no calculation in this class reads them.
        /// </summary>
        private ushort zz_TestingFirstDataBlock = 0;
        private byte zz_TestingFirstDataPage = 0;
        private ushort zz_TestingCurrentDataBlock = 0;
        private byte zz_TestingCurrentDataPage = 0;
        private byte zz_TestingDataBlocksInFile = 0;
        private ushort zz_TestingMaxDataBlocksPerFile = 0;
        /// <summary>
        /// ResetPrimeSettingsVariables writes this field directly instead of going through ADCRaw,
        /// because the ADCRaw setter appends a point to the realtime graph on every assignment.
        /// </summary>
        private ushort zz_ADCRaw = 0;
        /// <summary>
        /// Unlike the other settings, the calibration setters never write their REDUX copies.
        /// ParsePrimeSettings fills them from the device on first contact, and UpdateSettings fills
        /// them from the current values.
        /// </summary>
        private float zz_CalibrationExt = 0;
        private float zz_CalibrationExtREDUX = 0;
        /// <summary>
        /// Raw count of the reading stored on the logger; StoredRTEng passes it through the
        /// equation.
        /// </summary>
        private ushort zz_StoredRTRaw = 0;

        /// <summary>
        /// The alarm thresholds are raw ADC counts. RTAlarmStatus reports the high-temperature
        /// alarm when the ADC drops below HighTempLowAdcAlarmRaw and the low-temperature alarm when
        /// it rises above LowTempHighAdcAlarmRaw. A consistent pair therefore has the
        /// high-temperature raw value below the low-temperature one, and IsAlarmValid and the
        /// colour getters check exactly that.
        /// </summary>
        private bool zz_IsHighTempLowAdcAlarmEnabled = false;
        private bool zz_IsHighTempLowAdcAlarmEnabledREDUX = false;
        private bool zz_IsLowTempHighAdcAlarmEnabled = false;
        private bool zz_IsLowTempHighAdcAlarmEnabledREDUX = false;
        private ushort zz_HighTempLowAdcAlarmRaw = 0;
        private ushort zz_HighTempLowAdcAlarmRawREDUX = 0;
        private ushort zz_LowTempHighAdcAlarmRaw = 0;
        private ushort zz_LowTempHighAdcAlarmRawREDUX = 0;

        /// <summary>
        /// Realtime polling schedule: ParsePrimeSettings reads the ADC only after UtcNow passes
        /// zz_RTNextDT, then sets the next time to now plus zz_RTSecondsBetweenCalls. Both start at
        /// UtcNow, so the first poll reads at once, and the 15 seconds here is replaced from the
        /// application settings on that first read.
        /// </summary>
        private DateTime zz_RTLatestDT = DateTime.UtcNow;
        private DateTime zz_RTNextDT = DateTime.UtcNow;
        private double zz_RTSecondsBetweenCalls = 15;

        /// <summary>
        /// Exposed for bindings; ResetInteractiveVariables puts them back to false and 0.
        /// </summary>
        private bool zz_IsReadSpecificFromExternal = false;
        private uint zz_ReadSpecificAddressStart = 0;

        /// <summary>
        /// Converts engineering values into the display units (Convert) and back (ConvertBack).
        /// Assigning a new converter through LocalTempConverter only stores it; values already
        /// shown are converted again when a UnitsChanged event calls recalcRealtimeCollection.
        /// </summary>
        private TemperatureConverter _localTempConverter = new TemperatureConverter();
        /// <summary>
        /// Set once an alarm colour getter has shown its out-of-bounds dialog or applied its
        /// correction, so a view that re-reads the getter does not repeat them. Cleared the next
        /// time that getter finds the value valid.
        /// </summary>
        private bool _highValidMsgShown = false;
        private bool _lowValidMsgShown = false;
        /// <summary>
        /// Spot readings and the no-flash LED use the same REDUX pattern as the other settings,
        /// with underscore-prefixed names.
        /// </summary>
        private bool _isSpotReadings = false;
        private bool _isSpotReadingsREDUX = false;
        private bool _isNoFlashLED = false;
        private bool _isNoFlashLEDREDUX = false;
        /// <summary>
        /// Unconverted engineering values paired with local timestamps, trimmed from the front to
        /// RTPointsToShow entries. StableRealtimeColor reads it, and recalcRealtimeCollection
        /// rebuilds the display list from it, so it is the copy that does not depend on the display
        /// unit.
        /// </summary>
        private Collection<KeyValuePair<DateTime, double>> _realtimeCollection = new Collection<KeyValuePair<DateTime, double>>();

        public TemperatureConverter LocalTempConverter { get => _localTempConverter; set => _localTempConverter = value; }
        /// <summary>
        /// Display copy of the realtime points in the current units. UpdateRTCollection adds to it
        /// on the UI dispatcher, and RTPointsToShow sets its MaxCollectionSize.
        /// </summary>
        public FixedSizeObservableCollection<KeyValuePair<DateTime, double>> RealtimeReadingsCollection { get; private set; }
        /// <summary>
        /// Option lists for the selectors, each filled once in CreateCollections with the values
        /// its setting may take.
        /// </summary>
        public ObservableCollection<uint> DelayStartSecondsCollection { get; private set; }
        public ObservableCollection<uint> DelayStartMinutesCollection { get; private set; }
        public ObservableCollection<uint> DelayStartHoursCollection { get; private set; }
        public ObservableCollection<uint> DelayStartDaysCollection { get; private set; }
        public ObservableCollection<uint> SampleRateSecondsCollection { get; private set; }
        public ObservableCollection<uint> SampleRateMinutesCollection { get; private set; }
        public ObservableCollection<uint> SampleRateHoursCollection { get; private set; }
        public ObservableCollection<byte> NumberOfReadingsToAvgCollection { get; private set; }
        public ObservableCollection<ushort> SWFBlocksCollection { get; private set; }

        #region CONSTANTS
        /// <summary>
        /// ReadingsPerBlock depends on FirmwareVersion, so NumberOfFileReadingsMaximum and
        /// PercentFull change when a new version string arrives, even though the FirmwareVersion
        /// setter raises only its own name.
        /// </summary>
        public int ReadingsPerBlock
        {
            get
            {
                double firmwareVersion;
                // The version string ("0.5") always has a point, so it is parsed with the
                // invariant culture. The reset value "0.0" and any unparseable string both count
                // as 0.4 and give 2048 readings per block. A version above 0.4, such as "0.5",
                // gives 2000.
                if (!double.TryParse(zz_FirmwareVersion, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out firmwareVersion))
                {
                    firmwareVersion = .4;
                }
                if (firmwareVersion > .4)
                {
                    return 2000;
                }
                else
                {
                    return 2048;
                }
            }
        }
        public int MinReadings { get { return ReadingsPerBlock; } }//This is the minimum memory of the logger
        public int MaxReadings { get { return ReadingsPerBlock * 50; } }//This is the maximum memory of the logger
        #endregion
        #region CONSTRUCTORS
        public LoggerVM(string aa_DevicePath)
        {
            // The calibration setters and the engineering-value getters use myEquation, so it is
            // fetched first. CreateCollections must run before RTPointsToShow is set, because that
            // setter writes the size limit into RealtimeReadingsCollection, which is null until
            // CreateCollections creates it.
            myEquation = ACREquation.Main.GetEquation(new Guid("7c9e6679742540de944be07fc1f90ae7"));
            //Create the collections:
            CreateCollections();
            //And now the loggercomms object:
            RTPointsToShow = (ushort)ACR.JR2K.Properties.Settings.Default.RealtimePoints2Graph;
            // Handlers are attached before SetDevicePath, so any memo or error event the comms
            // object raises while the path is being set is forwarded.
            LoggerComms = new JR2KComms();
            AddJR2KCommsEvents();
            LoggerComms.SetDevicePath(aa_DevicePath);
            // The path, names and attached state are read back from the comms object rather than
            // copied from the argument.
            DevicePath = LoggerComms.GetDevicePath();
            DeviceName = LoggerComms.GetDeviceName();
            ConnectionName = LoggerComms.GetConnectionName();
            IsAvailable = LoggerComms.GetIsAttached();
        }

        /// <summary>
        /// WeakEventManager subscribes by event name and keeps only a weak reference to this
        /// object, so the comms object's events do not keep the view model alive.
        /// </summary>
        private void AddJR2KCommsEvents()
        {
            WeakEventManager<JR2KComms, EventArgs>.AddHandler(LoggerComms, "SendMemoEvent", OnSendMemoEvent);
            WeakEventManager<JR2KComms, EventArgs>.AddHandler(LoggerComms, "SendErrorEvent", OnSendErrorEvent);
        }

        /// <summary>
        /// Re-wraps a comms memo as MemoArgs and hands it to SendMemo. The arguments are cast to
        /// JR2KCommsMemoArgs, so any other EventArgs type throws InvalidCastException here, and the
        /// message type is converted between the two enums by numeric cast.
        /// </summary>
        private void OnSendMemoEvent(object source, EventArgs args)
        {
            SendMemo(new MemoArgs(((JR2KCommsMemoArgs)args).MsgHeader,
                ((JR2KCommsMemoArgs)args).MsgHeaderResourced,
                ((JR2KCommsMemoArgs)args).Msg,
                ((JR2KCommsMemoArgs)args).MsgResourced,
                (EMediatedMessageTypes)((JR2KCommsMemoArgs)args).MsgType));
        }

        /// <summary>
        /// Error events are forwarded the same way; the arguments must be JR2KCommsErrorArgs.
        /// </summary>
        private void OnSendErrorEvent(object source, EventArgs args)
        {
            SendError(new ErrorArgs(((JR2KCommsErrorArgs)args).MsgError));
        }

        #endregion
        #region METHODS
        /// <summary>
        /// Reset the variables that need to be reset when a connection is established or broken.
        /// </summary>
        public void ResetConnectionVariables()
        {
            // The hold flag stops IsEditSetupMode = false from calling RestoreOldSettings, so any
            // values edited in the setup view stay in place; only the connection fields below are
            // cleared.
            zz_IsEditSetupModeREDUXHOLD = true;
            IsEditSetupMode = false;
            zz_IsEditSetupModeREDUXHOLD = false;
            // Clearing these raises a change notification for each name that was not already
            // empty.
            DevicePath = "";
            DeviceName = "";
            ConnectionName = "";
            IsAvailable = false;
        }
        /// <summary>
        /// Reset all of the variables to their default values. This is called right before reading
        /// the logger contents:
        /// </summary>
        public void ResetAllNonConnectionVariables()
        {
            // Leaves edit mode without the roll-back, then resets each group. Because edit mode is
            // now off, every setter that has a REDUX step also writes its copy, so those settings
            // read as unchanged after the reset. The calibration setters have no such step, so
            // their REDUX values keep whatever they held before.
            zz_IsEditSetupModeREDUXHOLD = true;
            IsEditSetupMode = false;
            zz_IsEditSetupModeREDUXHOLD = false;
            ResetPrimeSettingsVariables();
            ResetSettingsAVariables();
            ResetSettingsBVariables();
            ResetChannelTitleVariables();
            ResetClockSettingsVariables();
        }
        /// <summary>
        /// Clears everything ParsePrimeSettings fills from the prime-settings response.
        /// </summary>
        public void ResetPrimeSettingsVariables()
        {
            ProtocolVersion = "0.0";//This should never happen unless you're sending a class 1 command. 
            zz_ADCRaw = 0;
            // The reset goes through the setters, so the equation also receives 0, 0, 0 and 0.
            CalibrationLow = 0F;
            CalibrationMid = 0F;
            CalibrationHigh = 0F;
            // Only the live calibration values and the equation change here. The REDUX copies keep
            // their previous values, so CalibrationValuesChanged becomes Visible if those copies
            // were non-zero.
            CalibrationExt = 0F;
            // A serial number of 0 makes SerialNumber read "0" and keeps HighTempLowADCAlarmColor
            // from showing its dialog.
            SerialNumberUInt = 0;
            CalibrationDateTime = new DateTime(2000, 1, 1, 0, 0, 0);
            FirmwareInfo = 0;
            ErrorCode = EErrorCodes.None;
            IsMemoryBusy = false;
            IsWriteProtected = false;
            IsAlarmingFlagged = false;
            FirmwareVersion = "0.0";
            NumberOfFileReadingsTaken = 0;
            // Setting DelayStart to 0 goes through SetDelayStarts and zeroes all four parts.
            DelayStart = 0;
            SecondsOfDormancy = 0;
            StoredRTDateTime = new DateTime(2000, 1, 1, 0, 0, 0);
            StoredRTRaw = 0;
            DriveID = "";
        }
        /// <summary>
        /// Clears the fields ParseSettingsA fills. DelayStart is cleared here as well as in the
        /// prime reset because both responses carry a delay-start value.
        /// </summary>
        public void ResetSettingsAVariables()
        {
            IsHighTempLowAdcAlarmEnabled = false;
            IsLowTempHighAdcAlarmEnabled = false;
            IsStopWhenFullMode = false;
            IsApplySpotsToThresholds = false;
            IsAlarmLatched = false;
            IsNoFlashLED = false;
            IsSpotReadings = false;
            HighTempLowAdcAlarmRaw = 0;
            LowTempHighAdcAlarmRaw = 0;
            // SampleRate = 0 goes through SetSampleRates and zeroes hours, minutes and seconds.
            SampleRate = 0;
            DelayStart = 0;
            // Only the first title piece is cleared here; part 2 belongs to the settings B reset.
            LoggerTitlePart1 = "";
        }
        /// <summary>
        /// Clears what ParseSettingsB fills; SWFBlocks = 0 makes NumberOfFileReadingsMaximum zero.
        /// </summary>
        public void ResetSettingsBVariables()
        {
            LoggerTitlePart2 = "";
            SWFBlocks = 0;
        }
        public void ResetChannelTitleVariables()
        {
            ChannelTitle = "";
        }
        /// <summary>
        /// Clears what ParseRTCDateTime fills. When RTCDateTime actually changes, its setter also
        /// recomputes RTCOffset against the current time, so after this reset the offset is large
        /// and negative until the next clock read.
        /// </summary>
        public void ResetClockSettingsVariables()
        {
            //These variables are originally zero
            RTCDateTime = new DateTime(2000, 1, 1, 0, 0, 0);
            TestingFirstDataBlock = 0;
            TestingFirstDataPage = 0;
            TestingCurrentDataBlock = 0;
            TestingCurrentDataPage = 0;
            TestingDataBlocksInFile = 0;
            TestingMaxDataBlocksPerFile = 0;
        }
        /// <summary>
        /// Clears the read-specific request fields.
        /// </summary>
        public void ResetInteractiveVariables()
        {
            IsReadSpecificFromExternal = false;
            ReadSpecificAddressStart = 0;
        }
        /// <summary>
        /// Returns each response to the value its field starts with: 255 for the four address bytes
        /// and Uninit for the four command results.
        /// </summary>
        public void ResetResponseVariables()
        {
            SpecificAddressResponse0i = 255;
            SpecificAddressResponse1i = 255;
            SpecificAddressResponse2i = 255;
            SpecificAddressResponse3i = 255;
            SetSettingsAResponse = EBasicResponseCodes.Uninit;
            SetSettingsBResponse = EBasicResponseCodes.Uninit;
            SetChannelTitleResponse = EBasicResponseCodes.Uninit;
            SetRTCResponse = EBasicResponseCodes.Uninit;
        }
        #endregion
        #region PROPERTIES
        public bool IsSelected
        {
            get { return zz_IsSelected; }
            set
            {
                if (zz_IsSelected != value)
                {
                    zz_IsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
        /// <summary>
        /// True when a latched alarm is still flagged on the device although the current ADC value
        /// crosses no enabled threshold, so only the latch holds the alarm; a disabled alarm counts
        /// as not crossed. Example: high-temperature raw 1000, low-temperature raw 3000 and ADC
        /// 2000 give true, while ADC 900 crosses the high-temperature threshold and gives false.
        /// ParsePrimeSettings raises this name after each successful read.
        /// </summary>
        public bool LatchedAlarmIsAlarmingBecauseOfLatch
        {
            get
            {
                bool isAlarming = false;
                if (zz_IsAlarmLatched & zz_IsAlarmingFlagged)
                {
                    if (!zz_IsHighTempLowAdcAlarmEnabled || ADCRaw >= zz_HighTempLowAdcAlarmRaw)
                    {
                        if (!zz_IsLowTempHighAdcAlarmEnabled || ADCRaw <= zz_LowTempHighAdcAlarmRaw)
                        {
                            //If neither alarm is currently triggered while latched, display the option to cancel the latch
                            isAlarming = true;
                        }
                    }
                }
                return isAlarming;
            }
        }
        /// <summary>
        /// Visible only while LatchedAlarmIsAlarmingBecauseOfLatch is true; ParsePrimeSettings
        /// raises this name after each successful read.
        /// </summary>
        public Visibility ShowCancelAlarmButton
        {
            get
            {
                if (LatchedAlarmIsAlarmingBecauseOfLatch)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Entering edit mode only sets the flag, so the setters stop updating their REDUX copies.
        /// Leaving it, unless the hold flag is set, calls RestoreOldSettings, which copies every
        /// REDUX value back and so drops any edit that UpdateSettings has not first copied into the
        /// REDUX fields.
        /// </summary>
        public bool IsEditSetupMode
        {
            get { return zz_IsEditSetupMode; }
            set
            {
                if (zz_IsEditSetupMode != value)
                {
                    zz_IsEditSetupMode = value;
                    if (!zz_IsEditSetupModeREDUXHOLD)
                    {
                        if (!zz_IsEditSetupMode)
                        {
                            //Restore the old values
                            RestoreOldSettings();
                        }
                    }
                    OnPropertyChanged("IsEditSetupMode");
                }
                // These two names are raised on every assignment, even when the value does not
                // change.
                OnPropertyChanged("IsCollapsedOnEditSetupMode");
                OnPropertyChanged("IsVisibleOnEditSetupMode");
            }
        }
        /// <summary>
        /// When called from the IsEditSetupMode setter it runs after zz_IsEditSetupMode is already
        /// false, so each setter with a REDUX step writes the same value back into its copy.
        /// LoggerTitle passes through SetLoggerTitle again, which rebuilds both title pieces, and
        /// ChannelTitle is trimmed and limited to 60 bytes again.
        /// </summary>
        public void RestoreOldSettings()
        {
            //This will restore the _REDUX values to the display (ie.: undo GUI changes):
            IsHighTempLowAdcAlarmEnabled = zz_IsHighTempLowAdcAlarmEnabledREDUX;
            IsLowTempHighAdcAlarmEnabled = zz_IsLowTempHighAdcAlarmEnabledREDUX;
            IsStopWhenFullMode = zz_IsStopWhenFullModeREDUX;
            IsApplySpotsToThresholds = zz_IsApplySpotsToThresholdsREDUX;
            IsAlarmLatched = zz_IsAlarmLatchedREDUX;
            IsSpotReadings = _isSpotReadingsREDUX;
            IsNoFlashLED = _isNoFlashLEDREDUX;
            HighTempLowAdcAlarmRaw = zz_HighTempLowAdcAlarmRawREDUX;
            LowTempHighAdcAlarmRaw = zz_LowTempHighAdcAlarmRawREDUX;
            SampleRateHours = zz_SampleRateHoursREDUX;
            SampleRateMinutes = zz_SampleRateMinutesREDUX;
            SampleRateSeconds = zz_SampleRateSecondsREDUX;
            DelayStartDays = zz_DelayStartDaysREDUX;
            DelayStartHours = zz_DelayStartHoursREDUX;
            DelayStartMinutes = zz_DelayStartMinutesREDUX;
            DelayStartSeconds = zz_DelayStartSecondsREDUX;
            DelayStartTime = zz_DelayStartTimeREDUX;
            LoggerTitle = zz_LoggerTitleREDUX;
            SWFBlocks = zz_SWFBlocksREDUX;
            ChannelTitle = zz_ChannelTitleREDUX;
            CalibrationLow = zz_CalibrationLowREDUX;
            CalibrationMid = zz_CalibrationMidREDUX;
            CalibrationHigh = zz_CalibrationHighREDUX;
            CalibrationExt = zz_CalibrationExtREDUX;
        }
        /// <summary>
        /// Makes the current values the new REDUX values, so the comparisons behind the colour
        /// properties, CalibrationValuesChanged and IsSettingsChanged find no difference; the alarm
        /// colours can still return ErrorBrush for an invalid pair. It then raises change
        /// notifications for a subset of the settings so bindings re-read them.
        /// </summary>
        public void UpdateSettings()
        {
            zz_IsHighTempLowAdcAlarmEnabledREDUX = IsHighTempLowAdcAlarmEnabled;
            zz_IsLowTempHighAdcAlarmEnabledREDUX = IsLowTempHighAdcAlarmEnabled;
            zz_IsStopWhenFullModeREDUX = IsStopWhenFullMode;
            zz_IsApplySpotsToThresholdsREDUX = IsApplySpotsToThresholds;
            zz_IsAlarmLatchedREDUX = IsAlarmLatched;
            _isNoFlashLEDREDUX = IsNoFlashLED;
            _isSpotReadingsREDUX = IsSpotReadings;
            zz_HighTempLowAdcAlarmRawREDUX = HighTempLowAdcAlarmRaw;
            zz_LowTempHighAdcAlarmRawREDUX = LowTempHighAdcAlarmRaw;
            zz_SampleRateHoursREDUX = SampleRateHours;
            zz_SampleRateMinutesREDUX = SampleRateMinutes;
            zz_SampleRateSecondsREDUX = SampleRateSeconds;
            zz_DelayStartDaysREDUX = DelayStartDays;
            zz_DelayStartHoursREDUX = DelayStartHours;
            zz_DelayStartMinutesREDUX = DelayStartMinutes;
            zz_DelayStartSecondsREDUX = DelayStartSeconds;
            zz_DelayStartTimeREDUX = DelayStartTime;
            zz_LoggerTitleREDUX = LoggerTitle;
            zz_SWFBlocksREDUX = SWFBlocks;
            zz_ChannelTitleREDUX = ChannelTitle;
            zz_CalibrationLowREDUX = CalibrationLow;
            zz_CalibrationMidREDUX = CalibrationMid;
            zz_CalibrationHighREDUX = CalibrationHigh;
            zz_CalibrationExtREDUX = CalibrationExt;
            OnPropertyChanged("IsHighTempLowAdcAlarmEnabled");
            OnPropertyChanged("IsLowTempHighAdcAlarmEnabled");
            OnPropertyChanged("IsStopWhenFullMode");
            OnPropertyChanged("IsAlarmLatched");
            OnPropertyChanged("HighTempLowAdcAlarmRaw");
            OnPropertyChanged("LowTempHighAdcAlarmRaw");
            OnPropertyChanged("DelayStartTime");
            OnPropertyChanged("SWFBlocks");
            OnPropertyChanged("ChannelTitle");
            OnPropertyChanged("CalibrationLow");
            OnPropertyChanged("CalibrationMid");
            OnPropertyChanged("CalibrationHigh");
            OnPropertyChanged("CalibrationExt");
        }

        //The members here are properties. To set the action on the GUI, use a binding:
        //Foreground="{Binding IsCalibrationLowChanged...
        public Brush CalibrationLowColor { get { if (zz_CalibrationLow == zz_CalibrationLowREDUX)
                { return UnchangedBrush; } else { return ChangedBrush; } } }
        /// <summary>
        /// Each colour getter in this group returns UnchangedBrush while the current field equals
        /// its REDUX value and ChangedBrush otherwise. The calibration values are floats compared
        /// exactly, with no tolerance.
        /// </summary>
        public Brush CalibrationMidColor { get { if (zz_CalibrationMid == zz_CalibrationMidREDUX)
                { return UnchangedBrush; } else { return ChangedBrush; } } }
        public Brush CalibrationHighColor { get { if (zz_CalibrationHigh == zz_CalibrationHighREDUX)
                { return UnchangedBrush; } else { return ChangedBrush; } } }
        public Brush CalibrationExtColor { get { if (zz_CalibrationExt == zz_CalibrationExtREDUX)
                { return UnchangedBrush; } else { return ChangedBrush; } } }
        /// <summary>
        /// Visible when any of the four calibration values differs from its REDUX value; each
        /// calibration setter raises this name.
        /// </summary>
        public Visibility CalibrationValuesChanged
        {
            get
            {
                var returnVar = Visibility.Collapsed;
                if ((zz_CalibrationExt != zz_CalibrationExtREDUX) ||
                    (zz_CalibrationHigh != zz_CalibrationHighREDUX) ||
                    (zz_CalibrationMid != zz_CalibrationMidREDUX) ||
                    (zz_CalibrationLow != zz_CalibrationLowREDUX))
                {
                    returnVar = Visibility.Visible;
                }
                return returnVar;
            }
        }
        /// <summary>
        /// The enable-flag colours compare the live flag with its REDUX copy.
        /// </summary>
        public Brush HighTempLowADCAlarmEnabledColor { get { if (zz_IsHighTempLowAdcAlarmEnabled == zz_IsHighTempLowAdcAlarmEnabledREDUX)
                { return UnchangedBrush; } else { return ChangedBrush; } } }
        public Brush LowTempHighADCAlarmEnabledColor { get { if (zz_IsLowTempHighAdcAlarmEnabled == zz_IsLowTempHighAdcAlarmEnabledREDUX)
                { return UnchangedBrush; } else { return ChangedBrush; } } }
        public Brush IsStopWhenFullColor { get { if (zz_IsStopWhenFullMode == zz_IsStopWhenFullModeREDUX)
                { return UnchangedBrush; } else { return ChangedBrush; } } }
        public Brush IsApplySpotsToThresholdsColor { get { if (zz_IsApplySpotsToThresholds == zz_IsApplySpotsToThresholdsREDUX)
                { return UnchangedBrush; } else { return ChangedBrush; } } }
        /// <summary>
        /// Validates the high-temperature alarm as well as colouring it, so reading this property
        /// can show a dialog and rewrite the alarm. The alarm is invalid when its raw count is not
        /// below the low-temperature raw count, or, if the equation defines MaxValid, when its
        /// display value exceeds MaxValid converted to display units. Invalid gives ErrorBrush;
        /// valid gives UnchangedBrush or ChangedBrush by comparing the raw count with its REDUX
        /// value.
        /// </summary>
        public Brush HighTempLowADCAlarmColor
        {
            get
            {
                if (IsLoggerDetected)
                {
                    // The ordering matches RTAlarmStatus, where the high-temperature alarm fires
                    // below its raw count and the low-temperature alarm above its own, so the
                    // high-temperature raw count must be the smaller one.
                    bool isValid = (HighTempLowAdcAlarmRaw < LowTempHighAdcAlarmRaw);
                    double equationConvMaxValid = 0;
                    if (isValid)
                    {
                        if (myEquation != null)
                        {
                            if (myEquation.MaxValid != null)
                            {
                                // MaxValid is in the equation's units, so it is converted to
                                // display units before the comparison with HighTempLowAdcAlarmEng,
                                // which is already in display units.
                                equationConvMaxValid = LocalTempConverter.Convert(myEquation.MaxValid.Value);
                                isValid = ((double)HighTempLowAdcAlarmEng <= equationConvMaxValid);
                            }
                        }
                        if (!isValid)
                        {
                            if (!_highValidMsgShown)
                            {
                                _highValidMsgShown = true;
                                // The dialog needs a non-zero serial number and edit mode; without
                                // them the alarm is still corrected below, silently.
                                if (SerialNumberUInt > 0 & IsEditSetupMode)
                                {
                                    ACRDialog.ShowInfoMessage("Error: Number out of bounds",
                                       "Value must be less than " + equationConvMaxValid,
                                       Application.Current.Resources["DialogBackground"] as SolidColorBrush);
                                }
                                // Pulls the alarm one display unit under the limit: with a limit
                                // of 85 and an entry of 90 the alarm becomes 84. The assignment
                                // goes through SetAlarm to a new raw count, which raises this
                                // colour name again; the flag is already set, so that re-read does
                                // not repeat the dialog or the correction.
                                HighTempLowAdcAlarmEng = equationConvMaxValid - 1;
                            }
                        }
                    }
                    else
                    {
                        if (!_highValidMsgShown)
                        {
                            _highValidMsgShown = true;
                            if (SerialNumberUInt > 0 & IsEditSetupMode)
                            {
                                ACRDialog.ShowInfoMessage("Error: Number out of bounds",
                                      "The high temperature alarm must be higher than the low temperature alarm",
                                      Application.Current.Resources["DialogBackground"] as SolidColorBrush);
                            }
                            // Places the high-temperature alarm one display unit above the
                            // low-temperature alarm, for example 11 when the low alarm reads 10.
                            HighTempLowAdcAlarmEng = LowTempHighAdcAlarmEng + 1;
                        }
                    }
                    if (isValid)
                    {
                        // A valid result clears the flag, so the next invalid value is handled
                        // again.
                        _highValidMsgShown = false;
                        if (HighTempLowAdcAlarmRaw == zz_HighTempLowAdcAlarmRawREDUX) { return UnchangedBrush; }
                        else { return ChangedBrush; }
                    }
                    else
                    {
                        return ErrorBrush;
                    }
                }
                else
                {
                    // After a reset both raw thresholds are 0, which fails the ordering test; this
                    // branch returns UnchangedBrush instead until IsLoggerDetected is true.
                    return UnchangedBrush;
                }
            }
        }
        /// <summary>
        /// Mirror of the high-alarm check for the low-temperature alarm, using MinValid as a lower
        /// bound. It has no IsLoggerDetected or serial-number gate, and the dialog, the flag and
        /// the correction all happen only in edit setup mode, so outside edit mode an invalid value
        /// just returns ErrorBrush and the flag stays clear.
        /// </summary>
        public Brush LowTempHighADCAlarmColor
        {
            get
            {
                bool isValid = (HighTempLowAdcAlarmRaw < LowTempHighAdcAlarmRaw);
                double equationConvMinValid = 0;
                if (isValid)
                {
                    if (myEquation != null)
                    {
                        if (myEquation.MinValid != null)
                        {
                            equationConvMinValid = LocalTempConverter.Convert(myEquation.MinValid.Value);
                            isValid = ((double)LowTempHighAdcAlarmEng >= equationConvMinValid);
                        }
                    }
                    if (!isValid)
                    {
                        if (!_lowValidMsgShown)
                        {
                            if (IsEditSetupMode)
                            {
                                _lowValidMsgShown = true;
                                ACRDialog.ShowInfoMessage("Error: Number out of bounds",
                                "Value must be greater than " + equationConvMinValid, Application.Current.Resources["DialogBackground"] as SolidColorBrush);
                                // Raises the alarm one display unit above MinValid, for example to
                                // -39 for a limit of -40; the resulting raw change raises this
                                // colour name again.
                                LowTempHighAdcAlarmEng = equationConvMinValid + 1;
                            }
                        }
                    }
                }
                else
                {
                    if (!_lowValidMsgShown)
                    {
                        if (IsEditSetupMode)
                        {
                            _lowValidMsgShown = true;
                            ACRDialog.ShowInfoMessage("Error: Number out of bounds",
                                  "The high temperature alarm must be higher than the low temperature alarm",
                                  Application.Current.Resources["DialogBackground"] as SolidColorBrush);
                            // Moves the low-temperature alarm one display unit below the
                            // high-temperature alarm.
                            LowTempHighAdcAlarmEng = HighTempLowAdcAlarmEng - 1;
                        }
                    }
                }
                if (isValid)
                {
                    _lowValidMsgShown = false;
                    if (LowTempHighAdcAlarmRaw == zz_LowTempHighAdcAlarmRawREDUX) { return UnchangedBrush; }
                    else { return ChangedBrush; }
                }
                else
                {
                    return ErrorBrush;
                }
            }
        }
        /// <summary>
        /// ChangedBrush when any of the three parts differs from its REDUX value; &amp; on bools
        /// gives the same result as &amp;&amp; here.
        /// </summary>
        public Brush SampleRateColor { get { if (SampleRateHours == zz_SampleRateHoursREDUX &
                    SampleRateMinutes == zz_SampleRateMinutesREDUX &
                    SampleRateSeconds == zz_SampleRateSecondsREDUX) { return UnchangedBrush; }
                else { return ChangedBrush; } } }
        /// <summary>
        /// Also compares DelayStartTime through its getter, which first moves a past time and its
        /// REDUX copy to UtcNow, so an expired delay time does not turn the colour to changed.
        /// </summary>
        public Brush DelayStartColor { get { if (DelayStartDays == zz_DelayStartDaysREDUX &
                    DelayStartHours == zz_DelayStartHoursREDUX &
                    DelayStartMinutes == zz_DelayStartMinutesREDUX &
                    DelayStartSeconds == zz_DelayStartSecondsREDUX &
                    DelayStartTime == zz_DelayStartTimeREDUX) { return UnchangedBrush; }
                else { return ChangedBrush; } } }
        /// <summary>
        /// LoggerTitle is compared whole, not as its two stored pieces.
        /// </summary>
        public Brush LoggerTitleColor { get { if (LoggerTitle == zz_LoggerTitleREDUX) { return UnchangedBrush; }
                else { return ChangedBrush; } } }
        public Brush SWFBlocksColor { get { if (SWFBlocks == zz_SWFBlocksREDUX) { return UnchangedBrush; }
                else { return ChangedBrush; } } }
        public Brush ChannelTitleColor { get { if (ChannelTitle == zz_ChannelTitleREDUX) { return UnchangedBrush; }
                else { return ChangedBrush; } } }
        /// <summary>
        /// Green when the last three unconverted readings span less than 0.3; red otherwise, and
        /// red while fewer than three readings exist. The span is measured in the equation's units,
        /// not the display units. Example: 20.1, 20.3 and 20.2 span 0.2 and give green; 20.1, 20.5
        /// and 20.2 span 0.4 and give red.
        /// </summary>
        public Brush StableRealtimeColor
        {
            get
            {
                Brush returnVar = Brushes.Red;
                int listCount = _realtimeCollection.Count;
                KeyValuePair<DateTime, double> ltPnt;
                if (listCount > 2)
                {
                    //Check the last three values in the array. If the maximum minus the minimum is less than .3, make the brush green:
                    double maxVal = double.MinValue;
                    double minVal = double.MaxValue;
                    // keyIndex 1 to 3 reads the last, second-last and third-last entries; the
                    // listCount > 2 test keeps these indices in range.
                    for (int keyIndex = 1; keyIndex < 4; keyIndex++)
                    {
                        ltPnt = _realtimeCollection[listCount - keyIndex];
                        if (ltPnt.Value > maxVal)
                        {
                            maxVal = ltPnt.Value;
                        }
                        if (ltPnt.Value < minVal)
                        {
                            minVal = ltPnt.Value;
                        }
                    }
                    if ((maxVal - minVal) < .3)
                    {
                        returnVar = Brushes.Green;
                    }
                }
                return returnVar;
            }
        }

        /// <summary>
        /// Paired visibility values for elements that switch with edit setup mode; the
        /// IsEditSetupMode setter raises both names.
        /// </summary>
        public Visibility IsCollapsedOnEditSetupMode
        {
            get
            {
                if (zz_IsEditSetupMode)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        public Visibility IsVisibleOnEditSetupMode
        {
            get
            {
                if (zz_IsEditSetupMode)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Losing detection also sets IsLoggerContacted to false through its property, which raises
        /// its own notification.
        /// </summary>
        public bool IsLoggerDetected
        {
            get { return zz_IsLoggerDetected; }
            set
            {
                if (zz_IsLoggerDetected != value)
                {
                    zz_IsLoggerDetected = value;
                    if (!zz_IsLoggerDetected)
                    {
                        IsLoggerContacted = false;
                    }
                    OnPropertyChanged("IsLoggerDetected");
                }
            }
        }
        public bool IsLoggerContacted
        {
            get { return zz_IsLoggerContacted; }
            set
            {
                if (zz_IsLoggerContacted != value)
                {
                    zz_IsLoggerContacted = value;
                    OnPropertyChanged("IsLoggerContacted");
                }
            }
        }
        public bool IsLoggerCommunicating
        {
            get { return zz_IsLoggerCommunicating; }
            set
            {
                if (zz_IsLoggerCommunicating != value)
                {
                    zz_IsLoggerCommunicating = value;
                    OnPropertyChanged("IsLoggerCommunicating");
                }
            }
        }
        /// <summary>
        /// Percentage of the file capacity in use: 5000 readings of a 20000-reading maximum gives
        /// 25. It is a double division, so with SWFBlocks at 0 the maximum is 0 and the result is
        /// NaN or infinity rather than an exception.
        /// </summary>
        public double PercentFull
        {
            get { return (NumberOfFileReadingsTaken * 100.0 / NumberOfFileReadingsMaximum); }
        }
        /// <summary>
        /// Estimates when logging began, in UTC. A delayed start returns the scheduled time;
        /// otherwise it steps back from now by readings × sample rate, plus the dormancy when the
        /// logger stopped full. Example: 100 readings every 60 s is 6000 s before now, or 6600 s
        /// when stopped full with 600 s of dormancy.
        /// </summary>
        public DateTime StartTime
        {
            get
            {
                if (LoggingState == ELoggingStates.DelayedStart)
                {
                    return DelayStartTime;
                }
                // Both factors are widened to long before multiplying, because the product can
                // exceed the uint range: 100000 readings at 64800 s is 6.48 billion seconds.
                long elapsedSeconds = (long)NumberOfFileReadingsTaken * (long)SampleRate;
                if (LoggingState == ELoggingStates.StoppedFull)
                {
                    elapsedSeconds += SecondsOfDormancy;
                }
                // The TimeSpan is built from ticks, 10,000,000 per second.
                TimeSpan elapsed = new TimeSpan(elapsedSeconds * TimeSpan.TicksPerSecond);
                return DateTime.UtcNow.Subtract(elapsed);
            }
        }
        /// <summary>
        /// The low-temperature raw count must exceed the high-temperature one only when both alarms
        /// are enabled; with either one disabled, any values pass.
        /// </summary>
        public bool IsAlarmValid
        {
            get
            {
                bool isValid = true;
                if (zz_IsLowTempHighAdcAlarmEnabled && zz_IsHighTempLowAdcAlarmEnabled)
                {
                    isValid = zz_LowTempHighAdcAlarmRaw > zz_HighTempLowAdcAlarmRaw;
                }
                return isValid;
            }
        }

        /// <summary>
        /// Timestamp of the newest stored realtime reading, in UTC; ParsePrimeSettings sets it from
        /// StoredRTDateTime.ToUniversalTime().
        /// </summary>
        public DateTime RTLatestDT
        {
            get { return zz_RTLatestDT; }
            set
            {
                if (zz_RTLatestDT != value)
                {
                    zz_RTLatestDT = value;
                    OnPropertyChanged("RTLatestDT");
                }
            }
        }
        /// <summary>
        /// UTC time after which ParsePrimeSettings reads realtime values again; the
        /// RTRefreshChanged event also moves it.
        /// </summary>
        public DateTime RTNextDT
        {
            get { return zz_RTNextDT; }
            set
            {
                if (zz_RTNextDT != value)
                {
                    zz_RTNextDT = value;
                    OnPropertyChanged("RTNextDT");
                }
            }
        }
        /// <summary>
        /// Seconds between realtime reads, taken again from the application settings on each read
        /// and on RTRefreshChanged.
        /// </summary>
        public double RTSecondsBetweenCalls
        {
            get { return zz_RTSecondsBetweenCalls; }
            set
            {
                if (zz_RTSecondsBetweenCalls != value)
                {
                    zz_RTSecondsBetweenCalls = value;
                    OnPropertyChanged("RTSecondsBetweenCalls");
                }
            }
        }
        #region REALTIME DATA METHODS
        /// <summary>
        /// Rebuilds the display list from the unconverted points with the current converter, so a
        /// unit change converts the whole graph at once. It clears and re-adds on the calling
        /// thread, while UpdateRTCollection adds through the UI dispatcher.
        /// </summary>
        private void recalcRealtimeCollection()
        {
            RealtimeReadingsCollection.Clear();
            double convTemp;
            foreach (KeyValuePair<DateTime, double> keyVal in _realtimeCollection)
            {
                convTemp = (double)(LocalTempConverter.Convert(keyVal.Value, typeof(double), null, null));
                RealtimeReadingsCollection.Add(new KeyValuePair<DateTime, double>(keyVal.Key, convTemp));
            }
        }
        #endregion
        #region CLASS INFORMATION VARIABLES  ///Methods and properties specific to this class structure
        private string zz_DevicePath = "";
        /// <summary>
        /// DevicePath, DeviceName and ConnectionName come from the comms object in the constructor
        /// and are cleared by ResetConnectionVariables.
        /// </summary>
        public string DevicePath
        {
            get { return zz_DevicePath; }
            set
            {
                if (zz_DevicePath != value)
                {
                    zz_DevicePath = value;
                    OnPropertyChanged("DevicePath");
                }
            }
        }
        private string zz_DeviceName = "";
        public string DeviceName
        {
            get { return zz_DeviceName; }
            set
            {
                if (zz_DeviceName != value)
                {
                    zz_DeviceName = value;
                    OnPropertyChanged("DeviceName");
                }
            }
        }
        private string zz_ConnectionName = "";
        public string ConnectionName
        {
            get { return zz_ConnectionName; }
            set
            {
                if (zz_ConnectionName != value)
                {
                    zz_ConnectionName = value;
                    OnPropertyChanged("ConnectionName");
                }
            }
        }
        public bool IsAvailable
        {
            get { return zz_IsAvailable; }
            set
            {
                if (zz_IsAvailable != value)
                {
                    zz_IsAvailable = value;
                    OnPropertyChanged("IsAvailable");
                }
            }
        }
        #endregion
        #region PRIME SETTINGS
        private string zz_ProtocolVersion = "0.0";
        /// <summary>
        /// Read from the device on each prime-settings parse with a non-zero serial number; the
        /// reset puts "0.0".
        /// </summary>
        public string ProtocolVersion
        {
            get { return zz_ProtocolVersion; }
            set
            {
                if (zz_ProtocolVersion != value)
                {
                    zz_ProtocolVersion = value;
                    OnPropertyChanged("ProtocolVersion");
                }
            }
        }
        /// <summary>
        /// A change also raises SerialNumber, the string form of the same value.
        /// </summary>
        public uint SerialNumberUInt
        {
            get { return zz_SerialNumberUInt; }
            set
            {
                if (zz_SerialNumberUInt != value)
                {
                    zz_SerialNumberUInt = value;
                    OnPropertyChanged("SerialNumberUInt");
                    OnPropertyChanged("SerialNumber");
                }
            }
        }
        /// <summary>
        /// String form of the serial number. The setter parses it: text that is not a whole number
        /// in uint range leaves the number unchanged, but LoggerTitleAndSN and SerialNumber are
        /// raised either way.
        /// </summary>
        public string SerialNumber
        {
            get { return zz_SerialNumberUInt.ToString(); }
            set
            {
                SetSerialNumber(value);
                OnPropertyChanged("LoggerTitleAndSN");
                OnPropertyChanged("SerialNumber");
            }
        }
        public uint FirmwareInfo
        {
            get { return zz_FirmwareInfo; }
            set
            {
                if (zz_FirmwareInfo != value)
                {
                    zz_FirmwareInfo = value;
                    OnPropertyChanged("FirmwareInfo");
                }
            }
        }
        public EErrorCodes ErrorCode
        {
            get { return zz_ErrorCode; }
            set
            {
                if (zz_ErrorCode != value)
                {
                    zz_ErrorCode = value;
                    OnPropertyChanged("ErrorCode");
                }
            }
        }
        public bool IsMemoryBusy
        {
            get { return zz_IsMemoryBusy; }
            set
            {
                if (zz_IsMemoryBusy != value)
                {
                    zz_IsMemoryBusy = value;
                    OnPropertyChanged("IsMemoryBusy");
                }
            }
        }
        public bool IsWriteProtected
        {
            get { return zz_IsWriteProtected; }
            set
            {
                if (zz_IsWriteProtected != value)
                {
                    zz_IsWriteProtected = value;
                    OnPropertyChanged("IsWriteProtected");
                }
            }
        }
        /// <summary>
        /// Unlike most setters, this one raises on every assignment, even of the same value;
        /// ParsePrimeSettings assigns it on each successful read.
        /// </summary>
        public bool IsAlarmingFlagged
        {
            get { return zz_IsAlarmingFlagged; }
            set
            {
                zz_IsAlarmingFlagged = value;
                OnPropertyChanged("IsAlarmingFlagged");
            }
        }
        /// <summary>
        /// Parsed by ReadingsPerBlock to choose the number of readings per block.
        /// </summary>
        private string zz_FirmwareVersion = "0.0";
        public string FirmwareVersion
        {
            get { return zz_FirmwareVersion; }
            set
            {
                if (zz_FirmwareVersion != value)
                {
                    zz_FirmwareVersion = value;
                    OnPropertyChanged("FirmwareVersion");
                }
            }
        }
        /// <summary>
        /// A change also raises PercentFull, which is derived from it.
        /// </summary>
        public uint NumberOfFileReadingsTaken
        {
            get { return zz_NumberOfFileReadingsTaken; }
            set
            {
                if (zz_NumberOfFileReadingsTaken != value)
                {
                    zz_NumberOfFileReadingsTaken = value;
                    OnPropertyChanged("NumberOfFileReadingsTaken");
                    OnPropertyChanged("PercentFull");
                }
            }
        }
        /// <summary>
        /// A change also raises LoggingStateEng, the text form of the state.
        /// </summary>
        public ELoggingStates LoggingState
        {
            get { return zz_LoggingState; }
            set
            {
                if (zz_LoggingState != value)
                {
                    zz_LoggingState = value;
                    OnPropertyChanged("LoggingState");
                    OnPropertyChanged("LoggingStateEng");
                }
            }
        }
        /// <summary>
        /// Returns the LoggingStateToString value. Necessary for binding
        /// </summary>
        public string LoggingStateEng
        {
            get
            {
                return (LoggingStateToString(zz_LoggingState));
            }
        }
        private string LoggingStateToString(ELoggingStates state)
        {
            //Provide the strings from the Enum
            //This is how we provide the string values to the GUI
            switch (state)
            {
                case ELoggingStates.StoppedByUser:
                    return "Stopped by User";
                case ELoggingStates.StoppedFull:
                    return "Stopped (Full)";
                case ELoggingStates.Logging:
                    return "Logging";
                case ELoggingStates.Error:
                    // Includes the error code name. For example, an unset code gives "Stopped
                    // (Error:None)".
                    return "Stopped (Error:" + zz_ErrorCode.ToString() + ")";
                case ELoggingStates.DelayedStart:
                    return "Delayed Start";
                // Any value not listed above, including a number cast into the enum, gives
                // "Unknown".
                default:
                    return "Unknown";
            }
        }
        /// <summary>
        /// Every defined value of the enum, in the order Enum.GetValues returns them, which is
        /// sorted by numeric value.
        /// </summary>
        public IEnumerable<ELoggingStates> LoggingStates
        {
            get
            {
                return Enum.GetValues(typeof(ELoggingStates)).Cast<ELoggingStates>();
            }
        }
        /// <summary>
        /// Delay start as total seconds: the getter adds the four parts, and the setter splits the
        /// total back into them. The setter raises DelayStart on every call, while each part's
        /// setter raises its own names only when that part changes.
        /// </summary>
        public uint DelayStart
        {
            get
            {
                return GetDelayStart();
            }
            set
            {
                SetDelayStarts(value);
                OnPropertyChanged("DelayStart");
            }
        }
        /// <summary>
        /// Pattern shared by the settings setters that follow: on a change the field is stored, the
        /// REDUX copy follows only outside edit setup mode, and the value, display and colour names
        /// are raised so the view can mark the edit.
        /// </summary>
        public uint DelayStartSeconds
        {
            get { return zz_DelayStartSeconds; }
            set
            {
                if (zz_DelayStartSeconds != value)
                {
                    zz_DelayStartSeconds = value;
                    if (!IsEditSetupMode)
                    {
                        zz_DelayStartSecondsREDUX = zz_DelayStartSeconds;
                    }
                    OnPropertyChanged("DelayStartSeconds");
                    OnPropertyChanged("DelayStartDisplay");
                    OnPropertyChanged("DelayStartColor");
                }
            }
        }
        public bool IsSpotReadings
        {
            get { return _isSpotReadings; }
            set
            {
                if (_isSpotReadings != value)
                {
                    _isSpotReadings = value;
                    if (!IsEditSetupMode)
                    {
                        _isSpotReadingsREDUX = value;
                    }
                    OnPropertyChanged("IsSpotReadings");
                }
            }
        }
        public bool IsNoFlashLED
        {
            get { return _isNoFlashLED; }
            set
            {
                if (_isNoFlashLED != value)
                {
                    _isNoFlashLED = value;
                    if (!IsEditSetupMode)
                    {
                        _isNoFlashLEDREDUX = value;
                    }
                    OnPropertyChanged("IsNoFlashLED");
                }
            }
        }
        /// <summary>
        /// True when any setting differs from its REDUX copy. It reads the fields directly, so the
        /// DelayStartTime getter's move to the present does not run here. Calibration is not part
        /// of this check; CalibrationValuesChanged reports it.
        /// </summary>
        public bool IsSettingsChanged
        {
            get
            {
                var returnVar = false;
                if (zz_DelayStartTime != zz_DelayStartTimeREDUX) { returnVar = true; }
                if (zz_DelayStartSeconds != zz_DelayStartSecondsREDUX) { returnVar = true; }
                if (zz_DelayStartMinutes != zz_DelayStartMinutesREDUX) { returnVar = true; }
                if (zz_DelayStartHours != zz_DelayStartHoursREDUX) { returnVar = true; }
                if (zz_DelayStartDays != zz_DelayStartDaysREDUX) { returnVar = true; }
                if (zz_IsStopWhenFullMode != zz_IsStopWhenFullModeREDUX) { returnVar = true; }
                if (zz_IsApplySpotsToThresholds != zz_IsApplySpotsToThresholdsREDUX) { returnVar = true; }
                if (zz_IsAlarmLatched != zz_IsAlarmLatchedREDUX) { returnVar = true; }
                if (zz_SampleRateHours != zz_SampleRateHoursREDUX) { returnVar = true; }
                if (zz_SampleRateMinutes != zz_SampleRateMinutesREDUX) { returnVar = true; }
                if (zz_SampleRateSeconds != zz_SampleRateSecondsREDUX) { returnVar = true; }
                if (zz_LoggerTitle != zz_LoggerTitleREDUX) { returnVar = true; }
                if (zz_SWFBlocks != zz_SWFBlocksREDUX) { returnVar = true; }
                if (zz_ChannelTitle != zz_ChannelTitleREDUX) { returnVar = true; }
                if (zz_IsHighTempLowAdcAlarmEnabled != zz_IsHighTempLowAdcAlarmEnabledREDUX) { returnVar = true; }
                if (zz_IsLowTempHighAdcAlarmEnabled != zz_IsLowTempHighAdcAlarmEnabledREDUX) { returnVar = true; }
                if (zz_HighTempLowAdcAlarmRaw != zz_HighTempLowAdcAlarmRawREDUX) { returnVar = true; }
                if (zz_LowTempHighAdcAlarmRaw != zz_LowTempHighAdcAlarmRawREDUX) { returnVar = true; }
                if (_isSpotReadings != _isSpotReadingsREDUX) { returnVar = true; }
                if (_isNoFlashLED != _isNoFlashLEDREDUX) { returnVar = true; }
                return returnVar;
            }
        }
        public DateTime DelayStartTime
        {
            get
            {
                //The logger does not keep track of time. If the new delay start time is in the past, make it the present
                if (zz_DelayStartTime < DateTime.UtcNow)
                {
                    zz_DelayStartTime = DateTime.UtcNow;
                    zz_DelayStartTimeREDUX = zz_DelayStartTime;
                }
                return zz_DelayStartTime;
            }
            set
            {
                // Unlike the other setters, this one has no equality check, so every assignment
                // raises both names.
                if (!IsEditSetupMode)
                {
                    zz_DelayStartTimeREDUX = value;
                }
                zz_DelayStartTime = value;
                OnPropertyChanged("DelayStartTime");
                OnPropertyChanged("DelayStartColor");
            }
        }
        public uint DelayStartMinutes
        {
            get { return zz_DelayStartMinutes; }
            set
            {
                if (zz_DelayStartMinutes != value)
                {
                    zz_DelayStartMinutes = value;
                    if (!IsEditSetupMode)
                    {
                        zz_DelayStartMinutesREDUX = zz_DelayStartMinutes;
                    }
                    OnPropertyChanged("DelayStartMinutes");
                    OnPropertyChanged("DelayStartDisplay");
                    OnPropertyChanged("DelayStartColor");
                }
            }
        }
        public uint DelayStartHours
        {
            get { return zz_DelayStartHours; }
            set
            {
                if (zz_DelayStartHours != value)
                {
                    zz_DelayStartHours = value;
                    if (!IsEditSetupMode)
                    {
                        zz_DelayStartHoursREDUX = zz_DelayStartHours;
                    }
                    OnPropertyChanged("DelayStartHours");
                    OnPropertyChanged("DelayStartDisplay");
                    OnPropertyChanged("DelayStartColor");
                }
            }
        }
        public uint DelayStartDays
        {
            get { return zz_DelayStartDays; }
            set
            {
                if (zz_DelayStartDays != value)
                {
                    zz_DelayStartDays = value;
                    if (!IsEditSetupMode)
                    {
                        zz_DelayStartDaysREDUX = zz_DelayStartDays;
                    }
                    OnPropertyChanged("DelayStartDays");
                    OnPropertyChanged("DelayStartDisplay");
                    OnPropertyChanged("DelayStartColor");
                }
            }
        }
        /// <summary>
        /// Recomputed on each read as local now plus the total delay, formatted with the current
        /// culture, or an empty string when the delay is 0. The four part setters raise this name.
        /// </summary>
        public string DelayStartDisplay { get { return GetDelayStartDisplay(); } }
        public uint SecondsOfDormancy
        {
            get { return zz_SecondsOfDormancy; }
            set
            {
                if (zz_SecondsOfDormancy != value)
                {
                    zz_SecondsOfDormancy = value;
                    OnPropertyChanged("SecondsOfDormancy");
                }
            }
        }
        private string zz_DriveID = "";
        public string DriveID
        {
            get { return zz_DriveID.ToString(); }
            set
            {
                if (zz_DriveID != value)
                {
                    zz_DriveID = value;
                    OnPropertyChanged("DriveID");
                }
            }
        }
        #endregion
        #region SETTINGS_A
        public bool IsStopWhenFullMode
        {
            get { return zz_IsStopWhenFullMode; }
            set
            {
                if (zz_IsStopWhenFullMode != value)
                {
                    zz_IsStopWhenFullMode = value;
                    if (!IsEditSetupMode)
                    {
                        zz_IsStopWhenFullModeREDUX = zz_IsStopWhenFullMode;
                    }
                    OnPropertyChanged("IsStopWhenFullMode");
                    OnPropertyChanged("IsStopWhenFullColor");
                }
            }
        }
        public bool IsApplySpotsToThresholds
        {
            get { return zz_IsApplySpotsToThresholds; }
            set
            {
                if (zz_IsApplySpotsToThresholds != value)
                {
                    zz_IsApplySpotsToThresholds = value;
                    if (!IsEditSetupMode)
                    {
                        zz_IsApplySpotsToThresholdsREDUX = zz_IsApplySpotsToThresholds;
                    }
                    OnPropertyChanged("IsApplySpotsToThresholds");
                    OnPropertyChanged("IsApplySpotsToThresholdsColor");
                }
            }
        }
        /// <summary>
        /// Together with IsAlarmingFlagged this feeds LatchedAlarmIsAlarmingBecauseOfLatch, but
        /// this setter does not raise that name; the cancel button updates on the next
        /// ParsePrimeSettings.
        /// </summary>
        public bool IsAlarmLatched
        {
            get { return zz_IsAlarmLatched; }
            set
            {
                if (zz_IsAlarmLatched != value)
                {
                    zz_IsAlarmLatched = value;
                    if (!IsEditSetupMode)
                    {
                        zz_IsAlarmLatchedREDUX = zz_IsAlarmLatched;
                    }
                    OnPropertyChanged("IsAlarmLatched");
                }
            }
        }
        /// <summary>
        /// Total seconds between readings, split by SetSampleRates into hours, minutes and seconds;
        /// StartTime multiplies it by the reading count.
        /// </summary>
        public uint SampleRate
        {
            get
            {
                return GetSampleRate();
            }
            set
            {
                SetSampleRates(value);
                OnPropertyChanged("SampleRate");
            }
        }
        public uint SampleRateSeconds
        {
            get { return zz_SampleRateSeconds; }
            set
            {
                if (zz_SampleRateSeconds != value)
                {
                    zz_SampleRateSeconds = value;
                    if (!IsEditSetupMode)
                    {
                        zz_SampleRateSecondsREDUX = zz_SampleRateSeconds;
                    }
                    OnPropertyChanged("SampleRateSeconds");
                    OnPropertyChanged("SampleRateColor");
                }
            }
        }
        public uint SampleRateMinutes
        {
            get { return zz_SampleRateMinutes; }
            set
            {
                if (zz_SampleRateMinutes != value)
                {
                    zz_SampleRateMinutes = value;
                    if (!IsEditSetupMode)
                    {
                        zz_SampleRateMinutesREDUX = zz_SampleRateMinutes;
                    }
                    OnPropertyChanged("SampleRateMinutes");
                    OnPropertyChanged("SampleRateColor");
                }
            }
        }
        public uint SampleRateHours
        {
            get { return zz_SampleRateHours; }
            set
            {
                if (zz_SampleRateHours != value)
                {
                    zz_SampleRateHours = value;
                    if (!IsEditSetupMode)
                    {
                        zz_SampleRateHoursREDUX = zz_SampleRateHours;
                    }
                    OnPropertyChanged("SampleRateHours");
                    OnPropertyChanged("SampleRateColor");
                }
            }
        }
        /// <summary>
        /// Written by SetLoggerTitle and, outside edit mode, by ParseSettingsA; from SetLoggerTitle
        /// it holds at most 50 bytes.
        /// </summary>
        public string LoggerTitlePart1
        {
            get { return zz_LoggerTitlePart1; }
            set
            {
                if (zz_LoggerTitlePart1 != value)
                {
                    zz_LoggerTitlePart1 = value;
                    if (!IsEditSetupMode)
                    {
                        zz_LoggerTitlePart1REDUX = zz_LoggerTitlePart1;
                    }
                    OnPropertyChanged("LoggerTitlePart1");
                }
            }
        }
        private string zz_LoggerTitle = "";
        private string zz_LoggerTitleREDUX = "";
        /// <summary>
        /// The setter runs SetLoggerTitle, which trims the text, limits it to 64 bytes, splits it
        /// into the two stored pieces and returns them joined. It has no equality check, so each
        /// assignment rewrites both pieces and raises its names.
        /// </summary>
        public string LoggerTitle
        {
            get { return zz_LoggerTitle; }
            set
            {
                zz_LoggerTitle = SetLoggerTitle(value);
                if (!IsEditSetupMode)
                {
                    zz_LoggerTitleREDUX = zz_LoggerTitle;
                }
                OnPropertyChanged("LoggerTitle");
                OnPropertyChanged("LoggerTitleColor");
                OnPropertyChanged("LoggerTitleAndSN");
            }
        }
        /// <summary>
        /// Filled by SetLoggerTitle or, outside edit mode, by ParseSettingsB when part 1 is full.
        /// </summary>
        public string LoggerTitlePart2
        {
            get { return zz_LoggerTitlePart2; }
            set
            {
                if (zz_LoggerTitlePart2 != value)
                {
                    zz_LoggerTitlePart2 = value;
                    if (!IsEditSetupMode)
                    {
                        zz_LoggerTitlePart2REDUX = zz_LoggerTitlePart2;
                    }
                    OnPropertyChanged("LoggerTitlePart2");
                }
            }
        }
        /// <summary>
        /// Serial number in brackets, then the title: serial 12345 with title Freezer gives
        /// "(12345) Freezer".
        /// </summary>
        public string LoggerTitleAndSN { get { return "(" + SerialNumber + ") " + LoggerTitle; } }
        /// <summary>
        /// A change also raises NumberOfFileReadingsMaximum and PercentFull, which both depend on
        /// the block count.
        /// </summary>
        public ushort SWFBlocks
        {
            get { return zz_SWFBlocks; }
            set
            {
                if (zz_SWFBlocks != value)
                {
                    zz_SWFBlocks = value;
                    if (!IsEditSetupMode)
                    {
                        zz_SWFBlocksREDUX = zz_SWFBlocks;
                    }
                    OnPropertyChanged("SWFBlocks");
                    OnPropertyChanged("NumberOfFileReadingsMaximum");
                    OnPropertyChanged("SWFBlocksColor");
                    OnPropertyChanged("PercentFull");
                }
            }
        }
        /// <summary>
        /// Maximum readings in the file: 10 blocks at 2000 readings per block gives 20000.
        /// </summary>
        public double NumberOfFileReadingsMaximum
        {
            get { return ReadingsPerBlock * SWFBlocks; }
        }
        #endregion
        #region LOGGER CLOCK, TESTING VARIABLES SECTION
        private TimeSpan _RTCOffset = new TimeSpan(0);
        /// <summary>
        /// Difference between the logger's clock and UtcNow at the moment RTCDateTime last changed;
        /// only that setter updates it.
        /// </summary>
        public TimeSpan RTCOffset
        {
            get { return _RTCOffset; }
        }
        private DateTime zz_RTCDateTime = new DateTime(2000, 1, 1, 0, 0, 0);
        public DateTime RTCDateTime
        {
            get { return zz_RTCDateTime; }
            set
            {
                if (zz_RTCDateTime != value)
                {
                    zz_RTCDateTime = value;
                    // Example: a logger clock of 12:00:05 read when UtcNow is 12:00:00 gives +5 s.
                    // The offset is fixed at that moment and is not recomputed when the same clock
                    // value is assigned again.
                    _RTCOffset = zz_RTCDateTime - DateTime.UtcNow;
                    OnPropertyChanged("RTCDateTime");
                }
            }
        }
        public ushort TestingFirstDataBlock
        {
            get { return zz_TestingFirstDataBlock; }
            set
            {
                if (zz_TestingFirstDataBlock != value)
                {
                    zz_TestingFirstDataBlock = value;
                    OnPropertyChanged("TestingFirstDataBlock");
                }
            }
        }
        public byte TestingFirstDataPage
        {
            get { return zz_TestingFirstDataPage; }
            set
            {
                if (zz_TestingFirstDataPage != value)
                {
                    zz_TestingFirstDataPage = value;
                    OnPropertyChanged("TestingFirstDataPage");
                }
            }
        }
        public ushort TestingCurrentDataBlock
        {
            get { return zz_TestingCurrentDataBlock; }
            set
            {
                if (zz_TestingCurrentDataBlock != value)
                {
                    zz_TestingCurrentDataBlock = value;
                    OnPropertyChanged("TestingCurrentDataBlock");
                }
            }
        }
        public byte TestingCurrentDataPage
        {
            get { return zz_TestingCurrentDataPage; }
            set
            {
                if (zz_TestingCurrentDataPage != value)
                {
                    zz_TestingCurrentDataPage = value;
                    OnPropertyChanged("TestingCurrentDataPage");
                }
            }
        }
        public byte TestingDataBlocksInFile
        {
            get { return zz_TestingDataBlocksInFile; }
            set
            {
                if (zz_TestingDataBlocksInFile != value)
                {
                    zz_TestingDataBlocksInFile = value;
                    OnPropertyChanged("TestingDataBlocksInFile");
                }
            }
        }
        public ushort TestingMaxDataBlocksPerFile
        {
            get { return zz_TestingMaxDataBlocksPerFile; }
            set
            {
                if (zz_TestingMaxDataBlocksPerFile != value)
                {
                    zz_TestingMaxDataBlocksPerFile = value;
                    OnPropertyChanged("TestingMaxDataBlocksPerFile");
                }
            }
        }
        #endregion
        #region TESTING/DIAGNOSTIC VARIABLES
        /// <summary>
        /// The setter has no equality check, so every assignment, even of an unchanged count,
        /// stores it, appends a realtime point and raises ADCEng and RTAlarmStatus.
        /// ParsePrimeSettings assigns it once per realtime interval.
        /// </summary>
        public ushort ADCRaw
        {
            get { return zz_ADCRaw; }
            set
            {
                zz_ADCRaw = value;
                // The point uses local DateTime.Now and ADCEng, read after the field is updated,
                // so it reflects the new count in the equation's units.
                UpdateRTCollection(new KeyValuePair<DateTime, double>(DateTime.Now, ADCEng));
                OnPropertyChanged("ADCRaw");
                OnPropertyChanged("ADCEng");
                OnPropertyChanged("RTAlarmStatus");
            }
        }
        /// <summary>
        /// Engineering value in the equation's units, before display conversion; the calibration
        /// setters raise this name because they change the equation.
        /// </summary>
        public double ADCEng
        {
            get { return (myEquation.GetEngVal(zz_ADCRaw)); }
        }
        /// <summary>
        /// Returns 1 when the high-temperature alarm is enabled and the ADC is below its threshold;
        /// otherwise -1 when the low-temperature alarm is enabled and the ADC is above its
        /// threshold; otherwise 0. The high-temperature check comes first, so it wins if both could
        /// apply.
        /// </summary>
        public int RTAlarmStatus
        {
            get
            {
                int returnVal = 0;
                if (IsHighTempLowAdcAlarmEnabled && (zz_ADCRaw < HighTempLowAdcAlarmRaw))
                {
                    returnVal = 1;  //1=High Temp Alarm
                }
                else if (IsLowTempHighAdcAlarmEnabled && (zz_ADCRaw > LowTempHighAdcAlarmRaw))
                {
                    returnVal = -1;  //-1 = Low Temp Alarm
                }
                return returnVal;
            }
        }
        #endregion
        #region CALIBRATION OBJECTS
        /// <summary>
        /// These REDUX fields change only in ParsePrimeSettings, which fills them from the device
        /// on first contact, and in UpdateSettings; the calibration setters never write them.
        /// </summary>
        private float zz_CalibrationLow = 0F;
        private float zz_CalibrationLowREDUX = 0F;
        private float zz_CalibrationMid = 0F;
        private float zz_CalibrationMidREDUX = 0F;
        private float zz_CalibrationHigh = 0F;
        private float zz_CalibrationHighREDUX = 0F;
        private DateTime zz_CalibrationDateTime = new DateTime(2000, 1, 1, 0, 0, 0);
        public float CalibrationLow
        {
            get { return zz_CalibrationLow; }
            set
            {
                if (zz_CalibrationLow != value)
                {
                    // The equation receives the new value before the field changes, so ADCEng and
                    // StoredRTEng, raised below, are read through the updated equation.
                    myEquation.CalibrationLow = value;
                    zz_CalibrationLow = value;
                    OnPropertyChanged("CalibrationLow");
                    OnPropertyChanged("CalibrationLowColor");
                    OnPropertyChanged("ADCEng");
                    OnPropertyChanged("StoredRTEng");
                    OnPropertyChanged("CalibrationValuesChanged");
                }
            }
        }
        public float CalibrationMid
        {
            get { return zz_CalibrationMid; }
            set
            {
                if (zz_CalibrationMid != value)
                {
                    myEquation.CalibrationMid = value;
                    zz_CalibrationMid = value;
                    OnPropertyChanged("CalibrationMid");
                    OnPropertyChanged("CalibrationMidColor");
                    OnPropertyChanged("ADCEng");
                    OnPropertyChanged("StoredRTEng");
                    OnPropertyChanged("CalibrationValuesChanged");
                }
            }
        }
        public float CalibrationHigh
        {
            get { return zz_CalibrationHigh; }
            set
            {
                if (zz_CalibrationHigh != value)
                {
                    myEquation.CalibrationHigh = value;
                    zz_CalibrationHigh = value;
                    OnPropertyChanged("CalibrationHigh");
                    OnPropertyChanged("ADCEng");
                    OnPropertyChanged("StoredRTEng");
                    OnPropertyChanged("CalibrationHighColor");
                    OnPropertyChanged("CalibrationValuesChanged");
                }
            }
        }
        public float CalibrationExt
        {
            get { return zz_CalibrationExt; }
            set
            {
                if (zz_CalibrationExt != value)
                {
                    myEquation.CalibrationExt = value;
                    zz_CalibrationExt = value;
                    OnPropertyChanged("CalibrationExt");
                    OnPropertyChanged("CalibrationExtColor");
                    OnPropertyChanged("ADCEng");
                    OnPropertyChanged("StoredRTEng");
                    OnPropertyChanged("CalibrationValuesChanged");
                }
            }
        }
        public DateTime CalibrationDateTime
        {
            get { return zz_CalibrationDateTime; }
            set
            {
                if (zz_CalibrationDateTime != value)
                {
                    zz_CalibrationDateTime = value;
                    OnPropertyChanged("CalibrationDateTime");
                }
            }
        }
        #endregion
        /// <summary>
        /// Timestamp of the first point in the realtime list, set by UpdateRTCollection when the
        /// list holds exactly one point; it starts at the local time the object was created.
        /// </summary>
        public DateTime FirstRTReading
        { get { return zz_FirstRTReading; } }
        private DateTime zz_FirstRTReading = DateTime.Now;
        #region REALTIME READINGS OBJECTS
        private DateTime zz_StoredRTDateTime = new DateTime(2000, 1, 1, 0, 0, 0);

        /// <summary>
        /// Time of the reading stored on the logger, as the comms object returns it;
        /// ParsePrimeSettings converts it to UTC for RTLatestDT.
        /// </summary>
        public DateTime StoredRTDateTime
        {
            get { return zz_StoredRTDateTime; }
            set
            {
                if (zz_StoredRTDateTime != value)
                {
                    zz_StoredRTDateTime = value;
                    OnPropertyChanged("StoredRTDateTime");
                }
            }
        }
        public ushort StoredRTRaw
        {
            get { return zz_StoredRTRaw; }
            set
            {
                if (zz_StoredRTRaw != value)
                {
                    zz_StoredRTRaw = value;
                    OnPropertyChanged("StoredRTRaw");
                    OnPropertyChanged("StoredRTEng");
                }
            }
        }
        /// <summary>
        /// Stored reading in the equation's units; the calibration setters raise this name so it is
        /// re-read with the new equation.
        /// </summary>
        public double StoredRTEng { get { return (myEquation.GetEngVal(zz_StoredRTRaw)); } }
        #endregion
        #region CHANNEL TITLE CLASS
        private string zz_ChannelTitle = "";
        private string zz_ChannelTitleREDUX = "";
        /// <summary>
        /// The value is trimmed and then limited to 60 bytes, 30 UTF-16 characters. The equality
        /// check compares the untrimmed input, so assigning the same text with surrounding spaces
        /// runs the trim again, stores the same value and still raises both names.
        /// </summary>
        public string ChannelTitle
        {
            get { return zz_ChannelTitle; }
            set
            {
                if (zz_ChannelTitle != value)
                {
                    //Check the Unicode encoded character length against the device's character limit:
                    string returnString = GetAdjustedUnicodeString(value.Trim(), 60);
                    zz_ChannelTitle = returnString;
                    if (!IsEditSetupMode)
                    {
                        zz_ChannelTitleREDUX = zz_ChannelTitle;
                    }
                    OnPropertyChanged("ChannelTitle");
                    OnPropertyChanged("ChannelTitleColor");
                }
            }
        }
        #endregion
        #region ALARM STATUS OBJECT
        private ushort zz_RTPointsToShow = 20;
        /// <summary>
        /// Accepted only from 10 to 50000; any other value is ignored and the previous count stays.
        /// The count limits both the unconverted list in UpdateRTCollection and the display list's
        /// MaxCollectionSize.
        /// </summary>
        public ushort RTPointsToShow
        {
            get { return zz_RTPointsToShow; }
            set
            {
                if (value > 9 && value <= 50000)
                {
                    zz_RTPointsToShow = value;
                    RealtimeReadingsCollection.MaxCollectionSize = zz_RTPointsToShow;
                }
            }
        }
        public bool IsHighTempLowAdcAlarmEnabled
        {
            get { return zz_IsHighTempLowAdcAlarmEnabled; }
            set
            {
                if (zz_IsHighTempLowAdcAlarmEnabled != value)
                {
                    zz_IsHighTempLowAdcAlarmEnabled = value;
                    if (!IsEditSetupMode)
                    {
                        zz_IsHighTempLowAdcAlarmEnabledREDUX = zz_IsHighTempLowAdcAlarmEnabled;
                    }
                    OnPropertyChanged("IsHighTempLowAdcAlarmEnabled");
                    OnPropertyChanged("HighTempLowADCAlarmEnabledColor");
                }
            }
        }
        public bool IsLowTempHighAdcAlarmEnabled
        {
            get { return zz_IsLowTempHighAdcAlarmEnabled; }
            set
            {
                if (zz_IsLowTempHighAdcAlarmEnabled != value)
                {
                    zz_IsLowTempHighAdcAlarmEnabled = value;
                    if (!IsEditSetupMode)
                    {
                        zz_IsLowTempHighAdcAlarmEnabledREDUX = zz_IsLowTempHighAdcAlarmEnabled;
                    }
                    OnPropertyChanged("IsLowTempHighAdcAlarmEnabled");
                    OnPropertyChanged("LowTempHighADCAlarmEnabledColor");
                }
            }
        }
        /// <summary>
        /// A change raises HighTempLowAdcAlarmEng and HighTempLowADCAlarmColor; a view bound to the
        /// colour re-reads it and so runs its validation.
        /// </summary>
        public ushort HighTempLowAdcAlarmRaw
        {
            get { return zz_HighTempLowAdcAlarmRaw; }
            set
            {
                if (zz_HighTempLowAdcAlarmRaw != value)
                {
                    zz_HighTempLowAdcAlarmRaw = value;
                    if (!IsEditSetupMode)
                    {
                        zz_HighTempLowAdcAlarmRawREDUX = zz_HighTempLowAdcAlarmRaw;
                    }
                    OnPropertyChanged("HighTempLowAdcAlarmRaw");

                    OnPropertyChanged("HighTempLowAdcAlarmEng");
                    OnPropertyChanged("HighTempLowADCAlarmColor");
                }
            }
        }
        public ushort LowTempHighAdcAlarmRaw
        {
            get { return zz_LowTempHighAdcAlarmRaw; }
            set
            {
                if (zz_LowTempHighAdcAlarmRaw != value)
                {
                    zz_LowTempHighAdcAlarmRaw = value;
                    if (!IsEditSetupMode)
                    {
                        zz_LowTempHighAdcAlarmRawREDUX = zz_LowTempHighAdcAlarmRaw;
                    }
                    OnPropertyChanged("LowTempHighAdcAlarmRaw");
                    OnPropertyChanged("LowTempHighAdcAlarmEng");
                    OnPropertyChanged("LowTempHighADCAlarmColor");
                }
            }
        }

        /// <summary>
        /// Symbol of the display unit, from the converter; raised again on UnitsChanged.
        /// </summary>
        public string TemperatureUnits
        {
            get { return LocalTempConverter.TypeSymbol; }
        }
        /// <summary>
        /// The raw count goes through the equation to engineering units, then through the converter
        /// to display units; the setter runs the reverse path in SetAlarm. A null assignment is
        /// ignored.
        /// </summary>
        public double? HighTempLowAdcAlarmEng
        {
            get {
                double aRawVal = myEquation.GetEngVal(zz_HighTempLowAdcAlarmRaw);
                return (double)(LocalTempConverter.Convert(aRawVal, typeof(double), null, null)); }
            set
            {
                if (value != null)
                {
                    // SetAlarm raises the colour only when the raw count changes; this extra
                    // notification also covers input that maps to the same raw count.
                    SetAlarm((double)value, true);
                    OnPropertyChanged("HighTempLowADCAlarmColor");
                }
            }
        }
        public double? LowTempHighAdcAlarmEng
        {
            get {
                double aRawVal = myEquation.GetEngVal(zz_LowTempHighAdcAlarmRaw);
                return (double)(LocalTempConverter.Convert(aRawVal, typeof(double), null, null));
            }
            set
            {
                if (value != null)
                {
                    SetAlarm((double)value, false);
                    OnPropertyChanged("LowTempHighADCAlarmColor");
                }
            }
        }
        #endregion
        #region INTERACTIVE VARIABLES
        public bool IsReadSpecificFromExternal
        {
            get { return zz_IsReadSpecificFromExternal; }
            set
            {
                if (zz_IsReadSpecificFromExternal != value)
                {
                    zz_IsReadSpecificFromExternal = value;
                    OnPropertyChanged("IsReadSpecificFromExternal");
                }
            }
        }
        public uint ReadSpecificAddressStart
        {
            get { return zz_ReadSpecificAddressStart; }
            set
            {
                if (zz_ReadSpecificAddressStart != value)
                {
                    zz_ReadSpecificAddressStart = value;
                    OnPropertyChanged("ReadSpecificAddressStart");
                }
            }
        }
        #endregion
        #region RESPONSES
        private byte zz_SpecificAddressResponse0i = 255;
        private byte zz_SpecificAddressResponse1i = 255;
        private byte zz_SpecificAddressResponse2i = 255;
        private byte zz_SpecificAddressResponse3i = 255;
        private EBasicResponseCodes zz_SetSettingsAResponse = EBasicResponseCodes.Uninit;
        private EBasicResponseCodes zz_SetSettingsBResponse = EBasicResponseCodes.Uninit;
        private EBasicResponseCodes zz_SetChannelTitleResponse = EBasicResponseCodes.Uninit;
        private EBasicResponseCodes zz_SetRTCResponse = EBasicResponseCodes.Uninit;
        /// <summary>
        /// The four bytes from a specific-address read, filled in order by
        /// ParseSpecificAddressResponse.
        /// </summary>
        public byte SpecificAddressResponse0i
        {
            get { return zz_SpecificAddressResponse0i; }
            set
            {
                if (zz_SpecificAddressResponse0i != value)
                {
                    zz_SpecificAddressResponse0i = value;
                    OnPropertyChanged("SpecificAddressResponse0i");
                }
            }
        }
        public byte SpecificAddressResponse1i
        {
            get { return zz_SpecificAddressResponse1i; }
            set
            {
                if (zz_SpecificAddressResponse1i != value)
                {
                    zz_SpecificAddressResponse1i = value;
                    OnPropertyChanged("SpecificAddressResponse1i");
                }
            }
        }
        public byte SpecificAddressResponse2i
        {
            get { return zz_SpecificAddressResponse2i; }
            set
            {
                if (zz_SpecificAddressResponse2i != value)
                {
                    zz_SpecificAddressResponse2i = value;
                    OnPropertyChanged("SpecificAddressResponse2i");
                }
            }
        }
        public byte SpecificAddressResponse3i
        {
            get { return zz_SpecificAddressResponse3i; }
            set
            {
                if (zz_SpecificAddressResponse3i != value)
                {
                    zz_SpecificAddressResponse3i = value;
                    OnPropertyChanged("SpecificAddressResponse3i");
                }
            }
        }
        /// <summary>
        /// Results of the write commands; ResetResponseVariables returns them to Uninit.
        /// </summary>
        public EBasicResponseCodes SetSettingsAResponse
        {
            get { return zz_SetSettingsAResponse; }
            set
            {
                if (zz_SetSettingsAResponse != value)
                {
                    zz_SetSettingsAResponse = value;
                    OnPropertyChanged("SetSettingsAResponse");
                }
            }
        }
        public EBasicResponseCodes SetSettingsBResponse
        {
            get { return zz_SetSettingsBResponse; }
            set
            {
                if (zz_SetSettingsBResponse != value)
                {
                    zz_SetSettingsBResponse = value;
                    OnPropertyChanged("SetSettingsBResponse");
                }
            }
        }
        public EBasicResponseCodes SetChannelTitleResponse
        {
            get { return zz_SetChannelTitleResponse; }
            set
            {
                if (zz_SetChannelTitleResponse != value)
                {
                    zz_SetChannelTitleResponse = value;
                    OnPropertyChanged("SetChannelTitleResponse");
                }
            }
        }
        public EBasicResponseCodes SetRTCResponse
        {
            get { return zz_SetRTCResponse; }
            set
            {
                if (zz_SetRTCResponse != value)
                {
                    zz_SetRTCResponse = value;
                    OnPropertyChanged("SetRTCResponse");
                }
            }
        }

        #endregion
        #region COLORS
        /// <summary>
        /// Public fields shared by every change-tracking colour, so replacing one changes all of
        /// them; StableRealtimeColor uses fixed Brushes instead.
        /// </summary>
        public Brush UnchangedBrush = Brushes.Blue;
        public Brush ChangedBrush = Brushes.Green;
        public Brush ErrorBrush = Brushes.Red;
        #endregion
        #endregion
        #region EVENTS AND CALLBACKS
        /// <summary>
        /// The two events form a relay: events from above are handled and passed down through
        /// ACREventBelow, events from below pass straight up through ACREventAbove, and this
        /// object's own error and diagnostic messages also go up.
        /// </summary>
        public event EventHandler<ACREventArgs> ACREventAbove;
        public event EventHandler<ACREventArgs> ACREventBelow;

        /// <summary>
        /// Handles the settings events that concern this object, then forwards every event
        /// downward, whether it was handled or not.
        /// </summary>
        public void ACREventListenerAbove(object sender, ACREventArgs e)
        {
            switch (e.EventType)
            {
                // A new unit changes every displayed temperature, so the converted names are
                // raised and the graph is rebuilt from the unconverted points.
                case ACREventTypes.UnitsChanged:
                    OnPropertyChanged(nameof(ADCEng));
                    OnPropertyChanged(nameof(LowTempHighAdcAlarmEng));
                    OnPropertyChanged(nameof(HighTempLowAdcAlarmEng));
                    OnPropertyChanged(nameof(TemperatureUnits));
                    recalcRealtimeCollection();
                    break;
                case ACREventTypes.RTPoints2GraphChanged:
                    // Reads the graph size again; the setter ignores values outside 10 to 50000.
                    RTPointsToShow = (ushort)ACR.JR2K.Properties.Settings.Default.RealtimePoints2Graph;
                    break;
                case ACREventTypes.RTRefreshChanged:
                    // Takes the new refresh period and restarts the countdown from now, so the
                    // next realtime read waits the full new period.
                    RTSecondsBetweenCalls = ACR.JR2K.Properties.Settings.Default.RealtimeRefreshRate;
                    RTNextDT = DateTime.UtcNow.AddSeconds(RTSecondsBetweenCalls);
                    break;
                default:
                    break;
            }
            OnACREventBelow(e);
        }

        /// <summary>
        /// Events from below are not inspected, only passed up.
        /// </summary>
        public void ACREventListenerBelow(object sender, ACREventArgs e)
        {
            OnACREventAbove(e);
        }
        #endregion
        /// <summary>
        /// Builds the realtime list with the configured size and fills each option list once:
        /// seconds in steps of 10 up to 50, minutes 0 to 59, averaging counts 1 to 60, delay hours
        /// 0 to 23, sample hours 0 to 18, delay days 0 to 48 and memory blocks 1 to 50.
        /// </summary>
        private void CreateCollections()
        {
            RealtimeReadingsCollection = new FixedSizeObservableCollection<KeyValuePair<DateTime, double>>(ACR.JR2K.Properties.Settings.Default.RealtimePoints2Graph);
            DelayStartSecondsCollection = new ObservableCollection<uint>();
            DelayStartMinutesCollection = new ObservableCollection<uint>();
            DelayStartHoursCollection = new ObservableCollection<uint>();
            DelayStartDaysCollection = new ObservableCollection<uint>();
            SampleRateSecondsCollection = new ObservableCollection<uint>();
            SampleRateMinutesCollection = new ObservableCollection<uint>();
            SampleRateHoursCollection = new ObservableCollection<uint>();
            NumberOfReadingsToAvgCollection = new ObservableCollection<byte>();
            SWFBlocksCollection = new ObservableCollection<ushort>();
            uint uintVal = 0;
            // uintVal 0 to 5 gives 0, 10, 20, 30, 40 and 50 seconds.
            for (uintVal = 0; uintVal < 6; uintVal++)
            {
                DelayStartSecondsCollection.Add(uintVal * 10);
                SampleRateSecondsCollection.Add(uintVal * 10);
            }
            for (uintVal = 0; uintVal < 60; uintVal++)
            {
                DelayStartMinutesCollection.Add(uintVal);
                SampleRateMinutesCollection.Add(uintVal);
                // Averaging counts start at 1, so 0 to 59 becomes 1 to 60.
                NumberOfReadingsToAvgCollection.Add((byte)(uintVal + 1));
            }
            for (uintVal = 0; uintVal < 24; uintVal++)
            {
                DelayStartHoursCollection.Add(uintVal);
            }
            // 18 hours is also the longest period CreateSamplePeriods offers.
            for (uintVal = 0; uintVal < 19; uintVal++)
            {
                SampleRateHoursCollection.Add(uintVal);
            }
            for (uintVal = 0; uintVal < 49; uintVal++)
            {
                DelayStartDaysCollection.Add(uintVal);
            }
            // Starts at 1, so there is no zero-block option; 50 blocks matches MaxReadings.
            for (uintVal = 1; uintVal < 51; uintVal++)
            {
                SWFBlocksCollection.Add((ushort)uintVal);
            }
        }
        /// <summary>
        /// Appends to the unconverted list, trims it to RTPointsToShow from the oldest end, and
        /// queues the converted point onto the display list on the UI thread.
        /// </summary>
        private void UpdateRTCollection(KeyValuePair<DateTime, double> newPoint)
        {
            _realtimeCollection.Add(newPoint);
            //Accumulate 20 points up to a max of 50,000:
            if (_realtimeCollection.Count > this.RTPointsToShow)
            {
                // The loop removes as many entries as needed, which matters after RTPointsToShow
                // has been lowered: with 500 stored points and a new limit of 100, the next add
                // leaves 100.
                while (_realtimeCollection.Count > this.RTPointsToShow)
                {
                    _realtimeCollection.RemoveAt(0);
                }
            }
            // Conversion happens on the calling thread with the current converter; only the Add is
            // sent to the dispatcher.
            double convTemp = (double)(LocalTempConverter.Convert(newPoint.Value, typeof(double), null, null));
            KeyValuePair<DateTime, double> localPoint = new KeyValuePair<DateTime, double>(newPoint.Key, convTemp);
            // BeginInvoke queues the add and returns at once, so the display list changes only on
            // the dispatcher thread and can lag behind the unconverted list.
            Application.Current.Dispatcher.BeginInvoke((Action)(() => { this.RealtimeReadingsCollection.Add(localPoint); }));
            // On the first point only FirstRTReading is raised and the method returns, skipping
            // NewReadingAdded and StableRealtimeColor. The raw collection is counted, as the queued
            // add to the display collection may not have run yet.
            if (_realtimeCollection.Count == 1)
            {
                this.zz_FirstRTReading = newPoint.Key;
                this.OnPropertyChanged("FirstRTReading");
                return;
            }
            this.OnPropertyChanged("NewReadingAdded");
            this.OnPropertyChanged("StableRealtimeColor");
        }
        /// <summary>
        /// Shortens a string until its UTF-16 byte count, 2 bytes per character, fits the limit;
        /// null or empty input is returned as it is. Example: 40 characters are 80 bytes, so with a
        /// 60-byte limit the string is cut to its first 30 characters, exactly 60 bytes.
        /// </summary>
        private string GetAdjustedUnicodeString(string aa_StringToCheck, int aa_MaxByteLength)
        {
            string returnVal = aa_StringToCheck;
            if (returnVal != null && returnVal.Length > 0)
            {
                while (Encoding.Unicode.GetByteCount(returnVal) > aa_MaxByteLength)
                {
                    // The first cut keeps maxBytes / 2 characters, the most that can fit; integer
                    // division rounds an odd limit down, so a 25-byte limit keeps 12 characters.
                    // The inner loop drops one more character at a time while the count is still
                    // too large.
                    returnVal = returnVal.Substring(0, (aa_MaxByteLength / 2));
                    while (Encoding.Unicode.GetByteCount(returnVal) > aa_MaxByteLength)
                    {
                        returnVal = returnVal.Substring(0, returnVal.Length - 1);
                    }
                }
            }
            return returnVal;
        }
        /// <summary>
        /// Builds the sample periods in seconds: 10 to 120 s in steps of 10 (12 items), 3 to 15 min
        /// (13), 20 to 60 min in steps of 10 (5) and 2 to 18 hr (17), 47 entries in all. If an
        /// exception is thrown, it is reported and the entries built so far are returned.
        /// </summary>
        public List<ACRSampleRateItem> CreateSamplePeriods()
        {
            //Measure period Combobox. The values are actually in seconds.
            List<ACRSampleRateItem> samplePeriods = new List<ACRSampleRateItem>();
            try
            {
                ACRSampleRateItem localSRItem;
                int localPeriod;
                for (int ctr = 1; ctr < 13; ctr++)
                {
                    localPeriod = ctr * 10;
                    localSRItem = new ACRSampleRateItem(localPeriod.ToString() + " s", localPeriod);
                    samplePeriods.Add(localSRItem);
                }
                for (int ctr = 3; ctr <= 15; ctr++)
                {
                    localPeriod = ctr * 60;
                    localSRItem = new ACRSampleRateItem(ctr.ToString() + " min", localPeriod);
                    samplePeriods.Add(localSRItem);
                }
                for (int ctr = 2; ctr <= 6; ctr++)
                {
                    localPeriod = ctr * 600;
                    // ctr * 600 seconds is ctr tens of minutes, so the label multiplies by 10: ctr
                    // 2 gives "20 min" and 1200 s.
                    localSRItem = new ACRSampleRateItem((ctr * 10).ToString() + " min", localPeriod);
                    samplePeriods.Add(localSRItem);
                }
                for (int ctr = 2; ctr <= 18; ctr++)
                {
                    localPeriod = ctr * 3600;
                    localSRItem = new ACRSampleRateItem(ctr.ToString() + " hr", localPeriod);
                    samplePeriods.Add(localSRItem);
                }
            }
            catch (Exception excpt)
            {
                ErrMsg("CreateSamplePeriods", excpt);
            }
            return samplePeriods;
        }
        /// <summary>
        /// Trims the title, limits it to 64 bytes (32 characters), puts the first 50 bytes (25
        /// characters) into part 1 and up to 14 bytes of the rest into part 2. Example: a
        /// 30-character title gives 25 characters in part 1 and 5 in part 2; a 40-character title
        /// is first cut to 32, giving 25 and 7. Null or empty clears both. Returns the two pieces
        /// joined.
        /// </summary>
        private string SetLoggerTitle(string aa_LoggerTitle)
        {
            if (aa_LoggerTitle != null && aa_LoggerTitle.Length > 0)
            {
                string allTitle = GetAdjustedUnicodeString(aa_LoggerTitle.Trim(), 64);
                LoggerTitlePart1 = GetAdjustedUnicodeString(allTitle, 50);//this should work even if lPart1 is shorthand than allTitle.
                // Part 2 is needed only when part 1 had to cut the text; 64 minus 50 leaves at
                // most 14 bytes, so the part 2 limit never shortens the remainder further.
                if (LoggerTitlePart1 != allTitle)
                {
                    LoggerTitlePart2 = GetAdjustedUnicodeString(allTitle.Substring(LoggerTitlePart1.Length), 14);
                }
                else
                {
                    LoggerTitlePart2 = "";
                }
            }
            else
            {
                LoggerTitlePart1 = "";
                LoggerTitlePart2 = "";
            }
            return LoggerTitlePart1 + LoggerTitlePart2;
        }
        /// <summary>
        /// Parses the trimmed text as uint; empty, non-numeric or out-of-range text leaves
        /// SerialNumberUInt unchanged. TryParse does not throw on bad text, and any other exception
        /// goes to SendError.
        /// </summary>
        private void SetSerialNumber(string aa_SerialNumber)
        {
            try
            {
                if (aa_SerialNumber != null && aa_SerialNumber.Length > 0)
                {
                    aa_SerialNumber = aa_SerialNumber.Trim();
                    uint uintSN;
                    if (uint.TryParse(aa_SerialNumber, out uintSN))
                    {
                        SerialNumberUInt = uintSN;
                    }
                }
            }
            catch (Exception excpt)
            {
                SendError(excpt);
            }
        }
        /// <summary>
        /// Send the Eng value of the alarm
        /// </summary>
        /// <param name="aa_EngVal"></param>
        /// <param name="aa_IsHigh"></param>
        private void SetAlarm(double aa_EngVal, bool aa_IsHigh)
        {
            try
            {
                // ConvertBack turns the display value into the equation's units and GetRawVal
                // turns that into an ADC count, which is assigned through the property so its
                // REDUX copy and notifications follow the usual rules. An exception in either step
                // goes to SendError and leaves the raw count as it was.
                double equationConvEngVal = (double)(LocalTempConverter.ConvertBack(aa_EngVal, typeof(double), null, null));
                if (aa_IsHigh)
                {
                    HighTempLowAdcAlarmRaw = myEquation.GetRawVal(equationConvEngVal);
                }
                else
                {
                    LowTempHighAdcAlarmRaw = myEquation.GetRawVal(equationConvEngVal);
                }
            }
            catch (Exception excpt)
            {
                SendError(excpt);
            }
        }
        /// <summary>
        /// Adds the parts in seconds: 1 day, 2 h, 3 min and 10 s give 86400 + 7200 + 180 + 10 =
        /// 93790.
        /// </summary>
        private uint GetDelayStart()
        {
            uint returnVal = 0;
            returnVal = DelayStartDays * 86400;
            returnVal = returnVal + (DelayStartHours * 3600);
            returnVal = returnVal + (DelayStartMinutes * 60);
            returnVal = returnVal + DelayStartSeconds;
            return returnVal;
        }
        /// <summary>
        /// Each part is assigned through its setter, so a device read outside edit mode also sets
        /// the REDUX copies; seconds are set first and days last, each raising its own names.
        /// </summary>
        private void SetDelayStarts(uint aa_DelayStart)
        {
            try
            {
                int valSeconds;
                int valMinutes;
                int valHours;
                // Math.DivRem returns the quotient and places the remainder in the out argument.
                // For example, 93790 s gives 1 day with 7390 s left, then 2 h with 190 s left,
                // then 3 min and 10 s.
                int quotient = Math.DivRem((int)aa_DelayStart, 86400, out valSeconds);
                int valDays = quotient;
                quotient = Math.DivRem(valSeconds, 3600, out valMinutes);
                valHours = quotient;
                quotient = Math.DivRem(valMinutes, 60, out valSeconds);
                valMinutes = quotient;
                DelayStartSeconds = (uint)valSeconds;
                DelayStartMinutes = (uint)valMinutes;
                DelayStartHours = (uint)valHours;
                DelayStartDays = (uint)valDays;
            }
            catch (Exception excpt)
            {
                SendError(excpt);
            }
        }
        /// <summary>
        /// Any exception while formatting is swallowed, and the result stays an empty string.
        /// </summary>
        private string GetDelayStartDisplay()
        {
            string returnVal = "";
            try
            {
                uint localSeconds = GetDelayStart();
                if (localSeconds > 0)
                {
                    DateTime localDateTime;
                    localDateTime = DateTime.Now;
                    localDateTime = localDateTime.AddSeconds(localSeconds);
                    returnVal = localDateTime.ToString();
                }
            }
            catch
            {

            }
            return returnVal;
        }
        /// <summary>
        /// Example: 2 h, 30 min and 0 s give 7200 + 1800 = 9000 seconds.
        /// </summary>
        private uint GetSampleRate()
        {
            return SampleRateHours * 3600 + SampleRateMinutes * 60 + SampleRateSeconds;
        }
        /// <summary>
        /// Splits seconds into hours, then into minutes and seconds, with Math.DivRem: 3900 gives 1
        /// h with 300 left, then 5 min and 0 s. The parts are assigned through their setters, so
        /// the REDUX copies follow outside edit mode.
        /// </summary>
        private void SetSampleRates(uint aa_SampleRate)
        {
            try
            {
                int valSeconds;
                int valMinutes;
                int quotient = Math.DivRem((int)aa_SampleRate, 3600, out valSeconds);
                int valHours = quotient;
                quotient = Math.DivRem(valSeconds, 60, out valSeconds);
                valMinutes = quotient;
                SampleRateSeconds = (uint)valSeconds;
                SampleRateMinutes = (uint)valMinutes;
                SampleRateHours = (uint)valHours;

            }
            catch (Exception excpt)
            {
                SendError(excpt);
            }
        }
        /// <summary>
        /// Reads the logger in a fixed chain: prime settings, settings A, settings B, channel
        /// title, clock. Each parse runs right after its read succeeds, and the first failure stops
        /// the chain with an error naming that step, so earlier groups keep their new values while
        /// later ones keep their old ones. Returns true only when all five reads succeed.
        /// </summary>
        public bool GetStatusAll()
        {
            bool returnVar = false;

            try
            {
                if (LoggerComms.SetSettingsBuffer(EHidCommand.ReadPrimeSettings))
                {
                    ParsePrimeSettings();
                    if (LoggerComms.SetSettingsBuffer(EHidCommand.ReadSettingsA))
                    {
                        ParseSettingsA();
                        if (LoggerComms.SetSettingsBuffer(EHidCommand.ReadSettingsB))
                        {
                            ParseSettingsB();
                            if (LoggerComms.SetSettingsBuffer(EHidCommand.ReadChannelTitle))
                            {
                                ParseChannelTitle();
                                if (LoggerComms.SetSettingsBuffer(EHidCommand.ReadClockSettings))
                                {
                                    ParseRTCDateTime();
                                    if (!IsEditSetupMode)
                                    {
                                        // Both title pieces are in place only after settings A and
                                        // B, so the full title is rebuilt here; outside edit mode
                                        // this also resets its REDUX copy.
                                        LoggerTitle = LoggerTitlePart1 + LoggerTitlePart2;
                                    }
                                    IsAvailable = LoggerComms.GetIsAttached();
                                    // A pending delay becomes an absolute UTC start time counted
                                    // from now; with DelayStart at 3600, the start shows one hour
                                    // ahead.
                                    if (DelayStart > 0)
                                    {
                                        DelayStartTime = DateTime.UtcNow.AddSeconds(DelayStart);
                                    }
                                    returnVar = true;
                                }
                                else
                                {
                                    ErrMsg("GetStatusAll", "Failed to get RTClockSettings");
                                }
                            }
                            else
                            {
                                ErrMsg("GetStatusAll", "Failed to get ChannelTitle");
                            }
                        }
                        else
                        {
                            ErrMsg("GetStatusAll", "Failed to get SettingsB");
                        }
                    }
                    else
                    {
                        ErrMsg("GetStatusAll", "Failed to get SettingsA");
                    }
                }
                else
                {
                    ErrMsg("GetStatusAll", "Failed to get PrimeSettings");
                }
            }
            catch (Exception excpt)
            {
                ErrMsg("GetStatusAll", excpt);
            }
            // Written to the field, so no IsLoggerContacted notification is raised. A failed read
            // sets it false, so the next prime-settings parse with a valid serial number loads
            // calibration from the device again.
            zz_IsLoggerContacted = returnVar;
            return returnVar;
        }

        /// <summary>
        /// Reads the prime settings, settings A, settings B and the channel title again and
        /// compares each with the current properties, stopping at the first read or comparison that
        /// fails. The clock settings are not checked.
        /// </summary>
        public bool ValidateSettings()
        {
            //It's critical to NOT call ParseSettingsA, ParseSettingsB, ParseChannelTitle.
            //Doing so will trash the data that we need to check.
            bool returnVar = false;
            try
            {
                //Store the data currently in the LoggerComms. This allows us to call multiple gets
                //without damaging the variable for later use.
                LoggerComms.StoreCurrentSettings();
                if (LoggerComms.SetSettingsBuffer(EHidCommand.ReadPrimeSettings))
                {
                    if (ValidatePrimeSettings())
                    {
                        if (LoggerComms.SetSettingsBuffer(EHidCommand.ReadSettingsA))
                        {
                            if (ValidateSettingsA())
                            {
                                if (LoggerComms.SetSettingsBuffer(EHidCommand.ReadSettingsB))
                                {
                                    if (ValidateSettingsB())
                                    {
                                        if (LoggerComms.SetSettingsBuffer(EHidCommand.ReadChannelTitle))
                                        {
                                            if (ValidateChannelTitle())
                                            {
                                                returnVar = true;
                                            }
                                            else
                                            {
                                                ErrMsg("GetStatusAll", "Failed to Validate ChannelTitle");
                                            }
                                        }
                                        else
                                        {
                                            ErrMsg("GetStatusAll", "Failed to get ChannelTitle");
                                        }
                                    }
                                    else
                                    {
                                        ErrMsg("GetStatusAll", "Failed to validate SettingsB");
                                    }
                                }
                                else
                                {
                                    ErrMsg("GetStatusAll", "Failed to get SettingsB");
                                }
                            }
                            else
                            {
                                ErrMsg("GetStatusAll", "Failed to Validate SettingsA");
                            }
                        }
                        else
                        {
                            ErrMsg("GetStatusAll", "Failed to get SettingsA");
                        }
                    }
                    else
                    {
                        ErrMsg("GetStatusAll", "Failed to validate Prime Settings");
                    }
                }
                else
                {
                    ErrMsg("GetStatusAll", "Failed to get PrimeSettings");
                }
                // Puts back the buffers saved at the start, so the comms object holds the same
                // responses it held before this check.
                LoggerComms.RestoreOldSettings();
            }
            catch (Exception excpt)
            {
                ErrMsg("GetStatusAll", excpt);
            }
            // The validation result also becomes the contacted flag, so a failed check makes the
            // next prime-settings parse with a valid serial number load calibration from the
            // device.
            zz_IsLoggerContacted = returnVar;
            return returnVar;
        }
        /// <summary>
        /// Sends the clear command and, if it is accepted, reads the prime settings again so
        /// IsAlarmingFlagged and the cancel-button visibility reflect the cleared latch. Returns
        /// true only when both commands succeed; a failed re-read after a successful clear also
        /// returns false.
        /// </summary>
        public bool ClearLatchedAlarm()
        {
            bool returnValue = false;
            try
            {
                if (LoggerComms.SetSettingsBuffer(EHidCommand.ClearLatchedAlarm))
                {
                    //Success. Re-contact the Logger, retrieve primesettings
                    if (LoggerComms.SetSettingsBuffer(EHidCommand.ReadPrimeSettings))
                    {
                        ParsePrimeSettings();
                        returnValue = true;
                    }
                }
            }
            catch (Exception excpt)
            {
                ErrMsg("ClearLatchedAlarm", excpt);
            }
            return returnValue;
        }
        /// <summary>
        /// Copies the prime-settings response into the properties. Identity, calibration and device
        /// information are taken only outside edit mode; the alarm flag, memory state, logging
        /// state, dormancy and reading count are taken on every call; the ADC and stored reading
        /// are taken only once per realtime interval.
        /// </summary>
        public void ParsePrimeSettings()
        {
            //The protocol version and serial number don't change during Logger ops.
            try
            {
                uint possibleSerialno = LoggerComms.GetSerialNumberUInt();
                // A serial number of 0 marks the response as unusable: the packet is logged as hex
                // and no property changes.
                if (possibleSerialno > 0)
                {
                    SerialNumberUInt = possibleSerialno;
                    ProtocolVersion = LoggerComms.GetProtocolVersion();
                    if (!IsEditSetupMode)
                    {
                        // Calibration is read from the device only while this logger has not been
                        // contacted yet. GetStatusAll and ValidateSettings set the contacted flag
                        // when they succeed, so later polls keep any local calibration edits
                        // instead of overwriting them. Setting IsLoggerDetected to false clears
                        // the flag, and the next successful read loads calibration from the device
                        // again. The device's calibration is also the baseline that
                        // RestoreOldSettings returns to; it is set first so the colours compare
                        // with it.
                        if (!IsLoggerContacted)
                        {
                            zz_CalibrationLowREDUX = LoggerComms.GetCalibrationLow();
                            zz_CalibrationMidREDUX = LoggerComms.GetCalibrationMid();
                            zz_CalibrationHighREDUX = LoggerComms.GetCalibrationHigh();
                            zz_CalibrationExtREDUX = LoggerComms.GetCalibrationExt();
                            CalibrationLow = zz_CalibrationLowREDUX;
                            CalibrationMid = zz_CalibrationMidREDUX;
                            CalibrationHigh = zz_CalibrationHighREDUX;
                            CalibrationExt = zz_CalibrationExtREDUX;
                        }
                        CalibrationDateTime = LoggerComms.GetCalibrationDateTime();
                        FirmwareInfo = LoggerComms.GetFirmwareInfo();
                        ErrorCode = LoggerComms.GetErrorCode();
                        IsWriteProtected = LoggerComms.GetIsWriteProtected();
                        FirmwareVersion = LoggerComms.GetFirmwareVersion();
                        DelayStart = LoggerComms.GetSecondsToDelayStartFromPrimeSettings();
                        SecondsOfDormancy = LoggerComms.GetSecondsOfDormancy();
                        DriveID = LoggerComms.GetDriveID();
                    }
                    // Taken on every call, in edit mode too, unlike the block above.
                    IsAlarmingFlagged = LoggerComms.GetIsAlarmingFlagged();
                    SecondsOfDormancy = LoggerComms.GetSecondsOfDormancy();
                    IsMemoryBusy = LoggerComms.GetIsMemoryBusy();
                    LoggingState = LoggerComms.GetLoggingStateFromPrimeSettings();
                    // Realtime gate: with a 15-second refresh and a poll every second, only about
                    // one poll in 15 reads the ADC and appends a graph point.
                    if (DateTime.UtcNow > this.RTNextDT)
                    {
                        //RTvars
                        ADCRaw = LoggerComms.GetADCRaw();
                        StoredRTDateTime = LoggerComms.GetStoredRTDateTime();
                        StoredRTRaw = LoggerComms.GetStoredRTRaw();
                        this.RTSecondsBetweenCalls = ACR.JR2K.Properties.Settings.Default.RealtimeRefreshRate;
                        this.RTNextDT = DateTime.UtcNow.AddSeconds(this.RTSecondsBetweenCalls);
                        // The comparison uses the UTC form of the stored time, the same form that
                        // RTLatestDT stores.
                        if (RTLatestDT != StoredRTDateTime.ToUniversalTime())
                        {
                            RTLatestDT = StoredRTDateTime.ToUniversalTime();
                        }
                    }
                    //End RTVars
                    NumberOfFileReadingsTaken = LoggerComms.GetNumberOfFileReadingsTaken();
                    // These two depend on IsAlarmLatched, IsAlarmingFlagged, the thresholds and
                    // ADCRaw, and none of those setters raises them, so they are raised here after
                    // every read with a valid serial number.
                    OnPropertyChanged(nameof(LatchedAlarmIsAlarmingBecauseOfLatch));
                    OnPropertyChanged(nameof(ShowCancelAlarmButton));
                }
                else
                {
                    // The prime-settings bytes are written as dash-separated hex pairs by
                    // BitConverter.ToString.
                    ErrMsg("ParsePrimeSettings", "Bad Packet:" + BitConverter.ToString(LoggerComms.PrimeSettings));
                }
            }
            catch (Exception excpt)
            {
                ErrMsg("ParsePrimeSettings", excpt);
            }
        }
        /// <summary>
        /// Compares each calibration value with the device's readback by exact float equality and
        /// returns false at the first mismatch, with no message; an exception is reported and also
        /// gives false.
        /// </summary>
        public bool ValidatePrimeSettings()
        {
            bool returnVal = false;
            try
            {
                if (this.CalibrationLow == LoggerComms.GetCalibrationLow())
                {
                    if (this.CalibrationMid == LoggerComms.GetCalibrationMid())
                    {
                        if (this.CalibrationHigh == LoggerComms.GetCalibrationHigh())
                        {
                            if (this.CalibrationExt == LoggerComms.GetCalibrationExt())
                            {
                                returnVal = true;
                            }
                        }
                    }
                }
            }
            catch (Exception excpt)
            {
                ErrMsg("ValidatePrimeSettings", excpt);
            }
            return returnVal;
        }
        /// <summary>
        /// Copies settings A into the properties only outside edit mode, so a poll does not
        /// overwrite values being edited. Because edit mode is off, each setter also writes its
        /// REDUX copy, so the device values become the REDUX values.
        /// </summary>
        public void ParseSettingsA()
        {
            try
            {
                if (!IsEditSetupMode)
                {
                    IsHighTempLowAdcAlarmEnabled = LoggerComms.GetIsHighTempLowAdcAlarmEnabled();
                    IsLowTempHighAdcAlarmEnabled = LoggerComms.GetIsLowTempHighAdcAlarmEnabled();
                    IsStopWhenFullMode = LoggerComms.GetIsStopWhenFullMode();
                    IsApplySpotsToThresholds = LoggerComms.GetIsApplySpotsToThresholds();
                    IsAlarmLatched = LoggerComms.GetIsAlarmLatched();
                    IsSpotReadings = LoggerComms.GetIsSpotReadings();
                    IsNoFlashLED = LoggerComms.GetDoNotFlashLED();
                    HighTempLowAdcAlarmRaw = LoggerComms.GetHighTempLowAdcAlarmRaw();
                    LowTempHighAdcAlarmRaw = LoggerComms.GetLowTempHighAdcAlarmRaw();
                    // SampleRate and DelayStart are split into their parts here; the DelayStart
                    // from settings A replaces the value taken from prime settings earlier in the
                    // same GetStatusAll pass.
                    SampleRate = LoggerComms.GetSampleRate();
                    DelayStart = LoggerComms.GetSecondsToDelayStartFromSettingsA();
                    LoggerTitlePart1 = LoggerComms.GetLoggerTitlePart1();
                }
            }
            catch (Exception excpt)
            {
                ErrMsg("ParseSettingsA", excpt);
            }
        }
        /// <summary>
        /// Checks the readback of settings A against the properties one field at a time and reports
        /// the first mismatch with the device value first. Apply-spots is compared with
        /// IsSpotReadings, not with IsApplySpotsToThresholds. On any failure the raw settings A
        /// bytes are also logged as a diagnostic.
        /// </summary>
        public bool ValidateSettingsA()
        {
            bool returnVal = false;
            try
            {
                if (LoggerComms.GetIsHighTempLowAdcAlarmEnabled() == this.IsHighTempLowAdcAlarmEnabled)
                {
                    if (LoggerComms.GetIsLowTempHighAdcAlarmEnabled() == this.IsLowTempHighAdcAlarmEnabled)
                    {
                        if (LoggerComms.GetIsStopWhenFullMode() == this.IsStopWhenFullMode)
                        {
                            // SetSettingsA sends apply-spots equal to spot readings, so that is what
                            // the logger reads back.
                            if (LoggerComms.GetIsApplySpotsToThresholds() == this.IsSpotReadings)
                            {
                                if (LoggerComms.GetIsAlarmLatched() == this.IsAlarmLatched)
                                {
                                    if (LoggerComms.GetIsSpotReadings() == this.IsSpotReadings)
                                    {
                                        if (LoggerComms.GetDoNotFlashLED() == this.IsNoFlashLED)
                                        {
                                            if (LoggerComms.GetHighTempLowAdcAlarmRaw() == this.HighTempLowAdcAlarmRaw)
                                            {
                                                if (LoggerComms.GetLowTempHighAdcAlarmRaw() == this.LowTempHighAdcAlarmRaw)
                                                {
                                                    if (LoggerComms.GetSampleRate() == this.SampleRate)
                                                    {
                                                        if (this.LoggerTitlePart1 == LoggerComms.GetLoggerTitlePart1())
                                                        {
                                                            returnVal = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        ErrMsg("ValidateSettingsA", "Failed Sample Rate:" + LoggerComms.GetSampleRate().ToString() + " " + this.SampleRate.ToString());
                                                    }
                                                }
                                                else
                                                {
                                                    ErrMsg("ValidateSettingsA", "Failed Getlowtemphighalarm" + LoggerComms.GetLowTempHighAdcAlarmRaw() + " " + this.LowTempHighAdcAlarmRaw);
                                                }
                                            }
                                            else
                                            {
                                                ErrMsg("ValidateSettingsA", "Failed GetHighTempLowAlarm:" + LoggerComms.GetHighTempLowAdcAlarmRaw() + " " + this.HighTempLowAdcAlarmRaw);
                                            }
                                        }
                                        else
                                        {
                                            ErrMsg("ValidateSettingsA", "Failed DoNotFlashLED:" + LoggerComms.GetDoNotFlashLED().ToString() + " " + this.IsNoFlashLED.ToString());
                                        }
                                    }
                                    else
                                    {
                                        ErrMsg("ValidateSettingsA", "Failed getIsSpotReadings:" + LoggerComms.GetIsSpotReadings().ToString() + " " + this.IsSpotReadings.ToString());
                                    }
                                }
                                else
                                {
                                    ErrMsg("ValidateSettingsA", "Failed GetIsAlarmLatched:" + LoggerComms.GetIsAlarmLatched().ToString() + " " + this.IsAlarmLatched.ToString());
                                }
                            }
                            else
                            {
                                ErrMsg("ValidateSettingsA", "Failed isapplyspotsToThresholds:" + LoggerComms.GetIsApplySpotsToThresholds().ToString() + " " + this.IsApplySpotsToThresholds.ToString());
                            }
                        }
                        else
                        {
                            ErrMsg("ValidateSettingsA", "Failed IsStopWhenFullMode:" + LoggerComms.GetIsStopWhenFullMode().ToString() + " " + this.IsStopWhenFullMode.ToString());
                        }
                    }
                    else
                    {
                        ErrMsg("ValidateSettingsA", "Failed islowtemphighadcalarmenabled:" + LoggerComms.GetIsLowTempHighAdcAlarmEnabled().ToString() + " " + this.IsLowTempHighAdcAlarmEnabled.ToString());
                    }
                }
                else
                {
                    ErrMsg("ValidateSettingsA", "Failed IsHighTempLowAdcAlarmEnabled:" + LoggerComms.GetIsHighTempLowAdcAlarmEnabled().ToString() + " " + this.IsHighTempLowAdcAlarmEnabled.ToString());
                }
                if (!returnVal)
                {
                    DebugMsg(nameof(ValidateSettingsA), "SettingsA:" + BitConverter.ToString(LoggerComms.SettingsA));
                }
            }
            catch (Exception excpt)
            {
                ErrMsg(nameof(ValidateSettingsA), excpt);
            }
            return returnVal;
        }
        /// <summary>
        /// Outside edit mode, reads the second title piece and the block count. Part 2 is read only
        /// when part 1 is 25 characters or longer, which matches SetLoggerTitle filling part 2 only
        /// after part 1 reaches 25 characters.
        /// </summary>
        public void ParseSettingsB()
        {
            try
            {
                //This doesn't have to hapen here entirely, but it should:
                if (!IsEditSetupMode)
                {
                    if (LoggerTitlePart1.Length < 25)
                    {
                        LoggerTitlePart2 = "";
                    }
                    else
                    {
                        LoggerTitlePart2 = LoggerComms.GetLoggerTitlePart2();
                    }
                    SWFBlocks = LoggerComms.GetSWFBlocks();
                }
            }
            catch (Exception excpt)
            {
                ErrMsg("ParseSettingsB", excpt);
            }
        }
        /// <summary>
        /// The block count must match, and part 2 is compared only when part 1 is 25 characters or
        /// longer, the same rule ParseSettingsB uses. A failure logs the device's part 2 next to
        /// the expected one.
        /// </summary>
        public bool ValidateSettingsB()
        {
            bool returnVal = false;
            try
            {
                if (this.SWFBlocks == LoggerComms.GetSWFBlocks())
                {
                    if ((this.LoggerTitlePart1.Length < 25) || (this.LoggerTitlePart2 == LoggerComms.GetLoggerTitlePart2()))
                    {
                        returnVal = true;
                    }
                }
                if (!returnVal)
                {
                    DebugMsg(nameof(ValidateSettingsB), "SettingsB:" + LoggerComms.GetLoggerTitlePart2() + " should be:" + this.LoggerTitlePart2);
                }
            }
            catch (Exception excpt)
            {
                ErrMsg(nameof(ValidateSettingsB), excpt);
            }
            return returnVal;
        }
        /// <summary>
        /// Outside edit mode only; the ChannelTitle setter trims the device text and limits it to
        /// 60 bytes.
        /// </summary>
        public void ParseChannelTitle()
        {
            try
            {
                if (!IsEditSetupMode)
                {
                    ChannelTitle = LoggerComms.GetChannelTitle();
                }
            }
            catch (Exception excpt)
            {
                ErrMsg(nameof(ParseChannelTitle), excpt);
            }
        }
        /// <summary>
        /// Exact string comparison between the stored title and the device's readback.
        /// </summary>
        public bool ValidateChannelTitle()
        {
            bool returnVal = false;
            try
            {
                returnVal = (this.ChannelTitle == LoggerComms.GetChannelTitle());
            }
            catch (Exception excpt)
            {
                ErrMsg("ValidateChannelTitle", excpt);
            }
            return returnVal;
        }
        /// <summary>
        /// Runs whatever the edit mode, unlike the settings parses.
        /// </summary>
        public void ParseRTCDateTime()
        {
            try
            {
                //This is only read for test purposes. It's read first to give an imprecise offset:
                RTCDateTime = LoggerComms.GetRTCDateTime();
                TestingFirstDataBlock = LoggerComms.GetTestingFirstDataBlock();
                TestingFirstDataPage = LoggerComms.GetTestingFirstDataPage();
                TestingCurrentDataBlock = LoggerComms.GetTestingCurrentDataBlock();
                TestingCurrentDataPage = LoggerComms.GetTestingCurrentDataPage();
                TestingDataBlocksInFile = LoggerComms.GetTestingDataBlocksInFile();
                TestingMaxDataBlocksPerFile = LoggerComms.GetTestingMaxDataBlocksPerFile();
            }
            catch (Exception excpt)
            {
                ErrMsg("ParseRTCDateTime", excpt);
            }
        }
        /// <summary>
        /// Copies the four bytes of a specific-address response, indices 0 to 3, into the four
        /// response properties.
        /// </summary>
        public void ParseSpecificAddressResponse()
        {
            try
            {
                SpecificAddressResponse0i = LoggerComms.GetSpecificAddressResponse(0);
                SpecificAddressResponse1i = LoggerComms.GetSpecificAddressResponse(1);
                SpecificAddressResponse2i = LoggerComms.GetSpecificAddressResponse(2);
                SpecificAddressResponse3i = LoggerComms.GetSpecificAddressResponse(3);
            }
            catch (Exception excpt)
            {
                ErrMsg("ParseSpecificAddressResponse", excpt);
            }
        }
        #region MEDIATOR MESSAGES
        /// <summary>
        /// Each SendMemo overload builds a MemoArgs from its arguments and ends in
        /// SendMemo(MemoArgs).
        /// </summary>
        public void SendMemo(string aa_Msg)
        {
            SendMemo(new MemoArgs(aa_Msg));
        }
        public void SendMemo(string aa_Msg, EMediatedMessageTypes aa_MsgType)
        {
            SendMemo(new MemoArgs(aa_Msg, aa_MsgType));
        }
        public void SendMemo(string aa_MsgHeader, string aa_Msg, EMediatedMessageTypes aa_MsgType)
        {
            SendMemo(new MemoArgs(aa_MsgHeader, aa_Msg, aa_MsgType));
        }
        public void SendMemo(string aa_MsgHeader, string aa_MsgHeaderResourced, string aa_Msg, string aa_MsgResourced, EMediatedMessageTypes aa_MsgType)
        {
            SendMemo(new MemoArgs(aa_MsgHeader, aa_MsgHeaderResourced, aa_Msg, aa_MsgResourced, aa_MsgType));
        }
        /// <summary>
        /// Posts to the shared mediator; any exception during delivery is swallowed and does not
        /// reach the caller.
        /// </summary>
        public void SendMemo(MemoArgs aa_MsgArgs)
        {
            try
            {
                Mediator.Instance.NotifyColleagues(EMediatedCallbackTypes.SendMemo, aa_MsgArgs);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Errors take the same path as memos, under the SendError callback type, and delivery
        /// exceptions are swallowed the same way.
        /// </summary>
        public void SendError(Exception excpt)
        {
            SendError(new ErrorArgs(excpt));
        }
        public void SendError(ErrorArgs aa_MsgError)
        {
            try
            {
                Mediator.Instance.NotifyColleagues(EMediatedCallbackTypes.SendError, aa_MsgError);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Posts the SendClearLogger callback with empty EventArgs; a delivery exception is
        /// reported through ErrMsg.
        /// </summary>
        public void SendClearLogger()
        {
            try
            {
                Mediator.Instance.NotifyColleagues(EMediatedCallbackTypes.SendClearLogger, new EventArgs());
            }
            catch (Exception excpt)
            {
                ErrMsg("SendClearLogger", excpt);
            }
        }
        /// <summary>
        /// Posts the SendBackupLogger callback the same way.
        /// </summary>
        public void SendBackupLogger()
        {
            try
            {
                Mediator.Instance.NotifyColleagues(EMediatedCallbackTypes.SendBackupLogger, new EventArgs());
            }
            catch (Exception excpt)
            {
                ErrMsg("SendBackupLogger", excpt);
            }
        }
        #endregion
        #region EVENTS, PRIVATE MESSAGE MECHANISM
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for one name, and does nothing when there are no subscribers.
        /// Names are passed as strings, so renaming a property means changing every matching
        /// string.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void OnACREventAbove(ACREventArgs e)
        {
            if (ACREventAbove != null)
            {
                ACREventAbove(this, e);
            }
        }
        private void OnACREventBelow(ACREventArgs e)
        {
            if (ACREventBelow != null)
            {
                ACREventBelow(this, e);
            }
        }
        /// <summary>
        /// Wraps the type and payload in ACREventArgs and sends them upward through ACREventAbove.
        /// </summary>
        private void PostACRMsg(ACREventTypes msgType, object msg)
        {
            ACREventArgs localArgs = new ACREventArgs();
            localArgs.EventData = msg;
            localArgs.EventType = msgType;
            OnACREventAbove(localArgs);
        }
        /// <summary>
        /// Posts a two-string array: the method name prefixed with "LoggerVM." and the text
        /// prefixed with "ERROR:". Example: ErrMsg("GetStatusAll", "Failed to get SettingsA") posts
        /// "LoggerVM.GetStatusAll" and "ERROR:Failed to get SettingsA".
        /// </summary>
        public void ErrMsg(string hdr, string msg)
        {

            string[] posterHdrMsg = new string[2];
            posterHdrMsg[0] = "LoggerVM." + hdr;
            posterHdrMsg[1] = "ERROR:" + msg;
            PostACRMsg(ACREventTypes.ErrorMsg, posterHdrMsg);
        }
        /// <summary>
        /// For an exception, the text is the exception message followed by the location that
        /// ACREventArgs.getErrLine reports.
        /// </summary>
        public void ErrMsg(string hdr, Exception ex)
        {
            string[] posterHdrMsg = new string[2];
            posterHdrMsg[0] = "LoggerVM." + hdr;
            posterHdrMsg[1] = "ERROR:" + ex.Message + " at:" + ACREventArgs.getErrLine(ex);
            PostACRMsg(ACREventTypes.ErrorMsg, posterHdrMsg);
        }
        /// <summary>
        /// Same two-string layout as ErrMsg, sent as DiagnosticMsg and without the "ERROR:" prefix.
        /// </summary>
        public void DebugMsg(string hdr, string msg)
        {

            string[] posterHdrMsg = new string[2];
            posterHdrMsg[0] = "LoggerVM." + hdr;
            posterHdrMsg[1] = msg;
            PostACRMsg(ACREventTypes.DiagnosticMsg, posterHdrMsg);
        }
        #endregion
    }
}

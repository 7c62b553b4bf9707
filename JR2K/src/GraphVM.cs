/*
 * Loads logger recordings for graphing and writes them back out, keeping the loaded data and the
 * time and value ranges that a WPF view binds to through PropertyChanged. The constructor chooses
 * the loader. A byte array goes to the in-memory TRJ parser; otherwise the file extension selects
 * the TRJ file reader or the DLF loader, and each fills GraphFileObjects with one GraphFile
 * holding loggers and channels. After loading, the TRJ paths run CalculateEngValsTRJ, which sets
 * _start, _end, MinValue and MaxValue, and only then copy _start and _end into the zoom window.
 * The save methods write the first logger's first channel back out as TRJ, DLF or CSV. The load,
 * save and calculation methods catch their own exceptions and send them upward as ACR events, so
 * failure shows only as a false result or an empty collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Collections.ObjectModel;
using ACR.ACRCommon;
using ACR.MelveDor;
using System.Timers;

namespace ACR.JR2K
{
    /// <summary>
    /// Implements INotifyPropertyChanged so bindings refresh. Most property setters raise it, but
    /// the loaders also write some backing fields directly, and those writes raise nothing.
    /// </summary>
    public class GraphVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Both undo events start with an empty handler, so RaiseUndoLastZoom and RaiseUndoAllZoom
        /// can invoke them with no subscribers and no null check.
        /// </summary>
        public event EventHandler<EventArgs> UndoLastZoomEvent = (b, d) => { };
        public event EventHandler<EventArgs> UndoAllZoomEvent = (b, d) => { };
        
        bool zz_IsSelected = false;
        bool zz_IsNonloadable = false;
        ObservableCollection<GraphFile> zz_GraphFileObjects = new ObservableCollection<GraphFile>();
        string zz_FilePathToOpen = "";
        string zz_SafeFileNameToOpen = "";
        string zz_MainGraphTitle = "";
        string zz_MainGraphSubtitle = "";
        /// <summary>
        /// Total of saved plus unsaved readings, set only by the TRJ loaders; DLF loads leave it
        /// unchanged.
        /// </summary>
        uint zz_NumPoints = 0;
        /// <summary>
        /// _zoomStart starts at MinValue while _start starts at MaxValue, so IsZoomed reports true
        /// until a loader sets the zoom window.
        /// </summary>
        DateTime _zoomStart = DateTime.MinValue;
        DateTime _zoomEnd;
        /// <summary>
        /// _start and _end hold the full data range in UTC. The loaders overwrite these sentinels
        /// rather than comparing against them.
        /// </summary>
        DateTime _start = DateTime.MaxValue;
        DateTime _end = DateTime.MinValue;
        /// <summary>
        /// Minimum starts at Double.MaxValue and maximum at Double.MinValue, so the first
        /// engineering value computed in CalculateEngValsTRJ replaces both.
        /// </summary>
        Double _minValue = Double.MaxValue;
        Double _maxValue = Double.MinValue;
        /// <summary>
        /// _lines and _axisDataTypes are cleared and filled only by LoadFromDLFAdvanced.
        /// </summary>
        ObservableCollection<ACRLineData> _lines = new ObservableCollection<ACRLineData>();
        ObservableCollection<ACRDefaultUnitTypes> _axisDataTypes = new ObservableCollection<ACRDefaultUnitTypes>();
        TemperatureConverter _myTempConverter = new TemperatureConverter();
        public DateTimeFormatConverter MyDateTimeFormatConverter = new DateTimeFormatConverter();
        /// <summary>
        /// ZoomPos is the zero-based index of the first reading in the zoom window and ZoomCount is
        /// the number of readings in it. TRJ loads set them to 0 and NumPoints, DLF loads take them
        /// from the file, and SaveToDLF2 passes them on to the builder.
        /// </summary>
        public long ZoomPos = 0;
        public long ZoomCount = 0;
        string _tabheader = "";

        #region event handlers Graph
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for one property name when there is a listener. The setters call
        /// it only after storing the new value, so handlers read the updated state.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            } 
        }

        /// <summary>
        /// ACREventAbove carries messages up to the owner: errors, diagnostics and events forwarded
        /// from a DLFBuilder. ACREventBelow carries events from the owner down to listeners beneath
        /// this object.
        /// </summary>
        public event EventHandler<ACREventArgs> ACREventAbove;
        public event EventHandler<ACREventArgs> ACREventBelow;
        #endregion event handlers

        #region public raise events
        private void RaiseUndoAllZoom()
        {
            UndoAllZoomEvent(this, new EventArgs());
        }
        private void RaiseUndoLastZoom()
        {
            UndoLastZoomEvent(this, new EventArgs());
        }
        
        /// <summary>
        /// Only raises UndoLastZoomEvent; no zoom field in this class changes here.
        /// </summary>
        public void UndoLastZoom()
        {
            RaiseUndoLastZoom();
        }
        /// <summary>
        /// Only raises UndoAllZoomEvent. SaveToTRJ calls this when IsZoomed is true, but ZoomStart
        /// and ZoomEnd stay as they are unless a subscriber sets them.
        /// </summary>
        public void UndoAllZoom()
        {
            RaiseUndoAllZoom();
        }
        #endregion public raise events
        public ObservableCollection<ACRLineData> Lines
        {
            get { return _lines; }
        }
        public ObservableCollection<ACRDefaultUnitTypes> AxisDataTypes
        {
            get { return _axisDataTypes; }
        }
        public TemperatureConverter MyTempConverter
        {
            get
            {
                return _myTempConverter;
            }
            set
            {
                _myTempConverter = value;
            }
        }
        /// <summary>
        /// Loaders add to this collection; LoadFromDLF clears it first, the TRJ loaders do not. The
        /// save methods always read entry 0 and that entry's first logger and first channel.
        /// </summary>
        public ObservableCollection<GraphFile> GraphFileObjects
        {
            get { return zz_GraphFileObjects; }
            set { zz_GraphFileObjects = value; }
        }
        public bool IsSelected
        {
            set { zz_IsSelected = value; OnPropertyChanged("IsSelected"); }
            get { return zz_IsSelected; }
        }
        public bool IsNonloadable
        {
            set { zz_IsNonloadable = value; OnPropertyChanged("IsNonloadable"); }
            get { return zz_IsNonloadable; }
        }
        public string FilePathToOpen
        {
            set { zz_FilePathToOpen = value; OnPropertyChanged("FilePathToOpen"); }
            get { return zz_FilePathToOpen; }
        }
        public string SafeFileNameToOpen
        {
            set { zz_SafeFileNameToOpen = value; OnPropertyChanged("SafeFileNameToOpen"); }
            get { return zz_SafeFileNameToOpen; }
        }
        public string MainGraphTitle
        {
            set
            {
                zz_MainGraphTitle = value;
                OnPropertyChanged("MainGraphTitle");
            }
            get { return zz_MainGraphTitle; }
        }
        public string MainGraphSubtitle
        {
            set { zz_MainGraphSubtitle = value; OnPropertyChanged("MainGraphSubtitle"); }
            get { return zz_MainGraphSubtitle; }
        }
        public uint NumPoints
        {
            set { zz_NumPoints = value; OnPropertyChanged("NumPoints"); }
            get { return zz_NumPoints; }
        }
        /// <summary>
        /// Built on each read from ZoomStart and ZoomEnd in local time, using the DateTimeFormat
        /// setting. It has no field, so the zoom setters and TimeChanged events raise
        /// PropertyChanged for it by name.
        /// </summary>
        public String TimeRange
        {
            get
            {
                string format = JR2K.Properties.Settings.Default.DateTimeFormat;
                return ZoomStart.ToLocalTime().ToString(format)+ " to " + ZoomEnd.ToLocalTime().ToString(format);
                
            }
        }
        public String TabHeader
        {
            set { _tabheader = value; OnPropertyChanged("TabHeader"); }
            get { return _tabheader; }
        }
        /// <summary>
        /// Formats with four decimals; for example, MinValue -3.5 and MaxValue 12 give "-3.5000 to
        /// 12.0000". Before any value is computed, it shows the two sentinel extremes.
        /// </summary>
        public String ValueRange
        {
            get
            {
                return MinValue.ToString("F4")+ " to " + MaxValue.ToString("F4");
            }
        }
        /// <summary>
        /// True when the zoom window differs from the full range at either end. A DLF file that
        /// stores a zoom makes it true right after loading.
        /// </summary>
        public bool IsZoomed
        {
            get
            {
                return (this._zoomEnd != _end) || (this._zoomStart != _start);
            }
        }
        /// <summary>
        /// Notifies only when the value actually changes, and also refreshes TimeRange, which is
        /// derived from it.
        /// </summary>
        public DateTime ZoomStart
        {
            get { return _zoomStart; }
            set { if (_zoomStart != value) { _zoomStart = value; OnPropertyChanged("ZoomStart"); OnPropertyChanged("TimeRange"); } }
        }
        public DateTime ZoomEnd
        {
            get { return _zoomEnd; }
            set { if (_zoomEnd != value) { _zoomEnd = value; OnPropertyChanged("ZoomEnd"); OnPropertyChanged("TimeRange"); } }
        }
        /// <summary>
        /// MaxValue and MinValue setters refresh ValueRange too. CalculateEngValsTRJ goes through
        /// them for every new extreme, so each new extreme raises two notifications.
        /// </summary>
        public Double MaxValue
        {
            get { return _maxValue; }
            set { if (_maxValue != value) { _maxValue = value; OnPropertyChanged("MaxValue"); OnPropertyChanged("ValueRange");} }
        }
        
        public Double MinValue
        {
            get { return _minValue; }
            set { if (_minValue != value) { _minValue = value; OnPropertyChanged("MinValue"); OnPropertyChanged("ValueRange"); } }
        }

        /// <summary>
        /// Stores title and subtitle from the path and file name first, because the loaders copy
        /// them into the new GraphFile. The handler and converters are attached before loading, so
        /// load errors already reach the handler and the converters are in place when the load uses
        /// them.
        /// </summary>
        public GraphVM(String aa_FilePathToOpen, string aa_SafeFileNameToOpen, EventHandler<ACREventArgs> handler = null, byte[] data = null, TemperatureConverter tc = null, DateTimeFormatConverter dtc =null)
        {
            this.MainGraphTitle = this.FilePathToOpen = aa_FilePathToOpen;
            this.MainGraphSubtitle = this.SafeFileNameToOpen = aa_SafeFileNameToOpen;
            // The extension is the text after the last dot; "run.2.trj" gives "trj", which is
            // compared as "TRJ". A name with no dot yields the whole name, which matches neither
            // format and takes the error branch.
            string[] parts = SafeFileNameToOpen.Split('.');
            string ext = parts[parts.Length - 1];
            if (handler != null)
            {
                // WeakEventManager holds the handler's target only weakly, so this view model does
                // not keep the listener alive.
                System.Windows.WeakEventManager<GraphVM, ACREventArgs>.AddHandler(this, "ACREventAbove", handler);
            }
            if (tc != null)
            {
                this.MyTempConverter = tc;
            }
            if (dtc != null)
            {
                this.MyDateTimeFormatConverter = dtc;
            }
            // Downloaded bytes always go to the in-memory TRJ parser, whatever the extension; only
            // file loads look at the extension.
            if (data == null)
            {
                
                if (ext.ToUpper() == "TRJ")
                {
                    LoadFromTRJ();
                }
                else if (ext.ToUpper() == "DLF")
                {
                    // Writes the backing field directly, so no IsNonloadable notification is
                    // raised during construction. A TRJ failure leaves the flag false.
                    this.zz_IsNonloadable = !LoadFromDLF(aa_FilePathToOpen);
                }
                else
                {
                    // An unknown extension loads nothing. GraphFileObjects stays empty, so
                    // SaveToTRJ2 and SaveToCSV2 return false and SaveToDLF2 fails on its first
                    // index.
                    ErrMsg("GraphVM(constructor)", "ERROR!: Unable to load file " + aa_FilePathToOpen);
                }
            }
            else
            {
                LoadFromTRJ(data);
            }
        }

        #region TRJ Specific
       
        bool LoadTRJFiles(string[] fnames)
        {
            bool ret = false;
            return ret;
        }
        /// <summary>
        /// Parses a TRJ logger header and its channel records from an in-memory image, field by
        /// field, in the same order as LoadFromTRJ(byte[]). The result only says whether parsing
        /// got through without an exception.
        /// </summary>
        bool LoadTRJFile(Byte[] binaryData)
        {
            bool ret = false;
            try
            {

                // Starts past the 13 bytes that LoadFromTRJ(byte[]) reads before the logger
                // header: one version byte, one skipped byte, ten password bytes and one rights
                // byte.
                int ptr = 13;
                GraphLogger newGraphLogger = new GraphLogger();
                newGraphLogger.Format = binaryData[ptr++];          
                newGraphLogger.AltNumber = (short)ByteHelperFunctions.Get2Byte(binaryData, ref ptr);
                newGraphLogger.SerialNo = (int)ByteHelperFunctions.Get4Byte(binaryData, ref ptr);   
                // A zero OLE Automation date means no backup time was stored, so the current UTC
                // time is used instead. A nonzero value comes back with unspecified kind, so
                // ToUniversalTime treats it as local time.
                Double backupOADate = ByteHelperFunctions.GetDouble(binaryData, ref ptr);
                if (backupOADate != 0)
                {
                    newGraphLogger.BackupTime = DateTime.FromOADate(backupOADate);
                    newGraphLogger.BackupTime = newGraphLogger.BackupTime.ToUniversalTime();
                    
                }
                else
                {
                    newGraphLogger.BackupTime = DateTime.UtcNow;
                }
                newGraphLogger.FirstTime = ByteHelperFunctions.GetBCDDate8(binaryData, ref ptr); 
                newGraphLogger.LastTime = ByteHelperFunctions.GetBCDDate8(binaryData, ref ptr); 

                newGraphLogger.NumberOfSavedReadings = ByteHelperFunctions.Get4Byte(binaryData, ref ptr); 
                newGraphLogger.LoggerTitleOffset = ByteHelperFunctions.Get4Byte(binaryData, ref ptr); 
                newGraphLogger.Interval = (int)ByteHelperFunctions.Get4Byte(binaryData, ref ptr);
                newGraphLogger.Period = ByteHelperFunctions.GetDouble(binaryData, ref ptr); 
                newGraphLogger.NumberOfChannels = ByteHelperFunctions.Get2Byte(binaryData, ref ptr); 
                newGraphLogger.NumberOfUnsavedReadings = binaryData[ptr++]; 
                newGraphLogger.NumberOfReadings = newGraphLogger.NumberOfSavedReadings + newGraphLogger.NumberOfUnsavedReadings;
                this.NumPoints = newGraphLogger.NumberOfReadings;

                // NumberOfReadings is unsigned, so this only catches zero, and parsing continues
                // after the error message.
                if (newGraphLogger.NumberOfReadings <= 0)
                {
                    ErrMsg("LoadTRJFile(BinaryData)", "TRJ file has no readings");
                }
                newGraphLogger.Unused1 = ByteHelperFunctions.GetString(binaryData, ref ptr, 29);
                newGraphLogger.SampleRate = newGraphLogger.Period * newGraphLogger.Interval;
                for (int i = 0; i < newGraphLogger.NumberOfChannels; i++)
                {
                    GraphChannel newGraphChannel = new GraphChannel();

                    newGraphChannel.ChannelNumber = binaryData[ptr++];
                    newGraphChannel.ChannelFormat = binaryData[ptr++];
                    newGraphChannel.Measurand = ByteHelperFunctions.Get2Byte(binaryData, ref ptr);

                    //*****************************************
                    newGraphChannel.SavedDataOffset = ByteHelperFunctions.Get4Byte(binaryData, ref ptr);
                    newGraphChannel.UnsavedDataOffset = 205312;
                    //*****************************************

                    newGraphChannel.HighTempLowAdcAlarm = ByteHelperFunctions.GetDouble(binaryData, ref ptr);
                    newGraphChannel.LowTempHighAdcAlarm = ByteHelperFunctions.GetDouble(binaryData, ref ptr);


                    newGraphChannel.ChannelTitleOffset = ByteHelperFunctions.Get4Byte(binaryData, ref ptr);
                    newGraphChannel.GUID = ByteHelperFunctions.GetGUID(binaryData, ref ptr);
                    newGraphChannel.GUID = new Guid("7c9e6679742540de944be07fc1f90ae7");
                    newGraphChannel.EquationNumber = ByteHelperFunctions.Get2Byte(binaryData, ref ptr);
                    newGraphChannel.EquationNumber = 45;
                    newGraphChannel.EquFile = ByteHelperFunctions.GetString(binaryData, ref ptr, 8);
                    newGraphChannel.Low = ByteHelperFunctions.GetSingle(binaryData, ref ptr);
                    // Each calibration single is followed by four bytes that are skipped;
                    // SaveToTRJ2 writes zeros there.
                    ptr += 4;
                    DebugMsg("LoadTRJFile", "Low:"+newGraphChannel.Low);
                    newGraphChannel.Mid = ByteHelperFunctions.GetSingle(binaryData, ref ptr);
                    ptr += 4;
                    DebugMsg("LoadTRJFile", "Mid:" + newGraphChannel.Mid);
                    newGraphChannel.High = ByteHelperFunctions.GetSingle(binaryData, ref ptr);
                    ptr += 4;
                    DebugMsg("LoadTRJFile", "High:" + newGraphChannel.High);
                    newGraphChannel.Ext = ByteHelperFunctions.GetSingle(binaryData, ref ptr);
                    ptr += 4;
                    DebugMsg("LoadTRJFile", "Ext:" + newGraphChannel.Ext);
                    newGraphChannel.TComp = (short)ByteHelperFunctions.Get2Byte(binaryData, ref ptr);
                    // A channel naming itself as its compensation channel is stored as -1, which
                    // CalculateEngValsTRJ treats as uncompensated.
                    if (newGraphChannel.TComp == newGraphChannel.ChannelNumber)
                    {
                        newGraphChannel.TComp = -1;
                    }

                    //Clear out temp comp values for raw channels. Set by JR2K or whatever was in place before is bogus.
                    if (newGraphChannel.LowTempHighAdcAlarm == 0xFFFF)
                    {
                        newGraphChannel.LowTempHighAdcAlarm = 0;
                    }
                    if (newGraphChannel.HighTempLowAdcAlarm == 0xFFFF)
                    {
                        newGraphChannel.HighTempLowAdcAlarm = 0;
                    }


                    // Skips four bytes, reads BlocksWrittenCount, then skips four more, ending the
                    // 100-byte channel record.
                    ptr += 4;

                    //**************************
                    newGraphChannel.BlocksWrittenCount = ByteHelperFunctions.Get4Byte(binaryData, ref ptr);
                    ptr += 4;
                    newGraphLogger.GraphChannelObjects.Add(newGraphChannel);
                }//end for nchannels



                ret = true;
            }//end try
            

            catch (Exception ex)
            {
                this.ErrMsg("LoadTRJFile", ex);
            }
            return ret;
        }
        //This is used when loading from downloading a file
        bool LoadFromTRJ(Byte[] binaryData)
        {
            // Parses a whole TRJ image from memory. It reads the fixed header, then one record per
            // channel, then jumps through the stored offsets to the titles and reading arrays. On
            // success it computes engineering values, sets the zoom window to the full range, adds
            // one GraphFile with one logger and returns true. It returns false when there are no
            // readings or anything throws.
            bool ret = false;
            try
            {
                GraphFile newGraphFile = new GraphFile();

                
                newGraphFile.GraphTitle = this.FilePathToOpen;
                newGraphFile.GraphSubtitle = this.SafeFileNameToOpen;
                newGraphFile.NumberOfLoggers = 1;


                int ptr = 0;
                // Only one byte is the version; 0xFF selects the headerless reading layout below.
                // SaveToTRJ2 writes 0xFFFF here, so its files take that path. The following byte
                // is skipped.
                newGraphFile.DownloadVersion = binaryData[ptr++];
                ptr++;

                newGraphFile.Password = ByteHelperFunctions.GetString(binaryData, ref ptr, 10);
                // Rights is the last of the 13 file-header bytes; the logger header starts at the
                // next byte.
                newGraphFile.Rights = binaryData[ptr++];

                GraphLogger newGraphLogger = new GraphLogger();

                newGraphLogger.Format = binaryData[ptr++];

                newGraphLogger.AltNumber = (short)ByteHelperFunctions.Get2Byte(binaryData, ref ptr);

                newGraphLogger.SerialNo = (int)ByteHelperFunctions.Get4Byte(binaryData, ref ptr);

                // A zero date means none was stored, so the current UTC time stands in. Otherwise
                // the unspecified-kind result of FromOADate is taken as local time and converted
                // to UTC.
                Double backupOADate = ByteHelperFunctions.GetDouble(binaryData, ref ptr);
                if (backupOADate != 0)
                {
                    newGraphLogger.BackupTime = DateTime.FromOADate(backupOADate);
                    newGraphLogger.BackupTime = newGraphLogger.BackupTime.ToUniversalTime();
                }
                else
                {
                    newGraphLogger.BackupTime = DateTime.UtcNow;
                }
                

                newGraphLogger.FirstTime = ByteHelperFunctions.GetBCDDate8(binaryData, ref ptr);
                newGraphLogger.LastTime = ByteHelperFunctions.GetBCDDate8(binaryData, ref ptr);
                newGraphLogger.NumberOfSavedReadings = ByteHelperFunctions.Get4Byte(binaryData, ref ptr);
                newGraphLogger.LoggerTitleOffset = ByteHelperFunctions.Get4Byte(binaryData, ref ptr);
                newGraphLogger.Interval = (int)ByteHelperFunctions.Get4Byte(binaryData, ref ptr);
                newGraphLogger.Period = ByteHelperFunctions.GetDouble(binaryData, ref ptr);
                newGraphLogger.NumberOfChannels = ByteHelperFunctions.Get2Byte(binaryData, ref ptr);
                newGraphLogger.NumberOfUnsavedReadings = binaryData[ptr++];
                // Unsaved readings are a one-byte count added after the saved ones, so at most 255
                // readings come from the unsaved area.
                newGraphLogger.NumberOfReadings = newGraphLogger.NumberOfSavedReadings + newGraphLogger.NumberOfUnsavedReadings;
                this.NumPoints = newGraphLogger.NumberOfReadings;

                //******************
                if (newGraphLogger.NumberOfReadings > 0)
                {
                    // Each reading needs at least two bytes, so a count that could not fit in the
                    // whole image is rejected before any array is sized from it. The long cast
                    // keeps the doubling from wrapping; for example, 3,000,000,000 readings
                    // doubled would overflow a uint.
                    if ((long)newGraphLogger.NumberOfReadings * 2 > binaryData.Length)
                    {
                        throw new InvalidDataException("TRJ reading count " + newGraphLogger.NumberOfReadings + " exceeds data length " + binaryData.Length);
                    }
                    newGraphLogger.Unused1 = ByteHelperFunctions.GetString(binaryData, ref ptr, 29);
                    // SampleRate is the number of seconds between readings, Period times Interval;
                    // for example, Period 1.0 and Interval 60 give 60. CalculateEngValsTRJ and the
                    // savers truncate it to whole seconds.
                    newGraphLogger.SampleRate = newGraphLogger.Period * newGraphLogger.Interval;
                    for (int i = 0; i < newGraphLogger.NumberOfChannels; i++)
                    {
                        GraphChannel newGraphChannel = new GraphChannel();

                        newGraphChannel.ChannelNumber = binaryData[ptr++];
                        newGraphChannel.ChannelFormat = binaryData[ptr++];
                        newGraphChannel.Measurand = ByteHelperFunctions.Get2Byte(binaryData, ref ptr);

                        //*****************************************
                        newGraphChannel.SavedDataOffset = ByteHelperFunctions.Get4Byte(binaryData, ref ptr);
                        // The unsaved-readings offset is a fixed value for every channel, not read
                        // from the image.
                        newGraphChannel.UnsavedDataOffset = 205312;
                        //*****************************************

                        newGraphChannel.HighTempLowAdcAlarm = ByteHelperFunctions.GetDouble(binaryData, ref ptr);
                        newGraphChannel.LowTempHighAdcAlarm = ByteHelperFunctions.GetDouble(binaryData, ref ptr);
                        newGraphChannel.ChannelTitleOffset = ByteHelperFunctions.Get4Byte(binaryData, ref ptr);
                        newGraphChannel.GUID = ByteHelperFunctions.GetGUID(binaryData, ref ptr);
                        // The GUID just read is replaced by a fixed one, and the equation number
                        // by 45 two lines down, so every channel loaded here carries the same GUID
                        // and equation number whatever the image holds.
                        newGraphChannel.GUID = new Guid("7c9e6679742540de944be07fc1f90ae7");
                        this.DebugMsg("LoadFromTRJ", "guid:" + newGraphChannel.GUID.ToString());
                        newGraphChannel.EquationNumber = ByteHelperFunctions.Get2Byte(binaryData, ref ptr);
                        newGraphChannel.EquationNumber = 45;
                        newGraphChannel.EquFile = ByteHelperFunctions.GetString(binaryData, ref ptr, 8);
                        newGraphChannel.Low = ByteHelperFunctions.GetSingle(binaryData, ref ptr);
                        // Each of the four calibration values is followed by four bytes that are
                        // skipped.
                        ptr += 4;
                        this.DebugMsg("LoadFromTRJ", "Low:" + newGraphChannel.Low);
                        newGraphChannel.Mid = ByteHelperFunctions.GetSingle(binaryData, ref ptr);
                        ptr += 4;
                        this.DebugMsg("LoadFromTRJ", "Mid:" + newGraphChannel.Mid);
                        newGraphChannel.High = ByteHelperFunctions.GetSingle(binaryData, ref ptr);
                        ptr += 4;
                        this.DebugMsg("LoadFromTRJ", "High:" + newGraphChannel.High);
                        newGraphChannel.Ext = ByteHelperFunctions.GetSingle(binaryData, ref ptr);
                        ptr += 4;
                        this.DebugMsg("LoadFromTRJ", "Ext:" + newGraphChannel.Ext);
                        newGraphChannel.TComp = (short)ByteHelperFunctions.Get2Byte(binaryData, ref ptr);
                        // A channel compensated by itself is marked uncompensated (-1), which puts
                        // it among the first channels CalculateEngValsTRJ processes.
                        if (newGraphChannel.TComp == newGraphChannel.ChannelNumber)
                        {
                            newGraphChannel.TComp = -1;
                        }

                        //Clear out temp comp values for raw channels. Set by JR2K or whatever was in place before is bogus.
                        if (newGraphChannel.LowTempHighAdcAlarm == 0xFFFF)
                        {
                            newGraphChannel.LowTempHighAdcAlarm = 0;
                        }
                        if (newGraphChannel.HighTempLowAdcAlarm == 0xFFFF)
                        {
                            newGraphChannel.HighTempLowAdcAlarm = 0;
                        }


                        // Skips four bytes before BlocksWrittenCount and four after it, ending the
                        // channel record so the next one starts at the right byte.
                        ptr += 4;


                        //**************************
                        newGraphChannel.BlocksWrittenCount = ByteHelperFunctions.Get4Byte(binaryData, ref ptr);
                        ptr += 4;
                        newGraphLogger.GraphChannelObjects.Add(newGraphChannel);
                    }//end for nchannels

                    // Titles lie elsewhere in the image, so the pointer jumps to the offset read
                    // from the header. The logger title is 50 UTF-16 characters and each channel
                    // title is 30.
                    ptr = (int)newGraphLogger.LoggerTitleOffset;
                    newGraphLogger.LoggerTitle = ByteHelperFunctions.GetString16(binaryData, ref ptr, 50);

                    foreach (GraphChannel graphChannel in newGraphLogger.GraphChannelObjects)
                    {
                        ptr = (int)graphChannel.ChannelTitleOffset;
                        graphChannel.ChannelTitle = ByteHelperFunctions.GetString16(binaryData, ref ptr, 30);
                        // One slot per reading: saved readings fill indexes from 0 and unsaved
                        // readings follow. For example, 100 saved and 3 unsaved fill 0 to 99, then
                        // 100 to 102.
                        UInt16[] rawValues = new UInt16[newGraphLogger.NumberOfReadings];

                        //Vers0:whole file is continuous reading, no headers
                        if (newGraphFile.DownloadVersion == 0xFF)
                        {
                            // Version 0xFF stores each reading area as one unbroken run of
                            // two-byte values.
                            AppendContinuousReadings(binaryData, (int)graphChannel.SavedDataOffset, ref rawValues, 0, (int)newGraphLogger.NumberOfSavedReadings);
                            AppendContinuousReadings(binaryData, (int)graphChannel.UnsavedDataOffset, ref rawValues, (int)newGraphLogger.NumberOfSavedReadings, newGraphLogger.NumberOfUnsavedReadings);

                        }

                        //Vers>0 eg:JR2K
                        else
                        {
                            // Other versions store readings in blocks of 125, each behind a
                            // six-byte header; see AppendBlockReadings.
                            AppendBlockReadings(binaryData, (int)graphChannel.SavedDataOffset, ref rawValues, 0, (int)newGraphLogger.NumberOfSavedReadings);
                            AppendBlockReadings(binaryData, (int)graphChannel.UnsavedDataOffset, ref rawValues, (int)newGraphLogger.NumberOfSavedReadings, newGraphLogger.NumberOfUnsavedReadings);
                        }
                        graphChannel.RawAsUShorts = rawValues;

                    }//endforeach
                       
                    // Must run before the zoom assignments, because it sets _start and _end; the
                    // zoom window then covers the full range.
                    this.CalculateEngValsTRJ(ref newGraphLogger);
                    this.ZoomStart = this._start;
                    this.ZoomEnd = this._end;
                    this.ZoomPos = 0;
                    this.ZoomCount = this.NumPoints;
                    newGraphFile.GraphLoggerObjects.Add(newGraphLogger);
                    this.GraphFileObjects.Add(newGraphFile);

                    ret = true;

                }
                else
                {
                    // Shows a dialog using the DialogBackground brush from the application
                    // resources, as well as sending the error event, and adds no GraphFile.
                    ACRDialog.ShowInfoMessage("Graph Error", "TRJ File has no readings", Application.Current.Resources["DialogBackground"] as SolidColorBrush);
                    ErrMsg("LoadFromTRJ(BinaryData)", "TRJ file has no readings");
                }
            }//end try
            catch (Exception ex)
            {
                this.ErrMsg("LoadFromTRJ(binaryData)", ex);
            }
            return ret;
        }


        /// <summary>
        /// Copies num consecutive two-byte readings from ptr into dest, starting at index start.
        /// ptr and start are parameters passed by value, so the caller's positions do not move.
        /// Overrunning either array throws to the caller's catch.
        /// </summary>
        private void AppendContinuousReadings(Byte[] source, int ptr, ref UInt16[] dest, int start, int num)
        {
            for( int i=0; i<num; i++)
            {
                dest[start++] = ByteHelperFunctions.Get2Byte(source, ref ptr);
            }
        }
        /// <summary>
        /// Copies num readings stored in blocks of 125, skipping a six-byte header before each
        /// block. For example, num 300 gives 3 blocks that copy 125, 125 and 50 readings. Errors
        /// are caught here, so a short image leaves the remaining slots zero while the load goes
        /// on.
        /// </summary>
        private void AppendBlockReadings(Byte[] source, int ptr, ref UInt16[] dest, int start, int num)
        {
            // Rounds up: (300 + 124) / 125 = 3, while 250 gives exactly 2 and 0 gives none.
            int numblocks = (num+124)/125;
            int block = 0;
            int written = 0;
            try
            {

                for (block = 0; block < numblocks; block++)
                {
                    // With 125 two-byte readings after it, each block takes 6 + 250 = 256 bytes,
                    // and the next block starts right after.
                    ptr += 6;//block header
                    for (int i = 0; i < 125; i++)
                    {
                        dest[start++] = ByteHelperFunctions.Get2Byte(source, ref ptr);
                        written++;
                        // The break leaves only the inner loop. Because numblocks is rounded up,
                        // this can happen only in the last block, so the outer loop ends too.
                        if (written >= num)
                        {
                            break;
                        }
                    }
                }
            } catch(Exception ex)
            {
                // Reports the pointer, indexes and counts at the failure point, and does not
                // rethrow.
                this.ErrMsg("AppendBlockReadings", ex.Message+" at:"+ACREventArgs.getErrLine(ex)+" sourceLen:"+source.Length+" ptr:"+ptr+" destLen:"+dest.Length+" start:"+start+" num:"+num+" numblocks:"+numblocks+" block:"+block+" written:"+written);

            }
        }
        void LoadFromTRJ()
        {
            // Reads a TRJ file in the same field order as the in-memory parser, with these
            // differences: the version takes two bytes, the GUID bytes are skipped, readings are
            // always read without block headers, and zero readings only send a warning memo.
            // Failures are reported through ErrMsg only, and nothing is added to GraphFileObjects
            // then.
            try
            {
                DebugMsg("LoadFromTRJ","Opening " + this.FilePathToOpen);

                // Opened for reading only, sharing it with other programs, so a read-only file or
                // one that another program holds open can still be graphed.
                using (BinaryReader br = new BinaryReader(File.Open(this.FilePathToOpen, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {

                    GraphFile newGraphFile = new GraphFile();


                    newGraphFile.GraphTitle = this.FilePathToOpen;
                    newGraphFile.GraphSubtitle = this.SafeFileNameToOpen;
                    newGraphFile.NumberOfLoggers = 1;


                    // Two bytes cover both the version byte and the byte the in-memory parser
                    // skips. The value is stored, but the reading layout below does not depend on
                    // it.
                    newGraphFile.DownloadVersion = br.ReadInt16();

                    // ReadChars uses the reader's default UTF-8 decoding, so ten characters take
                    // exactly ten bytes only while each byte is a single-byte character.
                    newGraphFile.Password = new StringBuilder().Append(br.ReadChars(10)).ToString();
                    newGraphFile.Rights = br.ReadByte();


                    GraphLogger newGraphLogger = new GraphLogger();

                    newGraphLogger.Format = br.ReadByte();
                    newGraphLogger.AltNumber = br.ReadInt16();
                    newGraphLogger.SerialNo = br.ReadInt32();
                    // Zero means no backup time was stored, so the current UTC time is used; a
                    // stored date is read as local time and converted to UTC.
                    Double backupOADate = br.ReadDouble();
                    if (backupOADate != 0)
                    {
                        newGraphLogger.BackupTime = DateTime.FromOADate(backupOADate);
                        newGraphLogger.BackupTime = newGraphLogger.BackupTime.ToUniversalTime();

                    }
                    else
                    {
                        newGraphLogger.BackupTime = DateTime.UtcNow;
                    }
                    newGraphLogger.FirstTime = BytesToDateTimeTRJ(br.ReadBytes(8));
                    newGraphLogger.LastTime = BytesToDateTimeTRJ(br.ReadBytes(8));
                    newGraphLogger.NumberOfSavedReadings = br.ReadUInt32();
                    newGraphLogger.LoggerTitleOffset = br.ReadUInt32();
                    newGraphLogger.Interval = br.ReadInt32();
                    newGraphLogger.Period = br.ReadDouble();
                    newGraphLogger.NumberOfChannels = br.ReadUInt16();
                    newGraphLogger.NumberOfUnsavedReadings = br.ReadByte();
                    newGraphLogger.NumberOfReadings = newGraphLogger.NumberOfSavedReadings + newGraphLogger.NumberOfUnsavedReadings;
                    this.NumPoints = newGraphLogger.NumberOfReadings;
                    // Unlike the in-memory parser, this only warns and carries on, building
                    // channels with empty reading arrays.
                    if (newGraphLogger.NumberOfReadings <= 0)
                    {
                        this.SendMemo(SafeFileNameToOpen, "TRJ file has no readings", EMediatedMessageTypes.Warning);
                    }
                    // Two bytes per reading cannot exceed the whole file. The long cast keeps the
                    // doubling of a large uint count from wrapping.
                    if ((long)newGraphLogger.NumberOfReadings * 2 > br.BaseStream.Length)
                    {
                        throw new InvalidDataException("TRJ reading count " + newGraphLogger.NumberOfReadings + " exceeds file length " + br.BaseStream.Length);
                    }
                    newGraphLogger.Unused1 = new StringBuilder().Append(br.ReadChars(29)).ToString();
                    // Seconds between readings, e.g. Period 1.0 times Interval 60 is 60.
                    newGraphLogger.SampleRate = newGraphLogger.Period * newGraphLogger.Interval;
                    for (int i = 0; i < newGraphLogger.NumberOfChannels; i++)
                    {
                        GraphChannel newGraphChannel = new GraphChannel();

                        newGraphChannel.ChannelNumber = br.ReadByte();
                        newGraphChannel.ChannelFormat = br.ReadByte();
                        newGraphChannel.Measurand = br.ReadUInt16();

                        //*****************************************
                        newGraphChannel.SavedDataOffset = br.ReadUInt32();
                        // Fixed unsaved-readings offset, the same for every channel and not read
                        // from the file.
                        newGraphChannel.UnsavedDataOffset = 205312;
                        //*****************************************

                        newGraphChannel.HighTempLowAdcAlarm = br.ReadDouble();
                        newGraphChannel.LowTempHighAdcAlarm = br.ReadDouble();


                        newGraphChannel.ChannelTitleOffset = br.ReadUInt32();
                        // The stored GUID bytes are read and discarded, and a fixed GUID is set
                        // instead; the equation number is likewise replaced by 45.
                        br.ReadBytes(16);
                        newGraphChannel.GUID = new Guid("7c9e6679742540de944be07fc1f90ae7");
                        this.DebugMsg("LoadFromTRJ", "guid:" + newGraphChannel.GUID.ToString());
                        newGraphChannel.EquationNumber = br.ReadUInt16();
                        newGraphChannel.EquationNumber = 45;
                        newGraphChannel.EquFile = new StringBuilder().Append(br.ReadChars(8)).ToString();
                        newGraphChannel.Low = br.ReadSingle();
                        // Each calibration single is followed by four bytes that are read and
                        // dropped.
                        br.ReadInt32();
                        this.DebugMsg("LoadFromTRJ", "Low:" + newGraphChannel.Low);
                        newGraphChannel.Mid = br.ReadSingle();
                        br.ReadInt32();
                        this.DebugMsg("LoadFromTRJ", "Mid:" + newGraphChannel.Mid);
                        newGraphChannel.High = br.ReadSingle();
                        br.ReadInt32();
                        this.DebugMsg("LoadFromTRJ", "High:" + newGraphChannel.High);
                        newGraphChannel.Ext = br.ReadSingle();
                        br.ReadInt32();
                        this.DebugMsg("LoadFromTRJ", "Ext:" + newGraphChannel.Ext);
                        newGraphChannel.TComp = br.ReadInt16();
                        // Self-compensation becomes -1, so CalculateEngValsTRJ treats the channel
                        // as uncompensated.
                        if (newGraphChannel.TComp == newGraphChannel.ChannelNumber)
                        {
                            newGraphChannel.TComp = -1;
                        }

                        //Clear out temp comp values for raw channels. Set by JR2K or whatever was in place before is bogus.
                        if (newGraphChannel.LowTempHighAdcAlarm == 0xFFFF)
                        {
                            newGraphChannel.LowTempHighAdcAlarm = 0;
                        }
                        if (newGraphChannel.HighTempLowAdcAlarm == 0xFFFF)
                        {
                            newGraphChannel.HighTempLowAdcAlarm = 0;
                        }



                        // The four bytes before BlocksWrittenCount and the four after it are kept
                        // together as text in Unused2.
                        string unused2 = new StringBuilder().Append(br.ReadChars(4)).ToString();


                        //**************************
                        newGraphChannel.BlocksWrittenCount = br.ReadUInt32();
                        newGraphChannel.Unused2 = unused2 + new StringBuilder().Append(br.ReadChars(4)).ToString();
                        newGraphLogger.GraphChannelObjects.Add(newGraphChannel);
                    }//end for nchannels


                    // Seeks to the stored title offset. 100 bytes decode as 50 UTF-16 characters,
                    // and whitespace and then NULs are trimmed from both ends, so "Tank" followed
                    // by NULs becomes "Tank".
                    br.BaseStream.Position = newGraphLogger.LoggerTitleOffset;
                    newGraphLogger.LoggerTitle = System.Text.Encoding.Unicode.GetString(br.ReadBytes(100), 0, 100).Trim().Trim('\0');

                    foreach (GraphChannel graphChannel in newGraphLogger.GraphChannelObjects)
                    {
                        br.BaseStream.Position = graphChannel.ChannelTitleOffset;
                        graphChannel.ChannelTitle = System.Text.Encoding.Unicode.GetString(br.ReadBytes(60), 0, 60).Trim().Trim('\0');
                        graphChannel.RawAsUShorts = new UInt16[newGraphLogger.NumberOfReadings];
                        // Saved readings are read contiguously from SavedDataOffset with no block
                        // headers, whatever the version. Unsaved readings continue at the fixed
                        // unsaved offset.
                        br.BaseStream.Position = graphChannel.SavedDataOffset;
                        for (int ptr = 0; ptr < newGraphLogger.NumberOfSavedReadings; ptr++)
                        {
                            graphChannel.RawAsUShorts[ptr] = br.ReadUInt16();
                        }
                        br.BaseStream.Position = graphChannel.UnsavedDataOffset;
                        for (int ptr = 0; ptr < newGraphLogger.NumberOfUnsavedReadings; ptr++)
                        {
                            graphChannel.RawAsUShorts[newGraphLogger.NumberOfSavedReadings + ptr] = br.ReadUInt16();
                        }

                    }//endforeach
                    // Must run before the zoom assignments, because it sets _start and _end.
                    CalculateEngValsTRJ(ref newGraphLogger);
                    ZoomStart = this._start;
                    ZoomEnd = this._end;
                    ZoomPos = 0;
                    ZoomCount = NumPoints;
                    newGraphFile.GraphLoggerObjects.Add(newGraphLogger);

                    this.GraphFileObjects.Add(newGraphFile);

                }

            }//end try
            catch (Exception ex)
            {
                this.ErrMsg("LoadFromTRJ", ex);
            }
        }
        #endregion TRJ Specific

        #region DLF Specific
        bool LoadFromDLF(string safeFN)
        {
            // Loads a DLF file through DLFBuilder into one GraphFile, with one GraphLogger per DLF
            // logger and one GraphChannel per DLF channel, converting raw values as it goes. It
            // also restores the range and zoom stored in the file, and returns false if loading
            // fails, the file has no loggers, or anything throws.
            bool ret = false;
            try
            {
                // Clears earlier results so a reload replaces them rather than appending.
                this.GraphFileObjects.Clear();
                
                DLFBuilder dlfb = new DLFBuilder();
                // Builder events go to ACREventListenerBelow, which forwards them up through
                // ACREventAbove. The subscription is weak, so the builder does not keep this
                // object alive.
                System.Windows.WeakEventManager<DLFBuilder, ACREventArgs>.AddHandler(dlfb, "ACREvent", ACREventListenerBelow);
                if (dlfb.LoadDLFFile(safeFN))
                {
                    if (dlfb.dlfGraph.loggers.Count > 0)
                    {
                        GraphFile graphdata = new GraphFile();


                        graphdata.GraphTitle = dlfb.dlfGraph.GraphTitle;
                        // A file without a graph title falls back to the file name.
                        if(graphdata.GraphTitle == null)
                        {
                            graphdata.GraphTitle = safeFN;
                        }
                        graphdata.GraphSubtitle = safeFN;
                            graphdata.NumberOfLoggers = (ushort)(dlfb.dlfGraph.loggers.Count);

                        foreach (DLFBuilder.DLFLogger dlfloggerdata in dlfb.dlfGraph.loggers)
                        {
                            GraphLogger lgr = new GraphLogger();
                            lgr.BackupTime = dlfloggerdata.BackupTimeUTC;
                            lgr.FirstTime = dlfloggerdata.FirstReadingUTC;
                            // Interval keeps whole seconds only while SampleRate keeps the
                            // fraction; for example, 1.5 s gives Interval 1 and SampleRate 1.5.
                            lgr.Interval = (int)dlfloggerdata.SampleInterval.TotalSeconds;
                            lgr.NumberOfChannels = (ushort)(dlfloggerdata.NumChannels);
                            lgr.NumberOfReadings = (uint)(dlfloggerdata.NumPoints);
                            // First reading plus interval times NumPoints; for example, 10 points
                            // at 60 s give first reading + 600 s.
                            lgr.LastTime = lgr.FirstTime.AddMilliseconds(dlfloggerdata.SampleInterval.TotalMilliseconds * dlfloggerdata.NumPoints);
                            lgr.SerialNo = (int)dlfloggerdata.SN;
                            lgr.Period = 1;
                            lgr.SampleRate = dlfloggerdata.SampleInterval.TotalSeconds;
                            // All readings count as saved, so SaveToTRJ2 and SaveToDLF2 see no
                            // unsaved readings for DLF data.
                            lgr.NumberOfSavedReadings = lgr.NumberOfReadings;
                            lgr.NumberOfUnsavedReadings = 0;
                            lgr.LoggerTitle = dlfloggerdata.Description;


                            foreach (DLFBuilder.DLFChannel dlfchanneldata in dlfloggerdata.channels)
                            {
                                GraphChannel gch = new GraphChannel();

                                gch.ChannelNumber = (byte)dlfchanneldata.ChannelNumber;
                                gch.ChannelTitle = dlfchanneldata.Description;
                                gch.RawAsUShorts = dlfchanneldata.rawdata;
                                gch.EquationNumber = (ushort)dlfchanneldata.EquationNumber;
                                // EqGUID must be in a format the Guid constructor accepts;
                                // otherwise it throws and the whole load returns false.
                                gch.GUID = new Guid(dlfchanneldata.EqGUID);
                                gch.Low = dlfchanneldata.lowCal;
                                gch.Mid = dlfchanneldata.midCal;
                                gch.High = dlfchanneldata.highCal;
                                gch.Ext = dlfchanneldata.extCal;
                                gch.ConvertRawToEng(dlfloggerdata.FirstReadingUTC, dlfloggerdata.SampleInterval);

                                // Low-byte alarm goes to HighTempLowAdcAlarm and high-byte alarm
                                // to LowTempHighAdcAlarm; SaveToDLF2 maps them back the same way.
                                gch.HighTempLowAdcAlarm = dlfchanneldata.lowByteAlarm;
                                gch.LowTempHighAdcAlarm = dlfchanneldata.highByteAlarm;
                                

                                lgr.GraphChannelObjects.Add(gch);
                            }
                            // Each logger overwrites the range and zoom fields, so with several
                            // loggers the last one's values remain.
                            _start = dlfloggerdata.FirstReadingUTC;
                            // The last reading's time: 10 points at 60 s give first reading + 540
                            // s.
                            _end = dlfloggerdata.FirstReadingUTC.AddSeconds((dlfloggerdata.NumPoints -1)* dlfloggerdata.SampleInterval.TotalSeconds);
                            // ZoomHPos is 1-based. ZoomHPos 1 with ZoomPoints 10 at 60 s gives a
                            // window from _start to _start + 540 s and ZoomPos 0.
                            ZoomStart = _start.AddSeconds((dlfb.dlfGraph.ZoomHPos - 1) * dlfloggerdata.SampleInterval.TotalSeconds);
                            ZoomEnd = ZoomStart.AddSeconds((dlfb.dlfGraph.ZoomPoints - 1) * dlfloggerdata.SampleInterval.TotalSeconds);
                            ZoomPos = dlfb.dlfGraph.ZoomHPos - 1;
                            ZoomCount = dlfb.dlfGraph.ZoomPoints;
                            graphdata.GraphLoggerObjects.Add(lgr);
                        }
                        GraphFileObjects.Add(graphdata);
                        ret = true;
                    }
                    else
                    {
                        ErrMsg("LoadFromDLF", safeFN + " is EMPTY!!");
                    }
                }
                else
                {
                    ErrMsg("LoadFromDLF", "ERROR!: Failed to load " + safeFN);
                }

            }
            catch (Exception ex)
            {
                ErrMsg("LoadFromDLF", ex);
            }
            return ret;
        }
        bool LoadFromDLFAdvanced(string safeFN)
        {
            // Loads a DLF file directly into chart lines: one ACRLineData per channel, with
            // timestamped engineering values, extremes, average and alarm levels, grouping
            // channels by unit type onto shared axes. It writes the title fields directly, so no
            // PropertyChanged is raised for them.
            bool ret = false;
            try
            {
                this._lines.Clear();
                this._axisDataTypes.Clear();

                DLFBuilder dlfb = new DLFBuilder();
                System.Windows.WeakEventManager<DLFBuilder, ACREventArgs>.AddHandler(dlfb, "ACREvent", ACREventListenerBelow);
                if (dlfb.LoadDLFFile(safeFN))
                {
                    if (dlfb.dlfGraph.loggers.Count > 0)
                    {
                        // The graph title falls back to the file name; each logger then overwrites
                        // the subtitle, so the last logger's description remains.
                        this.zz_MainGraphTitle = dlfb.dlfGraph.GraphTitle;
                        if (this.zz_MainGraphTitle == null)
                        {
                            this.zz_MainGraphTitle = safeFN;
                        }

                        foreach (DLFBuilder.DLFLogger dlfloggerdata in dlfb.dlfGraph.loggers)
                        {
                            this.zz_MainGraphSubtitle = dlfloggerdata.Description;


                            foreach (DLFBuilder.DLFChannel dlfchanneldata in dlfloggerdata.channels)
                            {
                                ACRLineData newline = new ACRLineData();
                                // Engineering values come from the equation registered under the
                                // channel's GUID, not from a GraphChannel.
                                iACREquation eq = ACREquation.Main.GetEquation(new Guid(dlfchanneldata.EqGUID));
                                // Timestamps start at the first reading, marked UTC, and advance
                                // by the sample interval per raw value.
                                DateTime t = DateTime.SpecifyKind(dlfloggerdata.FirstReadingUTC, DateTimeKind.Utc);
                                Double sum = 0;
                                newline.AxisID = -1;
                                // Reuses the first axis with the same unit type, else appends a
                                // new one. Units A, B, A give axes 0, 1, 0.
                                for (int ptr = 0; ptr < _axisDataTypes.Count; ptr++)
                                {
                                    if (eq.UnitType == _axisDataTypes[ptr])
                                    {
                                        newline.AxisID = ptr;
                                        break;
                                    }
                                }
                                if (newline.AxisID < 0)
                                {
                                    newline.AxisID = this._axisDataTypes.Count;
                                    _axisDataTypes.Add(eq.UnitType);
                                }
                                for (int r = 0; r < dlfchanneldata.rawdata.Length; r++)
                                {
                                    Double val = eq.GetEngVal(dlfchanneldata.rawdata[r]);
                                    if (val > newline.MaxValue) { newline.MaxValue = val; }
                                    if (val < newline.MinValue) { newline.MinValue = val; }
                                    sum += val;
                                    newline.Data.Add(new KeyValuePair<DateTime, Double>(t, val));
                                    t += dlfloggerdata.SampleInterval;

                                }
                                // An empty raw array divides 0 by 0 and gives NaN.
                                newline.AverageValue = sum / dlfchanneldata.rawdata.Length;
                                newline.Description = dlfchanneldata.Description;
                                // For an inverted equation the low-byte alarm converts to the
                                // higher value, so the two alarms swap roles to keep MaxAlarm
                                // above MinAlarm.
                                if (eq.IsInverted)
                                {
                                    newline.MaxAlarm = eq.GetEngVal(dlfchanneldata.lowByteAlarm);
                                    newline.MinAlarm = eq.GetEngVal(dlfchanneldata.highByteAlarm);
                                }
                                else
                                {
                                    newline.MaxAlarm = eq.GetEngVal(dlfchanneldata.highByteAlarm);
                                    newline.MinAlarm = eq.GetEngVal(dlfchanneldata.lowByteAlarm);
                                }
                                this._lines.Add(newline);

                            }
                            _start = dlfloggerdata.FirstReadingUTC;
                            _end = dlfloggerdata.FirstReadingUTC.AddSeconds((dlfloggerdata.NumPoints - 1) * dlfloggerdata.SampleInterval.TotalSeconds);

                            // Same 1-based zoom arithmetic as LoadFromDLF, but ZoomPos and
                            // ZoomCount are not set here.
                            ZoomStart = _start.AddSeconds((dlfb.dlfGraph.ZoomHPos - 1) * dlfloggerdata.SampleInterval.TotalSeconds);
                            ZoomEnd = ZoomStart.AddSeconds((dlfb.dlfGraph.ZoomPoints - 1) * dlfloggerdata.SampleInterval.TotalSeconds);

                        }


                        ret = true;
                    }
                    else
                    {
                        ErrMsg("LoadFromDLF", safeFN + " is EMPTY!!");
                    }
                }
                else
                {
                    ErrMsg("LoadFromDLF", "ERROR!: Failed to load " + safeFN);
                }

            }
            catch (Exception ex)
            {
                ErrMsg("LoadFromDLF", ex);
            }
            return ret;
        }

        #endregion DLF Specific

        #region SaveToFile
        public bool SaveToTRJ(string filename = "")
        {
            // Writes a TRJ file, defaulting the name to SafeFileNameToOpen. It first raises
            // UndoAllZoomEvent when zoomed; SaveToTRJ2 writes the full range either way.
            bool ret = false;
            try
            {
                if (filename == "")
                {
                    filename = this.SafeFileNameToOpen;
                }
                if (this.IsZoomed)
                {
                    this.UndoAllZoom();
                }
                ret = SaveToTRJ2(filename);
            }
            catch (Exception ex)
            {
                ErrMsg("SaveToTRJ1", ex);
            }
            return ret;
        }
        public bool SaveToTRJ2(string filename = "")
        {
            // Builds a complete one-channel TRJ image of 205824 bytes in memory, then writes it in
            // one call, so a failure while building leaves no partial file. It needs at least one
            // GraphFile whose first logger has a channel; otherwise it returns false or throws
            // into the catch. The header offsets it writes, 196, 298 and 512, are where the title
            // and data sections land once the fields before them are written.
            bool ret = false;
            try
            {
                if (filename == "")
                {
                    filename = this.SafeFileNameToOpen;
                }
                if (this.GraphFileObjects.Count > 0)
                {
                    GraphLogger GraphData = this.GraphFileObjects[0].GraphLoggerObjects[0];
                    String FNTitle = this.MainGraphTitle;
                    GraphChannel AsGraphData = GraphData.GraphChannelObjects[0];
                    String AsTitle = AsGraphData.ChannelTitle;
                    // Despite their names, these locals hold the full range _start and _end, so
                    // the export covers all readings rather than the zoom window.
                    DateTime _zoomStart = this._start;
                    DateTime _zoomEnd = this._end;

                    // Whole seconds only; a SampleRate below one second makes sr zero, the tick
                    // divisions below throw DivideByZeroException, and the save returns false.
                    TimeSpan sr = new TimeSpan(0, 0, (int)GraphData.SampleRate);
                    // _dt is the time just after the unsaved readings: LastTime plus sr times the
                    // unsaved count.
                    DateTime _dt = GraphData.LastTime.Add(new TimeSpan(sr.Ticks * ((long)GraphData.NumberOfUnsavedReadings)));
                    TimeSpan _t = _zoomEnd - _dt;
                    // Whole sample steps from _dt back to the range end; a partial step rounds one
                    // further back. With 100 readings, sr 60 s and _end equal to _dt, blockcount
                    // is 0 and slastindex is 99.
                    int blockcount = (int)(_t.Ticks / sr.Ticks);
                    if ((_t.Ticks % sr.Ticks) != 0) { blockcount -= 1; };
                    DateTime end = _dt.Add(new TimeSpan(sr.Ticks * blockcount));
                    int slastindex = (int)GraphData.NumberOfReadings + blockcount - 1;
                    _t = _zoomStart - _dt;
                    blockcount = (int)(_t.Ticks / sr.Ticks);
                    // Same steps from _dt to the range start. With _start 99 steps before _dt,
                    // blockcount is -99, so sfirstindex is 100 - 99 - 1 = 0 and scount is 100.
                    // Negative indexes clamp to 0.
                    int sfirstindex = (int)GraphData.NumberOfReadings + blockcount - 1;
                    if (sfirstindex < 0) { sfirstindex = 0; }
                    int scount = slastindex - sfirstindex + 1;

                    DateTime start = _dt.Add(new TimeSpan(sr.Ticks * blockcount));
                    const int bytecount = 205824;
                    byte[] b = new byte[bytecount];
                    int ptr = 0;
                    // 0xFFFF as version makes LoadFromTRJ(byte[]) read 0xFF and take the
                    // headerless reading layout. Ten zero password bytes and the rights and format
                    // bytes complete the first 14 bytes.
                    Write2Byte(b, ref ptr, 0xFFFF);
                    FillBytes(b, ref ptr, 10, 0);
                    b[ptr++] = 0;
                    b[ptr++] = 3;
                    Write2Byte(b, ref ptr, 0);
                    Write4Byte(b, ref ptr, (uint)GraphData.SerialNo);
                    WriteDouble(b, ref ptr, DateTime.UtcNow.ToOADate());
                    // Start and end dates go in the 8-byte BCD layout that BytesToDateTimeTRJ
                    // reads back.
                    WriteBCDDate(b, ref ptr, start);
                    WriteBCDDate(b, ref ptr, end);
                    Write4Byte(b, ref ptr, (uint)scount);
                    // The logger title offset: 13 file-header bytes, 83 logger-header bytes and
                    // one 100-byte channel record end at 196.
                    Write4Byte(b, ref ptr, 196);
                    Write4Byte(b, ref ptr, (uint)GraphData.Interval);
                    WriteDouble(b, ref ptr, GraphData.Period);
                    Write2Byte(b, ref ptr, 1);//num chans
                    // No unsaved readings are written, so the one reading area holds every
                    // exported value.
                    b[ptr++] = 0;//unsaved
                    FillBytes(b, ref ptr, 29, 0xFF);
                    b[ptr++] = AsGraphData.ChannelNumber;
                    b[ptr++] = 3;
                    Write2Byte(b, ref ptr, AsGraphData.Measurand);
                    // Saved-data offset 512, which is where the padding after the titles leaves
                    // ptr.
                    Write4Byte(b, ref ptr, 512);
                    WriteDouble(b, ref ptr, AsGraphData.HighTempLowAdcAlarm);
                    WriteDouble(b, ref ptr, AsGraphData.LowTempHighAdcAlarm);
                    // Channel title offset 298: 196 plus 51 UTF-16 characters (102 bytes).
                    Write4Byte(b, ref ptr, 298);
                    // MinValue and MaxValue fill the 16 bytes that the readers take as the GUID.
                    WriteDouble(b, ref ptr, this.MinValue);
                    WriteDouble(b, ref ptr, this.MaxValue);
                    Write2Byte(b, ref ptr, AsGraphData.EquationNumber);
                    WriteString8(b, ref ptr, AsGraphData.EquFile, 8);
                    WriteSingle(b, ref ptr, (Single)AsGraphData.Low);
                    // Four zero bytes follow each calibration single, matching the four bytes the
                    // readers skip.
                    Write4Byte(b, ref ptr, 0);
                    WriteSingle(b, ref ptr, (Single)AsGraphData.Mid);
                    Write4Byte(b, ref ptr, 0);
                    WriteSingle(b, ref ptr, (Single)AsGraphData.High);
                    Write4Byte(b, ref ptr, 0);
                    WriteSingle(b, ref ptr, (Single)AsGraphData.Ext);
                    Write4Byte(b, ref ptr, 0);
                    Write2Byte(b, ref ptr, (UInt16)AsGraphData.TComp);
                    Write4Byte(b, ref ptr, 0);
                    Write4Byte(b, ref ptr, AsGraphData.BlocksWrittenCount);
                    FillBytes(b, ref ptr, 4, 0xFF);

                    // 51 characters (102 bytes) are written, while the readers take back 50 and 30
                    // characters; longer titles are cut.
                    WriteString16(b, ref ptr, FNTitle, 51);
                    WriteString16(b, ref ptr, AsTitle, 31);
                    // 152 bytes of padding take ptr from 360 to the 512 data offset.
                    FillBytes(b, ref ptr, 0x98, 0xFF);//padd
                    for (int i = sfirstindex; i <= slastindex; i++)
                    {
                        Write2Byte(b, ref ptr, AsGraphData.RawAsUShorts[i]);
                    }
                    // The data area holds 102528 readings; zeros fill the unused slots so the
                    // footer always starts at 205568. More than 102528 readings overruns the
                    // buffer and the save returns false.
                    FillBytes(b, ref ptr, (102528 - scount) * 2, 0);
                    // 256 footer bytes end the image at exactly 205824 bytes.
                    FillBytes(b, ref ptr, 0x100, 0xFF);//footer

                    // Create truncates an existing file, so it ends up exactly bytecount bytes
                    // long, with nothing left of a longer earlier file.
                    using (BinaryWriter bw = new BinaryWriter(File.Open(filename, FileMode.Create)))
                    {
                        bw.Write(b);
                    }
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                ErrMsg("SaveToTRJ", ex);
            }
            return ret;
        }

        public bool SaveToDLF(string filename)
        {
            bool ret = false;
            try
            {
                ret = SaveToDLF2(filename);

            }
            catch (Exception ex)
            {
                ErrMsg("SaveToDLF1", ex);
            }
            return ret;
        }
        public bool SaveToDLF2(string filename)
        {
            // Passes the first channel of the first logger to DLFBuilder with its calibration,
            // alarms, title, zoom and all raw readings, then saves through the builder. It returns
            // the builder's result, or false if anything throws.
            bool ret = false;
            try
            {
                GraphFile graphdata = this.GraphFileObjects[0];
                GraphLogger gl = graphdata.GraphLoggerObjects[0];
                GraphChannel gc = gl.GraphChannelObjects[0];

                // These locals hold the full range _start and _end, not the zoom window.
                DateTime _zoomStart = this._start;
                DateTime _zoomEnd = this._end;
                // A SampleRate below one second gives a zero span, the tick division throws, and
                // the save returns false.
                TimeSpan sr = new TimeSpan(0, 0, (int)gl.SampleRate);
                DateTime _dt = gl.LastTime.Add(new TimeSpan(sr.Ticks * ((long)gl.NumberOfUnsavedReadings)));
                TimeSpan _t = _zoomEnd - _dt;
                if (_t.TotalMilliseconds > 0.0) { _t = new TimeSpan(0); }
                int blockcount = (int)(_t.Ticks / sr.Ticks);
                if ((_t.Ticks % sr.Ticks) != 0) { blockcount -= 1; };
                _t = _zoomStart - _dt;
                // Steps from _dt back to the range start set the first-reading time. With no
                // unsaved readings and _start 99 steps before _dt, blockcount is -99 and start
                // equals _start.
                blockcount = (int)(_t.Ticks / sr.Ticks);
                DateTime start = _dt.Add(new TimeSpan(sr.Ticks * blockcount));
                // Every reading is exported, whatever the zoom.
                int scount = (int)gl.NumberOfReadings;

                DLFBuilder dlfb = new DLFBuilder();
                System.Windows.WeakEventManager<DLFBuilder, ACREventArgs>.AddHandler(dlfb, "ACREvent", ACREventListenerBelow);
                

                dlfb.GraphTitle = this.MainGraphTitle;
                // ZoomPos is zero-based; DLFBuilder stores it 1-based and LoadFromDLF subtracts
                // the 1 again.
                dlfb.ZoomPos = this.ZoomPos;
                dlfb.ZoomCount = this.ZoomCount;
                dlfb.MaxValue = this.MaxValue;
                dlfb.MinValue = this.MinValue;
                dlfb.UnitType = ACRDefaultUnitTypes.ACRSettingTableCount;

                // A single-logger file takes the main title as its logger description.
                if (graphdata.GraphLoggerObjects.Count == 1)
                {
                    dlfb.LoggerDescription = this.MainGraphTitle;
                }
                else
                {
                    dlfb.LoggerDescription = gl.LoggerTitle;
                }
                dlfb.LoggerSN = (uint)gl.SerialNo;
                dlfb.LoggerSite = this.MainGraphTitle;
                dlfb.LoggerType = 0x012C;
                dlfb.LoggerNumChannels = 1;
                dlfb.LoggerNumPoints = scount;
                dlfb.LoggerFirstReadingUTC = start;
                dlfb.LoggerSampleInterval = sr;
                dlfb.LoggerXMLStatus = string.Empty;
                dlfb.ChannelDescription = gc.ChannelTitle;
                dlfb.ChannelNumber = gc.ChannelNumber;
                dlfb.ChTempCompChannel = -1;
                dlfb.ChannelType = 0x002F;
                dlfb.ChEquNum = gc.Equation.EquationNumber;
                dlfb.ChGUID = gc.Equation.GUID.ToString().Replace("-", "");
                dlfb.ChExtCal = gc.Ext;
                dlfb.ChFactOffset = 0.0;
                dlfb.ChFactSpan = 1.0;
                // Alarms are truncated to UInt16 and mapped the same way LoadFromDLF reads them,
                // so a DLF round trip keeps them in place.
                dlfb.ChHighByteAlarm = (UInt16)gc.LowTempHighAdcAlarm;
                dlfb.ChHighCal = gc.High;
                dlfb.ChLowByteAlarm = (UInt16)gc.HighTempLowAdcAlarm;
                dlfb.ChLowCal = gc.Low;
                dlfb.ChMidCal = gc.Mid;
                dlfb.ChRawData = gc.RawAsUShorts;

                dlfb.AddChannel();

                dlfb.AddLogger();


                ret = dlfb.SaveDLFFile(filename);


            }
            catch (Exception ex)
            {
                ErrMsg("SaveToDLF", ex);
            }
            return ret;
        }

        public bool SaveToCSV(string filename)
        {
            // Wraps SaveToCSV2 and turns any exception into an error event and false.
            bool ret = false;
            try
            {
                ret = SaveToCSV2(filename);
            }
            catch (Exception ex)
            {
                ErrMsg("SaveToCSV1", ex);
            }
            return ret;
        }
        public bool SaveToCSV2(string filename)
        {
            // Writes one line per engineering value of the first channel whose time falls inside
            // the zoom window. Each line is local time in the DateTimeFormat setting, a comma,
            // then the value passed through MyTempConverter.
            bool ret = false;
            try
            {

                if (GraphFileObjects.Count > 0)
                {
                    ObservableCollection<KeyValuePair<DateTime, Double>> values = this.GraphFileObjects[0].GraphLoggerObjects[0].GraphChannelObjects[0].EngAsDoubles.ValuesList;
                    int n = values.Count;
                    string[] outtext = new string[n];
                    int oct = 0;
                    for (int i = 0; i < n; i++)
                    {
                        // Both ends of the window are inclusive.
                        if (values[i].Key >= this.ZoomStart)
                        {
                            if (values[i].Key <= this.ZoomEnd)
                            {
                                outtext[oct++] = (values[i].Key.ToLocalTime().ToString(JR2K.Properties.Settings.Default.DateTimeFormat) + "," + MyTempConverter.Convert(values[i].Value));

                            }
                        }

                    }
                    // With no values in the window no file is written or replaced, yet the method
                    // still returns true.
                    if (oct > 0)
                    {
                        Array.Resize(ref outtext, oct);
                        File.WriteAllLines(filename, outtext);
                    }
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                ErrMsg("SaveToCSV", ex);
            }
            return ret;
        }
        #endregion SaveToFile

        #region utility routines

        /// <summary>
        /// Reads the 8-byte BCD date layout that WriteBCDDate writes: byte 0 is ignored, then
        /// seconds, minutes, hours, day, month, the two-digit year and the century. An invalid
        /// combination makes the DateTime constructor throw, and the current UTC time is returned
        /// instead.
        /// </summary>
        private DateTime BytesToDateTimeTRJ(byte[] aa_Raw)
        {
            try
            {
                return new DateTime(BCDtoInt(aa_Raw[6]) + (BCDtoInt(aa_Raw[7]) * 100), BCDtoInt(aa_Raw[5]), BCDtoInt(aa_Raw[4]),
                                            BCDtoInt(aa_Raw[3]), BCDtoInt(aa_Raw[2]), BCDtoInt(aa_Raw[1]));
            }
            catch
            {
                return DateTime.UtcNow;
            }
        }
        /// <summary>
        /// Packs two decimal digits per byte: 0x45 gives 4 * 10 + 5 = 45.
        /// </summary>
        private int BCDtoInt(byte aa_BCD)
        { return ((aa_BCD >> 4) * 10) + (aa_BCD & 0x0F); }


        /// <summary>
        /// Writes exactly count bytes: each character keeps only its low 8 bits, longer strings are
        /// cut and shorter ones are padded with zeros.
        /// </summary>
        static void WriteString8(Byte[] b, ref int ptr, String s, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (i < s.Length)
                {
                    b[ptr++] = (Byte)s[i];
                }
                else
                {
                    b[ptr++] = 0;
                }
            }
        }
        /// <summary>
        /// Writes exactly count UTF-16 code units, two bytes each low byte first, cut or padded
        /// with zeros; "AB" with count 3 gives 41 00 42 00 00 00.
        /// </summary>
        static void WriteString16(Byte[] b, ref int ptr, String s, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (i < s.Length)
                {
                    Write2Byte(b, ref ptr, s[i]);
                }
                else
                {
                    Write2Byte(b, ref ptr, 0);
                }
            }
        }
        /// <summary>
        /// Encodes 0 to 99 as two BCD nibbles: 45 gives 0x45. Values outside that range throw,
        /// which ends any save that passes them.
        /// </summary>
        static Byte Int2BCD(int v)
        {
            if (v < 0 || v > 99)
            {
                throw new Exception("BCD argument out of range. Can only be 0-99. was:" + v);
            }
            byte l = (byte)(v % 10);
            byte u = (byte)(v / 10);
            return (byte)(l | (u << 4));

        }
        /// <summary>
        /// Eight bytes in the order BytesToDateTimeTRJ reads: a zero byte, seconds, minutes, hours,
        /// day, month, year modulo 100, then year divided by 100, each as BCD.
        /// </summary>
        public static void WriteBCDDate(Byte[] b, ref int ptr, DateTime dt)
        {
            //always zero
            b[ptr++] = 0;
            b[ptr++] = Int2BCD(dt.Second);
            b[ptr++] = Int2BCD(dt.Minute);
            b[ptr++] = Int2BCD(dt.Hour);
            b[ptr++] = Int2BCD(dt.Day);
            b[ptr++] = Int2BCD(dt.Month);
            b[ptr++] = Int2BCD(dt.Year % 100);
            b[ptr++] = Int2BCD(dt.Year / 100);

        }

        /// <summary>
        /// Little-endian: 0x1234 is written as 34 then 12. ptr advances past the written bytes.
        /// </summary>
        public static void Write2Byte(Byte[] b, ref int ptr, UInt16 v)
        {
            b[ptr++] = (byte)(v);
            b[ptr++] = (byte)(v >> 8);
        }
        /// <summary>
        /// Little-endian, lowest byte first; 0x12345678 is written as 78 56 34 12.
        /// </summary>
        public static void Write4Byte(Byte[] b, ref int ptr, UInt32 v)
        {
            b[ptr++] = (byte)(v);
            b[ptr++] = (byte)(v >> 8);
            b[ptr++] = (byte)(v >> 16);
            b[ptr++] = (byte)(v >> 24);
        }
        public static void Write8Byte(Byte[] b, ref int ptr, UInt64 v)
        {
            b[ptr++] = (byte)(v);
            b[ptr++] = (byte)(v >> 8);
            b[ptr++] = (byte)(v >> 16);
            b[ptr++] = (byte)(v >> 24);
            b[ptr++] = (byte)(v >> 32);
            b[ptr++] = (byte)(v >> 40);
            b[ptr++] = (byte)(v >> 48);
            b[ptr++] = (byte)(v >> 56);
        }
        /// <summary>
        /// Uses the byte order BitConverter gives on this machine, four bytes, advancing ptr.
        /// </summary>
        public static void WriteSingle(Byte[] b, ref int ptr, Single v)
        {
            var d = BitConverter.GetBytes(v);
            for (int i = 0; i < 4; i++)
            {
                b[ptr++] = d[i];
            }
        }
        /// <summary>
        /// Eight bytes in BitConverter's machine order, advancing ptr.
        /// </summary>
        public static void WriteDouble(Byte[] b, ref int ptr, double v)
        {
            var d = BitConverter.GetBytes(v);
            for (int i = 0; i < 8; i++)
            {
                b[ptr++] = d[i];
            }
        }
        /// <summary>
        /// Writes count copies of fillbyte and advances ptr; a count of zero or less writes
        /// nothing.
        /// </summary>
        public static void FillBytes(Byte[] b, ref int ptr, int count, Byte fillbyte)
        {
            for (int i = 0; i < count; i++)
            {
                b[ptr++] = fillbyte;
            }
        }


        #endregion utility routines

        #region Calcs Eng # Values

        /// <summary>
        /// Turns each channel's raw readings into timestamped engineering values and tracks
        /// MinValue and MaxValue. Channels are processed in an order where each
        /// temperature-compensation channel comes before the channels it compensates, because those
        /// read its values at the same index. It also sets _start and _end from the logger times.
        /// </summary>
        void CalculateEngValsTRJ(ref GraphLogger aa_GraphLogger)
        {
            try
            {
                DateTime thisTime = DateTime.SpecifyKind(aa_GraphLogger.FirstTime, DateTimeKind.Utc);
                if (aa_GraphLogger.NumberOfSavedReadings > 0)
                {

                    // The range ends at LastTime and starts (saved - 1) sample steps earlier; 10
                    // saved readings at 60 s put _start 540 s before LastTime.
                    TimeSpan sr = new TimeSpan(0, 0, ((int)aa_GraphLogger.SampleRate));
                    TimeSpan st = new TimeSpan(sr.Ticks * (aa_GraphLogger.NumberOfSavedReadings - 1));
                    this._end = DateTime.SpecifyKind(aa_GraphLogger.LastTime, DateTimeKind.Utc);
                    this._start = _end - st;
                    thisTime = this._start;
                }

                //raw temp comp channels should be first in list; 
                //    so need to sort order by israwchannel, probably have to recreate the list in the right order.
                List<GraphChannel> tempChannels = new List<GraphChannel>();

                // Uncompensated channels (TComp below zero) go first.
                foreach (GraphChannel gch in aa_GraphLogger.GraphChannelObjects)
                {
                    if (gch.TComp < 0)
                    {
                        tempChannels.Add(gch);
                    }
                }
                // A compensated channel is appended once its compensation channel is already in
                // the list. A channel whose compensation channel is not yet listed when visited is
                // left out and gets no engineering values.
                foreach (GraphChannel gch in aa_GraphLogger.GraphChannelObjects)
                {

                    foreach (GraphChannel ech in tempChannels)
                    {
                        if (ech.ChannelNumber == gch.TComp)
                        {
                            // The break right after Add is needed: continuing the inner foreach
                            // over tempChannels after changing it would throw.
                            tempChannels.Add(gch);
                            break;
                        }
                    }
                }
                // Fewer ordered channels than channels means some were left out; this only reports
                // it.
                if (tempChannels.Count < aa_GraphLogger.GraphChannelObjects.Count)
                {
                    ErrMsg("CalculateEngValsTRJ", "Mismatch in Tempcomp.");
                }
                foreach (GraphChannel gch in tempChannels)
                {
                    //Have to find the temptable first.
                    GraphChannel tableCh = null;
                    // Finds the compensation channel; it was processed earlier in this loop, so
                    // its values are already filled.
                    if (gch.TComp >= 0)
                    {
                        foreach (GraphChannel ech in tempChannels)
                        {
                            if (ech.ChannelNumber == gch.TComp)
                            {
                                tableCh = ech;
                                break;
                            }
                        }
                    }
                    for (long i =0;i < aa_GraphLogger.NumberOfReadings; i++)
                    {
                        Double tempval = 0;
                        if (tableCh == null)
                        {
                            tempval = gch.Equation.GetEngVal(gch.RawAsUShorts[i], null);
                        }
                        else
                        {
                            // Reads the compensation channel's value at the same reading index, so
                            // both channels must hold at least NumberOfReadings values.
                            tempval = gch.Equation.GetEngVal(gch.RawAsUShorts[i], tableCh.EngAsDoubles.ValuesList[(int)i].Value);
                        }
                        // Goes through the setters, so every new extreme raises MaxValue or
                        // MinValue and ValueRange notifications.
                        if (tempval > this.MaxValue)
                        {
                            this.MaxValue = tempval;
                        }
                        if (tempval < this.MinValue)
                        {
                            this.MinValue = tempval;
                        }
                        gch.EngAsDoubles.Add(new KeyValuePair<DateTime, Double>(DateTime.SpecifyKind(thisTime, DateTimeKind.Utc), tempval));
                        _end = thisTime.ToUniversalTime();
                        thisTime = thisTime.AddSeconds(aa_GraphLogger.SampleRate);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrMsg("CalculateEngValsTRJ", ex);
            }
        }

        /// <summary>
        /// Returns the channel's engineering value for one raw reading, or 0 after sending an error
        /// event when the conversion throws.
        /// </summary>
        public Double GetEngValTRJ(UInt16 aa_RawVal, GraphChannel gch)
        {
            try
            {
                return gch.GetEngVal(aa_RawVal);
            }
            catch (Exception ex)
            {
                ErrMsg("GetEngValTRJ", ex);
                return 0;
            }
        }

        #endregion Calcs Eng # Values

        #region ACREvent Handling
        /// <summary>
        /// Raises ACREventAbove to the owner when anyone listens; ErrMsg, DebugMsg and forwarded
        /// builder events all arrive here.
        /// </summary>
        public void OnACREventAbove(ACREventArgs e)
        {
            if (this.ACREventAbove != null)
            {
                this.ACREventAbove(this, e);
            }
        }
        private void OnACREventBelow(ACREventArgs e)
        {
            if (this.ACREventBelow != null)
            {
                this.ACREventBelow(this, e);
            }
        }
        /// <summary>
        /// Receives events from the owner. TimeChanged refreshes TimeRange so the displayed times
        /// pick up the change, and every event is then passed down through ACREventBelow.
        /// </summary>
        public void ACREventListenerAbove(Object sender, ACREventArgs e)
        {
            ACREventTypes aet = e.EventType;
            if (aet == ACREventTypes.TimeChanged)
            {
                OnPropertyChanged("TimeRange");
            }
            this.OnACREventBelow(e);
        }

        /// <summary>
        /// Passes events from a DLFBuilder straight up through ACREventAbove.
        /// </summary>
        public void ACREventListenerBelow(Object sender, ACREventArgs e)
        {
            this.OnACREventAbove(e);
        }
        #endregion
        #region Explicit send memo
        /// <summary>
        /// Each SendMemo overload wraps its arguments in MemoArgs and ends in the MemoArgs
        /// overload.
        /// </summary>
        public void SendMemo(String aa_Msg)
        {
            SendMemo(new MemoArgs(aa_Msg));
        }
        public void SendMemo(String aa_Msg, EMediatedMessageTypes aa_MsgType)
        {
            SendMemo(new MemoArgs(aa_Msg, aa_MsgType));
        }
        public void SendMemo(String aa_MsgHeader, String aa_Msg, EMediatedMessageTypes aa_MsgType)
        {
            SendMemo(new MemoArgs(aa_MsgHeader, aa_Msg, aa_MsgType));
        }
        public void SendMemo(String aa_MsgHeader, String aa_MsgHeaderResourced,
                             String aa_Msg, String aa_MsgResourced, EMediatedMessageTypes aa_MsgType)
        {
            SendMemo(new MemoArgs(aa_MsgHeader, aa_MsgHeaderResourced, aa_Msg, aa_MsgResourced, aa_MsgType));
        }
        /// <summary>
        /// Hands the memo to the Mediator; any exception from it is swallowed, so a memo never
        /// stops a load.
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
        #endregion Explicit send message
        #region MsgingHelperFunctions

        /// <summary>
        /// Wraps a payload and event type in ACREventArgs and sends it up through ACREventAbove.
        /// </summary>
        private void PostACRMsg(ACREventTypes msgType, object msg)
        {
            ACREventArgs newmsg = new ACREventArgs();
            newmsg.EventData = msg;
            newmsg.EventType = msgType;
            this.OnACREventAbove(newmsg);
        }

        /// <summary>
        /// The payload is two strings: the source prefixed with "GraphVM." and the message prefixed
        /// with "ERROR:".
        /// </summary>
        public void ErrMsg(string hdr, string msg)
        {
            String[] args = new String[2];
            args[0] = "GraphVM." + hdr;
            args[1] = "ERROR:" + msg;
            this.PostACRMsg(ACREventTypes.ErrorMsg, args);
        }

        /// <summary>
        /// Adds the line found by ACREventArgs.getErrLine to the exception message.
        /// </summary>
        public void ErrMsg(string hdr, Exception ex)
        {
            string[] args = new String[2];
            args[0] = "GraphVM." + hdr;
            args[1] = "ERROR:" + ex.Message + " at:" + ACREventArgs.getErrLine(ex);
            this.PostACRMsg(ACREventTypes.ErrorMsg, args);
        }

        /// <summary>
        /// Diagnostic payload of the same two-string form, without the "ERROR:" prefix.
        /// </summary>
        public void DebugMsg(string hdr, string msg)
        {
            String[] args = new String[2];
            args[0] = "GraphVM." + hdr;
            args[1] = msg;
            this.PostACRMsg(ACREventTypes.DiagnosticMsg, args);
        }
        #endregion MsgingHelperFunctions
        #region explicit send error
        /// <summary>
        /// Wraps the exception in ErrorArgs and ends in the ErrorArgs overload.
        /// </summary>
        public void SendError(Exception excpt)
        {
            SendError(new ErrorArgs(excpt));
        }
        /// <summary>
        /// Hands the error to the Mediator; exceptions from it are swallowed.
        /// </summary>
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
        #endregion explicit send error
    }
}

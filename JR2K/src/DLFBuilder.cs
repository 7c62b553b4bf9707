/*
 * Builds and reads DLF graph files, which are Jet databases holding logger, channel, axis and
 * graph-layout tables with compressed sample data. To write one, a caller sets the Ch* properties
 * and calls AddChannel, sets the Logger* properties and calls AddLogger, sets the title, unit,
 * range and zoom members, then calls SaveDLFFile. SaveDLFFile creates the schema through
 * CreateDLFDB and fills it from the single shared _logger. LoadDLFFile instead fills a fresh
 * DLFGraph and returns true only for one logger of a supported type with at most one channel whose
 * equation is known. The public methods catch their exceptions and report them through ACREvent as
 * two-string messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using ACR.ACRCommon;
using ACR.MelveDor;


namespace ACR.JR2K
{
    /// <summary>
    /// Keeps one working logger (_logger) for saving and one graph (_graph) for loading and axis
    /// collection; the two are separate, so a file read by LoadDLFFile is not what SaveDLFFile
    /// writes.
    /// </summary>
    public class DLFBuilder
    {
        /// <summary>
        /// One channel's samples as raw 16-bit readings plus the alarm, equation and calibration
        /// settings that make up a TBL_Channels row.
        /// </summary>
        public class DLFChannel
        {
            /// <summary>
            /// Samples in time order, one per logging interval; AddChannel copies them from
            /// ChRawData and LoadDLFFile takes them from the decompressed LOG_RawData blob.
            /// </summary>
            public ushort[] rawdata;
            public int ChannelNumber;
            public int ChannelType;
            public ACRDefaultUnitTypes unitType;
            public int subunit;
            /// <summary>
            /// Starts at the largest ushort while maxbyte starts at zero, so the first sample
            /// scanned replaces both; with no samples they keep these values, leaving minbyte above
            /// maxbyte.
            /// </summary>
            public ushort minbyte = ushort.MaxValue;
            public ushort maxbyte = 0;
            public int EquationNumber;
            public string Description;
            public ushort lowByteAlarm;
            public ushort highByteAlarm;
            public float lowEngAlarm;
            public float highEngAlarm;
            /// <summary>
            /// LoadDLFFile parses this with new Guid, so a malformed string makes the load fail
            /// through its outer catch.
            /// </summary>
            public string EqGUID = "";
            /// <summary>
            /// The defaults of -1 here and 1 for factSpan apply only to a channel built directly;
            /// AddChannel and LoadDLFFile both overwrite them.
            /// </summary>
            public int TCompCh = -1;
            public double lowCal;
            public double midCal;
            public double highCal;
            public double extCal;
            public double factOffset;
            public double factSpan = 1;
        }

        /// <summary>
        /// One logger's header fields and its channel list; SaveDLFFile writes it as the
        /// TBL_Loggers row plus one TBL_Channels row per channel.
        /// </summary>
        public class DLFLogger
        {
            public string Description { get; set; }
            public string Site { get; set; }
            public uint SN { get; set; }
            public int LoggerType { get; set; }
            public DateTime FirstReadingUTC { get; set; }
            public DateTime BackupTimeUTC { get; set; }
            /// <summary>
            /// Stored in the file as seconds in a single-precision column and rebuilt on load as
            /// ticks, at 10,000,000 ticks per second.
            /// </summary>
            public TimeSpan SampleInterval { get; set; }
            /// <summary>
            /// Samples per channel; the decompressors also use it to size each channel's array.
            /// </summary>
            public Int64 NumPoints { get; set; }
            public int NumChannels { get; set; }
            /// <summary>
            /// Held as text in memory and stored GZip-compressed in the LOG_XML column.
            /// </summary>
            public string XMLStatus { get; set; }

            /// <summary>
            /// Kept in AddChannel order; the value AddChannel returns is the new channel's position
            /// in this list.
            /// </summary>
            public List<DLFChannel> channels = new List<DLFChannel>();
        }

        /// <summary>
        /// A Y axis keyed by unit type; AddYAxis keeps at most one per unitType, while LoadDLFFile
        /// adds one per TBL_Axes row.
        /// </summary>
        public class DLFAxis
        {
            public double maxValue;
            public double minValue;
            public ACRDefaultUnitTypes unitType;
            public int subunit;
            public string caption;
        }

        /// <summary>
        /// What LoadDLFFile reads back and what AddYAxis and AddLogger append to; SaveDLFFile does
        /// not read from it.
        /// </summary>
        public class DLFGraph
        {
            public string GraphTitle;
            /// <summary>
            /// Read from INF_Version; LoadDLFFile uses the Old decoders for values below 1.8 and
            /// the GZip decoders otherwise.
            /// </summary>
            public float GraphVersion;
            public Int64 ZoomHPos;
            public Int64 ZoomPoints;
            public List<DLFLogger> loggers = new List<DLFLogger>();
            public List<DLFAxis> axes = new List<DLFAxis>();
        }


        /// <summary>
        /// Written as AXS_UnitNumber of the single axis row that SaveDLFFile creates.
        /// </summary>
        ACRDefaultUnitTypes _UnitType;
        public ACRDefaultUnitTypes UnitType { get { return _UnitType; } set { _UnitType = value; } }

        /// <summary>
        /// Starts empty so the getter does not return null before the first assignment.
        /// </summary>
        string _GraphTitle = "";
        public string GraphTitle
        {
            get { return _GraphTitle; }
            set
            {
                _GraphTitle = value;
                // Every occurrence is replaced, not only a trailing extension: "a.trj" becomes
                // "a.dlf" and "x.trj.trj" becomes "x.dlf.dlf".
                if (_GraphTitle.Contains(".trj"))
                    _GraphTitle = _GraphTitle.Replace(".trj", ".dlf");
            }
        }

        /// <summary>
        /// Created by the first AddChannel and reused by later calls, so all channels go into one
        /// logger; AddLogger and SaveDLFFile both depend on it existing.
        /// </summary>
        DLFLogger _logger;
        /// <summary>
        /// Created on demand by AddLogger or AddYAxis, and replaced wholesale by each LoadDLFFile
        /// call.
        /// </summary>
        DLFGraph _graph;
        /// <summary>
        /// Null until AddLogger, AddYAxis or LoadDLFFile has run.
        /// </summary>
        public DLFGraph dlfGraph { get { return _graph; } }

        #region Channel
        /// <summary>
        /// Staging values that each AddChannel call copies into a new DLFChannel; they persist
        /// between calls, so any value not reset carries over to the next channel.
        /// </summary>
        public string ChannelDescription { get; set; }
        public int ChannelNumber { get; set; }
        public int ChannelType { get; set; }
        public int ChEquNum { get; set; }
        public string ChGUID { get; set; }
        public int ChTempCompChannel { get; set; }
        public UInt16 ChLowByteAlarm { get; set; }
        public UInt16 ChHighByteAlarm { get; set; }
        public double ChLowCal { get; set; }
        public double ChMidCal { get; set; }
        public double ChHighCal { get; set; }
        public double ChExtCal { get; set; }
        public double ChFactSpan { get; set; }
        public double ChFactOffset { get; set; }

        /// <summary>
        /// Needs at least LoggerNumPoints entries; only that many are copied and any extra entries
        /// are ignored.
        /// </summary>
        public UInt16[] ChRawData { get; set; }
        #endregion

        #region Logger
        /// <summary>
        /// Staging values that AddLogger copies into _logger.
        /// </summary>
        public string LoggerDescription { get; set; }
        public string LoggerSite { get; set; }
        public uint LoggerSN { get; set; }
        public int LoggerType { get; set; }
        public DateTime LoggerFirstReadingUTC { get; set; }
        public TimeSpan LoggerSampleInterval { get; set; }
        /// <summary>
        /// Also read directly by AddChannel to size channel data and by SaveDLFFile to write the
        /// raw-data blob, so it must be set before AddChannel and left unchanged until the save.
        /// </summary>
        public Int32 LoggerNumPoints { get; set; }
        public int LoggerNumChannels { get; set; }
        public string LoggerXMLStatus { get; set; }
        #endregion


        /// <summary>
        /// Used only by SaveDLFFile: MaxValue and MinValue fill both the normal and zoomed Y limits
        /// of the axis row, and ZoomPos and ZoomCount fill the zoom columns of the graph row.
        /// </summary>
        public double MaxValue;
        public double MinValue;
        public Int64 ZoomPos;
        public Int64 ZoomCount;

        public DLFBuilder()
        {
        }

        /// <summary>
        /// Carries the error, status and diagnostic messages posted through PostACRMsg; EventData
        /// is a two-element string array holding the origin and the text.
        /// </summary>
        public event EventHandler<ACREventArgs> ACREvent;
        void OnACREvent(ACREventArgs e)
        {
            // With no subscribers the message is dropped, so failures then show only through
            // return values.
            if (ACREvent != null)
                ACREvent(this, e);
        }



        /// <summary>
        /// AddChannel - creates a new channel in the DLFLogger
        /// </summary>
        /// <returns>Channel number or -1 if an error occured</returns>
        public int AddChannel()
        {
            // Stays -1 unless the channel is actually added, including when copying the data
            // throws.
            int retVal = -1;

            try
            {
                // Only the first call creates the logger, which is why AddChannel must come before
                // AddLogger.
                if (_logger == null)
                    _logger = new DLFLogger();

                DLFChannel ch = new DLFChannel();

                ch.Description = ChannelDescription;
                ch.ChannelNumber = ChannelNumber;
                ch.ChannelType = ChannelType;
                ch.TCompCh = ChTempCompChannel;
                ch.EquationNumber = ChEquNum;
                ch.EqGUID = ChGUID;
                ch.highByteAlarm = ChHighByteAlarm;
                ch.lowByteAlarm = ChLowByteAlarm;
                ch.lowCal = ChLowCal;
                ch.midCal = ChMidCal;
                ch.highCal = ChHighCal;
                ch.extCal = ChExtCal;
                ch.factSpan = ChFactSpan;
                ch.factOffset = ChFactOffset;
                // Unit and subunit are fixed here rather than taken from properties; the saved
                // axis row gets its unit from UnitType instead.
                ch.subunit = 0;
                ch.unitType = ACRDefaultUnitTypes.None;
                // Sized from LoggerNumPoints; a ChRawData shorter than that throws
                // IndexOutOfRangeException in the loop, which is caught and gives -1 with nothing
                // added. Example: LoggerNumPoints 100 with 80 entries in ChRawData fails at index
                // 80.
                ch.rawdata = new ushort[LoggerNumPoints];

                // Copies the samples and tracks their range in one pass; samples 5, 2, 9 leave
                // minbyte 2 and maxbyte 9.
                for (int i = 0; i < LoggerNumPoints; i++)
                {
                    // A null ChRawData with LoggerNumPoints above zero throws here and the method
                    // returns -1.
                    ushort b = ChRawData[i];
                    if (b < ch.minbyte)
                        ch.minbyte = b;
                    if (b > ch.maxbyte)
                        ch.maxbyte = b;

                    ch.rawdata[i] = b;
                }

                // The channel is added only after the copy completes, so a failure never leaves a
                // partial channel in the list.
                _logger.channels.Add(ch);

                // The first channel returns 0, the second 1, and so on.
                retVal = _logger.channels.Count - 1;
            }
            catch (Exception ex)
            {
                ErrMsg("AddChannel", ex);
            }

            return retVal;
        }

        /// <summary>
        /// AddLogger - Adds field data to DLFLogger
        /// </summary>
        /// <returns>True for success, false for error</returns>
        public bool AddLogger()
        {
            bool retVal = false;

            try
            {
                // Creates the graph if needed but relies on _logger already existing; without an
                // earlier AddChannel the null reference is caught and false is returned.
                if (_graph == null)
                    _graph = new DLFGraph();

                // Overwrites the header fields of the logger AddChannel created; channels already
                // added stay in place.
                _logger.Description = LoggerDescription;
                _logger.FirstReadingUTC = LoggerFirstReadingUTC;
                _logger.LoggerType = LoggerType;
                _logger.NumChannels = LoggerNumChannels;
                _logger.NumPoints = LoggerNumPoints;
                _logger.SampleInterval = LoggerSampleInterval;
                _logger.Site = LoggerSite;
                _logger.SN = LoggerSN;
                _logger.XMLStatus = LoggerXMLStatus;

                // The same _logger object is added, not a copy, so a second call adds it again and
                // channels added later also appear in the graph's logger.
                _graph.loggers.Add(_logger);
                retVal = true;
            }
            catch (Exception ex)
            {
                ErrMsg("AddLogger", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Registers an axis for a unit type once; it returns false only if something throws.
        /// </summary>
        public bool AddYAxis(ACRDefaultUnitTypes AxisType, Int32 SelectedSubType = 0)
        {
            bool retVal = false;

            try
            {
                if (_graph == null)
                    _graph = new DLFGraph();

                DLFAxis ax = null;

                // Matches on unitType alone; SelectedSubType takes no part in the match.
                foreach (DLFAxis lax in _graph.axes)
                {
                    if (lax.unitType == AxisType)
                    {
                        ax = lax;
                        break;
                    }
                }

                // An existing axis keeps its original subunit, so a repeat call with another
                // SelectedSubType changes nothing and still returns true.
                if (ax == null)
                {
                    ax = new DLFAxis();
                    ax.unitType = AxisType;
                    ax.subunit = SelectedSubType;
                    _graph.axes.Add(ax);
                }

                retVal = true;
            }
            catch (Exception ex)
            {
                ErrMsg("AddYAxis", ex);
            }
            return retVal;
        }

        // load an existing DLF File
        public bool LoadDLFFile(string filename)
        {
            // Ends as bValid, so an unsupported logger type, unknown equation, extra channel or
            // extra logger returns false, as does a file whose TBL_Loggers is empty.
            bool retValue = false;
            try
            {
                // Each check sets this; the last check reached decides the result.
                bool bValid = false;

                // create the graph to which to add stuff
                _graph = new DLFGraph();

                // The connection is disposed by using, while readers are closed explicitly; on an
                // exception the outer catch reports it and the method returns false.
                using (OleDbConnection cn = new OleDbConnection())
                {
                    cn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;" +
                        "Data Source=" + filename + ";" +
                        "Jet OLEDB:Database Password=PASSWORD_PLACEHOLDER";
                    cn.Open();

                    // get the version
                    OleDbDataReader reader = null;
                    OleDbCommand cmd = new OleDbCommand("SELECT * FROM TBL_Information", cn);
                    reader = cmd.ExecuteReader();
                    // Only the first row is read; the version has to be known before the logger
                    // blobs, whose decoding depends on it.
                    while (reader.Read())
                    {
                        // GetFloat requires a single-precision column, as CreateDLFDB defines it;
                        // a column of another type throws and the load fails.
                        _graph.GraphVersion = reader.GetFloat(reader.GetOrdinal("INF_Version"));
                        break;
                    }
                    reader.Close();

                    // get the Y Axes
                    cmd = new OleDbCommand("SELECT * FROM TBL_Axes", cn);
                    reader = cmd.ExecuteReader();
                    // One DLFAxis per row, added without the unit de-duplication that AddYAxis
                    // applies.
                    while (reader.Read())
                    {
                        DLFAxis ax = new DLFAxis();
                        ax.caption = reader["AXS_UnitName"].ToString();
                        ax.maxValue = reader.GetDouble(reader.GetOrdinal("AXS_MaxY"));
                        ax.minValue = reader.GetDouble(reader.GetOrdinal("AXS_MinY"));
                        ax.subunit = reader.GetInt32(reader.GetOrdinal("AXS_SubUnitNumber"));
                        // The stored integer is cast straight to the enum with no range check.
                        ax.unitType = (ACRDefaultUnitTypes)reader.GetInt32(reader.GetOrdinal("AXS_UnitNumber"));
                        _graph.axes.Add(ax);
                    }
                    reader.Close();

                    // get the graph settings
                    cmd = new OleDbCommand("SELECT * FROM TBL_GRAPH", cn);
                    reader = cmd.ExecuteReader();
                    // If there are several rows, the values of the last one win.
                    while (reader.Read())
                    {
                        _graph.GraphTitle = reader["GRA_MainTitle"].ToString();
                        _graph.ZoomHPos = reader.GetInt32(reader.GetOrdinal("GRA_ZoomHPos"));
                        _graph.ZoomPoints = reader.GetInt32(reader.GetOrdinal("GRA_ZoomPoints"));
                    }
                    reader.Close();

                    // get the loggers
                    cmd = new OleDbCommand("SELECT * FROM TBL_Loggers", cn);
                    reader = cmd.ExecuteReader();
                    // Holds LOG_Number of the current row, which selects that logger's channel
                    // rows.
                    int logNum = 0;
                    while (reader.Read())
                    {
                        DLFLogger lg = new DLFLogger();
                        lg.Description = reader["LOG_Name"].ToString();
                        lg.Site = reader["LOG_Location"].ToString();
                        lg.SN = (uint)reader.GetInt32(reader.GetOrdinal("LOG_SerialNumber"));
                        lg.LoggerType = reader.GetInt32(reader.GetOrdinal("LOG_Type"));

                        // check for valid loggers
                        if ((lg.LoggerType != 300) && (lg.LoggerType != 801) && (lg.LoggerType != 802) && (lg.LoggerType != 101))
                        {
                            // Any other type stops the logger loop at once, so this logger is
                            // neither decoded nor added to the graph.
                            bValid = false;
                            // The message goes through ACRDialog with the DialogBackground brush
                            // from App.Current.Resources, which ties loading to a running WPF
                            // application; if that resource is not a SolidColorBrush, the as cast
                            // passes null.
                            ACRDialog.ShowInfoMessage("Load DLF File Error",
                                string.Format("This version does not support DLF files of this logger type ({0}).", lg.LoggerType),
                                App.Current.Resources["DialogBackground"] as System.Windows.Media.SolidColorBrush);

                            break;
                        }
                        else
                            bValid = true;

                        lg.FirstReadingUTC = reader.GetDateTime(reader.GetOrdinal("LOG_StartTime"));
                        lg.BackupTimeUTC = reader.GetDateTime(reader.GetOrdinal("LOG_BackupTime"));

                        // LOG_SampleRate holds seconds as a float, and multiplying by 1e7 gives
                        // ticks. Example: 60 seconds gives 600,000,000 ticks, a one-minute
                        // TimeSpan.
                        lg.SampleInterval = new TimeSpan((Int64)(reader.GetFloat(reader.GetOrdinal("LOG_SampleRate")) * 1e7f));
                        lg.NumPoints = reader.GetInt32(reader.GetOrdinal("LOG_Samples"));
                        // LOG_Channels is a small-integer column, hence GetInt16.
                        lg.NumChannels = reader.GetInt16(reader.GetOrdinal("LOG_Channels"));

                        // decompress logger's XMLStatus
                        Int32 dataLength = reader.GetInt32(reader.GetOrdinal("LOG_RawDataSize"));
                        // The version chooses the XML decoder: a file marked 1.7 goes to
                        // DecompressXMLOld, while 1.8, the value SaveDLFFile writes, goes to the
                        // GZip reader.
                        if (_graph.GraphVersion < 1.8f)
                            lg.XMLStatus = DecompressXMLOld((byte[])reader["LOG_XML"]);
                        else
                            lg.XMLStatus = DecompressXML(new MemoryStream((byte[])reader["LOG_XML"]));

                        // decompress the raw data
                        ArrayList alRawData;
                        // Both decoders return one ushort array per channel, each NumPoints long,
                        // or null if decoding threw; a null list makes the channel loop below
                        // throw when the logger has channel rows, and the load returns false.
                        if (_graph.GraphVersion < 1.8f)
                            alRawData = DecompressDataOld((byte[])reader["LOG_RawData"], lg.NumChannels, lg.NumPoints);
                        else
                            alRawData = DecompressData(new MemoryStream((byte[])reader["LOG_RawData"]), lg.NumChannels, lg.NumPoints);

                        // get the channels
                        logNum = reader.GetInt32(reader.GetOrdinal("LOG_Number"));
                        // Channels are matched to the decoded arrays by the order in which the
                        // reader returns their rows, not by CHA_Number.
                        lg.channels = new List<DLFChannel>();
                        // OleDb binds parameters by position, so the name @1 serves only as a
                        // label for the single value.
                        OleDbCommand cmd2 = new OleDbCommand("SELECT * FROM TBL_Channels WHERE CHA_LoggerNumber=@1", cn);
                        cmd2.Parameters.AddWithValue("@1", logNum);
                        OleDbDataReader reader2 = cmd2.ExecuteReader();

                        int index = 0;
                        while (reader2.Read())
                        {
                            DLFChannel ch = new DLFChannel();

                            // A channel row beyond the number of decoded arrays throws
                            // ArgumentOutOfRangeException, which the outer handler catches.
                            ch.rawdata = (UInt16[])alRawData[index++];
                            ch.maxbyte = 0;
                            ch.minbyte = ushort.MaxValue;
                            // Recomputes the range from the loaded samples, as AddChannel does for
                            // new data.
                            for (int i = 0; i < ch.rawdata.Length; i++)
                            {
                                if (ch.rawdata[i] > ch.maxbyte)
                                    ch.maxbyte = ch.rawdata[i];

                                if (ch.rawdata[i] < ch.minbyte)
                                    ch.minbyte = ch.rawdata[i];

                            }
                            ch.ChannelNumber = reader2.GetInt32(reader2.GetOrdinal("CHA_Number"));
                            ch.ChannelType = reader2.GetInt32(reader2.GetOrdinal("CHA_Type"));

                            ch.EquationNumber = reader2.GetInt32(reader2.GetOrdinal("CHA_Equation"));
                            // GetString throws on a null CHA_EquationGUID, which fails the whole
                            // load.
                            ch.EqGUID = reader2.GetString(reader2.GetOrdinal("CHA_EquationGUID"));

                            // Looks the GUID up in the equation registry; the unit type is copied
                            // only when an equation is found, otherwise unitType keeps its default
                            // value.
                            iACREquation eq = ACREquation.Main.GetEquation(new Guid(ch.EqGUID));
                            if (eq != null)
                                ch.unitType = eq.UnitType;

                            string invalidGUID = "00000000000000000000000000000000";
                            if (!bValid)
                                break;
                            else if ((eq == null) || (eq.GUID.ToString("N") == invalidGUID))
                            {
                                // An unknown equation stops reading this logger's channels; the
                                // logger is still added to the graph below before the logger loop
                                // ends.
                                bValid = false;
                                ACRDialog.ShowInfoMessage("Load DLF File Error",
                                    string.Format("This version does not support DLF files of this equation type ({0}).", invalidGUID),
                                    App.Current.Resources["DialogBackground"] as System.Windows.Media.SolidColorBrush);

                                break;
                            }
                            else
                                bValid = true;

                            // The remaining fields are read only after the equation check passes,
                            // so a rejected channel is not added to the list.
                            ch.TCompCh = reader2.GetInt32(reader2.GetOrdinal("CHA_Compensation"));
                            ch.Description = reader2.GetString(reader2.GetOrdinal("CHA_Description"));
                            // The alarm columns are single-precision; casting to ushort drops any
                            // fraction, so 123.7 becomes 123.
                            ch.highByteAlarm = (ushort)reader2.GetFloat(reader2.GetOrdinal("CHA_AlarmHigh"));
                            ch.lowByteAlarm = (ushort)reader2.GetFloat(reader2.GetOrdinal("CHA_AlarmLow"));
                            ch.lowCal = reader2.GetDouble(reader2.GetOrdinal("CHA_LowCal"));
                            ch.midCal = reader2.GetDouble(reader2.GetOrdinal("CHA_MidCal"));
                            ch.highCal = reader2.GetDouble(reader2.GetOrdinal("CHA_HighCal"));
                            ch.extCal = reader2.GetDouble(reader2.GetOrdinal("CHA_ExtCal"));
                            ch.factOffset = reader2.GetDouble(reader2.GetOrdinal("CHA_FactZero"));
                            ch.factSpan = reader2.GetDouble(reader2.GetOrdinal("CHA_FactSpan"));
                            // The channel joins the list before the count check, so a second
                            // channel is present in the loaded graph even though the load then
                            // fails.
                            lg.channels.Add(ch);

                            if (!bValid)
                                break;

                            // Only one channel is supported: the second row makes the count 2 and
                            // ends the load with false. A logger with no channel rows passes,
                            // since this check is never reached.
                            if (lg.channels.Count != 1)
                            {
                                bValid = false;
                                ACRDialog.ShowInfoMessage("Load DLF File Error",
                                    "This version does not support DLF files with more than one channel.",
                                    App.Current.Resources["DialogBackground"] as System.Windows.Media.SolidColorBrush);

                                break;
                            }
                            else
                                bValid = true;
                        }
                        reader2.Close();

                        // Added even when a check failed, so dlfGraph can hold partial data after
                        // a false return.
                        _graph.loggers.Add(lg);

                        if (!bValid)
                            break;

                        // A second logger row ends the load with false; it has already been added,
                        // so the graph then holds two loggers.
                        if (_graph.loggers.Count != 1)
                        {
                            bValid = false;
                            ACRDialog.ShowInfoMessage("Load DLF File Error",
                                "This version does not support DLF files with more than one logger.",
                                App.Current.Resources["DialogBackground"] as System.Windows.Media.SolidColorBrush);

                            break;

                        }

                    }
                    // Reached on both a normal end of the logger loop and a break from it.
                    reader.Close();
                }

                // Any exception skips this line, leaving retValue false.
                retValue = bValid;
            }
            catch (Exception ex)
            {
                ErrMsg("LoadDLFFile", ex);
            }
            return retValue;
        }

        /// <summary>
        /// Reads a GZip stream holding an Int32 count followed by that many UInt16 samples
        /// interleaved by channel, and splits them into one array per channel. Example with two
        /// channels and values a, b, c, d: channel 0 gets a and c, channel 1 gets b and d. A count
        /// larger than numChannels times ptsPerChannel runs past an array end, and with numChannels
        /// 0 the first value fails; either way the error is reported and null returned. A smaller
        /// count leaves the tail of each array zero.
        /// </summary>
        ArrayList DecompressData(MemoryStream stream, int numChannels, Int64 ptsPerChannel)
        {
            ArrayList alRetVal = null;

            try
            {
                // Disposing the GZipStream also closes the MemoryStream that was passed in.
                using (GZipStream gzs = new GZipStream(stream, CompressionMode.Decompress))
                {
                    using (BinaryReader brReader = new BinaryReader(gzs))
                    {
                        Int32 numValues = brReader.ReadInt32();

                        alRetVal = new ArrayList();
                        int curChannel = 0;
                        Int64 curPointInChannel = 0;

                        // All arrays are allocated first, so channels that receive no values still
                        // come back zero-filled.
                        for (int j = 0; j < numChannels; j++)
                        {
                            ushort[] us = new ushort[ptsPerChannel];
                            alRetVal.Add(us);
                        }

                        for (int j = 0; j < numValues; j++)
                        {
                            ((ushort[])alRetVal[curChannel])[curPointInChannel] = brReader.ReadUInt16();
                            curChannel++;
                            // Moves to the next time point once each channel has received a value
                            // for the current one.
                            if (curChannel == numChannels)
                            {
                                curChannel = 0;
                                curPointInChannel++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrMsg("DecompressData", ex);
                alRetVal = null;
            }

            return alRetVal;
        }

        /// <summary>
        /// Skips leading bytes of the blob, inflates the rest with DeflateStream, then splits the
        /// values per channel exactly as DecompressData does.
        /// </summary>
        ArrayList DecompressDataOld(byte[] rawBlob, int numChannels, Int64 ptsPerChannel)
        {
            ArrayList alRetVal = null;
            try
            {
                // Tests bit 5 of the blob's second byte; BitArray numbers the bits of a byte from
                // the least significant, so this is the 0x20 bit.
                BitArray blCheck = new BitArray(new byte[] { rawBlob[1] });
                byte[] deflateData;
                // The copy always starts at offset 2; when the bit is set it is four bytes shorter
                // and so also leaves off the blob's last four bytes. Example: a 100-byte blob
                // gives 94 bytes (offsets 2 to 95) with the bit set and 98 bytes otherwise. A blob
                // too short for the chosen length makes the size negative, which throws and
                // returns null.
                if (blCheck[5])
                    deflateData = new byte[rawBlob.Length - 6];
                else
                    deflateData = new byte[rawBlob.Length - 2];

                Array.Copy(rawBlob, 2, deflateData, 0, deflateData.Length);

                // uncompress the blob data
                using (MemoryStream ms = new MemoryStream(deflateData))
                {
                    using (var ds = new DeflateStream(ms, CompressionMode.Decompress))
                    {
                        using (var reader = new BinaryReader(ds))
                        {
                            // After inflating, the data has the same
                            // count-then-interleaved-samples layout that DecompressData reads.
                            Int32 numValues = reader.ReadInt32();
                            alRetVal = new ArrayList();
                            int curChannel = 0;
                            Int64 curPointInChannel = 0;

                            for (int i = 0; i < numChannels; i++)
                            {
                                ushort[] us = new ushort[ptsPerChannel];
                                alRetVal.Add(us);
                            }

                            for (int i = 0; i < numValues; i++)
                            {
                                ((ushort[])alRetVal[curChannel])[curPointInChannel] = reader.ReadUInt16();
                                curChannel++;
                                if (curChannel == numChannels)
                                {
                                    curChannel = 0;
                                    curPointInChannel++;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrMsg("DecompressDataOld", ex);
                alRetVal = null;
            }
            return alRetVal;
        }

        // DeCompress incoming data to form XMLStatus
        string DecompressXML(MemoryStream stream)
        {
            string retStr = "";
            try
            {
                using (GZipStream gzs = new GZipStream(stream, CompressionMode.Decompress))
                {
                    using (StreamReader sr = new StreamReader(gzs))
                    {
                        retStr = sr.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrMsg("DecompressXML", ex);
                retStr = "";
            }
            return retStr;
        }

        string DecompressXMLOld(byte[] rawBlob)
        {

            return string.Empty;
        }

        /// <summary>
        /// Save all tables to a DLF file
        /// </summary>
        /// <param name="filename">The filename</param>
        /// <returns>True for success</returns>
        public bool SaveDLFFile(string filename)
        {
            // Becomes true only after every adapter Update has run; any other outcome deletes the
            // new file further down.
            bool bRetVal = false;
            try
            {
                // The existing file is removed first so CreateDLFDB builds a new database in its
                // place; if the delete throws, the error is reported and false returned with the
                // old file left as it was.
                if (File.Exists(filename))
                    File.Delete(filename);

                // Progress goes out as status messages at each stage of the save.
                StatusMsg("SaveDLFFile", "Saving file as " + filename + "...");

                // CreateDLFDB reports its own errors; the else branch adds one more message naming
                // the file.
                if (CreateDLFDB(filename))
                {
                    StatusMsg("SaveDLFFile", "...created tables...");

                    using (OleDbConnection oConn = new OleDbConnection())
                    {
                        oConn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;" +
                            "Data Source=" + filename + ";" +
                            "Jet OLEDB:Database Password=PASSWORD_PLACEHOLDER";
                        oConn.Open();

                        // Filling each adapter from the empty tables loads just their column
                        // schema into the DataSet, so NewRow gives rows with the file's columns,
                        // and the command builders supply the INSERT statements that Update needs.
                        using (DataSet ds = new DataSet())
                        {

                            OleDbDataAdapter tbl_info = new OleDbDataAdapter("Select * from TBL_Information;", oConn);
                            OleDbCommandBuilder tbl_infoBuilder = new OleDbCommandBuilder(tbl_info);
                            tbl_info.Fill(ds, "TBL_Information");

                            OleDbDataAdapter tbl_loggers = new OleDbDataAdapter("Select * from TBL_Loggers;", oConn);
                            OleDbCommandBuilder tbl_loggersBuilder = new OleDbCommandBuilder(tbl_loggers);
                            tbl_loggers.Fill(ds, "TBL_Loggers");

                            OleDbDataAdapter tbl_channels = new OleDbDataAdapter("Select * from TBL_Channels;", oConn);
                            OleDbCommandBuilder tbl_channelsBuilder = new OleDbCommandBuilder(tbl_channels);
                            tbl_channels.Fill(ds, "TBL_Channels");

                            // TBL Graph
                            OleDbDataAdapter tbl_graph = new OleDbDataAdapter("Select * from TBL_Graph;", oConn);
                            OleDbCommandBuilder tbl_graphBuilder = new OleDbCommandBuilder(tbl_graph);
                            tbl_graph.Fill(ds, "TBL_Graph");

                            // TBL_Axes
                            OleDbDataAdapter tbl_axes = new OleDbDataAdapter("Select * from TBL_Axes;", oConn);
                            OleDbCommandBuilder tbl_axesBuilder = new OleDbCommandBuilder(tbl_axes);
                            tbl_axes.Fill(ds, "TBL_Axes");

                            // TBL_Comments
                            OleDbDataAdapter tbl_comments = new OleDbDataAdapter("Select * from TBL_Comments;", oConn);
                            OleDbCommandBuilder tbl_commentsBuilder = new OleDbCommandBuilder(tbl_comments);
                            tbl_comments.Fill(ds, "TBL_Comments");

                            // TBL_Equations
                            OleDbDataAdapter tbl_equations = new OleDbDataAdapter("Select * from TBL_Equations;", oConn);
                            OleDbCommandBuilder tbl_equationsBuilder = new OleDbCommandBuilder(tbl_equations);
                            tbl_equations.Fill(ds, "TBL_Equations");

                            // TBL_Compound
                            OleDbDataAdapter tbl_compound = new OleDbDataAdapter("Select * from TBL_Compound;", oConn);
                            OleDbCommandBuilder tbl_compoundBuilder = new OleDbCommandBuilder(tbl_compound);
                            tbl_compound.Fill(ds, "TBL_Compound");

                            // TBL_Extra
                            OleDbDataAdapter tbl_extra = new OleDbDataAdapter("Select * from tbl_extra;", oConn);
                            OleDbCommandBuilder tbl_extraBuilder = new OleDbCommandBuilder(tbl_extra);
                            tbl_extra.Fill(ds, "tbl_extra");

                            // TBL_Sun
                            OleDbDataAdapter tbl_sun = new OleDbDataAdapter("Select * from tbl_sun;", oConn);
                            OleDbCommandBuilder tbl_sunBuilder = new OleDbCommandBuilder(tbl_sun);
                            tbl_sun.Fill(ds, "tbl_sun");

                            // TBL_Equ - holds the channel description
                            OleDbDataAdapter tbl_equ = new OleDbDataAdapter("Select * from tbl_equ;", oConn);
                            OleDbCommandBuilder tbl_equBuilder = new OleDbCommandBuilder(tbl_equ);
                            tbl_equ.Fill(ds, "tbl_equ");

                            // The inner try reports errors here and leaves bRetVal false, while
                            // its finally still disposes the adapters.
                            try
                            {
                                StatusMsg("SaveDLFFile", "...saving data to adapters...");

                                // write the info row
                                DataRow newRow = ds.Tables["TBL_Information"].NewRow();
                                // LoadDLFFile uses the Old decoders only for versions below 1.8,
                                // so this value makes it read the blobs written here through the
                                // GZip path.
                                newRow["INF_Version"] = 1.8f; // reflect the bump to version 1.8
                                newRow["INF_Validation"] = 0.0f; // THis is the value for an older version - for comaptibility with the legacy code update
                                ds.Tables["TBL_Information"].Rows.Add(newRow);

                                // write the logger row
                                newRow = ds.Tables["TBL_Loggers"].NewRow();
                                // Must match CHA_LoggerNumber of the channel rows, because
                                // LoadDLFFile selects channels by this number.
                                newRow["LOG_Number"] = 0; // zero based
                                // The serial number is stored twice. The double column holds any
                                // uint exactly, while LOG_SerialNumber is a 4-byte integer column
                                // that takes its bits as an int, which LoadDLFFile casts back.
                                newRow["LOG_SerialNumberDbl"] = (double)_logger.SN;
                                newRow["LOG_SerialNumber"] = unchecked((int)_logger.SN);
                                // Name and site are cut to 32 characters, the width of the
                                // LOG_Name and LOG_Location columns; a null description or site
                                // throws here and fails the save.
                                string temp = _logger.Description;
                                if (temp.Length > 32)
                                    temp = temp.Substring(0, 32);

                                newRow["LOG_Name"] = temp;
                                newRow["LOG_Type"] = _logger.LoggerType;
                                temp = _logger.Site;
                                if (temp.Length > 32)
                                    temp = temp.Substring(0, 32);

                                newRow["LOG_Location"] = temp;
                                // Stored as seconds in a single-precision column; LoadDLFFile
                                // multiplies it back into ticks.
                                newRow["LOG_SampleRate"] = _logger.SampleInterval.TotalSeconds;
                                newRow["LOG_Channels"] = _logger.NumChannels;
                                newRow["LOG_Samples"] = _logger.NumPoints;
                                newRow["LOG_StartTime"] = _logger.FirstReadingUTC;
                                // The end time is the timestamp of the last sample: 10 points at
                                // 60 seconds give the start plus 9 minutes. With NumPoints 0 the
                                // multiplier is -1 and the end falls one interval before the
                                // start.
                                newRow["LOG_EndTime"] = _logger.FirstReadingUTC + (new TimeSpan(_logger.SampleInterval.Ticks * (_logger.NumPoints - 1)));
                                newRow["LOG_BackupTime"] = DateTime.UtcNow; // set the time of the dlf file generation as the backup time
                                newRow["LOG_RangeSize"] = 0;
                                newRow["LOG_RangeResistor"] = 0;
                                newRow["LOG_RangeGain"] = 0;
                                newRow["LOG_RangeOffset"] = 0;
                                newRow["LOG_LogMethod"] = 0;
                                // The blob holds the Int32 sample count followed by each sample of
                                // channel 0 as two bytes, the one-channel form of the layout
                                // DecompressData splits. BinaryReader reads little-endian while
                                // BitConverter writes in machine order, so the two agree on
                                // little-endian hosts. Example: 3 samples give 4 + 6 = 10 bytes
                                // before compression.
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    using (GZipStream gzs = new GZipStream(ms, CompressionMode.Compress, true))
                                    {
                                        // The count comes from LoggerNumPoints rather than
                                        // _logger.NumPoints; AddLogger copies one into the other,
                                        // so they agree unless the property changes after
                                        // AddLogger.
                                        gzs.Write(BitConverter.GetBytes(LoggerNumPoints), 0, 4);
                                        for (int i = 0; i < LoggerNumPoints; i++)
                                        {
                                            // Only the first channel's data is written; GetBytes
                                            // of a ushort yields the two bytes written.
                                            gzs.Write(BitConverter.GetBytes(_logger.channels[0].rawdata[i]), 0, 2);
                                        }
                                        // Closing writes the last compressed block and the GZip
                                        // trailer into ms; leaveOpen keeps ms usable, so ToArray
                                        // below sees the complete stream.
                                        gzs.Close();
                                    }
                                    newRow["LOG_RawData"] = ms.ToArray();
                                    // The compressed length in bytes, equal to the length of the
                                    // array just stored.
                                    newRow["LOG_RawDataSize"] = ms.Length;
                                }

                                // Disposing the StreamWriter closes the GZipStream, which finishes
                                // the compressed data before ToArray copies it out of ms.
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    using (GZipStream gzs = new GZipStream(ms, CompressionMode.Compress, true))
                                    {
                                        using (StreamWriter bw = new StreamWriter(gzs))
                                        {
                                            // Plain UTF-8 text with no length prefix, as
                                            // DecompressXML reads the whole stream back as text.
                                            bw.Write(_logger.XMLStatus);
                                            bw.Flush();
                                        }
                                    }
                                    newRow["LOG_XML"] = ms.ToArray();
                                }
                                // The row joins the DataSet only after both blobs are set; nothing
                                // reaches the file until the Update calls below.
                                ds.Tables["TBL_Loggers"].Rows.Add(newRow);


                                // write the channel records
                                for (int i = 0; i < _logger.NumChannels; i++)
                                {
                                    // Indexed up to NumChannels, so that count must not exceed the
                                    // number of added channels, or the save fails and the file is
                                    // deleted.
                                    DLFChannel dlfCh = _logger.channels[i];

                                    newRow = ds.Tables["TBL_Channels"].NewRow();
                                    // Zero ties each channel to the logger row written with
                                    // LOG_Number 0.
                                    newRow["CHA_LoggerNumber"] = 0;
                                    newRow["CHA_Number"] = dlfCh.ChannelNumber;
                                    newRow["CHA_Show"] = true;
                                    newRow["CHA_Description"] = dlfCh.Description;
                                    newRow["CHA_Type"] = dlfCh.ChannelType;

                                    // An alarm counts as enabled whenever its raw value is above
                                    // zero, so a threshold of 0 is saved as disabled.
                                    newRow["CHA_AlarmLowEnabled"] = (dlfCh.lowByteAlarm > 0);
                                    newRow["CHA_AlarmHighEnabled"] = (dlfCh.highByteAlarm > 0);
                                    newRow["CHA_AlarmPlot"] = true;
                                    // Raw ushort thresholds go into single-precision columns;
                                    // every ushort value fits a float exactly, so loading returns
                                    // the same number.
                                    newRow["CHA_AlarmHigh"] = dlfCh.highByteAlarm;
                                    newRow["CHA_AlarmLow"] = dlfCh.lowByteAlarm;

                                    newRow["CHA_Equation"] = dlfCh.EquationNumber;
                                    newRow["CHA_EquationGUID"] = dlfCh.EqGUID;
                                    newRow["CHA_Compensation"] = dlfCh.TCompCh;
                                    newRow["CHA_HighCal"] = dlfCh.highCal;
                                    newRow["CHA_MidCal"] = dlfCh.midCal;
                                    newRow["CHA_LowCal"] = dlfCh.lowCal;
                                    newRow["CHA_ExtCal"] = dlfCh.extCal;
                                    newRow["CHA_FactZero"] = dlfCh.factOffset;
                                    newRow["CHA_FactSpan"] = dlfCh.factSpan;
                                    newRow["CHA_Axis"] = 0;
                                    newRow["CHA_Subset"] = 0;
                                    newRow["CHA_LineColor"] = -65536;
                                    newRow["CHA_LineStyle"] = 9;
                                    // Each channel gets its own symbol number, equal to its index
                                    // in the list.
                                    newRow["CHA_LineSymbol"] = i;
                                    ds.Tables["TBL_Channels"].Rows.Add(newRow);
                                }



                                // write the graph record
                                newRow = ds.Tables["TBL_Graph"].NewRow();
                                // Uses the title property, whose setter has already turned .trj
                                // into .dlf.
                                newRow["GRA_MainTitle"] = GraphTitle;
                                newRow["GRA_MainTitleFont"] = "Arial";
                                newRow["GRA_MainTitleSize"] = 14.25;
                                newRow["GRA_MainTitleBold"] = true;
                                newRow["GRA_MainTitleItalic"] = false;
                                newRow["GRA_MainTitleUnderline"] = false;
                                newRow["GRA_SubTitleTop"] = "";
                                newRow["GRA_SubTitleBottom"] = "";
                                newRow["GRA_SubTitleFont"] = "Arial";
                                newRow["GRA_SubTitleSize"] = 11.25;
                                newRow["GRA_SubTitleBold"] = false;
                                newRow["GRA_SubTitleItalic"] = false;
                                newRow["GRA_SubTitleUnderline"] = false;
                                newRow["GRA_LegendAxesFont"] = "Arial";
                                newRow["GRA_LegendAxesSize"] = 11.25;
                                newRow["GRA_LegendAxesBold"] = false;
                                newRow["GRA_LegendAxesItalic"] = false;
                                newRow["GRA_LegendAxesUnderline"] = false;
                                // LoadDLFFile reads this column back unchanged into ZoomHPos, so
                                // the stored value is ZoomPos plus one.
                                newRow["GRA_ZoomHPos"] = (ZoomPos + 1); // ZERO based
                                // ZoomCount is Int64 but the column is a 4-byte integer, so the
                                // value must fit an Int32.
                                newRow["GRA_ZoomPoints"] = ZoomCount;
                                newRow["GRA_ZoomStyle"] = 1;
                                newRow["GRA_GridLineControl"] = 0;
                                newRow["GRA_GridLineStyle"] = 2;
                                newRow["GRA_GridInFront"] = false;
                                newRow["GRA_GridLinesX"] = 10;
                                newRow["GRA_GridLinesY"] = 10;
                                newRow["GRA_GridLinesMinorY"] = 5;
                                newRow["GRA_LegendLocation"] = 0;
                                newRow["GRA_DataShadows"] = 0;
                                newRow["GRA_BorderStyle"] = 1;
                                newRow["GRA_ViewingStyle"] = 0;
                                newRow["GRA_QuickStyle"] = 0;
                                newRow["GRA_HideYAxis"] = false;
                                newRow["GRA_ShowLegend"] = true;
                                newRow["GRA_MarkDataPoints"] = false;
                                newRow["GRA_HideComments"] = false;
                                newRow["GRA_YAxisOnRight"] = false;
                                newRow["GRA_ClrDskFg"] = -16777216;
                                newRow["GRA_ClrDskBg"] = -1;
                                newRow["GRA_ClrGrpFg"] = -16777216;
                                newRow["GRA_ClrGrpBg"] = -1;
                                newRow["GRA_ClrGrpShadow"] = -5192482;
                                newRow["GRA_ClrTblFg"] = -256;
                                newRow["GRA_ClrTblBg"] = -16776961;
                                newRow["GRA_ShowLogo"] = false;
                                newRow["GRA_LogoFile"] = " ";
                                newRow["GRA_XDIVAUTO"] = true;
                                ds.Tables["TBL_Graph"].Rows.Add(newRow);

                                // write the axes row
                                newRow = ds.Tables["TBL_Axes"].NewRow();
                                newRow["AXS_Number"] = 0;   // ZERO based
                                // The single axis row comes from UnitType, MaxValue and MinValue,
                                // not from the axis list AddYAxis fills; its name, subunit and
                                // symbol fields are fixed values whatever UnitType holds.
                                newRow["AXS_UnitNumber"] = (int)UnitType;
                                newRow["AXS_UnitName"] = "Temperature";
                                newRow["AXS_SubUnitNumber"] = 1;
                                newRow["AXS_SubUnitSymbol"] = "°C";
                                newRow["AXS_SubUnitScale"] = 1;
                                newRow["AXS_SubUnitOffset"] = 0;
                                newRow["AXS_Precision"] = 2;
                                newRow["AXS_PlotStyle"] = 0;
                                newRow["AXS_Scale"] = 0;
                                newRow["AXS_ScaleDirty"] = 0;
                                // The normal and zoomed limits receive the same two values.
                                newRow["AXS_MaxY"] = MaxValue;
                                newRow["AXS_MinY"] = MinValue;
                                newRow["AXS_ZoomMaxY"] = MaxValue;
                                newRow["AXS_ZoomMinY"] = MinValue;
                                newRow["AXS_SubUnitName"] = "Celsius";
                                ds.Tables["TBL_Axes"].Rows.Add(newRow);

                                StatusMsg("SaveDLFFile", "...copying data to tables...");

                                // Updates run table by table in this order, each sending INSERTs
                                // for its new rows; tables that received no rows send nothing.
                                tbl_info.Update(ds, "TBL_Information");
                                tbl_loggers.Update(ds, "TBL_Loggers");
                                tbl_channels.Update(ds, "TBL_Channels");
                                tbl_graph.Update(ds, "TBL_Graph");
                                tbl_axes.Update(ds, "TBL_Axes");
                                tbl_comments.Update(ds, "TBL_Comments");
                                tbl_equations.Update(ds, "TBL_Equations");
                                tbl_compound.Update(ds, "TBL_Compound");
                                tbl_extra.Update(ds, "tbl_extra");
                                tbl_sun.Update(ds, "tbl_sun");
                                tbl_equ.Update(ds, "tbl_equ");

                                StatusMsg("SaveDLFFile", "...save to DLF complete");
                                bRetVal = true;
                            }
                            catch (Exception ex)
                            {
                                ErrMsg("SaveDLFFile", ex);
                            }
                            finally
                            {
                                // Disposed in finally so the adapters are released whether or not
                                // an Update failed.
                                tbl_info.Dispose();
                                tbl_loggers.Dispose();
                                tbl_channels.Dispose();
                                tbl_graph.Dispose();
                                tbl_axes.Dispose();
                                tbl_comments.Dispose();
                                tbl_equations.Dispose();
                                tbl_compound.Dispose();
                                tbl_extra.Dispose();
                                tbl_sun.Dispose();
                                tbl_equ.Dispose();
                            }
                        }
                        oConn.Close();
                    }

                    // A failed save removes the partly written database so no incomplete file is
                    // left; a failure inside CreateDLFDB skips this delete.
                    if (bRetVal != true)
                        File.Delete(filename);

                }
                else
                    ErrMsg("SaveDLFFile", "Failed to create " + filename);

            }
            catch (Exception ex)
            {
                ErrMsg("SaveDLFFile", ex);
            }

            return bRetVal;
        }

        /// <summary>
        /// CreateDLFDB - Create a empty DLF DB with the same fields as the .TRJ
        /// This uses the ADOX COM library, so it only works on Windows.
        /// </summary>
        /// <param name="filename">The filename</param>
        /// <returns>True for success</returns>
        bool CreateDLFDB(string filename)
        {
            // Stays false unless every table has been appended to the catalog.
            bool bRetVal = false;

            // Table objects are built in memory first and are appended to the catalog only after
            // all their columns are defined.
            ADOX.Table TBL_Information = new ADOX.Table();
            ADOX.Catalog oCatalog = new ADOX.Catalog();
            ADOX.Table TBL_Loggers = new ADOX.Table();
            ADOX.Table TBL_Channels = new ADOX.Table();
            ADOX.Table TBL_Graph = new ADOX.Table();
            ADOX.Table TBL_Axes = new ADOX.Table();
            ADOX.Table TBL_Comments = new ADOX.Table();
            ADOX.Table TBL_Equations = new ADOX.Table();
            ADOX.Table TBL_Compound = new ADOX.Table();
            ADOX.Table TBL_Extra = new ADOX.Table();

            try
            {
                // The catalog creates a new Jet database file from this string; SaveDLFFile then
                // opens the same file through OleDb with a matching connection string.
                string strDatabase = "Provider=Microsoft.JET.OLEDB.4.0;" +
                "Data Source = " + filename +
                ";Jet OLEDB:Database Password=PASSWORD_PLACEHOLDER" +
                ";Jet OLEDB:Engine Type=5";

                oCatalog.Create(strDatabase);

                TBL_Information.Name = "TBL_Information";
                // Single-precision, matching the 1.8f and 0.0f that SaveDLFFile writes and the
                // GetFloat that LoadDLFFile uses.
                TBL_Information.Columns.Append("INF_Version", ADOX.DataTypeEnum.adSingle, 4);
                TBL_Information.Columns.Append("INF_Validation", ADOX.DataTypeEnum.adSingle, 4);


                TBL_Loggers.Name = "TBL_Loggers";
                TBL_Loggers.Columns.Append("LOG_SerialNumberDbl", ADOX.DataTypeEnum.adDouble, 8);
                TBL_Loggers.Columns.Append("LOG_SerialNumber", ADOX.DataTypeEnum.adInteger, 4);
                // 32-character text, the limit SaveDLFFile trims LOG_Name and LOG_Location to.
                TBL_Loggers.Columns.Append("LOG_Name", ADOX.DataTypeEnum.adVarWChar, 32);
                TBL_Loggers.Columns.Append("LOG_Type", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Loggers.Columns.Append("LOG_Location", ADOX.DataTypeEnum.adVarWChar, 32);
                TBL_Loggers.Columns.Append("LOG_SampleRate", ADOX.DataTypeEnum.adSingle, 4);
                // Small integer, which is why LoadDLFFile reads it with GetInt16; channel counts
                // above 32767 cannot be stored.
                TBL_Loggers.Columns.Append("LOG_Channels", ADOX.DataTypeEnum.adSmallInt, 2);
                TBL_Loggers.Columns.Append("LOG_Samples", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Loggers.Columns.Append("LOG_StartTime", ADOX.DataTypeEnum.adDate, 8);
                TBL_Loggers.Columns.Append("LOG_EndTime", ADOX.DataTypeEnum.adDate, 8);
                TBL_Loggers.Columns.Append("LOG_BackupTime", ADOX.DataTypeEnum.adDate, 8);
                TBL_Loggers.Columns.Append("LOG_RangeSize", ADOX.DataTypeEnum.adDouble, 8);
                TBL_Loggers.Columns.Append("LOG_RangeResistor", ADOX.DataTypeEnum.adDouble, 8);
                TBL_Loggers.Columns.Append("LOG_RangeGain", ADOX.DataTypeEnum.adDouble, 8);
                TBL_Loggers.Columns.Append("LOG_RangeOffset", ADOX.DataTypeEnum.adDouble, 8);
                // Long binary columns hold the compressed sample data and the compressed XML.
                TBL_Loggers.Columns.Append("LOG_RawData", ADOX.DataTypeEnum.adLongVarBinary, 1);
                TBL_Loggers.Columns.Append("LOG_RawDataSize", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Loggers.Columns.Append("LOG_LogMethod", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Loggers.Columns.Append("LOG_XML", ADOX.DataTypeEnum.adLongVarBinary, 1);
                TBL_Loggers.Columns.Append("LOG_Number", ADOX.DataTypeEnum.adInteger, 4);


                TBL_Channels.Name = "TBL_Channels";
                TBL_Channels.Columns.Append("CHA_LoggerNumber", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Channels.Columns.Append("CHA_Number", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Channels.Columns.Append("CHA_Show", ADOX.DataTypeEnum.adBoolean, 1);
                TBL_Channels.Columns.Append("CHA_Description", ADOX.DataTypeEnum.adVarWChar, 32);
                TBL_Channels.Columns.Append("CHA_Type", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Channels.Columns.Append("CHA_AlarmLowEnabled", ADOX.DataTypeEnum.adBoolean, 1);
                TBL_Channels.Columns.Append("CHA_AlarmHighEnabled", ADOX.DataTypeEnum.adBoolean, 1);
                TBL_Channels.Columns.Append("CHA_AlarmPlot", ADOX.DataTypeEnum.adBoolean, 1);
                TBL_Channels.Columns.Append("CHA_AlarmHigh", ADOX.DataTypeEnum.adSingle, 4);
                TBL_Channels.Columns.Append("CHA_AlarmLow", ADOX.DataTypeEnum.adSingle, 4);
                TBL_Channels.Columns.Append("CHA_Equation", ADOX.DataTypeEnum.adInteger, 4);
                // 40-character text; LoadDLFFile reads it back with GetString and parses it with
                // new Guid.
                TBL_Channels.Columns.Append("CHA_EquationGUID", ADOX.DataTypeEnum.adVarWChar, 40);
                TBL_Channels.Columns.Append("CHA_Compensation", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Channels.Columns.Append("CHA_HighCal", ADOX.DataTypeEnum.adDouble, 8);
                TBL_Channels.Columns.Append("CHA_MidCal", ADOX.DataTypeEnum.adDouble, 8);
                TBL_Channels.Columns.Append("CHA_LowCal", ADOX.DataTypeEnum.adDouble, 8);
                TBL_Channels.Columns.Append("CHA_ExtCal", ADOX.DataTypeEnum.adDouble, 8);
                TBL_Channels.Columns.Append("CHA_FactZero", ADOX.DataTypeEnum.adDouble, 8);
                TBL_Channels.Columns.Append("CHA_FactSpan", ADOX.DataTypeEnum.adDouble, 8);
                TBL_Channels.Columns.Append("CHA_Axis", ADOX.DataTypeEnum.adSmallInt, 2);
                TBL_Channels.Columns.Append("CHA_Subset", ADOX.DataTypeEnum.adSmallInt, 2);
                TBL_Channels.Columns.Append("CHA_LineColor", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Channels.Columns.Append("CHA_LineStyle", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Channels.Columns.Append("CHA_LineSymbol", ADOX.DataTypeEnum.adInteger, 4);

                TBL_Graph.Name = "TBL_Graph";
                TBL_Graph.Columns.Append("GRA_MainTitle", ADOX.DataTypeEnum.adVarWChar, 255);
                TBL_Graph.Columns.Append("GRA_MainTitleFont", ADOX.DataTypeEnum.adVarWChar, 50);
                TBL_Graph.Columns.Append("GRA_MainTitleSize", ADOX.DataTypeEnum.adSingle, 4);
                TBL_Graph.Columns.Append("GRA_MainTitleBold", ADOX.DataTypeEnum.adBoolean, 1);
                TBL_Graph.Columns.Append("GRA_MainTitleItalic", ADOX.DataTypeEnum.adBoolean, 1);
                TBL_Graph.Columns.Append("GRA_MainTitleUnderline", ADOX.DataTypeEnum.adBoolean, 1);
                TBL_Graph.Columns.Append("GRA_SubTitleTop", ADOX.DataTypeEnum.adVarWChar, 128);
                TBL_Graph.Columns.Append("GRA_SubTitleBottom", ADOX.DataTypeEnum.adVarWChar, 255);
                // Only this column is given adColNullable, set on the already appended column
                // through the Columns indexer.
                TBL_Graph.Columns["GRA_SubTitleBottom"].Attributes = ADOX.ColumnAttributesEnum.adColNullable;
                TBL_Graph.Columns.Append("GRA_SubTitleFont", ADOX.DataTypeEnum.adVarWChar, 50);
                TBL_Graph.Columns.Append("GRA_SubTitleSize", ADOX.DataTypeEnum.adSingle, 4);
                TBL_Graph.Columns.Append("GRA_SubTitleBold", ADOX.DataTypeEnum.adBoolean, 1);
                TBL_Graph.Columns.Append("GRA_SubTitleItalic", ADOX.DataTypeEnum.adBoolean, 1);
                TBL_Graph.Columns.Append("GRA_SubTitleUnderline", ADOX.DataTypeEnum.adBoolean, 1);
                TBL_Graph.Columns.Append("GRA_LegendAxesFont", ADOX.DataTypeEnum.adVarWChar, 50);
                TBL_Graph.Columns.Append("GRA_LegendAxesSize", ADOX.DataTypeEnum.adSingle, 4);
                TBL_Graph.Columns.Append("GRA_LegendAxesBold", ADOX.DataTypeEnum.adBoolean, 1);
                TBL_Graph.Columns.Append("GRA_LegendAxesItalic", ADOX.DataTypeEnum.adBoolean, 1);
                TBL_Graph.Columns.Append("GRA_LegendAxesUnderline", ADOX.DataTypeEnum.adBoolean, 1);
                // Zoom position and count are 4-byte integers, while the builder's ZoomPos and
                // ZoomCount are Int64.
                TBL_Graph.Columns.Append("GRA_ZoomHPos", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Graph.Columns.Append("GRA_ZoomPoints", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Graph.Columns.Append("GRA_ZoomStyle", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Graph.Columns.Append("GRA_GridLineControl", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Graph.Columns.Append("GRA_GridLineStyle", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Graph.Columns.Append("GRA_GridInFront", ADOX.DataTypeEnum.adBoolean, 1);
                TBL_Graph.Columns.Append("GRA_GridLinesX", ADOX.DataTypeEnum.adSmallInt, 2);
                TBL_Graph.Columns.Append("GRA_GridLinesY", ADOX.DataTypeEnum.adSmallInt, 2);
                TBL_Graph.Columns.Append("GRA_GridLinesMinorY", ADOX.DataTypeEnum.adSmallInt, 2);
                TBL_Graph.Columns.Append("GRA_LegendLocation", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Graph.Columns.Append("GRA_DataShadows", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Graph.Columns.Append("GRA_BorderStyle", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Graph.Columns.Append("GRA_ViewingStyle", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Graph.Columns.Append("GRA_QuickStyle", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Graph.Columns.Append("GRA_HideYAxis", ADOX.DataTypeEnum.adBoolean, 1);
                TBL_Graph.Columns.Append("GRA_ShowLegend", ADOX.DataTypeEnum.adBoolean, 1);
                TBL_Graph.Columns.Append("GRA_MarkDataPoints", ADOX.DataTypeEnum.adBoolean, 1);
                TBL_Graph.Columns.Append("GRA_HideComments", ADOX.DataTypeEnum.adBoolean, 1);
                TBL_Graph.Columns.Append("GRA_YAxisOnRight", ADOX.DataTypeEnum.adBoolean, 1);
                TBL_Graph.Columns.Append("GRA_ClrDskFg", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Graph.Columns.Append("GRA_ClrDskBg", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Graph.Columns.Append("GRA_ClrGrpFg", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Graph.Columns.Append("GRA_ClrGrpBg", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Graph.Columns.Append("GRA_ClrGrpShadow", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Graph.Columns.Append("GRA_ClrTblFg", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Graph.Columns.Append("GRA_ClrTblBg", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Graph.Columns.Append("GRA_ShowLogo", ADOX.DataTypeEnum.adBoolean, 1);
                TBL_Graph.Columns.Append("GRA_LogoFile", ADOX.DataTypeEnum.adVarWChar, 255);
                TBL_Graph.Columns.Append("GRA_XDIVAUTO", ADOX.DataTypeEnum.adBoolean, 1);

                TBL_Axes.Name = "TBL_Axes";
                TBL_Axes.Columns.Append("AXS_Number", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Axes.Columns.Append("AXS_UnitNumber", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Axes.Columns.Append("AXS_UnitName", ADOX.DataTypeEnum.adVarWChar, 100);
                TBL_Axes.Columns.Append("AXS_SubUnitNumber", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Axes.Columns.Append("AXS_SubUnitSymbol", ADOX.DataTypeEnum.adVarWChar, 100);
                TBL_Axes.Columns.Append("AXS_SubUnitScale", ADOX.DataTypeEnum.adDouble, 8);
                TBL_Axes.Columns.Append("AXS_SubUnitOffset", ADOX.DataTypeEnum.adDouble, 8);
                TBL_Axes.Columns.Append("AXS_SubUnitName", ADOX.DataTypeEnum.adVarWChar, 100);
                TBL_Axes.Columns.Append("AXS_Precision", ADOX.DataTypeEnum.adSmallInt, 2);
                TBL_Axes.Columns.Append("AXS_PlotStyle", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Axes.Columns.Append("AXS_Scale", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Axes.Columns.Append("AXS_ScaleDirty", ADOX.DataTypeEnum.adBoolean, 1);
                TBL_Axes.Columns.Append("AXS_MaxY", ADOX.DataTypeEnum.adDouble, 8);
                TBL_Axes.Columns.Append("AXS_MinY", ADOX.DataTypeEnum.adDouble, 8);
                TBL_Axes.Columns.Append("AXS_ZoomMaxY", ADOX.DataTypeEnum.adDouble, 8);
                TBL_Axes.Columns.Append("AXS_ZoomMinY", ADOX.DataTypeEnum.adDouble, 8);

                TBL_Comments.Name = "TBL_Comments";
                TBL_Comments.Columns.Append("COM_LoggerNumber", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Comments.Columns.Append("COM_ChannelNumber", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Comments.Columns.Append("COM_Text", ADOX.DataTypeEnum.adVarWChar, 128);
                TBL_Comments.Columns.Append("COM_Type", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Comments.Columns.Append("COM_X", ADOX.DataTypeEnum.adDouble, 8);
                TBL_Comments.Columns.Append("COM_Y", ADOX.DataTypeEnum.adDouble, 8);
                TBL_Comments.Columns.Append("COM_TextLocation", ADOX.DataTypeEnum.adInteger, 4);

                TBL_Equations.Name = "TBL_Equations";
                TBL_Equations.Columns.Append("EQU_LoggerNumber", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Equations.Columns.Append("EQU_GUID", ADOX.DataTypeEnum.adVarWChar, 40);
                TBL_Equations.Columns.Append("EQU_Description", ADOX.DataTypeEnum.adVarWChar, 50);
                TBL_Equations.Columns.Append("EQU_Source", ADOX.DataTypeEnum.adLongVarBinary, 1);
                TBL_Equations.Columns.Append("EQU_Resolution", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Equations.Columns.Append("EQU_Unit", ADOX.DataTypeEnum.adInteger, 4);

                TBL_Compound.Name = "TBL_Compound";
                TBL_Compound.Columns.Append("CPL_LoggerNumber", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Compound.Columns.Append("CPL_SourceNumber", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Compound.Columns.Append("CPL_SourceType", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Compound.Columns.Append("CPL_Value", ADOX.DataTypeEnum.adDouble, 8);
                TBL_Compound.Columns.Append("CPL_SourceLogger", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Compound.Columns.Append("CPL_SourceChannel", ADOX.DataTypeEnum.adInteger, 4);

                // These two tables are built the same way and appended with the others below.
                ADOX.Table TBL_sun = new ADOX.Table();
                TBL_sun.Name = "tbl_sun";
                TBL_sun.Columns.Append("SUN_UNIT", ADOX.DataTypeEnum.adInteger, 4);
                TBL_sun.Columns.Append("SUN_DESCRIPTION", ADOX.DataTypeEnum.adVarWChar, 50);
                TBL_sun.Columns.Append("SUN_SUBUNIT", ADOX.DataTypeEnum.adInteger, 4);
                TBL_sun.Columns.Append("SUN_SYMBOL", ADOX.DataTypeEnum.adVarWChar, 50);
                TBL_sun.Columns.Append("SUN_SCALE", ADOX.DataTypeEnum.adDouble, 8);
                TBL_sun.Columns.Append("SUN_OFFSET", ADOX.DataTypeEnum.adDouble, 8);



                ADOX.Table TBL_equ = new ADOX.Table();
                TBL_equ.Name = "tbl_equ";
                TBL_equ.Columns.Append("EQU_CHANNEL", ADOX.DataTypeEnum.adInteger, 4);
                TBL_equ.Columns.Append("EQU_EQUATION", ADOX.DataTypeEnum.adInteger, 4);
                TBL_equ.Columns.Append("EQU_EQUID", ADOX.DataTypeEnum.adVarWChar, 50);
                TBL_equ.Columns.Append("EQU_CHDESC", ADOX.DataTypeEnum.adVarWChar, 50);


                TBL_Extra.Name = "tbl_extra";
                TBL_Extra.Columns.Append("EXTRA_LOGGER", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Extra.Columns.Append("EXTRA_CHANNEL", ADOX.DataTypeEnum.adInteger, 4);
                TBL_Extra.Columns.Append("EXTRA_NAME", ADOX.DataTypeEnum.adVarWChar, 50);
                TBL_Extra.Columns.Append("EXTRA_VALUE", ADOX.DataTypeEnum.adVarWChar, 255);

                // Tables are appended in this order; a throw stops at that table and the method
                // returns false.
                oCatalog.Tables.Append(TBL_Information);
                oCatalog.Tables.Append(TBL_Loggers);
                oCatalog.Tables.Append(TBL_Channels);
                oCatalog.Tables.Append(TBL_Graph);
                oCatalog.Tables.Append(TBL_Axes);
                oCatalog.Tables.Append(TBL_Comments);
                oCatalog.Tables.Append(TBL_Equations);
                oCatalog.Tables.Append(TBL_Compound);
                oCatalog.Tables.Append(TBL_sun);
                oCatalog.Tables.Append(TBL_equ);
                oCatalog.Tables.Append(TBL_Extra);

                bRetVal = true;
            }
            catch (Exception ex)
            {
                ErrMsg("CreateDLFDB", ex);
            }
            finally
            {

                // The catalog's connection holds the new file open, so it is closed here; the
                // lines after it only drop the references to the ADOX objects.
                if (oCatalog.ActiveConnection != null)
                    ((dynamic)oCatalog.ActiveConnection).Close();
                TBL_Information = null;
                TBL_Loggers = null;
                TBL_Channels = null;
                TBL_Axes = null;
                TBL_Graph = null;
                TBL_Comments = null;
                TBL_Equations = null;
                TBL_Compound = null;
                TBL_Extra = null;
                oCatalog = null;
            }

            return bRetVal;
        }

        #region ACRMsgs
        // standardized messages
        void PostACRMsg(ACREventTypes msgType, object msg)
        {
            // Wraps the payload in ACREventArgs with its type and raises ACREvent; each message
            // helper below goes through here.
            ACREventArgs msgArgs = new ACREventArgs();
            msgArgs.EventData = msg;
            msgArgs.EventType = msgType;

            OnACREvent(msgArgs);
        }

        public void ErrMsg(string hdr, string msg)
        {
            // Sender name goes in element 0 and text in element 1; subscribers read EventData as
            // this two-string array.
            string[] bits = new string[2];
            bits[0] = "DLFBuilder." + hdr;
            bits[1] = "ERROR:" + msg;

            PostACRMsg(ACREventTypes.ErrorMsg, bits);
        }

        public void ErrMsg(string hdr, System.Exception ex)
        {
            string[] bits = new string[2];

            bits[0] = "DLFBuilder." + hdr;
            // Appends what ACREventArgs.getErrLine returns for the exception after " at:"; a null
            // exception throws here, outside any catch.
            bits[1] = "ERROR:" + ex.Message + " at:" + ACREventArgs.getErrLine(ex);

            PostACRMsg(ACREventTypes.ErrorMsg, bits);
        }

        public void DebugMsg(string hdr, string msg)
        {
            string[] bits = new string[2];
            bits[0] = "DLFBuilder." + hdr;
            bits[1] = msg;

            PostACRMsg(ACREventTypes.DiagnosticMsg, bits);
        }

        public void StatusMsg(string hdr, string msg)
        {
            string[] bits = new string[2];
            bits[0] = "DLFBuilder." + hdr;
            bits[1] = msg;

            // SaveDLFFile uses this to report each stage of the save.
            PostACRMsg(ACREventTypes.Statusmsg, bits);
        }
        #endregion
    }
}

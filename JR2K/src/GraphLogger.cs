using System;
using System.Linq;
using ACR.MelveDor;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace ACR.JR2K
{
    /// <summary>
    /// Class containing data for a CEM 2000 logger
    /// </summary>
    public class GraphLogger : INotifyPropertyChanged
    {
        #region Constructors
        /// <summary>
        /// Counts, offsets and times start at zero or DateTime.MinValue. SerialNo and AltNumber
        /// start at 0, not -1, until the file sets them.
        /// </summary>
        public GraphLogger()
        { }

        #endregion

        #region Properties

        private byte zz_LoggerNumber;
        /// <summary>
        /// Byte containing the logger number
        /// </summary>
        public byte LoggerNumber
        {
            get { return zz_LoggerNumber; }
            set { zz_LoggerNumber = value; }
        }

        private byte zz_Format;
        /// <summary>
        /// Byte containing the logger format. 
        /// </summary>
        public byte Format
        {
            get { return zz_Format; }
            set { zz_Format = value; }
        }

        private short zz_AltNumber;
        /// <summary>
        /// Short containing the alternative numbering. Same as logger number if not used.  -1 if not used.
        /// </summary>
        public short AltNumber
        {
            get { return zz_AltNumber; }
            set { zz_AltNumber = value; }
        }

        private int zz_SerialNo;
        /// <summary>
        /// Integer containing the serial number of the logger. -1 if not set
        /// </summary>
        public int SerialNo
        {
            get { return zz_SerialNo; }
            set { zz_SerialNo = value; }
        }

        private DateTime zz_BackupTime;
        /// <summary>
        /// DateTime containing the time of the last battery backup. Local time.
        /// </summary>
        public DateTime BackupTime
        {
            get { return zz_BackupTime; }
            set { zz_BackupTime = value; }
        }

        private DateTime zz_FirstTime;
        /// <summary>
        /// DateTime containing the time of the first reading in this logger. Local time.
        /// </summary>
        public DateTime FirstTime
        {
            get { return zz_FirstTime; }
            set { zz_FirstTime = value; }
        }

        private DateTime zz_LastTime;
        /// <summary>
        /// DateTime containing the time of the final reading in this logger. Local Time
        /// </summary>
        public DateTime LastTime
        {
            get { return zz_LastTime; }
            set { zz_LastTime = value; }
        }

        /// <summary>
        /// This count, NumberOfReadings and NumberOfUnsavedReadings are stored separately. Nothing
        /// here derives one from the others or checks them against a channel's RawAsUShorts.Length.
        /// </summary>
        private UInt32 zz_NumberOfSavedReadings;
        /// <summary>
        /// UInt containing the total number of saved readings
        /// </summary>
        public UInt32 NumberOfSavedReadings
        {
            get { return zz_NumberOfSavedReadings; }
            set { zz_NumberOfSavedReadings = value; }
        }

        private UInt32 zz_LoggerTitleOffset;
        /// <summary>
        /// UInt containing the offset in bytes from the start of the file 
        /// of the logger title section 
        /// that is unused
        /// </summary>
        public UInt32 LoggerTitleOffset
        {
            get { return zz_LoggerTitleOffset; }
            set { zz_LoggerTitleOffset = value; }
        }

        /// <summary>
        /// Whole seconds. ConvertRawToEng takes a TimeSpan, so convert first: Interval 300 gives
        /// TimeSpan.FromSeconds(300), which puts readings five minutes apart.
        /// </summary>
        private Int32 zz_Interval;
        /// <summary>
        /// Int containing the interval in seconds between measurements
        /// </summary>
        public Int32 Interval
        {
            get { return zz_Interval; }
            set { zz_Interval = value; }
        }

        private double zz_Period;
        /// <summary>
        /// Double containing the measuring period
        /// </summary>
        public double Period
        {
            get { return zz_Period; }
            set { zz_Period = value; }
        }

        private ushort zz_NumberOfChannels;
        /// <summary>
        /// UShort containing the number of channels in this logger
        /// </summary>
        public ushort NumberOfChannels
        {
            get { return zz_NumberOfChannels; }
            set { zz_NumberOfChannels = value; }
        }

        /// <summary>
        /// A byte, so at most 255 unsaved readings can be recorded.
        /// </summary>
        private byte zz_NumberOfUnsavedReadings;
        /// <summary>
        /// Byte containing the number of unsaved readings
        /// </summary>
        public byte NumberOfUnsavedReadings
        {
            get { return zz_NumberOfUnsavedReadings; }
            set { zz_NumberOfUnsavedReadings = value; }
        }

        private string zz_Unused1;
        /// <summary>
        /// Spacer. Blank
        /// </summary>
        public string Unused1
        {
            get { return zz_Unused1; }
            set { zz_Unused1 = value; }
        }

        private string zz_LoggerTitle;
        /// <summary>
        /// String containing the logger title
        /// </summary>
        public string LoggerTitle
        {
            get { return zz_LoggerTitle; }
            set 
            { 
                // LoggerTitle is the only property on this class that raises PropertyChanged, so
                // an edited title refreshes bound views. Other values are read by a binding once.
                zz_LoggerTitle = value;
                this.OnPropertyChanged("LoggerTitle");
            }
        }


        private uint zz_NumberOfReadings = 0;
        /// <summary>
        /// UInt containing the total number of readings
        /// </summary>
        public uint NumberOfReadings
        {
            get { return zz_NumberOfReadings; }
            set { zz_NumberOfReadings = value; }
        }

        private double zz_SampleRate;
        /// <summary>
        /// Double containing the sample rate
        /// </summary>
        public double SampleRate
        {
            get { return zz_SampleRate; }
            set { zz_SampleRate = value; }
        }

        /// <summary>
        /// Starts empty so channels can be added straight away. NumberOfChannels is stored
        /// separately and is not kept equal to this collection's Count.
        /// </summary>
        private ObservableCollection<GraphChannel> zz_GraphChannelObjects = new ObservableCollection<GraphChannel>();
        /// <summary>
        /// ObservableCollection holding GraphChannel objects
        /// </summary>
        public ObservableCollection<GraphChannel> GraphChannelObjects
        {
            get { return zz_GraphChannelObjects; }
            set { zz_GraphChannelObjects = value; }
        }


        #endregion

        #region Events and Methods for OnChange

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Creates the property changed event
        /// </summary>
        /// <param name="propertyName">Property name</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // only raise the event if anyone's listening
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    #endregion
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using ACR.MelveDor;
using ACR.ACRCommon;

namespace ACR.JR2K
{
    /// <summary>
    /// Class containing data for a CEM 2000 channel
    /// </summary>
    public class GraphChannel: INotifyPropertyChanged
    {
        #region Constructors
        /// <summary>
        /// Field initializers run before this body, so the lookup uses the default GUID below. The
        /// calibration points are still zero, so nothing needs pushing yet. Code below allows the
        /// result to be null.
        /// </summary>
        public GraphChannel()
        {
           _acrEqn = ACR.MelveDor.ACREquation.Main.GetEquation(this.zz_GUID);
        }

        #endregion

        #region Properties
        private byte zz_ChannelNumber;
        /// <summary>
        /// Byte containing the Channel number
        /// </summary>
        public byte ChannelNumber
        {
            get { return zz_ChannelNumber; }
            set { zz_ChannelNumber = value; }
        }

        private byte zz_ChannelFormat;
        /// <summary>
        /// Byte containing the channel format.
        /// </summary>
        public byte ChannelFormat
        {
            get { return zz_ChannelFormat; }
            set { zz_ChannelFormat = value; }
        }

        private ushort zz_Measurand;
        /// <summary>
        /// Ushort containing the measurand
        /// </summary>
        public ushort Measurand
        {
            get { return zz_Measurand; }
            set { zz_Measurand = value; }
        }

        private UInt32 zz_SavedDataOffset;
        /// <summary>
        /// UInt containing the file offset for saved data for this channel
        /// </summary>
        public UInt32 SavedDataOffset
        {
            get { return zz_SavedDataOffset; }
            set { zz_SavedDataOffset = value; }
        }

        private double zz_LowTempHighAdcAlarm;
        /// <summary>
        /// Double containing the alarm setting.  
        /// </summary>
        public double LowTempHighAdcAlarm
        {
            get { return zz_LowTempHighAdcAlarm; }
            set { zz_LowTempHighAdcAlarm = value; }
        }

        private double zz_HighTempLowAdcAlarm;
        /// <summary>
        /// Double containing the alarm setting
        /// </summary>
        public double HighTempLowAdcAlarm
        {
            get { return zz_HighTempLowAdcAlarm; }
            set { zz_HighTempLowAdcAlarm = value; }
        }

        private UInt32 zz_ChannelTitleOffset;
        /// <summary>
        /// UInt containing the offset in bytes from the start of the file of the title for this channel. Not used.
        /// </summary>
        public UInt32 ChannelTitleOffset
        {
            get { return zz_ChannelTitleOffset; }
            set { zz_ChannelTitleOffset = value; }
        }

        private double zz_EngMinAsDouble;
        /// <summary>
        /// Double containing the minimum eng. value
        /// </summary>
        public double EngMinAsDouble
        {
            get { return zz_EngMinAsDouble; }
            set { zz_EngMinAsDouble = value; }
        }

        private double zz_EngMaxAsDouble;
        /// <summary>
        /// Double containing the maximum eng. value
        /// </summary>
        public double EngMaxAsDouble
        {
            get { return zz_EngMaxAsDouble; }
            set { zz_EngMaxAsDouble = value; }
        }

        /// <summary>
        /// Stored only. The equation used for conversion comes from GUID, not from this number.
        /// </summary>
        private ushort zz_EquationNumber = 45;
        /// <summary>
        /// Ushort containing the equation number for conversion
        /// </summary>
        public ushort EquationNumber
        {
            get { return zz_EquationNumber; }
            set { zz_EquationNumber = value;}
        }

        /// <summary>
        /// Default key used by the constructor's lookup until GUID is set.
        /// </summary>
        private Guid zz_GUID = new Guid("7c9e6679742540de944be07fc1f90ae7");
        /// <summary>
        /// Guid representing this channel
        /// </summary>
        public Guid GUID
        {
            get { return zz_GUID; }
            set 
            { 
                this.zz_GUID = value;
                // Replaces the equation object, then pushes the stored calibration points into it
                // so the new equation starts from this channel's values. TComp is pushed only by
                // its own setter, so set it after GUID. If the lookup returns null, the points
                // stay stored here and conversion cannot run until a later GUID finds an equation.
                this._acrEqn = ACR.MelveDor.ACREquation.Main.GetEquation(value);
                if (this._acrEqn != null) 
                {
                    this._acrEqn.CalibrationLow = this.Low;
                    this._acrEqn.CalibrationMid = this.Mid;
                    this._acrEqn.CalibrationHigh = this.High;
                    this._acrEqn.CalibrationExt = this.Ext;
                }
            }
        }

        private iACREquation _acrEqn;
        /// <summary>
        /// IACREquation object hosting the conversion equation
        /// </summary>
        public iACREquation Equation
        {
            get { return _acrEqn; }
        }

        public ACRDefaultUnitTypes UnitType
        {
            get
            {
                // Without an equation the channel reports Misc, so unit handling still gets a
                // value.
                if (this._acrEqn == null)
                    return ACRDefaultUnitTypes.Misc;
                else
                    return this._acrEqn.UnitType;
            }
        }

        private static char[] _nullequfn = new char[8];
        private string zz_EquFile = new string(_nullequfn);
        /// <summary>
        /// String containing the name of the EQU file from which the equation came
        /// </summary>
        public string EquFile
        {
            get { return zz_EquFile; }
            set { zz_EquFile = value; }
        }
        
        private double zz_Low;
        /// <summary>
        /// Double containing calibration low point
        /// </summary>
        public double Low
        {
            get { return zz_Low; }
            set
            {
                // Each calibration setter writes both the stored value and the equation, keeping
                // them in step. With no equation, the value is kept and applied by the next GUID
                // set.
                this.zz_Low = value;
                if (this._acrEqn != null)
                {
                    this._acrEqn.CalibrationLow = value;
                }
            }
        }

        private double zz_Mid;
        /// <summary>
        /// Double containing calibration middle point
        /// </summary>
        public double Mid
        {
            get { return zz_Mid; }
            set
            {
                this.zz_Mid = value;
                if (this._acrEqn != null)
                {
                    this._acrEqn.CalibrationMid = value;
                }
            }
        }

        private double zz_High;
        /// <summary>
        /// Double containing calibration high point
        /// </summary>
        public double High
        {
            get { return zz_High; }
            set
            {
                this.zz_High = value;
                if (this._acrEqn != null)
                {
                    this._acrEqn.CalibrationHigh = value;
                }
            }
        }

            private double zz_Ext;
        /// <summary>
        /// Double containing calibration ext point
        /// </summary>
        public double Ext
        {
            get { return zz_Ext; }
            set
            {
                this.zz_Ext = value;
                if (this._acrEqn != null)
                {
                    this._acrEqn.CalibrationExt = value;
                }
            }
        }

        private short zz_TComp;
        /// <summary>
        /// Short containing the temperature compensation
        /// </summary>
        public short TComp
        {
            get { return zz_TComp; }
            set
            {
                this.zz_TComp= value;
                if (this._acrEqn != null)
                {
                    // Widened from short to double for the equation; every short converts exactly.
                    this._acrEqn.TemperatureCompensation = value;
                }
            }
        }

        private float zz_OwlRange;
        /// <summary>
        /// Float containing OWL range.      Not used
        /// </summary>
        public float OwlRange
        {
            get { return zz_OwlRange; }
            set { zz_OwlRange= value; }
        }

        private float zz_OwlGain;
        /// <summary>
        /// Float containing OWL gain.      Not used
        /// </summary>
        public float OwlGain
        {
            get { return zz_OwlGain; }
            set { zz_OwlGain = value; }
        }

        private float zz_OwlOffset;
        /// <summary>
        /// Float containing OWL offset; Not used
        /// </summary>
        public float OwlOffset
        {
            get { return zz_OwlOffset; }
            set { zz_OwlOffset = value; }
        }

        private UInt32 zz_BlocksWrittenCount;
        /// <summary>
        /// UInt containing the number of blocks written in the data segment
        /// </summary>
        public UInt32 BlocksWrittenCount
        {
            get { return zz_BlocksWrittenCount; }
            set { zz_BlocksWrittenCount = value; }
        }

        private string zz_Unused2;
        /// <summary>
        /// String containing space/blank
        /// </summary>
        public string Unused2
        {
            get { return zz_Unused2; }
            set { zz_Unused2 = value; }
        }

        private string zz_ChannelTitle;
        /// <summary>
        /// String containing the title of this channel
        /// </summary>
        public string ChannelTitle
        {
            get { return zz_ChannelTitle; }
            set 
            { 
                zz_ChannelTitle = value;
                this.OnPropertyChanged("ChannelTitle");
            }
        }

        /// <summary>
        /// A null array makes ConvertRawToEng return false. An empty one makes it succeed with no
        /// points and leaves the min and max at their sentinels.
        /// </summary>
        private ushort[] zz_RawAsUShorts;
        /// <summary>
        /// Array of ushorts containing the ADC readings
        /// </summary>
        public ushort[] RawAsUShorts
        {
            get { return zz_RawAsUShorts; }
            set { zz_RawAsUShorts = value; }
        }
     
        private UInt32 zz_UnsavedDataOffset;
        /// <summary>
        /// UInt containing the file offset for unsaved data for this channel
        /// </summary>
        public UInt32 UnsavedDataOffset
        {
            get { return zz_UnsavedDataOffset; }
            set { zz_UnsavedDataOffset = value; }
        }

        /// <summary>
        /// ConvertRawToEng replaces this instance rather than clearing it, and raises no
        /// notification, so a holder of the old instance keeps the old points.
        /// </summary>
        private LineInputData zz_EngAsDoubles = new LineInputData();
        /// <summary>
        /// Array of Double containing the converted engineering readings
        /// </summary>
        public LineInputData EngAsDoubles
        {
            get { return zz_EngAsDoubles; }
            set { zz_EngAsDoubles = value; }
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
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the engineering value from supplied raw value
        /// </summary>
        /// <param name="raw">Raw ADC Reading as ushort 0-4095</param>
        /// <returns>Returns an engineering value</returns>
        public double GetEngVal(UInt16 raw)
        {
            // Throws NullReferenceException when no equation was found for GUID. ConvertRawToEng
            // catches this case; this method does not.
            return this._acrEqn.GetEngVal(raw);
        }


        /// <summary>
        /// Takes zz_RawAsUShorts, along with the first time and interval and iterates through populating zz_EngAsDoubles
        ///  also sets maxminvals
        /// </summary>
        /// <returns>Returns bool to indicate success or failure.</returns>
        public bool ConvertRawToEng(DateTime firstTime, TimeSpan interval)
        {

            bool ret = false;

            try
            {
                // A new list is built on each call, so repeated conversions never append to
                // earlier results.
                this.EngAsDoubles = new LineInputData();
                // Sentinels: the first reading replaces both. A NaN reading is added to the line
                // but never becomes min or max, since comparisons with NaN are false.
                this.EngMaxAsDouble = Double.MinValue;
                this.EngMinAsDouble = Double.MaxValue;
                for (int i = 0; i < this.RawAsUShorts.Length; i++)
                {
                    double val = this._acrEqn.GetEngVal(this.RawAsUShorts[i]);
                    // SpecifyKind only relabels the kind; the clock value passed in is kept as is.
                    this.EngAsDoubles.Add(new KeyValuePair<DateTime, double>(DateTime.SpecifyKind(firstTime, DateTimeKind.Utc), val));
                    if (this.EngMinAsDouble > val)
                        this.EngMinAsDouble = val;
                    if (this.EngMaxAsDouble < val)
                        this.EngMaxAsDouble = val;
                    // Reading i is stamped firstTime + i × interval, so 10:00 with a 5-minute
                    // interval gives 10:00, 10:05, 10:10. firstTime is a local copy, so the
                    // caller's value is unchanged. Stepping past DateTime.MaxValue throws, and the
                    // method returns false.
                    firstTime = firstTime + interval;
                }
                ret = true;
            }
            catch
            {
                // Any failure ends here with the exception discarded. EngAsDoubles then holds the
                // points converted so far, and the min and max cover only those.
                ret = false;
            }

            return ret;
        }
        #endregion


    }

    /// <summary>
    /// One plotted line: its points, label, units, axis and alarm levels. Data, Description,
    /// UnitType and AxisID raise change notification; the plain fields and the alarm properties do
    /// not.
    /// </summary>
    public class ACRLineData : INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Data
        /// </summary>
        public ACR.JR2K.LineInputData Data
        {
            get { return _data; }
            set 
            {
                this._data = value;
                this.OnPropertyChanged("Data");
            }
        }

        /// <summary>
        /// Description
        /// </summary>
        public string Description
        {
            get { return _description; }
            set 
            {
                this._description = value;
                this.OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Unit type
        /// </summary>
        ACRCommon.ACRDefaultUnitTypes _unitType = ACRCommon.ACRDefaultUnitTypes.Temperature;
        public  ACRCommon.ACRDefaultUnitTypes UnitType
        {
            get { return this._unitType; }
            set 
            {
                this._unitType = value;
                this.OnPropertyChanged("UnitType");
            }
        }

        /// <summary>
        /// Created per instance, so lines never share a converter unless one is assigned.
        /// </summary>
        public ACR.JR2K.IACRUnitConverter UnitConverter = new ACR.JR2K.DefaultByteCountConverter();

        private int _axisID;
        /// <summary>
        /// AxisID
        /// </summary>
        public int AxisID
        {
            get { return _axisID; }
            set
            {
                this._axisID = value;
                this.OnPropertyChanged("AxisID");
            }
        }

        /// <summary>
        /// The highest value found
        /// </summary>
        public double MaxValue = Double.MinValue;

        /// <summary>
        /// The lowest value found
        /// </summary>
        public double MinValue = Double.MaxValue;

        /// <summary>
        /// Null until an alarm level is set for this line.
        /// </summary>
        private double? _maxAlarm = null;
        /// <summary>
        /// Max alarm value
        /// </summary>
        public double? MaxAlarm
        {
            get { return _maxAlarm; }
            set { _maxAlarm = value; }
        }

        private double? _minAlarm = null;
        /// <summary>
        /// Min alarm value
        /// </summary>
        public double? MinAlarm
        {
            get { return _minAlarm; }
            set { _minAlarm = value; }
        }

        /// <summary>
        /// The Channel index of the channel to use for temperature compensation. -1 if no temperature compensation
        /// </summary>
        public int TempCompChannel = -1;

        /// <summary>
        /// Average value
        /// </summary>
        public double AverageValue;
        #endregion

        /// <summary>
        /// Starts as an empty line, so Data is never null unless it is set to null.
        /// </summary>
        private LineInputData _data = new LineInputData();
        private string _description = "";

        #region Events and Methods for OnChange

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Creates the property changed event
        /// </summary>
        /// <param name="propertyName">Property name</param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}

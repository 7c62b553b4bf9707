/*
 * Binding converters that turn a raw double into another unit and, for string targets, into
 * formatted text with an optional unit suffix. Pressure, temperature and current each convert
 * through one base unit (psi, °C, mA): the input is first mapped to the base, then from the base
 * to the output, so any input/output pair takes two steps. InputType and OutputType index each
 * class's unit list, and in those three classes their setters silently ignore out-of-range
 * indexes. One doConvert backs both the IValueConverter path used by bindings and the plain
 * Convert(double) overload, while the byte-count class passes values through unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

// for use during binding to convert one value to another
namespace ACR.JR2K
{
    #region Bytes & bits

    /// <summary>
    /// Pass-through converter: every conversion returns its input, and InputType, OutputType,
    /// NumericalFormat and AppendUnit are stored but never read by any conversion here.
    /// </summary>
    public class DefaultByteCountConverter : IACRUnitConverter, IValueConverter
    {
        #region IACRUnitConverter Members
        //default is counts, nothing done, so it's dimensionless
        private int _inputType = 0;
        /// <summary>
        /// Both type indexes accept any int with no range check, since nothing here indexes an
        /// array with them.
        /// </summary>
        private int _outputType = 0;
        public int InputType
        {
            get
            {
                return (_inputType);
            }
            set
            {
                _inputType = value;
            }
        }

        private string _numericalFormat = "";
        public string NumericalFormat
        {
            get
            {
                return (_numericalFormat);
            }
            set
            {
                _numericalFormat = value;
            }
        }

        public int OutputType
        {
            get
            {
                return (_outputType);
            }
            set
            {
                _outputType = value;
            }
        }

        /// <summary>
        /// Fixed at "Counts"; there is no setter and no symbol table, so it does not follow
        /// OutputType.
        /// </summary>
        private string _typeSymbol = "Counts";
        /// <summary>
        /// read-only
        /// </summary>
        public string TypeSymbol
        {
            get
            {
                return (_typeSymbol);
            }
        }

        private bool _appendUnit = true;
        public bool AppendUnit
        {
            get
            {
                return (_appendUnit);
            }
            set
            {
                _appendUnit = value;
            }
        }
        #endregion //IACRUnitConverter


        #region IValueConverter
        /// <summary>
        /// Returns the bound object as it is, without casting, so it works for any source type and
        /// ignores targetType and the format settings.
        /// </summary>
        public object Convert(object value, Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // simply returns the data, no conversion needeed
            return value;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            return value;
        }
        #endregion

        public double Convert(double input)
        {
            return input;
        }
    }
    #endregion

    #region Pressure

    /// <summary>
    /// Unit indexes map to _typeSymbol: 0 psi, 1 kPa, 2 "WC, and every conversion passes through
    /// psi.
    /// </summary>
    public class PressureConverter : IACRUnitConverter, IValueConverter
    {
        // these first are the conversion definitons
        string[] _typeSymbol = { "psi", "kPa", "\"WC" };

        #region IACRUnitConverter
        /// <summary>
        /// Both default to 0 (psi) until the constructor's setters run, and an invalid constructor
        /// argument leaves the 0 in place.
        /// </summary>
        private int _inputType;
        private int _outputType;

        public bool AppendUnit
        {
            get
            {
                return (_appendUnit);
            }
            set
            {
                _appendUnit = value;
            }
        }

        public string NumericalFormat
        {
            get
            {
                return (_numericalFormat);
            }
            set
            {
                _numericalFormat = value;
            }
        }

        public string TypeSymbol
        {
            get
            {
                return (_typeSymbol[_outputType]);
            }
        }

        public int InputType
        {
            get
            {
                return (_inputType);
            }
            set
            {
                // Out-of-range values are dropped without error and the previous index is kept, so
                // TypeSymbol and Convert can always index the three-entry symbol array.
                if ((value >= 0) && (value <= 2))
                    _inputType = value;
            }
        }

        public int OutputType
        {
            get
            {
                return (_outputType);
            }
            set
            {
                if ((value >= 0) && (value <= 2))
                    _outputType = value;
            }
        }
        #endregion //IACRUnitConverter


        /// <summary>
        /// return the double value of the converted Pressure
        /// </summary>
        private double doConvert(double old, int fromType, int toType)
        {
            // Any fromType other than 1 or 2, including 0, is taken as psi already. Example: 100
            // kPa to "WC is 100 / 6.89476 ≈ 14.504 psi, then 14.504 × 27.680672603 ≈ 401.5.
            double psi = old;

            // convert to psi first
            switch (fromType)
            {
                 case 1:     psi =  old / 6.89476;  break ; // from kPa to psi 
                 case 2:     psi =  old / 27.680672603; break; // from " WC to psi
            }
            // now convert to the output to which ever it is
            double ret = psi;

            // Type 0 has no case, so psi is returned unchanged.
            switch (toType)
            {
                case 1: ret =  psi * 6.89476; break; // from psi to kPa
                case 2: ret = psi * 27.680672603; break; // from psi to " WC
            }

            return ret;
        }

        private string _numericalFormat = "F2";
        private bool _appendUnit = true;

        /// <summary>
        /// Goes through the property setters, so an out-of-range type is ignored and stays 0.
        /// </summary>
        public PressureConverter(int FromType, int ToType)
        {
            InputType = FromType;
            OutputType = ToType;
        }


        /// <summary>
        /// Convert an input pressure in the original default type into 
        /// the value given the set input and output units
        /// </summary>
        /// <param name="old">the original value in the input units</param>
        /// <returns>the value in the converted units</returns>
        public double Convert(double old)
        {
            return doConvert(old, _inputType , _outputType);
        }

        #region IvalueConverters

        public object Convert(object value, Type targetType, 
            object parameter, 
            System.Globalization.CultureInfo culture)
        {

            // Unboxes straight to double, so the bound value must be a boxed double; a boxed int
            // or other numeric type throws InvalidCastException.
            double output = doConvert((double)value, _inputType , _outputType);
            // Formatting uses the current culture, not the culture argument. For non-string
            // targets this text is parsed back, so the returned double is rounded to
            // NumericalFormat; with F2, 14.50377 becomes 14.5.
            string sout = output.ToString(this.NumericalFormat);

            if (targetType == typeof(string))
            {
                // The symbol is appended with no separating space, giving text such as "14.50psi".
                if (this.AppendUnit)
                    sout = sout + _typeSymbol[_outputType];
                return (sout);
            }
            else
                return (double.Parse(sout));
        }

        public object ConvertBack(object value, Type targetType
            , object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Swaps the indexes to go from the display unit back to the source unit; the result is
            // not rounded, and the value must again be a boxed double.
            return (doConvert((double)value, _outputType, _inputType));
        }
        #endregion
    }
    #endregion

    #region Temperature

    /// <summary>
    /// Temperature units by index: 0 °C, 1 °F, 2 K. Values pass through Celsius, and formatting
    /// follows the same rules as PressureConverter.
    /// </summary>
    public class TemperatureConverter : IACRUnitConverter, IValueConverter
    {
        // these first are the conversion definitons
        string[] _typeSymbol = {  "°C", "°F", "K" };

        #region IACRUnitConverter

        /// <summary>
        /// Both default to 0, so the parameterless constructor gives a °C to °C identity
        /// conversion.
        /// </summary>
        private int _inputType ; 
        private int _outputType; 

        /// RW converter flag
        private bool _appendUnit = true;
        public bool AppendUnit
        {
            get
            {
                return (_appendUnit);
            }
            set
            {
                _appendUnit = value;
            }
        }

        /// <summary>
        /// RW standard .NET converter format string
        /// </summary>
        private string _numericalFormat = "F2";
        public string NumericalFormat
        {
            get
            {
                return (_numericalFormat);
            }
            set
            {
                _numericalFormat = value;
            }
        }

        /// <summary>
        /// read-only
        /// </summary>
        public string TypeSymbol
        {
            get
            {
                return (_typeSymbol[_outputType]);
            }
        }

        /// <summary>
        /// RW input type
        /// </summary>
        public int InputType
        {
            get
            {
                return (_inputType);
            }
            set
            {
                // Indexes outside 0–2 are ignored, which keeps TypeSymbol's array lookup in range.
                if ((value >= 0) && (value <= 2))
                    _inputType = value;
            }
        }

        /// <summary>
        /// RW Output type
        /// </summary>
        public int OutputType
        {
            get
            {
                return (_outputType);
            }
            set
            {
                if ((value >= 0) && (value <= 2))
                    _outputType = value;
            }
        }
        #endregion //IACRUnitConverter


        /// <summary>
        /// return the double value of the converted temp
        /// </summary>
        private double doConvert(double oldTemp, int fromType, int toType)
        {
            double celsius = oldTemp;

            // convert to centigrade first
            switch (fromType)
            {
                // Example: 212 °F gives (212 − 32) × 5 / 9 = 100 °C. Index 0 leaves the input as
                // Celsius.
                case 1: celsius = (oldTemp - 32.0) * 5.0 / 9.0; break; //to centigrade from F
                case 2: celsius = oldTemp - 273.15; break; // to centigrade from Kelvin
            }
            // now convert to the output to which ever it is
            double ret = celsius;

            switch (toType)
            {
                // Continuing the example, 100 °C to K gives 373.15; index 0 returns the Celsius
                // value unchanged.
                case 1: ret = celsius * 9.0 / 5.0 + 32.0; break; // From centigrade to F
                case 2: ret = celsius + 273.15; break; // from centi to kelvin
            }

            return ret;
        }



        /// <summary>
        /// default constructor, use default c->c conversion
        /// </summary>
        public TemperatureConverter()
        {
        }



        /// <summary>
        /// The setters validate each index, so a rejected argument leaves that type at 0 (°C).
        /// </summary>
        public TemperatureConverter(int FromType, int ToType)
        {
            InputType = FromType;
            OutputType = ToType;
        }


        /// <summary>
        /// Convert an input temp in the original default type into 
        /// the value given the set input and output units
        /// </summary>
        /// <param name="old">the original value in the input units</param>
        /// <returns>the temp in the converted units</returns>
        public double Convert(double old)
        {
            return doConvert(old, _inputType , _outputType);
        }

        #region IvalueConverters
        public object Convert(object value, Type targetType, object parameter, 
            System.Globalization.CultureInfo culture)
        {

            // Same path as the pressure converter: unbox to double, convert, format, then either
            // append the symbol for string targets or parse back to a rounded double.
            double output = doConvert((double)value, _inputType , _outputType);
            string sout = output.ToString(this.NumericalFormat);

            if (targetType == typeof(string))
            {
                if (this.AppendUnit)
                    sout = sout + _typeSymbol[this._outputType];
                return (sout);
            }
            else
                return (double.Parse(sout));
        }

        public object ConvertBack(object value, Type targetType, 
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Reverse conversion from the output unit to the input unit, without rounding.
            return (doConvert((double)value,_outputType, _inputType ));
        }
        #endregion
    }
    #endregion

    #region Current

    /// <summary>
    /// Current converter with two units, 0 mA and 1 A, defaulting to mA in and out with three
    /// decimals.
    /// </summary>
    public class DCCurrent : IACRUnitConverter, IValueConverter
    {
        private int _inputType;
        private int _outputType;

        #region IACRUnitConverter Members

        private bool _appendUnit = true;
        public bool AppendUnit
        {
            get
            {
                return (_appendUnit);
            }
            set
            {
                _appendUnit = value;
            }
        }

        private string _numericalFormat = "F3";
        public int InputType
        {
            get
            {
                return (_inputType);
            }
            set
            {
                // Only 0 or 1 is accepted; any other value is ignored.
                if ((value >= 0) && (value <= 1))
                    _inputType = value;
            }
        }

        public string NumericalFormat
        {
            get
            {
                return (_numericalFormat);
            }
            set
            {
                _numericalFormat = value;
            }
        }

        public int OutputType
        {
            get
            {
                return (_outputType);
            }
            set
            {
                // Besides storing the index, the setter refreshes the cached _typeSymbol, which
                // TypeSymbol and Convert read instead of indexing the array.
                if ((value >= 0) && (value <= 1))
                {
                    _outputType = value;
                    _typeSymbol = typeSymbols[value];
                }
            }
        }

        /// <summary>
        /// Order must match the unit indexes used by doConvert and OutputType.
        /// </summary>
        private string[] typeSymbols = {"mA","A"};
        /// <summary>
        /// Matches typeSymbols[0], so the default output index 0 shows mA before any OutputType
        /// assignment.
        /// </summary>
        private string _typeSymbol = "mA";
        public string TypeSymbol
        {
            get
            {
                return (_typeSymbol);
            }
        }
        #endregion //IACRUnitConverter


        /// <summary>
        /// convert between mA (type 0) and A (type 1)
        /// </summary>
        private double doConvert(double input, int fromType, int toType)
        {
            double output;
            double mA;
            // Any type other than 1 is treated as mA. Example: 1.5 A becomes 1500 mA, and
            // converting to A again gives 1.5.
            if (fromType == 1) { mA = 1000.0 * input; }// map to mA first
            else { mA = input; }

            // Example: 250 mA to A gives 0.25, which the default F3 format and suffix show as
            // "0.250A".
            if (toType == 1) { output = mA / 1000.0; } // map to A
            else { output = mA; }

            return output;
        }


        #region IvalueConverters

        public object Convert(object value, Type targetType, 
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Casts to double and rounds through NumericalFormat, as the other converters do.
            double output = doConvert((double)value, _inputType , _outputType );
            string sout = output.ToString(this.NumericalFormat);
            
            if (targetType == typeof(string))
            {
                if (this.AppendUnit)
                    sout = sout + _typeSymbol;
                return (sout);
            }
            else
                return (double.Parse(sout));
        }

        public object ConvertBack(object value, Type targetType, object parameter, 
            System.Globalization.CultureInfo culture)
        {
            // There is no reverse conversion; a binding that writes back through this converter
            // gets NotImplementedException.
            throw new NotImplementedException();
        }

        #endregion

        public double Convert(double old)
        {
            // Direct conversion for use outside binding, neither formatted nor rounded.
            return doConvert(old,_inputType, _outputType);
        }

    }
    #endregion





}

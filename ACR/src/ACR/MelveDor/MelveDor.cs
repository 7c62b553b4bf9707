/*
 * Converts between raw ushort sensor readings and engineering values for several sensor types,
 * with one iACREquation class per type that also reports an equation number, description, unit
 * type, valid range and fixed GUID. GetEngVal maps a raw reading to engineering units and
 * GetRawVal maps back, usually by inverting the same formula; some classes clamp the result to the
 * raw range, and every cast to ushort drops the fraction. Calibration values are per-instance
 * fields set through the Calibration properties. Only the ET-016, SmartButton and DC voltage and
 * current classes read them in their conversions. Only Et016TemperatureEquation implements
 * CalcCalibrationValues; the rest throw NotSupportedException. Et016's GetRawVal has no closed
 * form: it searches raw values by calling its own GetEngVal, so it follows whatever calibration is
 * currently set.
 */
using System;
using ACR.ACRCommon;

namespace ACR.MelveDor
{
    /*
    Equation numbers  
     WorkBench : 45=Et016TemperatureEquation            
     DataZoo : 1=SmartButtonTemperatureEquation  
     AnalogVoltage(AV) 600V : 81=RawValue12BitEquation            
     AC Current CLS20 : 64= AcCurrent25AmpEquation            
     AV 200mv : 19=Dc200MilliVoltEquation 
     AV 10V : 17= Dc10VoltEquation 
     AV 5VDC : 18=Dc5VoltEquation            
     AV 8 bit : 38=RawValue8BitEquation            
     AV 2.5V : 7=Dc2Point5VoltEquation            
     DC current : 6=DcCurrent25MilliAmpEquation            
     % OR PS-026 : 6=RelativeHumidityEquation            
     Temp : 6=TemperatureEquation            
     Thermistor Resistance - 11K:  1044 =ThermistorResistanceEquation  
    */

    public class Et016TemperatureEquation : iACREquation
    {
        double _calExt; 

        public int EquationNumber { get { return 45; } }
        public string Description { get { return "ET-016 Temperature"; } }
        public ACRDefaultUnitTypes UnitType { get { return ACRDefaultUnitTypes.Temp; } }
        /// <summary>
        /// A larger raw reading gives a larger resistance, a larger 1/T and so a lower temperature.
        /// With zero calibration, raw 127 gives about 25.18 and raw 128 about 24.82. GetRawVal
        /// depends on this ordering.
        /// </summary>
        public bool IsInverted { get { return true; } }
        /// <summary>
        /// GetEngVal in this class does not clamp to these limits, so it can return values outside
        /// them.
        /// </summary>
        public double? MaxValid { get { return 135; } }
        public double? MinValid { get { return -40; } }

        /// <summary>
        /// Each value is subtracted from a reference kelvin value in GetEngVal (273.15, 298.15 or
        /// 373.15), so each acts as an offset in degrees. CalcCalibrationValues returns them in the
        /// order Low, Mid, High.
        /// </summary>
        private double _calLow = 0.0, _calMid = 0.0, _calHigh = 0.0;
        string _errMsg = "";


        private Guid _guid = new Guid("30D2FFEC2B3040618908A45CDFEE3749");

        /// <summary>
        /// Only CalcCalibrationValues writes the message. It is cleared on success, set on failure,
        /// and kept until the next call.
        /// </summary>
        public string ErrorMsg { get { return _errMsg; } }
        public double TemperatureCompensation { get; set; }

        public Guid GUID { get { return _guid; } }

        /// <summary>
        /// Three-point calibration: targetValues are the low, mid and high temperatures, and
        /// actualValues the raw readings measured at them. The calibrated branch of GetEngVal makes
        /// 1/T (kelvin) linear in 1/(273.15 - Low), 1/(298.15 - Mid) and 1/(373.15 - High), so the
        /// three readings give a 3x3 linear system; its solution is turned back into Low, Mid and
        /// High, with which GetEngVal returns the targets.
        /// </summary>
        public bool CalcCalibrationValues(double[] targetValues, double[] actualValues, ref double[] calibrationValues)
        {
            // Augmented 3x4 matrix, one row per reading. Columns 0-2 hold how much lowVal, midVal
            // and hiVal contribute to 1/T at that reading, and column 3 holds the target's 1/T.
            // Because InverseKelvin is linear in its first three arguments, calling it with unit
            // vectors yields exactly those contributions.
            double[,] m = new double[3, 4];
            for (int i = 0; i < 3; i++)
            {
                // Uses the same 1..254 clamp and resistance formula as GetEngVal, so the solved
                // values reproduce the targets through that method. Both arrays need at least
                // three entries; entries past index 2 are ignored, and shorter arrays throw
                // IndexOutOfRangeException.
                double rawVal = Math.Min(Math.Max(actualValues[i], 1), 254);
                double r = Math.Log(10000 * rawVal / (255 - rawVal));
                m[i, 0] = InverseKelvin(1, 0, 0, r);
                m[i, 1] = InverseKelvin(0, 1, 0, r);
                m[i, 2] = InverseKelvin(0, 0, 1, r);
                // Targets are in degrees Celsius and are converted to reciprocal kelvin; for
                // example, a target of 25 becomes 1/298.15.
                m[i, 3] = 1 / (targetValues[i] + 273.15);
            }

            // Gaussian elimination with partial pivoting.
            for (int col = 0; col < 3; col++)
            {
                // Picks the row with the largest magnitude in this column, so the division below
                // uses the biggest available divisor.
                int pivot = col;
                for (int row = col + 1; row < 3; row++)
                    if (Math.Abs(m[row, col]) > Math.Abs(m[pivot, col])) pivot = row;
                // A zero pivot means the rows are dependent. For example, giving the same raw
                // reading twice produces two equal coefficient rows, and elimination then leaves a
                // zero.
                if (Math.Abs(m[pivot, col]) < 1e-300)
                {
                    _errMsg = "The three readings do not give a solvable calibration.";
                    return false;
                }
                // Swaps all four entries, including the target column, so each row keeps its own
                // right-hand side.
                for (int k = 0; k < 4; k++) { double t = m[col, k]; m[col, k] = m[pivot, k]; m[pivot, k] = t; }
                // Clears this column in every other row, both above and below the pivot. After
                // three columns the left block is diagonal, so each unknown comes from a single
                // division.
                for (int row = 0; row < 3; row++)
                {
                    if (row == col) continue;
                    double f = m[row, col] / m[col, col];
                    // Starts at col because the entries to its left in this row are already zero
                    // from earlier columns.
                    for (int k = col; k < 4; k++) m[row, k] -= f * m[col, k];
                }
            }

            // The three unknowns are the reciprocal reference kelvin values that GetEngVal builds
            // from CalibrationLow, CalibrationMid and CalibrationHigh.
            double lowVal = m[0, 3] / m[0, 0], midVal = m[1, 3] / m[1, 1], hiVal = m[2, 3] / m[2, 2];
            // A zero solution would make the reciprocal below infinite, and a NaN anywhere makes
            // the sum NaN; either way the result cannot be turned into a calibration value.
            if (lowVal == 0 || midVal == 0 || hiVal == 0 || double.IsNaN(lowVal + midVal + hiVal))
            {
                _errMsg = "The three readings do not give a solvable calibration.";
                return false;
            }
            // Inverts lowVal = 1/(273.15 - CalibrationLow) and the other two; for example, a
            // solved lowVal of 1/273.15 gives an offset of 0. The results go only into the ref
            // array, so the caller must assign them to the Calibration properties before GetEngVal
            // uses them.
            calibrationValues = new double[] { 273.15 - 1 / lowVal, 298.15 - 1 / midVal, 373.15 - 1 / hiVal };
            _errMsg = "";
            return true;
        }

        /// <summary>
        /// 1/T (kelvin) of the calibrated branch of GetEngVal for the reciprocal reference points
        /// (lowVal, midVal, hiVal) at log resistance r: a cubic in r whose coefficients are linear
        /// in the three.
        /// </summary>
        private static double InverseKelvin(double lowVal, double midVal, double hiVal, double r)
        {
            // The coefficients of the cubic 1/T = c3 r^3 + c2 r + c1 in log resistance r. With all
            // calibration values at zero (1/273.15, 1/298.15, 1/373.15), they come out close to
            // the fixed constants of the uncalibrated branch, about 8.6E-08, 2.347E-04 and
            // 1.125E-03.
            double c3 = 0.012039 * (lowVal - midVal) - 0.003679 * (lowVal - hiVal);
            double c2 = 0.8453831 * (lowVal - midVal) - 288.5743 * c3;
            double c1 = lowVal - 1122.667 * c3 - 10.39323 * c2;
            return (c3 * r * r + c2) * r + c1;
        }

        public double CalibrationLow { get { return _calLow; } set { _calLow = value; } }
        public double CalibrationMid { get { return _calMid; } set { _calMid = value; } }
        public double CalibrationHigh { get { return _calHigh; } set { _calHigh = value; } }
        public double CalibrationExt { get { return _calExt; } set { _calExt = value; } }

        /// <summary>
        /// Finds the raw value whose GetEngVal lies nearest to eng. Because GetEngVal falls as raw
        /// rises, raw 127 and 128 bracket the middle of the range, and the search walks outward
        /// from whichever side eng lies on.
        /// </summary>
        public ushort GetRawVal(double eng)
        {
            ushort raw = 0;

            // hiVal is the temperature at raw 127, which is higher than the temperature at raw 128
            // because the curve is inverted.
            double hiVal = GetEngVal(127);
            double lowVal = GetEngVal(128);



            // At or above the 127 reading, the search steps down from raw 126, where temperatures
            // rise, as long as the distance to eng keeps shrinking. The first step that does not
            // improve returns the previous raw value, i + 1. An equal distance also stops the
            // search and keeps the higher raw value.
            if(eng >= hiVal)
            {
                raw = 127;
                double diff = Math.Abs(eng - hiVal);

                for (ushort i = 126; i > 0; i--)
                {
                    double val = GetEngVal(i);
                    double diff2 = Math.Abs(eng - val);

                    if (diff > diff2)
                        diff = diff2;
                    else
                    {
                        raw = (ushort)(i + 1);
                        break;
                    }
                }
            }
            else
            {
                // Mirror of the branch above: at or below the 128 reading, the search steps up
                // from raw 129, where temperatures fall, and returns i - 1 once the distance stops
                // shrinking.
                if(eng <= lowVal)
                {
                    raw = 128;
                    double diff = Math.Abs(eng - lowVal);

                    for (ushort i = 129; i < 255; i++)
                    {
                        double val = GetEngVal(i);
                        double diff2 = Math.Abs(eng - val);

                        if (diff > diff2)
                            diff = diff2;
                        else
                        {
                            raw = (ushort)(i - 1);
                            break;
                        }
                    }
                }
                else
                {
                    // Between the two middle readings, the nearer one wins and a tie gives 127.
                    // For example, eng = 25.1 is nearer 25.18 than 24.82, so it returns 127.
                    double diff2 = Math.Abs(eng - hiVal);
                    double diff3 = Math.Abs(eng - lowVal);

                    if (diff3 < diff2)
                        raw = 128;
                    else
                        raw = 127;
                }
            }

            return raw;
        }

        /// <summary>
        /// Converts a raw reading to degrees Celsius through a resistance, its natural log and a
        /// cubic for 1/T in kelvin. The curve is the fixed one or the one rebuilt from the
        /// calibration values.
        /// </summary>
        public double GetEngVal(ushort raw, double? tempComp = null)
        {
            double eng = 0;

            double rawVal = raw;

            // Clamping to 1..254 keeps the divisor 255 - rawVal nonzero and the resistance
            // positive for the log. Raw 0 and 255 therefore read the same as 1 and 254.
            if (rawVal < 1)
                rawVal = 1;
            if (rawVal > 254)
                rawVal = 254;


            // Treats the raw value as a divider ratio against 10000. Raw 128 gives about 10078.7
            // and raw 127 about 9921.9.
            double resistance = 10000 * rawVal / (255 - rawVal);

            // Convert to natural log of Resistance value to avoid numbers too large for a 32 bit float.
            resistance = Math.Log(resistance);

            // The fields start at 0, so a new instance takes the uncalibrated branch until a
            // calibration value is set.
            if (CalibrationLow == 0 && CalibrationMid == 0 && CalibrationHigh == 0)
            {
                // A cubic in log resistance with no squared term gives 1/T in kelvin. For raw 128,
                // r is about 9.2182, 1/T is about 3.356E-03, and the result is about 24.82.
                eng = 1 / ((8.59911E-08 * resistance * resistance + 2.346972E-04) * resistance + 1.125192E-03) - 273.15;
            }
            else
            {
                // Turns each offset back into the reciprocal of a reference kelvin value; with
                // zero offsets these are 1/273.15, 1/298.15 and 1/373.15.
                double lowVal = 1/(273.15 - CalibrationLow);
                double midVal = 1/(298.15 - CalibrationMid);
                double hiVal = 1/(373.15 - CalibrationHigh);

                // Same cubic form as the uncalibrated branch, with the three coefficients rebuilt
                // from the shifted reference points (InverseKelvin, which calibration solves too).
                eng = 1 / InverseKelvin(lowVal, midVal, hiVal, resistance) - 273.15;
            }

            return eng;
        }
    }

    public class SmartButtonTemperatureEquation : iACREquation
    {
        /// <summary>
        /// GetEngVal and GetRawVal add or subtract the sum of Low, Mid and High as one offset in
        /// degrees, so only their total matters.
        /// </summary>
        double _calLow = 0.0, _calMid = 0.0, _calHigh = 0.0, _calExt = 0.0;

        public int EquationNumber { get { return 1; } }
        public string Description { get { return "SmartButton Temperature"; } }
        public ACRDefaultUnitTypes UnitType { get { return ACRDefaultUnitTypes.Temp; } }
        public bool IsInverted { get { return true; } }
        public double? MaxValid { get { return 85; } }
        public double? MinValid { get { return -40; } }

        string _errMsg = "";

        // This guid should only be associated with this class
        private Guid _guid = new Guid("E58F196A5AD14515BE4CEAAE02EDD2B7");


        public string ErrorMsg { get { return _errMsg; } }
        public double TemperatureCompensation { get; set; }

        public Guid GUID { get { return _guid; } }

        public bool CalcCalibrationValues(double[] targetValues, double[] actualValues, ref double[] calibrationValues)
        {
            throw new NotSupportedException();
        }

        public double CalibrationLow { get { return _calLow; } set { _calLow = value; } }
        public double CalibrationMid { get { return _calMid; } set { _calMid = value; } }
        public double CalibrationHigh { get { return _calHigh; } set { _calHigh = value; } }
        public double CalibrationExt { get { return _calExt; } set { _calExt = value; } }

        public ushort GetRawVal(double eng)
        {
            // Inverse of GetEngVal: subtract the summed offsets, shift by 40 and scale at 512
            // counts per degree, then round to the nearest count. For example, 25 with zero
            // offsets gives 65 * 512 = 33280.
            ushort newval = (ushort)Math.Round(((eng - CalibrationHigh - CalibrationMid - CalibrationLow + 40) * 512));

            if (newval < 0)
                newval = 0;

            // 64000 equals (85 + 40) * 512, the raw value for MaxValid when the offsets are zero.
            if (newval > 64000)
                newval = 64000;

            return newval;
        }

        public double GetEngVal(ushort raw, double? tempComp = null)
        {
            // 512 counts per degree with raw 0 at -40; for example, raw 32768 gives 64 - 40 = 24
            // before the offsets are added.
            double engVal = ((raw / 512.0) - 40) + CalibrationLow + CalibrationMid + CalibrationHigh;

            // Clamps to MinValid and MaxValid, so raw values beyond the limits read as -40 or 85
            // and do not map back to their own raw value.
            if (MinValid != null)
                if (engVal < (double)MinValid)
                    engVal = (double)MinValid;

            if (MaxValid != null)
                if (engVal > (double)MaxValid)
                    engVal = (double)MaxValid;

            return engVal;
        }
    }

    public class RawValue12BitEquation : iACREquation 
    {
        double _calLow = 0.0, _calMid = 0.0, _calHigh = 0.0, _calExt = 0.0;

        public int EquationNumber { get { return 81; } }
        public string Description { get { return "12bit Raw Value"; } }
        public ACRDefaultUnitTypes UnitType { get { return ACRDefaultUnitTypes.Raw12; } }
        public bool IsInverted { get { return false; } }
        public double? MaxValid { get { return 4095; } }
        public double? MinValid { get { return 0; } }

        string _errMsg = "";

        // This guid should only be associated with this class
        private Guid _guid = new Guid("A89F54EEE8D44b8f9DBD1AF4D0CACBEB");


        public string ErrorMsg { get { return _errMsg; } }
        public double TemperatureCompensation { get; set; }

        public Guid GUID { get { return _guid; } }

        public bool CalcCalibrationValues(double[] targetValues, double[] actualValues, ref double[] calibrationValues)
        {
            throw new NotSupportedException();
        }

        public double CalibrationLow { get { return _calLow; } set { _calLow = value; } }
        public double CalibrationMid { get { return _calMid; } set { _calMid = value; } }
        public double CalibrationHigh { get { return _calHigh; } set { _calHigh = value; } }
        public double CalibrationExt { get { return _calExt; } set { _calExt = value; } }

        public ushort GetRawVal(double eng)
        {
            // The cast drops the fraction, so 100.9 becomes 100.
            return (ushort)eng;
        }

        public double GetEngVal(ushort raw, double? tempComp = null)
        {
            // Returns the raw count unchanged; calibration values are not applied.
            return raw;
        }
    }

    public class AcCurrent25AmpEquation : iACREquation
    {

        public AcCurrent25AmpEquation()
        {
        }


        private double _calibrationExt;
        private double _calibrationHigh;
        private double _calibrationLow;
        private double _calibrationMid;
        private string _errorMsg = "";
        private double _tempComp;

        public bool IsInverted => false;

        public double CalibrationExt
        {
            get { return _calibrationExt; }
            set { _calibrationExt = value; }
        }

        public double CalibrationHigh
        {
            get { return _calibrationHigh; }
            set { _calibrationHigh = value; }
        }

        public double CalibrationLow
        {
            get { return _calibrationLow; }
            set { _calibrationLow = value; }
        }

        public double CalibrationMid
        {
            get { return _calibrationMid; }
            set { _calibrationMid = value; }
        }

        public string Description => "0-25 Amp AC";

        public int EquationNumber => 64;

        public string ErrorMsg => _errorMsg;

        public Guid GUID => new Guid("CC11F4C8E7004a969A4E7D4CF0459AEC");

        public bool CalcCalibrationValues(double[] targetValues, double[] actualValues, ref double[] calibrationValues)
        {
            throw new NotSupportedException();
        }

        public double? MaxValid => 25;

        public double? MinValid => 0;

        public double TemperatureCompensation
        {
            get { return _tempComp; }
            set { _tempComp = value; }
        }

        public ACRDefaultUnitTypes UnitType => ACRDefaultUnitTypes.AmpAC;

        public double GetEngVal(ushort raw, double? tempComp = null)
        {
            // Full scale 65535 maps to 25; for example, raw 32768 gives about 12.5004.
            return raw / 65535.0 * 25;
        }

        public ushort GetRawVal(double eng)
        {
            // Has no clamp, and the cast drops the fraction: 12.5 gives 32767.5, which becomes
            // 32767.
            return (ushort)((eng / 25.0) * 65535.0);
        }
    }

    public class Dc200MilliVoltEquation : iACREquation
    {
        double _calLow = 0.0, _calMid = 0.0, _calHigh = 0.0, _calExt = 0.0;

        public int EquationNumber { get { return 19; } }
        public string Description { get { return "0-200mVDC"; } }
        public bool IsInverted { get { return false; } }
        public ACRDefaultUnitTypes UnitType { get { return ACRDefaultUnitTypes.DCVolts; } }
        public double? MaxValid { get { return .255; } }
        public double? MinValid { get { return 0; } }

        string _errMsg = "";
        
        // This guid is the Guid associated with analog voltage product specifically
        private Guid _guid = new Guid("412C8A0A634E4ccfB494878F5A44724A");

        public string ErrorMsg { get { return _errMsg; } }
        public double TemperatureCompensation { get; set; }

        public Guid GUID { get { return _guid; } }

        public bool CalcCalibrationValues(double[] targetValues, double[] actualValues, ref double[] calibrationValues)
        {
            throw new NotSupportedException();
        }

        public double CalibrationLow { get { return _calLow; } set { _calLow = value; } }
        public double CalibrationMid { get { return _calMid; } set { _calMid = value; } }
        public double CalibrationHigh { get { return _calHigh; } set { _calHigh = value; } }
        public double CalibrationExt { get { return _calExt; } set { _calExt = value; } }

        public ushort GetRawVal(double eng)
        {
            double val = 0;

            // Inverse of GetEngVal: divide out the Mid gain, subtract the Low offset (a percent of
            // full scale) and scale to 4095 counts. The result is clamped to the 12-bit range
            // before the cast drops the fraction.
            val = (((eng / (.255 * (1 + _calMid / 100))) - (_calLow / 100)) * 4095);
            
            if (val < 0)
                val = 0;
            if (val > 4095)
                val = 4095;

            return (ushort)val;
        }

        public double GetEngVal(ushort raw, double? tempComp = null)
        {
            // Low is a percent of full scale added before scaling, and Mid a percent gain applied
            // after. For example, raw 4095 with Mid 2 and Low 0 gives 0.255 * 1.02 = 0.2601.
            double val = (((raw / 4095.0) + (_calLow / 100)) * .255) * (1 + (_calMid / 100));

            return val;
        }
    }

    public class Dc10VoltEquation : iACREquation
    {
        double _calLow = 0.0, _calMid = 0.0, _calHigh = 0.0, _calExt = 0.0;

        public int EquationNumber { get { return 17; } }
        public string Description { get { return "0-10VDC"; } }
        public bool IsInverted { get { return false; } }
        public ACRDefaultUnitTypes UnitType { get { return ACRDefaultUnitTypes.DCVolts; } }
        public double? MaxValid { get { return 10.225; } }
        public double? MinValid { get { return 0; } }

        string _errMsg = "";

        // This guid is the Guid associated with analog voltage product specifically
        private Guid _guid = new Guid("484F2AA08640420e9DA871C7AB59FA1F");


        public string ErrorMsg { get { return _errMsg; } }
        public double TemperatureCompensation { get; set; }

        public Guid GUID { get { return _guid; } }

        public bool CalcCalibrationValues(double[] targetValues, double[] actualValues, ref double[] calibrationValues)
        {
            throw new NotSupportedException();
        }

        public double CalibrationLow { get { return _calLow; } set { _calLow = value; } }
        public double CalibrationMid { get { return _calMid; } set { _calMid = value; } }
        public double CalibrationHigh { get { return _calHigh; } set { _calHigh = value; } }
        public double CalibrationExt { get { return _calExt; } set { _calExt = value; } }

        public ushort GetRawVal(double eng)
        {
            double val = 0;

            // Same inversion as the other DC voltage classes. With Low 1, eng 0 gives (0 - 0.01) *
            // 4095 = -40.95, which the clamp turns into 0.
            val = (((eng / (10.225 * (1 + _calMid / 100))) - (_calLow / 100)) * 4095);

            if (val < 0)
                val = 0;
            if (val > 4095)
                val = 4095;
            return (ushort)val;
        }

        public double GetEngVal(ushort raw, double? tempComp = null)
        {
            // With zero calibration, raw 2048 gives 2048 / 4095 * 10.225, about 5.11375.
            double val = (((raw / 4095.0) + (_calLow / 100)) * 10.225) * (1 + _calMid / 100);

            return val;
        }
    }

    public class Dc5VoltEquation : iACREquation
    {
        public bool IsInverted => false;

        public double CalibrationExt
        {
            get { return _calibrationExt; }
            set { _calibrationExt = value; }
        }

        public double CalibrationHigh
        {
            get { return _calibrationHigh; }
            set { _calibrationHigh = value; }
        }

        public double CalibrationLow
        {
            get { return _calibrationLow; }
            set { _calibrationLow = value; }
        }

        public double CalibrationMid
        {
            get { return _calibrationMid; }
            set { _calibrationMid = value; }
        }

        public string Description => "0-5 VDC";

        public int EquationNumber => 18;

        public string ErrorMsg => _errorMsg;

        public Guid GUID => _guid;

        public bool CalcCalibrationValues(double[] targetValues, double[] actualValues, ref double[] calibrationValues)
        {
            throw new NotSupportedException();
        }

        public double? MaxValid => 5;

        public double? MinValid => 0;

        public double TemperatureCompensation
        {
            get { return _tempComp; }
            set { _tempComp = value; }
        }

        public ACRDefaultUnitTypes UnitType => ACRDefaultUnitTypes.DCVolts;

        private double _calibrationExt;
        private double _calibrationHigh;
        private double _calibrationLow;
        private double _calibrationMid;
        private Guid _guid = new Guid("5FD6BC0D64D34f73AFC40144A13A7998");
        private string _errorMsg = "";
        private double _tempComp;

        public double GetEngVal(ushort raw, double? tempComp = null)
        {
            // Same offset-then-gain form as the other DC voltage classes, scaled to 5: raw 4095
            // with zero calibration gives 5.
            return ((((double)raw) / 4095.0) + (_calibrationLow / 100)) * (1 + (_calibrationMid /100)) * 5;
        }

        public ushort GetRawVal(double eng)
        {
            // With zero calibration, 2.5 gives 0.5 * 4095 = 2047.5, and the cast after the clamp
            // makes it 2047.
            double val = ((eng / (5 * (1 + (_calibrationMid / 100)))) -(_calibrationLow / 100)) * 4095.0;
            if (val < 0)
                val = 0;
            if (val > 4095)
                val  = 4095;

            return (ushort)val;
        }
    }

    public class RawValue8BitEquation : iACREquation
    {
        double _calLow = 0.0, _calMid = 0.0, _calHigh = 0.0, _calExt = 0.0;

        public int EquationNumber { get { return 38; } }
        public string Description { get { return "8bit Raw Value"; } }
        public bool IsInverted { get { return false; } }
        public ACRDefaultUnitTypes UnitType { get { return ACRDefaultUnitTypes.Raw12; } }
        public double? MaxValid { get { return 255; } }
        public double? MinValid { get { return 0; } }

        string _errMsg = "";

        private Guid _guid = new Guid("CF717AC31D0B479c94AD902D349BDF20");


        public string ErrorMsg { get { return _errMsg; } }
        public double TemperatureCompensation { get; set; }

        public Guid GUID { get { return _guid; } }

        public bool CalcCalibrationValues(double[] targetValues, double[] actualValues, ref double[] calibrationValues)
        {
            throw new NotSupportedException();
        }

        public double CalibrationLow { get { return _calLow; } set { _calLow = value; } }
        public double CalibrationMid { get { return _calMid; } set { _calMid = value; } }
        public double CalibrationHigh { get { return _calHigh; } set { _calHigh = value; } }
        public double CalibrationExt { get { return _calExt; } set { _calExt = value; } }

        public ushort GetRawVal(double eng)
        {
            return (ushort)eng;
        }

        public double GetEngVal(ushort raw, double? tempComp = null)
        {
            return raw;
        }
    }

    public class Dc2Point5VoltEquation : iACREquation
    {
        double _calLow = 0.0, _calMid = 0.0, _calHigh = 0.0, _calExt = 0.0;

        public int EquationNumber { get { return 7; } }
        public string Description { get { return "0-2.5VDC"; } }
        public bool IsInverted { get { return false; } }
        public ACRDefaultUnitTypes UnitType { get { return ACRDefaultUnitTypes.DCVolts; } }
        public double? MaxValid { get { return 2.5; } }
        public double? MinValid { get { return 0; } }

        string _errMsg = "";
        
        private Guid _guid = new Guid("8576000E15C545a48F7344562F33CF4E");


        public string ErrorMsg { get { return _errMsg; } }
        public double TemperatureCompensation { get; set; }

        public Guid GUID { get { return _guid; } }

        public bool CalcCalibrationValues(double[] targetValues, double[] actualValues, ref double[] calibrationValues)
        {
            throw new NotSupportedException();
        }

        public double CalibrationLow { get { return _calLow; } set { _calLow = value; } }
        public double CalibrationMid { get { return _calMid; } set { _calMid = value; } }
        public double CalibrationHigh { get { return _calHigh; } set { _calHigh = value; } }
        public double CalibrationExt { get { return _calExt; } set { _calExt = value; } }

        public ushort GetRawVal(double eng)
        {
            double val = 0;

            // The same inversion and 0..4095 clamp as the other DC voltage classes, with 2.5 as
            // full scale.
            val = (((eng / (2.5 * (1 + _calMid / 100))) - (_calLow / 100)) * 4095);

            if (val < 0)
                val = 0;
            if (val > 4095)
                val = 4095;

            return (ushort)val;
        }

        public double GetEngVal(ushort raw, double? tempComp = null)
        {
            // With zero calibration, raw 4095 gives 2.5 and raw 0 gives 0.
            double val = (((raw / 4095.0) + (_calLow / 100)) * 2.5) * (1 + (_calMid / 100));

            return val;
        }
    }

    public class DcCurrent25MilliAmpEquation : iACREquation
    {
        double _calLow = 0.0, _calMid = 0.0, _calHigh = 0.0, _calExt = 0.0;

        public int EquationNumber { get { return 6; } }
        public string Description { get { return "0-25mADC Current"; } }
        public bool IsInverted { get { return false; } }
        public ACRDefaultUnitTypes UnitType { get { return ACRDefaultUnitTypes.DCAmps; } }
        public double? MaxValid { get { return 25; } }
        public double? MinValid { get { return 0; } }

        string _errMsg = "";
        
        // This guid is the Guid associated with DC current product specifically
        private Guid _guid = new Guid("F13A9B29B0E841d69185984489365546");


        public string ErrorMsg { get { return _errMsg; } }
        public double TemperatureCompensation { get; set; }

        public Guid GUID { get { return _guid; } }

        public bool CalcCalibrationValues(double[] targetValues, double[] actualValues, ref double[] calibrationValues)
        {
            throw new NotSupportedException();
        }

        public double CalibrationLow { get { return _calLow; } set { _calLow = value; } }
        public double CalibrationMid { get { return _calMid; } set { _calMid = value; } }
        public double CalibrationHigh { get { return _calHigh; } set { _calHigh = value; } }
        public double CalibrationExt { get { return _calExt; } set { _calExt = value; } }

        public ushort GetRawVal(double eng)
        {
            double val = 0;

            // With zero calibration, full scale is 0.025, so 0.0125 gives 2047.5, which is clamped
            // and truncated to 2047.
            val = (4095 * ((eng / (.025 * (1 + _calMid / 100))) - (_calLow/100)));


            if (val < 0)
                val = 0;
            if (val > 4095)
                val = 4095;

            return (ushort)val;
        }

        public double GetEngVal(ushort raw, double? tempComp = null)
        {
            double val = ((double)raw)/4095;

            // Applies the Low offset percent before the Mid gain percent, as the voltage classes
            // do; raw 4095 with zero calibration gives 0.025.
            return (1 + (_calMid / 100)) * .025 * (val + (_calLow/100));
        }
    }

    public class RelativeHumidityEquation : iACREquation
    {
        double _calLow = 0.0, _calMid = 0.0, _calHigh = 0.0, _calExt = 0.0;

        public int EquationNumber { get { return 6; } }
        public string Description { get { return "0-100% RH"; } }
        public bool IsInverted { get { return false; } }
        public ACRDefaultUnitTypes UnitType { get { return ACRDefaultUnitTypes.Percent; } }
        public double? MaxValid { get { return 100; } }
        public double? MinValid { get { return 0; } }

        string _errMsg = "";
        
        private Guid _guid = new Guid("B6719390203F49C28A5454E12BFF0732");


        public string ErrorMsg { get { return _errMsg; } }
        public double TemperatureCompensation { get; set; }

        public Guid GUID { get { return _guid; } }

        public bool CalcCalibrationValues(double[] targetValues, double[] actualValues, ref double[] calibrationValues)
        {
            throw new NotSupportedException();
        }

        public double CalibrationLow { get { return _calLow; } set { _calLow = value; } }
        public double CalibrationMid { get { return _calMid; } set { _calMid = value; } }
        public double CalibrationHigh { get { return _calHigh; } set { _calHigh = value; } }
        public double CalibrationExt { get { return _calExt; } set { _calExt = value; } }

        public ushort GetRawVal(double eng)
        {
            // Has no clamp, and the cast drops the fraction: 50 gives 32767.5, which becomes
            // 32767.
            return (ushort)((eng * 65535) / 100);
        }

        public double GetEngVal(ushort raw, double? tempComp = null)
        {
            // Raw 65535 maps to 100 and raw 0 to 0.
            return (raw * 100.0) / 65535.0;
        }
    }

    public class TemperatureEquation : iACREquation
    {
        double _calLow = 0.0, _calMid = 0.0, _calHigh = 0.0, _calExt = 0.0;

        public int EquationNumber { get { return 6; } }
        public string Description { get { return "Temperature"; } }
        public bool IsInverted { get { return false; } }
        public ACRDefaultUnitTypes UnitType { get { return ACRDefaultUnitTypes.Temp; } }
        public double? MaxValid { get { return 130; } }
        public double? MinValid { get { return -45; } }

        string _errMsg = "";
        
        private Guid _guid = new Guid("65F66FC528714C7B86416C834678E383");


        public string ErrorMsg { get { return _errMsg; } }
        public double TemperatureCompensation { get; set; }

        public Guid GUID { get { return _guid; } }

        public bool CalcCalibrationValues(double[] targetValues, double[] actualValues, ref double[] calibrationValues)
        {
            throw new NotSupportedException();
        }

        public double CalibrationLow { get { return _calLow; } set { _calLow = value; } }
        public double CalibrationMid { get { return _calMid; } set { _calMid = value; } }
        public double CalibrationHigh { get { return _calHigh; } set { _calHigh = value; } }
        public double CalibrationExt { get { return _calExt; } set { _calExt = value; } }

        public ushort GetRawVal(double eng)
        {
            // For example, 25 gives 70 * 65535 / 175 = 26214.
            return (ushort)(((eng + 45) * 65535) / 175); // 175 is the comverted value with eng or (-) 45 (lower limit)
        }

        public double GetEngVal(ushort raw, double? tempComp = null)
        {
            // Raw 0 maps to -45 and 65535 to 130. Raw 26214 gives about 24.999, so a round trip
            // loses part of a degree to the truncation in GetRawVal.
            return ((raw * 175.0) / 65535.0) - 45;
        }
    }

    public class ThermistorResistanceEquation : iACREquation
    {
        public double? MaxValid => null;
        public double? MinValid => null;
        public bool IsInverted => false;

        public string Description => "Thermistor Resistance";

        public double CalibrationExt { get { return _extCal; } set { _extCal = value; } }
        public double CalibrationHigh { get { return _highCal; } set { _highCal = value; } }
        public double CalibrationLow { get { return _lowCal; } set { _lowCal = value; } }
        public double CalibrationMid { get { return _midCal; } set { _midCal = value; } }

        public int EquationNumber => 1044;

        public string ErrorMsg => _errMsg;

        public Guid GUID => new Guid("AFFE18791A204964A1781B059BE93915");

        public bool CalcCalibrationValues(double[] targetValues, double[] actualValues, ref double[] calibrationValues)
        {
            throw new NotSupportedException();
        }

        public double TemperatureCompensation { get { return _tempComp; } set { _tempComp = value; } }

        public ACRDefaultUnitTypes UnitType => ACRDefaultUnitTypes.Resistance;

        private double _lowCal;
        private double _midCal;
        private double _highCal;
        private double _extCal;
        private double _tempComp = 25;
        private string _errMsg = "";

        public double GetEngVal(ushort raw, double? tempComp = null)
        {
            // Rescales the raw reading to 0..255 using ACREquation.MAX_READING. Capping at 254
            // keeps the divisor 255 - A at least 1, which limits the result to 2,540,000; raw 0
            // gives 0. A at 127.5, half of 255, gives 10000.
            double A = ((double)raw * 255) / ACREquation.MAX_READING;
            if (A > 254)
                A = 254;
            double eng = (10000 * A) / (255 - A);
            return eng;
        }

        public ushort GetRawVal(double eng)
        {
            // Inverse of GetEngVal: recover A from the resistance, then rescale to the raw range.
            // 10000 gives A = 127.5, which is half of MAX_READING before truncation. Large
            // resistances approach MAX_READING, and no cap is applied.
            double val = (255 * eng / (10000 + eng)) * ACREquation.MAX_READING / 255;
            ushort raw = (ushort)val;
            return raw;
        }
    }
}

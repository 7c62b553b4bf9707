using ACR.ACRCommon;
using System;

namespace ACR.MelveDor
{
    /// <summary>
    /// K-type thermocouple using the same compensation scheme as the J type, with its own table and
    /// polynomial.
    /// </summary>
    public class Eqn1052 : iACREquation
    {
        public Eqn1052() { }

        private double _lowCal;
        private double _midCal;
        private double _highCal;
        private double _extCal;
        private double _tempComp = 25;

        private string _errMsg = "";

        public Nullable<double> MaxValid => null;
        public Nullable<double> MinValid => null;
        public bool IsInverted => false;
        public string Description => "K-Type Thermocouple";
        public double CalibrationExt { get { return _extCal; } set { _extCal = value; } }
        public double CalibrationHigh { get { return _highCal; } set { _highCal = value; } }
        public double CalibrationLow { get { return _lowCal; } set { _lowCal = value; } }
        public double CalibrationMid { get { return _midCal; } set { _midCal = value; } }
        public int EquationNumber => 1052;
        public string ErrorMsg => _errMsg;
        public Guid GUID => new Guid("C22040A38E8740ee82F18DCA1DA05870");
        public double TemperatureCompensation { get { return _tempComp; } set { _tempComp = value; } }
        public ACRDefaultUnitTypes UnitType => ACRDefaultUnitTypes.Temperature;

        public bool CalcCalibrationValues(double[] targetValues, double[] actualValues, ref double[] calibrationValues)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Calculates temperature based on the given raw analog value.
        /// </summary>
        public double GetEngVal(UInt16 raw, double? tempComp = null)
        {
            double  CVj;
            if (tempComp == null) { CVj = _tempComp; } else { CVj = (double)tempComp; }

            double voltage = raw*255 / ACREquation.MAX_READING;
            double voltage_scale = (0.00980329 / (39.08115 * (1 + _midCal / 100)));


            double V, comp;

            //Type K Ambient Compensation Voltage values for respective Celsius temperatures.
            double[] ambTemps = new double[] { -71.7667D, -59.80666D, -47.84179D, -35.8625D, -23.86141D, -11.83299D, 0.2265846D, 12.31967D, 24.44732D, 36.60948D, 48.80512D, 61.03241D, 73.28887D, 85.57146D, 97.87669D, 110.2008D, 122.5398D, 134.8895D };


            //Coefficients rewritten highest power first, to correspond to EvalPolynomial
            double[] temp_conv_poly = new double[] { -6.33708E13, 1.3869E13, -1.18452E+12, 4.83506E10, -8.609639149E08, 2210340.682, 67233.4248, 24152.109, 0.226584602 };
       

            // Compensation is interpolated only when CVj falls inside the table.
            int index = ACREquation.FindIndex(ambTemps, CVj);


            // if index is negative, no ambient compensation is applied, else it is interpolated from the surrounding entries
            if (index < 0)
            {
                comp = 0;
            }
            else
            {
                double amb_low = ambTemps[index];
                double diff_amb = ambTemps[index + 1] - amb_low;
                // 17 is the last table index, so at index 17 the term reduces to 0.0055; each step
                // lower removes 0.0005 V.
                comp = 0.0005 * ((CVj - amb_low) / diff_amb - (17 - index)) + 0.0055;
            }

            //Based on function ManipulatedVoltage
            //ManipulatedVoltage Function: Takes ambient temperature and reference signal as well as measured voltage and return the compensated voltage
            //based on Seebeck coefficients. When taking the last temp bin, 212, the function outpouts the temperature being measured. That needs to be added
            //to the ambient temperature, which was already deducted from the measured voltage, to get the true measured value.

            V = (voltage - 50 + _lowCal) * voltage_scale + comp;

            //Voltage converted to temperature base on polynomial coefficents. Polynomial provided by TE Connetivity
            double temp = ACREquation.EvalPolynomial(temp_conv_poly, V);

            //Constrain to TC Type K upper limit
            if (temp > 1405.093604)
            {
                // Readings beyond the polynomial's range are pinned to its end points rather than
                // extrapolated.
                temp = 1405.093604;
            }

            //Constrain to TC Type K lower limit
            if (temp < -119.838231)
            {
                temp = -119.838231;
            }

            return temp;
        }

        /// <summary>
        /// Calculates the corresponding raw value given an engineering value (temperature in Celsius)
        /// </summary>
        public UInt16 GetRawVal(double eng)
        {
            double voltage_scale = (0.00980329 / (39.08115 * (1 + _midCal / 100)));

            double voltage;
            double Vstart;


            //Array contains voltages returned on an undervided set of calibration data at the following temperatures
            double[] ambTemps = new double[] { -71.7667D, -59.80666D, -47.84179D, -35.8625D, -23.86141D, -11.83299D, 0.2265846D, 12.31967D, 24.44732D, 36.60948D, 48.80512D, 61.03241D, 73.28887D, 85.57146D, 97.87669D, 110.2008D, 122.5398D, 134.8895D };

            //contains coefficients used to calculate voltage from temp
            double[] temp_conv_poly = new double[] { -6.33708E13, 1.3869E13, -1.18452E+12, 4.83506E10, -8.609639149E08, 2210340.682, 67233.4248, 24152.109, 0.226584602 };

            // Root search for the voltage giving eng, bounded to -10..100.
            Nullable<double> root = ACREquation.FindPolynomialRoot(temp_conv_poly, eng, -10, 100);
            UInt16 output = 0;

            if (root != null)
            {
                Vstart = (double)root;
                double amb_low = 0, diff_amb = 0;
                // Uses the stored compensation temperature only, matching GetEngVal when it is
                // called without tempComp.
                int index = ACREquation.FindIndex(ambTemps, _tempComp);

                if (index >= 0)
                {
                    amb_low = ambTemps[index];
                    diff_amb = (ambTemps[index + 1] - amb_low);
                    // Removes exactly the compensation GetEngVal adds, keeping the pair inverse to
                    // each other.
                    Vstart = Vstart - (0.0005 * ((_tempComp - amb_low) / diff_amb - (17 - index)) + 0.0055);
                }

                voltage = (((Vstart / voltage_scale) + 50 - _lowCal) / 255) * ACREquation.MAX_READING;

                // Not clamped, so a result outside 0..65535 is cast unchecked to UInt16.
                output = (UInt16)voltage;
            }

            return output;
        }
    }
}

using ACR.ACRCommon;
using System;

namespace ACR.MelveDor
{
    /// <summary>
    /// T-type thermocouple; same layout as the K type, with a T table and a degree-7 polynomial.
    /// </summary>
    public class Eqn1054 : iACREquation
    {
        public Eqn1054() { }

        private double _lowCal;
        private double _midCal;
        private double _highCal;
        private double _extCal;
        private double _tempComp = 25;

        private string _errMsg = "";

        public Nullable<double> MaxValid => null;
        public Nullable<double> MinValid => null;
        public bool IsInverted => false;
        public string Description => "T-Type Thermocouple";
        public double CalibrationExt { get { return _extCal; } set { _extCal = value; } }
        public double CalibrationHigh { get { return _highCal; } set { _highCal = value; } }
        public double CalibrationLow { get { return _lowCal; } set { _lowCal = value; } }
        public double CalibrationMid { get { return _midCal; } set { _midCal = value; } }
        public int EquationNumber => 1054;
        public string ErrorMsg => _errMsg;
        public Guid GUID => new Guid("F9CCBDCF7C064a6fB0683A96387959EE");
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
            double CVj;
            if (tempComp == null) { CVj = _tempComp; } else { CVj = (double)tempComp; }

            double voltage = raw * 255 / ACREquation.MAX_READING;
            double voltage_scale = (0.00980329 / (39.08115 * (1 + _midCal / 100)));
         
            double[] ambTemps = new double[] { -87.03463D, -70.67016D, -55.22066D, -40.53334D, -26.48243D, -12.9653D, 0.1008609D, 12.78219D, 25.13091D, 37.18777D, 48.98428D, 60.5446D, 71.88722D, 83.02637D, 93.97324D, 104.737D, 115.3256D, 125.7463D };
           
            //Coefficients Ascending. For use with EvalPolynomial. Converts volts to temperature.
            double[] temp_conv_poly = new double[] { 3.94078E+14, -2.66192E+13, 6.97688E+11, -9247486589.64853, 78025595.8101461, -767345.829508878, 25727.9436899292, 0.10086091 };

            
            // Outside the ambient table no compensation is applied.
            int index = ACREquation.FindIndex(ambTemps, CVj);

            double amb_low = 0, diff_amb = 0, comp = 0;

            if (index >= 0)
            {
                amb_low = ambTemps[index];
                diff_amb = ambTemps[index + 1] - amb_low;
                // Each table step is worth 0.0005 V of cold-junction voltage; index 17 gives
                // 0.0055 plus the fraction.
                comp = 0.0005 * ((CVj - amb_low) / diff_amb - (17 - index)) + 0.0055;
            }

            //Based on function ManipulatedVoltage
            //ManipulatedVoltage Function: Takes ambient temperature and reference signal as well as measured voltage and return the compensated voltage
            //based on Seebeck coefficients. When taking the last temp bin, 212, the function outpouts the temperature being measured. That needs to be added
            //to the ambient temperature, which was already deducted from the measured voltage, to get the true measured value.

            double V = (voltage - 50 + _lowCal) * voltage_scale + comp;

            //Voltage converted to temperature base on polynomial coefficents. Polynomial provided by TE Connetivity
            double temp = ACREquation.EvalPolynomial(temp_conv_poly, V);

            // Clamp to the span the polynomial covers.
            if (temp > 527.36238)
            {
                temp = 527.36238;

            }
            if (temp < -281.7429)
            {
                temp = -281.7429;
            }

            return temp;
        }

        /// <summary>
        /// Calculates the corresponding raw value given an engineering value (temperature in Celsius)
        /// </summary>
        public UInt16 GetRawVal(double eng)
        {
            UInt16 output = 0;
            double voltage;
            // Same coefficients as GetEngVal, searched between -10 and 100 for the voltage that
            // yields eng.
            Nullable<double> root = ACREquation.FindPolynomialRoot(new double[] { 3.94078E14, -2.66192E+13, 6.97688E+11, -9247486589.64853, 78025595.8101461, -767345.829508878, 25727.9436899292, 0.10086091 }, eng, -10, 100);
            double Vstart;
            double voltage_scale = (0.00980329 / (39.08115 * (1 + _midCal / 100)));

            double[] ambTemps = new double[] { -87.03463D, -70.67016D, -55.22066D, -40.53334D, -26.48243D, -12.9653D, 0.1008609D, 12.78219D, 25.13091D, 37.18777D, 48.98428D, 60.5446D, 71.88722D, 83.02637D, 93.97324D, 104.737D, 115.3256D, 125.7463D };

            //function Eng(V) from device.  solved to obtain
            if (root != null)
            {
                Vstart = (double)root;
                double amb_low = 0, diff_amb = 0;
                // Always the stored TemperatureCompensation, since no per-call value exists here.
                int index = ACREquation.FindIndex(ambTemps, _tempComp);

                if (index >= 0)
                {
                    amb_low = ambTemps[index];
                    diff_amb = (ambTemps[index + 1] - amb_low);
                    // Must mirror the compensation in GetEngVal exactly.
                    Vstart = Vstart - (0.0005 * ((_tempComp - amb_low) / diff_amb - (17 - index)) + 0.0055);
                }

                voltage = (((Vstart / voltage_scale) + 50 - _lowCal) / 255) * ACREquation.MAX_READING;

                // Unchecked cast; values outside 0..65535 are not clamped.
                output = (UInt16)voltage;
            }
            return output;
        }

    }
}

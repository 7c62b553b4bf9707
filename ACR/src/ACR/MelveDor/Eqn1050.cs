using ACR.ACRCommon;
using System;

namespace ACR.MelveDor
{
    /// <summary>
    /// J-type thermocouple with cold-junction compensation interpolated from an 18-entry table of
    /// ambient temperatures.
    /// </summary>
    public class Eqn1050 : iACREquation
    {
        public Eqn1050() { }

        private double _lowCal;
        private double _midCal;
        private double _highCal;
        private double _extCal;
        private double _tempComp = 25;

        private string _errMsg = "";

        public Nullable<double> MaxValid => null;
        public Nullable<double> MinValid => null;
        public bool IsInverted => false;
        public string Description => "J-Type Thermocouple";
        public double CalibrationExt { get { return _extCal; } set { _extCal = value; } }
        public double CalibrationHigh { get { return _highCal; } set { _highCal = value; } }
        public double CalibrationLow { get { return _lowCal; } set { _lowCal = value; } }
        public double CalibrationMid { get { return _midCal; } set { _midCal = value; } }
        public int EquationNumber => 1050;
        public string ErrorMsg => _errMsg;
        public Guid GUID => new Guid("8F253B0DAD204791AC83701AF371171E");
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
            double voltage = (255 * raw) / ACREquation.MAX_READING;
            // Gain from the amplifier stage; CalibrationMid scales it as a percentage, e.g. 10
            // gives a gain 1.1 times larger and a scale 1/1.1 as large.
            double voltage_scale = (0.00980329 / (39.08115 * (1 + _midCal / 100)));

            double V, CVj;

            //Ambient Temp(Celsius), compensation voltage values for respective ambient temps in Type J.
            double[] ambTemps = new double[] { -61.97015D, -51.28938D, -40.76648D, -30.39087D, -20.15247D, -10.04156D, -0.04886825D, 9.83448D, 19.61697D, 29.30669D, 38.91135D, 48.43827D, 57.89444D, 67.28645D, 76.62056D, 85.90267D, 95.13837D, 104.3329D };
            //poly coefficients taken highest power first, as ACREquation.EvalPolynomial reads them.
            double[] temp_conv_poly = new double[] { 2.018441314E+09, -2.649175314E+08, 11569199.78D, -218614.5353D, 19873.14503D, -0.048868252D };

            try
            {
                // An explicit cold-junction temperature overrides the stored
                // TemperatureCompensation for this call only.
                if (tempComp == null)
                    CVj = _tempComp;
                else
                    CVj = (double)tempComp;

                // A negative index means CVj is outside the table and no compensation is added
                // below.
                int index = ACREquation.FindIndex(ambTemps, CVj);
                double amb_low = 0, diff_amb = 0;

                if (index > -1)
                {
                    amb_low = ambTemps[index];
                    // Reading index + 1 requires FindIndex never to return the last entry.
                    diff_amb = (ambTemps[index + 1] - amb_low);
                }

                //Based on function ManipulatedVoltage
                //ManipulatedVoltage Function: Takes ambient temperature and reference signal as well as measured voltage and return the compensated voltage
                //based on Seebeck coefficients. When taking the last temp bin, 212, the function outpouts the temperature being measured. That needs to be added
                //to the ambient temperature, which was already deducted from the measured voltage, to get the true measured value.
                V = (voltage - 50 + _lowCal) * voltage_scale;

                if (index > -1)
                {
                    // Each table step adds 0.0005 V, interpolated linearly within the step; at the
                    // last bin the terms cancel to 0.0055.
                    V = V + 0.0005 * (CVj - amb_low) / diff_amb - (ambTemps.Length - (index + 1)) * 0.0005 + 0.0005 * 11;
                }
                
                
                double temp = ACREquation.EvalPolynomial(temp_conv_poly, V);

                // Clamp the result to the range of the conversion polynomial.
                if (temp > 868.250356873)
                {
                    temp = 868.250356873;

                }
                if (temp < -61.9701513550427)
                {
                    temp = -61.9701513550427;
                }
                return temp;
            }

            catch (Exception ex)
            {
                // On any exception the message is kept in ErrorMsg and 25 is returned in place of
                // a reading.
                _errMsg = ex.Message;
            }

            return 25;
        }

        /// <summary>
        /// Calculates the corresponding raw value given an engineering value (temperature in Celsius)
        /// </summary>
        public UInt16 GetRawVal(double eng)
        {
            double voltage_scale = (0.00980329 / (39.08115 * (1 + _midCal / 100)));
            double voltage;
            // Always uses the stored TemperatureCompensation, since this method takes no
            // cold-junction argument.
            double CVj = _tempComp;
            UInt16 output = 0;


            //This takes an ambient temperature (Celsius), it outpus the TCV voltage for that temperature.
            //Done using undividied difference on the thermocouple caliteration files for Type J
            double[] ambTemps = new double[] { -61.97015, -51.28938, -40.76648, -30.39087, -20.15247, -10.04156, -0.04886825, 9.83448, 19.61697, 29.30669, 38.91135, 48.43827, 57.89444, 67.28645, 76.62056, 85.90267, 95.13837, 104.3329 };

            try
            {
                int index = ACREquation.FindIndex(ambTemps, CVj);
                double amb_low = 0, diff_amb = 0;

                if (index > -1)
                {
                    amb_low = ambTemps[index];

                    //Because this range is not linear along with the rest, it is handled here as opposed to the equation itself
                    diff_amb = (ambTemps[index + 1] - amb_low);
                }

                //function eng(V) from device used to calculate specified temperature.  reversed the function using solver

                Nullable<double> root = ACREquation.FindPolynomialRoot(new double[] { 2.018441314E+09, -2.649175314E+08, 11569199.78D, -218614.5353D, 19873.14503D, -0.048868252D }, eng, -10, 100);

                if (root != null)
                {
                    double Vstart = (double)root;

                    if (index > -1)
                    {
                        // Subtracts the same compensation GetEngVal adds, so the two must change
                        // together.
                        Vstart = Vstart - 0.0005 * (CVj - amb_low) / diff_amb + (ambTemps.Length - (index + 1)) * 0.0005 - 0.0005 * 11;
                    }

                    // Reverses the scale and offset to a 0..1 fraction, clamped below before
                    // scaling to MAX_READING.
                    voltage = (((Vstart / voltage_scale) + 50 - _lowCal) / 255);

                    if (voltage < 0) { voltage = 0; }
                    if (voltage > 1) { voltage = 1; }

                    output = (UInt16)(voltage * ACREquation.MAX_READING);
                }
            }
            catch (Exception ex)
            {
                _errMsg = ex.Message;
            }

            // Returns 0 when no root is found or an exception occurs.
            return output;
        }
    }
}

/*
 * Converts between raw analog readings and percent relative humidity. The reading is scaled to
 * 0–255, adjusted by the low (offset) and high (gain) calibration values, and passed through a
 * cubic for 25 °C. At other temperatures the result is blended linearly toward a warm cubic above
 * 25 and a cold one below. GetRawVal builds that blend as a single cubic and solves it with
 * ACREquation.FindPolynomialRoot, using only the stored TemperatureCompensation, whereas GetEngVal
 * can take the temperature as an argument.
 */
using ACR.ACRCommon;
using System;

namespace ACR.MelveDor
{
    public class Eqn1071 : iACREquation
    {
        public Eqn1071() { }

        private double _lowCal;
        private double _midCal;
        private double _highCal;
        private double _extCal;
        private double _tempComp = 25;

        private string _errMsg = "";

        public Nullable<double> MaxValid => null;
        public Nullable<double> MinValid => null;
        public bool IsInverted => false;
        public string Description => "RH Vaisala";
        public double CalibrationExt { get { return _extCal; } set { _extCal = value; } }
        public double CalibrationHigh { get { return _highCal; } set { _highCal = value; } }
        public double CalibrationLow { get { return _lowCal; } set { _lowCal = value; } }
        public double CalibrationMid { get { return _midCal; } set { _midCal = value; } }
        public int EquationNumber => 1071;
        public string ErrorMsg => _errMsg;
        public Guid GUID => new Guid("243D8BBE391F43288E9F3B85D98C327B");
        public double TemperatureCompensation { get { return _tempComp; } set { _tempComp = value; } }
        public ACRDefaultUnitTypes UnitType => ACRDefaultUnitTypes.Humidity;

        public bool CalcCalibrationValues(double[] targetValues, double[] actualValues, ref double[] calibrationValues)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Calculates %RH based on the given raw analog value.
        /// </summary>
        public double GetEngVal(UInt16 raw, double? tempComp = null)
        {
            //Voltage converted to 255 scale.
            double voltage = raw * 255 / ACREquation.MAX_READING;

            //Given the Low Calibration Value(user entry) and the high calibration(user entry), this is modified voltage
            double V = (_lowCal * 4 + voltage) * (1 + _highCal / 40);

            // Each low-calibration unit adds 4 on the 0–255 scale, and each high-calibration unit
            // adds 2.5 % gain. With low 1 and high 4, a voltage of 100 becomes (4 + 100)·1.1 =
            // 114.4. This cubic, in Horner form, is the 25 °C curve.
            double eng = ((8.3555986E-06 * V - 0.0028048472) * V - 0.2712569) * V + 105.90777;
            double engDivergence, engConvergence;

            // A null argument falls back to the stored value, which starts at 25 and so selects
            // the plain curve.
            if (tempComp == null) { tempComp = _tempComp; }

            double centerTemp = 25;

            if (tempComp > centerTemp)
            {
                engConvergence = ((1.9628992E-06 * V - 0.0014879343) * V - 0.22214237) * V + 94.169536;
                // The weight (t - 25)/25 reaches the warm curve fully at 50 °C and extrapolates
                // beyond that. At 37.5 °C the result lies halfway between the two curves.
                eng = ((double)tempComp - centerTemp) * (engConvergence - eng) / centerTemp + eng;
            }
            else if (tempComp < centerTemp)
            {
                engDivergence = ((105.90777 * V - 0.0010680124) * V - 0.52397225) * V + 110.77033;
                // Dividing by 20 reaches the cold curve fully at 5 °C. At exactly 25 neither
                // branch runs.
                eng = eng - ((centerTemp - (double)tempComp) * (eng - engDivergence)) / 20;
            }

            //boundary conditions on output
            if (eng > 100)
            { eng = 100; }
            if (eng < 0)
            { eng = 0; }

            return eng;
        }

        /// <summary>
        /// Calculates the corresponding raw value given an engineering value (relative humidity)
        /// </summary>
        public UInt16 GetRawVal(double eng)
        {
            Nullable<double> root = null;
            // The search range is V at a voltage of 0 and at 255, using GetEngVal's calibration
            // transform. With both calibrations zero it runs from 0 to 255; with low 1 and high 4
            // it runs from 4.4 to 284.9.
            double expectedTopRHTemp = _lowCal * 4 * (1 + _highCal / 40);
            double expectedBottomRHTemp = (_lowCal * 4 + 255) * (1 + _highCal / 40);

            // The blended cubic is multiplied through by its divisor, so the target is scaled by
            // the same factor: -20 for the cold blend below 25 degrees, 25 for the warm one above.
            if (_tempComp < 25)
            {
                // At 5 °C the base terms vanish and the cubic is -20 times the cold curve alone.
                double a = (5 - _tempComp) * 8.3555986E-06 + (_tempComp - 25) * 105.90777;
                double b = (5 - _tempComp) * -0.0028048472 + (_tempComp - 25) * -0.0010680124;
                double c = (5 - _tempComp) * -0.2712569 + (_tempComp - 25) * -0.52397225;
                double d = (5 - _tempComp) * 105.90777 + (_tempComp - 25) * 110.77033;

                root = ACREquation.FindPolynomialRoot(new double[] { a, b, c, d }, -20 * eng, expectedTopRHTemp, expectedBottomRHTemp);
            }
            else if (_tempComp > 25)
            {
                // At 50 °C the base terms vanish, leaving 25 times the warm curve. At 37.5 °C both
                // weights are 12.5.
                double a = (_tempComp - 25) * 1.9628992E-06 + (50 - _tempComp) * 8.3555986E-06;
                double b = (_tempComp - 25) * -0.0014879343 + (50 - _tempComp) * -0.0028048472;
                double c = (_tempComp - 25) * -0.22214237 + (50 - _tempComp) * -0.2712569;
                double d = (_tempComp - 25) * 94.169536 + (50 - _tempComp) * 105.90777;
                root = ACREquation.FindPolynomialRoot(new double[] { a, b, c, d }, 25 * eng, expectedTopRHTemp, expectedBottomRHTemp);
            }
            else
            {
                root = ACREquation.FindPolynomialRoot(new double[] { 8.3555986E-06, -0.0028048472, -0.2712569, 105.90777 }, eng, expectedTopRHTemp, expectedBottomRHTemp);
            }

            // Undoes the gain and then the offset to recover the 0–255 voltage, then scales it to
            // raw. The cast truncates.
            if (root != null)
                return (UInt16)((((double)root / (1 + _highCal / 40)) - _lowCal * 4) * ACREquation.MAX_READING / 255);
            else
                return 0;

        }
    }
}

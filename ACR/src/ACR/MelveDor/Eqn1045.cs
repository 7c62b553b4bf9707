/*
 * Converts between raw analog readings and temperature in °C for a thermistor read through a
 * divider with a 10000 reference resistance. It uses the Steinhart–Hart form 1/T = c1 + c2·ln R +
 * c3·(ln R)³. GetEngVal goes from a reading to resistance and then to temperature. GetRawVal
 * solves the same cubic backwards through ACREquation.FindPolynomialRoot. Both methods read the
 * low, mid and high calibration fields on each call, so a new calibration value applies to the
 * next conversion.
 */
using ACR.ACRCommon;
using System;

namespace ACR.MelveDor
{
    public class Eqn1045 : iACREquation
    {
        public Eqn1045() { }


        private double _lowCal;
        private double _midCal;
        private double _highCal;
        private double _extCal;
        private double _tempComp;

        private string _errMsg = "";

        public Nullable<double> MaxValid => null;
        public Nullable<double> MinValid => null;
        public bool IsInverted => true;
        public string Description => "ET-016 Thermistor";
        public double CalibrationExt { get { return _extCal; } set { _extCal = value; } }
        public double CalibrationHigh { get { return _highCal; } set { _highCal = value; } }
        public double CalibrationLow { get { return _lowCal; } set { _lowCal = value; } }
        public double CalibrationMid { get { return _midCal; } set { _midCal = value; } }
        public int EquationNumber => 1045;
        public string ErrorMsg => _errMsg;
        public Guid GUID => new Guid("306548321D494b6f9A189A79D3781FD6");
        public double TemperatureCompensation { get { return _tempComp; } set { _tempComp = value; } }
        public ACRDefaultUnitTypes UnitType => ACRDefaultUnitTypes.Temperature;

        public bool CalcCalibrationValues(double[] targetValues, double[] actualValues, ref double[] calibrationValues)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Calculates resistance based on the given raw analog value,then calculates temperature based on
        /// resistance and returns a value in Celsius.
        /// </summary>
        public double GetEngVal(UInt16 raw, double? tempComp = null)
        {
            // These default coefficients are used only while the low, mid and high calibration
            // values are all zero.
            double c1 = 1.125912000E-03;
            double c2 = 2.346972000E-04;
            double c3 = 8.599110000E-08;
            // Moves the reading one step in from each end, so that 1 - V never reaches zero and
            // the logarithm never sees zero.
            if (raw == ACREquation.MAX_READING) raw--;
            if (raw == 0) raw++;
            double V = raw / ACREquation.MAX_READING;
            // This is ln R for R = 10000·V/(1 - V). For V of 0.5, R is 10000 and ln R is about
            // 9.210, which with the default coefficients gives 1/T ≈ 0.0033547, or about 24.9 °C.
            double RinL3 = Math.Log(V * 10000 / (1 - V));
            if (_lowCal != 0 || _midCal != 0 || _highCal != 0)
            {
                // Each calibration value is subtracted from one of three Kelvin points (0, 25 and
                // 100 °C). The c3 expression is written out again inside c2 and c1, so any change
                // must be repeated on all three lines and in GetRawVal, or the two methods stop
                // being inverses.
                c1 = 1 / (273.15 - _lowCal) - 1122.667 * (0.012039 * (1 / (273.15 - _lowCal) - 1 / (298.15 - _midCal)) - 0.003679 * (1 / (273.15 - _lowCal) - 1 / (373.15 - _highCal))) - 10.39323 * (0.8453831 * (1 / (273.15 - _lowCal) - 1 / (298.15 - _midCal)) - 288.5743 * (0.012039 * (1 / (273.15 - _lowCal) - 1 / (298.15 - _midCal)) - 0.003679 * (1 / (273.15 - _lowCal) - 1 / (373.15 - _highCal))));
                c2 = 0.8453831 * (1 / (273.15 - _lowCal) - 1 / (298.15 - _midCal)) - 288.5743 * (0.012039 * (1 / (273.15 - _lowCal) - 1 / (298.15 - _midCal)) - 0.003679 * (1 / (273.15 - _lowCal) - 1 / (373.15 - _highCal)));
                c3 = 0.012039 * (1 / (273.15 - _lowCal) - 1 / (298.15 - _midCal)) - 0.003679 * (1 / (273.15 - _lowCal) - 1 / (373.15 - _highCal));
            }
            return 1 / (c3 * RinL3 * RinL3 * RinL3 + c2 * RinL3 + c1) - 273.15;
        }

        /// <summary>
        /// Calculates the corresponding raw value given an engineering value (temperature in Celsius)
        /// </summary>
        public UInt16 GetRawVal(double eng)
        {
            double c1 = 1.125912000E-03;
            double c2 = 2.346972000E-04;
            double c3 = 8.599110000E-08;
            if (_lowCal != 0 || _midCal != 0 || _highCal != 0)
            {
                c1 = 1 / (273.15 - _lowCal) - 1122.667 * (0.012039 * (1 / (273.15 - _lowCal) - 1 / (298.15 - _midCal)) - 0.003679 * (1 / (273.15 - _lowCal) - 1 / (373.15 - _highCal))) - 10.39323 * (0.8453831 * (1 / (273.15 - _lowCal) - 1 / (298.15 - _midCal)) - 288.5743 * (0.012039 * (1 / (273.15 - _lowCal) - 1 / (298.15 - _midCal)) - 0.003679 * (1 / (273.15 - _lowCal) - 1 / (373.15 - _highCal))));
                c2 = 0.8453831 * (1 / (273.15 - _lowCal) - 1 / (298.15 - _midCal)) - 288.5743 * (0.012039 * (1 / (273.15 - _lowCal) - 1 / (298.15 - _midCal)) - 0.003679 * (1 / (273.15 - _lowCal) - 1 / (373.15 - _highCal)));
                c3 = 0.012039 * (1 / (273.15 - _lowCal) - 1 / (298.15 - _midCal)) - 0.003679 * (1 / (273.15 - _lowCal) - 1 / (373.15 - _highCal));
            }
            // Solves c3·x³ + c2·x + c1 = 1/T for x = ln R, with coefficients given highest power
            // first and a zero x² term. At 25 °C the root is near 9.21, so R is about 10000.
            Nullable<double> root = ACREquation.FindPolynomialRoot(new double[] { c3, 0, c2, c1 }, 1 / (eng + 273.15), -1.88, 20.301);

            if (root != null)
            {
                double R = Math.Exp((double)root);
                // Inverts the divider, so R of 10000 gives half of full scale. The cast truncates,
                // and a search that finds no root returns 0.
                return (UInt16)((R / (10000 + R)) * ACREquation.MAX_READING);
            }
            else
                return 0;
        }

    }
}

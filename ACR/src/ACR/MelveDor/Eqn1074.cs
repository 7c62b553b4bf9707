/*
 * Converts between raw analog readings and °C for a thermocouple read through an amplifier and
 * divider whose resistor values are fixed in both methods. GetEngVal turns the reading's fraction
 * of full scale into a thermocouple voltage and adds the cold-junction voltage. It then maps the
 * sum to temperature with one of three polynomials, chosen by voltage range. GetRawVal finds the
 * voltage with ACREquation.FindPolynomialRoot and undoes the cold junction, calibration and
 * circuit scaling. The constants and polynomials appear in both methods and must change together.
 */
using ACR.ACRCommon;
using System;

namespace ACR.MelveDor
{
    public class Eqn1074 : iACREquation
    {
        public Eqn1074() { }

        private double _lowCal;
        private double _midCal;
        private double _highCal;
        private double _extCal;
        private double _tempComp = 25;

        private string _errMsg = "";

        public Nullable<double> MaxValid => null;
        public Nullable<double> MinValid => null;
        public bool IsInverted => false;
        public string Description => "S-Type Thermocouple";
        public double CalibrationExt { get { return _extCal; } set { _extCal = value; } }
        public double CalibrationHigh { get { return _highCal; } set { _highCal = value; } }
        public double CalibrationLow { get { return _lowCal; } set { _lowCal = value; } }
        public double CalibrationMid { get { return _midCal; } set { _midCal = value; } }

        public int EquationNumber => 1074;
        public string ErrorMsg => _errMsg;
        public Guid GUID => new Guid("A37C5172527C4bbf946AD0178B2ED77C");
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
            double R55 = 191;
            double R2 = 4.99;
            double RST = 2480;
            double R53 = 2000;
            double R1 = 10;
            double CJVoltage = 0;
            double RefElectOffset = 0;
            double Temp = 0;
            // Gain is 191/4.99 + 1 ≈ 39.28, and Vdiv is 10/2010 ≈ 0.004975.
            double gain = ((R55 / R2) + 1);
            double Vdiv = (R1 / (R1 + R53));
            double rawFraction;

            double CJTemp;

            rawFraction = raw / ACREquation.MAX_READING;

            if (tempComp == null)
                CJTemp = _tempComp;
            else
                CJTemp = (double)tempComp;

            // High calibration counts in 1/256 steps of low calibration. Each unit of the sum adds
            // 275 to the voltage.
            double offsets = _lowCal + (_highCal / 256);

            // Undoes the gain and removes the divider's share of RST, so a fraction of Vdiv·gain ≈
            // 0.1954 gives zero. The next line rescales by 1000/(1 - Vdiv) and by a trim of 3 %
            // plus 2 % per unit of mid calibration.
            RefElectOffset = (rawFraction*RST) / gain - Vdiv * RST;
            RefElectOffset = (RefElectOffset*1000/(1 - Vdiv)) * (1 + (1.5 + _midCal) / 50);
            RefElectOffset = RefElectOffset + offsets * 275;
            // The polynomial has no constant term, so it is zero at 0 °C. At 25 °C it gives about
            // 142.6, and with a zero input and zero calibration the first branch below turns that
            // back into about 25 °C.
            CJVoltage = ACREquation.EvalPolynomial(new double[] { 2.71443176145E-21, -1.25068871393E-17, 2.55744251786E-14, -3.31465196389E-11, 3.22028823036E-08, -2.32477968689E-05, 0.012593428974, 5.403133086, 0 }, CJTemp);
            // Temp holds a voltage until a branch below converts it. A voltage below -235 yields
            // 0.
            Temp = RefElectOffset + CJVoltage;

            if ((Temp >= -235) && (Temp <= 1875))
            {
                Temp = ACREquation.EvalPolynomial(new double[] { 2.7978626E-27, -2.34181944E-23, 8.2302788E-20, -1.59085941E-16, 1.88821343E-13, -1.52248592E-10, 1.0223743E-07, -8.00504062E-05, 0.18494946, 0 }, Temp);
            }
            else if ((Temp > 1875) && (Temp <= 10757))
            {
                Temp = ACREquation.EvalPolynomial(new double[] { 8.211272125E-36, -1.447379511E-31, 2.183475087E-26, -1.2916375E-21, 3.187963771E-17, -4.163257839E-13, 3.145945973E-09, -1.534713402E-05, 0.1466298863, 12.91507177 }, Temp);
            }
            else if (Temp > 10757)
            {
                Temp = ACREquation.EvalPolynomial(new double[] { 2.08161889E-19, -1.441693666E-14, 4.719686976E-10, -8.536869453E-06, 0.1621573104, -80.87801117 }, Temp);
            }
            else
            {
                Temp = 0;
            }

            if (Temp < 0) { Temp = 0; }
            if (Temp > 1760) { Temp = 1760; }

            return Temp;
        }

        /// <summary>
        /// Calculates the corresponding raw value given an engineering value (temperature in Celsius)
        /// </summary>
        public UInt16 GetRawVal(double eng)
        {
            // This stays 0 when a search finds no root. The later steps still run, so the result
            // is then the reading for a total voltage of zero.
            double RefElectOffset = 0;

            // Temperature breakpoints at 250 and 1100 choose the piecewise polynomial; the roots of
            // the first two are searched between -235 and 10757, that of the third, which GetEngVal
            // applies above 10757, between 10757 and 18693 (beyond its 1760 degree limit).
            if (eng < 250) {

                Nullable<double> root = ACREquation.FindPolynomialRoot(new double[] { 2.7978626E-27, -2.34181944E-23, 8.2302788E-20, -1.59085941E-16, 1.88821343E-13, -1.52248592E-10, 1.0223743E-07, -8.00504062E-05, 0.18494946, 0 }, eng, -235, 10757);
                if (root != null)
                {
                    RefElectOffset = (double)root;
                }
            }
            else if (eng < 1100) { 
                    
                 Nullable<double> root = ACREquation.FindPolynomialRoot(new double[] { 8.211272125E-36, -1.447379511E-31, 2.183475087E-26, -1.2916375E-21, 3.187963771E-17, -4.163257839E-13, 3.145945973E-09, -1.534713402E-05, 0.1466298863, 12.91507177 }, eng, -235, 10757);
                if (root != null)
                {
                    RefElectOffset = (double)root;
                }
            }
            else
            {
                Nullable<double> root = ACREquation.FindPolynomialRoot(new double[] { 2.08161889E-19, -1.441693666E-14, 4.719686976E-10, -8.536869453E-06, 0.1621573104, -80.87801117 }, eng, 10757, 18693);
                if (root != null)
                {
                    RefElectOffset = (double)root;
                }
            }

            //CJtemperature Calc
            double CJVoltage = ACREquation.EvalPolynomial(new double[] { 2.71443176145E-21, -1.25068871393E-17, 2.55744251786E-14, -3.31465196389E-11, 3.22028823036E-08, -2.32477968689E-05, 0.012593428974, 5.403133086, 0 }, _tempComp);
            // Only the stored TemperatureCompensation is used here. For eng 25 at 25 °C this
            // difference is about zero.
            double Vxducer = RefElectOffset - CJVoltage;
            double R55 = 191;
            double R2 = 4.99;
            double RST = 2480;
            double R53 = 2000;
            double R1 = 10;

            double gain = (R55 / R2) + 1;
            double Vdiv = R1 / (R1 + R53);
            double offsets = _lowCal + _highCal / 256;

            // Reverses GetEngVal step by step: remove the offset, undo the 1000/(1 - Vdiv) and
            // trim scaling, add back Vdiv·RST, then multiply by gain/RST to get the fraction of
            // full scale. With zero Vxducer and zero calibration that fraction is about 0.1954.
            // The cast truncates.
            return (UInt16)(((((Vxducer - offsets * 275) * (1 - Vdiv)) / (1000 * (1 + (1.5 + _midCal) / 50))) + Vdiv * RST) * gain / RST * ACREquation.MAX_READING);
        }
    }

}

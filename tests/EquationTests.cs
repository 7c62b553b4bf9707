/*
 * Tests the sensor equations. Each test either looks up an equation by Guid through
 * ACREquation.Main or constructs one directly. It then converts raw readings to engineering values
 * and back, and checks the results against exact values or ranges. The calibration tests pass
 * target and measured readings to CalcCalibrationValues, copy the three results into the low, mid
 * and high calibration properties, and then check conversions. The last two tests call the static
 * polynomial root search and table index helpers directly.
 */
using System;
using ACR.MelveDor;
using Xunit;

namespace JR2K.Tests
{
    /// <summary>
    /// The sensor equations, looked up through ACREquation.Main as the app does.
    /// </summary>
    public class EquationTests
    {
        private static readonly Guid JR2KChannel = new Guid("7c9e6679742540de944be07fc1f90ae7");

        [Fact]
        public void JR2KChannelConvertsRawToTemperatureAndBack()
        {
            iACREquation eq = ACREquation.Main.GetEquation(JR2KChannel);
            Assert.IsType<Et016TemperatureEquation>(eq);
            // Each lookup returns a new instance, so calibration set on one equation does not
            // affect later lookups or other tests.
            Assert.NotSame(eq, ACREquation.Main.GetEquation(JR2KChannel));

            double room = eq.GetEngVal(127);
            Assert.InRange(room, 15, 35);
            // On this channel a higher raw reading gives a lower temperature, so the curve falls
            // as the raw value rises.
            Assert.True(eq.GetEngVal(100) > eq.GetEngVal(150));
            // Converting the engineering value back must give exactly the original raw count, 127.
            Assert.Equal(127, eq.GetRawVal(room));

            // A new equation converts on the uncalibrated curve, which zero calibration gives.
            iACREquation zeroed = ACREquation.Main.GetEquation(JR2KChannel);
            zeroed.CalibrationLow = zeroed.CalibrationMid = zeroed.CalibrationHigh = 0;
            // The two values are compared to 9 decimal places, so the uncalibrated curve and the
            // zero-calibrated curve must match almost exactly.
            Assert.Equal(zeroed.GetEngVal(127), room, 9);
        }

        [Fact]
        public void UnknownGuidGivesNoEquation()
        {
            Assert.Null(ACREquation.Main.GetEquation(Guid.NewGuid()));
        }

        [Fact]
        public void ThreePointCalibrationHitsTheTargets()
        {
            iACREquation eq = ACREquation.Main.GetEquation(JR2KChannel);
            double[] target = { 0.5, 24.0, 99.0 };
            double[] actual = { 200, 130, 40 };
            double[] cals = new double[3];

            // CalcCalibrationValues fills cals through ref in low, mid, high order, which the next
            // three lines copy into the properties.
            Assert.True(eq.CalcCalibrationValues(target, actual, ref cals));
            eq.CalibrationLow = cals[0];
            eq.CalibrationMid = cals[1];
            eq.CalibrationHigh = cals[2];
            for (int i = 0; i < 3; i++)
            {
                // The measured readings are whole numbers, so the ushort cast loses nothing, and
                // each target must be reached to 6 decimal places.
                Assert.Equal(target[i], eq.GetEngVal((ushort)actual[i]), 6);
            }
        }

        [Fact]
        public void CalibrationOfRepeatedReadingsFails()
        {
            iACREquation eq = ACREquation.Main.GetEquation(JR2KChannel);
            double[] cals = new double[3];
            // When all three readings are identical, the method returns false and sets a non-empty
            // ErrorMsg instead of producing values.
            Assert.False(eq.CalcCalibrationValues(new double[] { 0, 25, 100 }, new double[] { 130, 130, 130 }, ref cals));
            Assert.NotEqual("", eq.ErrorMsg);
        }

        [Fact]
        public void JTypeThermocoupleRoundTrips()
        {
            iACREquation eq = ACREquation.Main.GetEquation(new Eqn1050().GUID);
            // The compensation temperature is set before converting, and the round trip may land
            // one count either side of 20000.
            eq.TemperatureCompensation = 25;
            double eng = eq.GetEngVal(20000);
            Assert.InRange(eng, -60, 860);
            ushort raw = eq.GetRawVal(eng);
            Assert.InRange(raw, (ushort)19999, (ushort)20001);
        }

        [Fact]
        public void HumidityRoundTripsAboveTwentyFiveDegrees()
        {
            iACREquation eq = new Eqn1071();
            eq.TemperatureCompensation = 40;
            double eng = eq.GetEngVal(30000);
            Assert.InRange(eng, 1, 99);
            Assert.InRange(eq.GetEngVal(eq.GetRawVal(eng)), eng - 0.1, eng + 0.1);
        }

        [Fact]
        public void STypeThermocoupleRoundTripsAbove1100Degrees()
        {
            iACREquation eq = new Eqn1074();
            ushort raw = eq.GetRawVal(1500);
            Assert.InRange(eq.GetEngVal(raw), 1499, 1501);
        }

        [Fact]
        public void KTypeRootSearchTakesThePhysicalRoot()
        {
            double[] poly = { -6.33708E13, 1.3869E13, -1.18452E+12, 4.83506E10, -8.609639149E08, 2210340.682, 67233.4248, 24152.109, 0.226584602 };
            // The root found must lie between 0 and 0.01, and evaluating the polynomial there must
            // give the requested 100.
            double? root = ACREquation.FindPolynomialRoot(poly, 100, -10, 100);
            Assert.NotNull(root);
            Assert.InRange(root.Value, 0.0, 0.01);
            Assert.Equal(100, ACREquation.EvalPolynomial(poly, root.Value), 6);
            // These arguments have no root, and the search returns null rather than a value, so
            // callers must handle the null case.
            Assert.Null(ACREquation.FindPolynomialRoot(new double[] { 1, 0 }, 5, -1, 1));
        }

        [Fact]
        public void FindIndexBracketsTheValue()
        {
            double[] table = { -10, 0, 10 };
            Assert.Equal(0, ACREquation.FindIndex(table, -10));
            // 10 is the last table entry and gives index 1, the start of the last interval, not 2.
            // A value past the end gives -1.
            Assert.Equal(1, ACREquation.FindIndex(table, 10));
            Assert.Equal(-1, ACREquation.FindIndex(table, 10.5));
        }
    }
}

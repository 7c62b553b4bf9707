using System;
using System.Collections.Generic;

namespace ACR.MelveDor
{
    /// <summary>
    /// Shared numerics for the equations, and the lookup of an equation by its GUID.
    /// </summary>
    public static class ACREquation
    {
        /// <summary>
        /// Full-scale ushort reading. A double, so raw / MAX_READING is a fraction.
        /// </summary>
        public const double MAX_READING = 65535.0;

        /// <summary>
        /// Coefficients highest power first: {a, b, c} is a x^2 + b x + c.
        /// </summary>
        public static double EvalPolynomial(double[] coefficients, double x)
        {
            double result = 0;
            foreach (double c in coefficients)
            {
                result = result * x + c;
            }
            return result;
        }

        /// <summary>
        /// The smallest x in [min, max] with EvalPolynomial(coefficients, x) = target, or null when
        /// there is none. The range is scanned for the first sign change, which is then bisected.
        /// </summary>
        public static double? FindPolynomialRoot(double[] coefficients, double target, double min, double max)
        {
            const int steps = 20000;
            double step = (max - min) / steps;
            double a = min;
            double fa = EvalPolynomial(coefficients, a) - target;
            for (int i = 1; i <= steps; i++)
            {
                if (fa == 0) return a;
                double b = (i == steps) ? max : min + i * step;
                double fb = EvalPolynomial(coefficients, b) - target;
                if (Math.Sign(fa) != Math.Sign(fb))
                {
                    for (int n = 0; n < 200 && b - a > 0; n++)
                    {
                        double m = a + (b - a) / 2;
                        if (m <= a || m >= b) break;
                        double fm = EvalPolynomial(coefficients, m) - target;
                        if (fm == 0) return m;
                        if (Math.Sign(fm) == Math.Sign(fa)) { a = m; fa = fm; } else { b = m; }
                    }
                    return a + (b - a) / 2;
                }
                a = b;
                fa = fb;
            }
            return null;
        }

        /// <summary>
        /// The index i with table[i] &lt;= v &lt;= table[i + 1], so callers may read table[i + 1];
        /// -1 when v is outside the table.
        /// </summary>
        public static int FindIndex(double[] table, double v)
        {
            for (int i = 0; i < table.Length - 1; i++)
            {
                if (table[i] <= v && v <= table[i + 1]) return i;
            }
            return -1;
        }

        /// <summary>
        /// Looks equations up by GUID; each call gives a new instance, since calibration is kept per
        /// instance.
        /// </summary>
        public static class Main
        {
            /// <summary>
            /// The GUID the app gives the JR2K channel (equation number 45).
            /// </summary>
            private static readonly Guid JR2KChannelGuid = new Guid("7c9e6679-7425-40de-944b-e07fc1f90ae7");

            private static readonly Func<iACREquation>[] Factories =
            {
                () => new Et016TemperatureEquation(), () => new SmartButtonTemperatureEquation(),
                () => new RawValue12BitEquation(), () => new AcCurrent25AmpEquation(),
                () => new Dc200MilliVoltEquation(), () => new Dc10VoltEquation(),
                () => new Dc5VoltEquation(), () => new RawValue8BitEquation(),
                () => new Dc2Point5VoltEquation(), () => new DcCurrent25MilliAmpEquation(),
                () => new RelativeHumidityEquation(), () => new TemperatureEquation(),
                () => new ThermistorResistanceEquation(), () => new Eqn1045(), () => new Eqn1050(),
                () => new Eqn1052(), () => new Eqn1054(), () => new Eqn1071(), () => new Eqn1074()
            };

            private static readonly Dictionary<Guid, Func<iACREquation>> ByGuid = BuildIndex();

            private static Dictionary<Guid, Func<iACREquation>> BuildIndex()
            {
                Dictionary<Guid, Func<iACREquation>> index = new Dictionary<Guid, Func<iACREquation>>();
                foreach (Func<iACREquation> factory in Factories)
                {
                    index[factory().GUID] = factory;
                }
                index[JR2KChannelGuid] = () => new Et016TemperatureEquation();
                return index;
            }

            public static iACREquation GetEquation(Guid guid)
            {
                Func<iACREquation> factory;
                return ByGuid.TryGetValue(guid, out factory) ? factory() : null;
            }
        }
    }
}

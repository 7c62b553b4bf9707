/*
 * Validation rule that accepts text only if it parses as a number between Min and Max inclusive,
 * and returns a message otherwise.
 */
using System;
using System.Windows.Controls;

namespace ACR.JR2K
{
    /// <summary>
    /// ValidRangeRule
    /// 
    /// Checks that a text value is a number within Min and Max.
    /// </summary>
    public class ValidRangeRule : ValidationRule
    {
        /// <summary>
        /// Both bounds default to 0, so unless they are set, only 0 passes.
        /// </summary>
        double _min, _max;

        public ValidRangeRule() { }


        public double Min
        {
            get { return _min; }
            set { _min = value; }
        }
        public double Max
        {
            get { return _max; }
            set { _max = value; }
        }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            double doubleValue = 0.0;

            try
            {
                // Empty text is not parsed and counts as 0.0, so it passes only when 0 lies in the
                // range. A null or non-string value throws here, is caught below and is reported
                // as invalid.
                if (((string)value).Length > 0)
                {
                    doubleValue = double.Parse((string)value);
                }
            }
            catch (Exception e)
            {
                return new ValidationResult(false, "Illegal characters or " + e.Message);
            }

            if ((doubleValue < this.Min) || (doubleValue > this.Max))
            {
                return new ValidationResult(false,
                    "Please enter a value in the range: " + Min + " - " + Max + ".");
            }
            return new ValidationResult(true, null);

        }
    }
}

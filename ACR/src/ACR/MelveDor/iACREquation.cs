/*
 * Declares a contract for equations that turn a raw 16-bit reading into an engineering value and
 * back, using four calibration values, temperature compensation and optional validity bounds.
 */
using ACR.ACRCommon;
using System;
namespace ACR.MelveDor
{
    public interface iACREquation
    {
        string Description { get; }
        string ErrorMsg { get; }
        int EquationNumber { get; }
        Guid GUID { get; }
        ACRDefaultUnitTypes UnitType { get; }
        double CalibrationLow { get; set; }
        double CalibrationMid { get; set; }
        double CalibrationHigh { get; set; }
        double CalibrationExt { get; set; }
        bool IsInverted { get; }
        /// <summary>
        /// Nullable, so an equation may have no upper or lower valid bound.
        /// </summary>
        double? MaxValid { get; }
        double? MinValid { get; }
        double TemperatureCompensation { get; set; }
        double GetEngVal(ushort raw, double? tempComp = null);
        ushort GetRawVal(double eng);
        /// <summary>
        /// The bool reports success; results return through the ref array, so the method may
        /// replace the caller's array reference.
        /// </summary>
        bool CalcCalibrationValues(double[] targetValues, double[] actualValues, ref double[] calibrationValues);
    }
}

namespace ACR.JR2K
{
    /// <summary>
    /// A unit converter for engineering values: InputType and OutputType select the units.
    /// </summary>
    public interface IACRUnitConverter
    {
        int InputType { get; set; }
        int OutputType { get; set; }
        string NumericalFormat { get; set; }
        string TypeSymbol { get; }
        bool AppendUnit { get; set; }
        double Convert(double value);
    }
}

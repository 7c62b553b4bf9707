namespace ACR.ACRCommon
{
    /// <summary>
    /// The quantity an equation's engineering values are in. Stored as an int in the DLF axis
    /// table.
    /// </summary>
    public enum ACRDefaultUnitTypes
    {
        None = 0,
        Misc,
        Temperature,
        Temp = Temperature,
        Humidity,
        Percent,
        DCVolts,
        DCAmps,
        AmpAC,
        Resistance,
        Raw12,
        ACRSettingTableCount
    }
}

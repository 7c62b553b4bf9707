using System.Windows.Input;

namespace ACR.JR2K
{
    /// <summary>
    /// The routed commands of the old MainWindow.
    /// </summary>
    public static class MWCommands
    {
        public static readonly RoutedUICommand CloseMainWindow = new RoutedUICommand("Close Main Window", "CloseMainWindow", typeof(MWCommands));
        public static readonly RoutedUICommand ContactLogger = new RoutedUICommand("Contact Logger", "ContactLogger", typeof(MWCommands));
        public static readonly RoutedUICommand DetectLoggers = new RoutedUICommand("Detect Loggers", "DetectLoggers", typeof(MWCommands));
        public static readonly RoutedUICommand FileClose = new RoutedUICommand("File Close", "FileClose", typeof(MWCommands));
        public static readonly RoutedUICommand FileOpen = new RoutedUICommand("File Open", "FileOpen", typeof(MWCommands));
        public static readonly RoutedUICommand GetChannelTitle = new RoutedUICommand("Get Channel Title", "GetChannelTitle", typeof(MWCommands));
        public static readonly RoutedUICommand GetClockSettings = new RoutedUICommand("Get Clock Settings", "GetClockSettings", typeof(MWCommands));
        public static readonly RoutedUICommand GetPrimeSettings = new RoutedUICommand("Get Prime Settings", "GetPrimeSettings", typeof(MWCommands));
        public static readonly RoutedUICommand GetSettingsA = new RoutedUICommand("Get Settings A", "GetSettingsA", typeof(MWCommands));
        public static readonly RoutedUICommand GetSettingsB = new RoutedUICommand("Get Settings B", "GetSettingsB", typeof(MWCommands));
        public static readonly RoutedUICommand GetSpecificAddress = new RoutedUICommand("Get Specific Address", "GetSpecificAddress", typeof(MWCommands));
        public static readonly RoutedUICommand MaxMainWindow = new RoutedUICommand("Max Main Window", "MaxMainWindow", typeof(MWCommands));
        public static readonly RoutedUICommand MinMainWindow = new RoutedUICommand("Min Main Window", "MinMainWindow", typeof(MWCommands));
        public static readonly RoutedUICommand SetCalibration = new RoutedUICommand("Set Calibration", "SetCalibration", typeof(MWCommands));
        public static readonly RoutedUICommand SetChannelTitle = new RoutedUICommand("Set Channel Title", "SetChannelTitle", typeof(MWCommands));
        public static readonly RoutedUICommand SetChipErase = new RoutedUICommand("Set Chip Erase", "SetChipErase", typeof(MWCommands));
        public static readonly RoutedUICommand SetCreateTRJ = new RoutedUICommand("Set Create TRJ", "SetCreateTRJ", typeof(MWCommands));
        public static readonly RoutedUICommand SetRTClock = new RoutedUICommand("Set RTClock", "SetRTClock", typeof(MWCommands));
        public static readonly RoutedUICommand SetReAttachUSB = new RoutedUICommand("Set Re Attach USB", "SetReAttachUSB", typeof(MWCommands));
        public static readonly RoutedUICommand SetSerialNumber = new RoutedUICommand("Set Serial Number", "SetSerialNumber", typeof(MWCommands));
        public static readonly RoutedUICommand SetSettingsA = new RoutedUICommand("Set Settings A", "SetSettingsA", typeof(MWCommands));
        public static readonly RoutedUICommand SetSettingsB = new RoutedUICommand("Set Settings B", "SetSettingsB", typeof(MWCommands));
        public static readonly RoutedUICommand StartStopLogger = new RoutedUICommand("Start Stop Logger", "StartStopLogger", typeof(MWCommands));
        public static readonly RoutedUICommand ToolsBackupLogger = new RoutedUICommand("Tools Backup Logger", "ToolsBackupLogger", typeof(MWCommands));
        public static readonly RoutedUICommand ToolsClearLogger = new RoutedUICommand("Tools Clear Logger", "ToolsClearLogger", typeof(MWCommands));
    }

    public enum EMainWindowTabs
    {
        e_LoggerTab = 0,
        e_GraphTab = 1
    }

    /// <summary>
    /// Index of each switch in the old MainWindow's command-line table.
    /// </summary>
    public enum ECommandeLineCommands
    {
        e_Verbose = 0,
        e_ShowCalWiz = 1
    }
}

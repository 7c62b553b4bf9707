//------------------------------------------------------------------------------
// The user settings of Properties/Settings.settings, kept per user by ApplicationSettingsBase.
//------------------------------------------------------------------------------

namespace ACR.JR2K.Properties
{
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0, 0, 0")]
        public global::System.Drawing.Rectangle MainWindowPosition
        {
            get { return ((global::System.Drawing.Rectangle)(this["MainWindowPosition"])); }
            set { this["MainWindowPosition"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public global::System.Int32 MainWindowState
        {
            get { return ((global::System.Int32)(this["MainWindowState"])); }
            set { this["MainWindowState"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#ffffff")]
        public global::System.String ControlBackground
        {
            get { return ((global::System.String)(this["ControlBackground"])); }
            set { this["ControlBackground"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#000000")]
        public global::System.String MenuBarBackground
        {
            get { return ((global::System.String)(this["MenuBarBackground"])); }
            set { this["MenuBarBackground"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#ffffff")]
        public global::System.String MenuBarForeground
        {
            get { return ((global::System.String)(this["MenuBarForeground"])); }
            set { this["MenuBarForeground"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#000000")]
        public global::System.String TitleBarBackground
        {
            get { return ((global::System.String)(this["TitleBarBackground"])); }
            set { this["TitleBarBackground"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("MMM-dd-yyyy hh:mm:ss tt")]
        public global::System.String DateTimeFormat
        {
            get { return ((global::System.String)(this["DateTimeFormat"])); }
            set { this["DateTimeFormat"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public global::System.Boolean Is24HourMode
        {
            get { return ((global::System.Boolean)(this["Is24HourMode"])); }
            set { this["Is24HourMode"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        public global::System.Int32 RealtimePoints2Graph
        {
            get { return ((global::System.Int32)(this["RealtimePoints2Graph"])); }
            set { this["RealtimePoints2Graph"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("15")]
        public global::System.Int32 RealtimeRefreshRate
        {
            get { return ((global::System.Int32)(this["RealtimeRefreshRate"])); }
            set { this["RealtimeRefreshRate"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public global::System.Boolean ShowCalibration
        {
            get { return ((global::System.Boolean)(this["ShowCalibration"])); }
            set { this["ShowCalibration"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public global::System.Boolean ShowCalibrationWizard
        {
            get { return ((global::System.Boolean)(this["ShowCalibrationWizard"])); }
            set { this["ShowCalibrationWizard"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public global::System.Boolean ShowSplash
        {
            get { return ((global::System.Boolean)(this["ShowSplash"])); }
            set { this["ShowSplash"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public global::System.Int32 DecimalPlaces
        {
            get { return ((global::System.Int32)(this["DecimalPlaces"])); }
            set { this["DecimalPlaces"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public global::System.Boolean AutoHide
        {
            get { return ((global::System.Boolean)(this["AutoHide"])); }
            set { this["AutoHide"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public global::System.Boolean HideLegend
        {
            get { return ((global::System.Boolean)(this["HideLegend"])); }
            set { this["HideLegend"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public global::System.Int32 TempOutputUnit
        {
            get { return ((global::System.Int32)(this["TempOutputUnit"])); }
            set { this["TempOutputUnit"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public global::System.String LastOpenFileDirectory
        {
            get { return ((global::System.String)(this["LastOpenFileDirectory"])); }
            set { this["LastOpenFileDirectory"] = value; }
        }
    }
}

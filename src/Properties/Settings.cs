/*
 * Gives typed access to the program's settings through ApplicationSettingsBase. Each property
 * reads or writes the base indexer under its own name. The value comes from the stored setting
 * when one exists; otherwise the DefaultSettingValue string is converted to the property's type.
 * Only the user-scoped properties have setters. Their changes persist only after Save on the
 * shared instance.
 */
using System.Configuration;

namespace BelbeTra.VendingMachines.Tagging.UI.Properties
{
    /// <summary>
    /// The program's settings: user-scoped ones are changed by staff in GeneralSettings and saved
    /// per user; application-scoped ones come from the program's configuration file.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that access from several threads is serialized. All
        /// callers share this single instance.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Each getter casts the indexer's object to the property type, so a stored value of
        /// another type throws InvalidCastException instead of being converted.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool EnableVideo { get { return (bool)this["EnableVideo"]; } set { this["EnableVideo"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UserChangedVideoEnable { get { return (bool)this["UserChangedVideoEnable"]; } set { this["UserChangedVideoEnable"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool EnableSound { get { return (bool)this["EnableSound"]; } set { this["EnableSound"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool KeyboardEnable { get { return (bool)this["KeyboardEnable"]; } set { this["KeyboardEnable"] = value; } }

        /// <summary>
        /// These three are doubles even though their defaults are integral: "4" is read back as
        /// 4.0. The tests pass the same 4, 6 and 2 to StartupParameters.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("4")]
        public double BezierPointsPerCurve { get { return (double)this["BezierPointsPerCurve"]; } set { this["BezierPointsPerCurve"] = value; } }

        [UserScopedSetting, DefaultSettingValue("6")]
        public double EngravingPressure { get { return (double)this["EngravingPressure"]; } set { this["EngravingPressure"] = value; } }

        [UserScopedSetting, DefaultSettingValue("2")]
        public double EngravingThickness { get { return (double)this["EngravingThickness"]; } set { this["EngravingThickness"] = value; } }

        /// <summary>
        /// Application-scoped values have no setter here, so they change only through the
        /// configuration file. These two are relative paths, which SoftwareInfo.GetAbsolutePathFor
        /// and GetAbsoluteUriFor can resolve against the program folder.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("Sounds/Background.mp3")]
        public string BackgroundSound { get { return (string)this["BackgroundSound"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("Videos/Intro.wmv")]
        public string VideoPath_Intro { get { return (string)this["VideoPath_Intro"]; } }

        /// <summary>
        /// The minimums below are thresholds compared in other code. A missing configuration entry
        /// falls back to the default shown in its attribute.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("2")]
        public double MinGHzClockForVideos { get { return (double)this["MinGHzClockForVideos"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("2")]
        public int MinCoreQty { get { return (int)this["MinCoreQty"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("2")]
        public int MinLogicalCoreQty { get { return (int)this["MinLogicalCoreQty"]; } }

        /// <summary>
        /// Processor names, separated by ';', on which videos stay off.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("Atom;Celeron")]
        public string RejectedProcessorsNames { get { return (string)this["RejectedProcessorsNames"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("4")]
        public double MinRAMMemoryGb { get { return (double)this["MinRAMMemoryGb"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool AllowMultipleInstances { get { return (bool)this["AllowMultipleInstances"]; } }

        /// <summary>
        /// The int of a Core.MachineType; 4 is V4.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("4")]
        public int MachineType { get { return (int)this["MachineType"]; } }

        /// <summary>
        /// Entries "From=To" separated by ';'.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string FontReplacements { get { return (string)this["FontReplacements"]; } }

        /// <summary>
        /// CNCComPort and CNCBaudRate name the serial link of the CNC board. The machine tests also
        /// use COM3 and 57600 for that board.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("COM3")]
        public string CNCComPort { get { return (string)this["CNCComPort"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("57600")]
        public int CNCBaudRate { get { return (int)this["CNCBaudRate"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("True")]
        public bool AutoDetectCOMPorts { get { return (bool)this["AutoDetectCOMPorts"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool CNCDebug { get { return (bool)this["CNCDebug"]; } }
    }
}

using System.IO;
using Shared.Utils;

namespace MonitoringInput
{
    /// <summary>
    /// Program settings kept between runs in ConfigHelper.SettingsFileName: what the next start
    /// is to do.
    /// </summary>
    public class Settings
    {
        private static readonly object __locker = new object();
        private static Settings __instance;

        public static Settings Instance
        {
            get
            {
                lock (__locker)
                    return __instance ??= Load();
            }
        }

        public static bool IsFileExists
        {
            get { return File.Exists(ConfigHelper.SettingsFileName); }
        }

        public OnAppStartSettings OnAppStart { get; set; } = new OnAppStartSettings();

        /// <summary>
        /// Reads the settings file; without one, the settings are new.
        /// </summary>
        public static Settings Load()
        {
            return IsFileExists ? SerializeHelper.Deserialize<Settings>(Converter.Utils.ReadFile(ConfigHelper.SettingsFileName)) : new Settings();
        }

        public void Save()
        {
            lock (__locker)
                Converter.Utils.WriteFile(ConfigHelper.SettingsFileName, SerializeHelper.Serialize(this));
        }
    }

    public class OnAppStartSettings
    {
        /// <summary>
        /// Settings: apply the incoming tree change scripts and run the settings wizard again.
        /// </summary>
        public StartAppActionEnum Action { get; set; }
    }
}

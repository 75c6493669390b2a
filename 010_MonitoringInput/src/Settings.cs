using System.IO;
using System.Xml.Serialization;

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
            if (!IsFileExists)
                return new Settings();
            using (var stream = File.OpenRead(ConfigHelper.SettingsFileName))
                return (Settings)new XmlSerializer(typeof(Settings)).Deserialize(stream);
        }

        public void Save()
        {
            lock (__locker)
                using (var stream = File.Create(ConfigHelper.SettingsFileName))
                    new XmlSerializer(typeof(Settings)).Serialize(stream, this);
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

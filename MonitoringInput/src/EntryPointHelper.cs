namespace MonitoringInput
{
    /// <summary>
    /// Process-wide start and exit flags, and the opening of the local storage.
    /// </summary>
    public static class EntryPointHelper
    {
        /// <summary>
        /// Set when the start has decided that this run ends.
        /// </summary>
        public static bool IsShutDown { get; set; }

        /// <summary>
        /// Set on forced shutdowns, so the level window closes without asking.
        /// </summary>
        public static bool IsIgnoreQuestionOnExit { get; set; }

        /// <summary>
        /// Opens the local storage at the configured file and backup folder. Only the first call
        /// opens it; later calls keep that instance.
        /// </summary>
        public static void InitLocalStorage()
        {
            LocalStorage.Storage.CreateInstace(ConfigHelper.StorageFileName, ConfigHelper.StorageBackupFolder, ConfigHelper.StorageBackupCount);
        }
    }
}

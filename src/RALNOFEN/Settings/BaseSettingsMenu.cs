namespace RALNOFEN.Settings
{
    /// <summary>
    /// The device's switches and numbers (automation, logging, full screen, latencies), read from
    /// <c>System/Settings.json</c> under the data folder as they are when asked; a setting that is
    /// not in the file is off, or 0.
    /// </summary>
    public static class BaseSettingsMenu
    {
        private const string FileName = "Settings.json";

        public static bool GetSettingBool(string key)
        {
            return Load().GetBool(key, false);
        }

        public static int GetSettingInt(string key)
        {
            return Load().GetInt(key, 0);
        }

        private static SettingsFile Load()
        {
            var file = new SettingsFile(FileName);
            file.Deserialize();
            return file;
        }
    }
}

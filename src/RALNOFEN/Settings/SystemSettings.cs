using UnityEngine;

namespace RALNOFEN.Settings
{
    /// <summary>
    /// Settings the app keeps about the device's downloaded data, in <c>System/SystemSettings.json</c>
    /// under the data folder; changes are written by <see cref="Serialize"/>.
    /// </summary>
    public static class SystemSettings
    {
        private const string FileName = "SystemSettings.json";
        private const string StandardDataVersionKey = "StandardDataVersion";

        private static SettingsFile file;

        /// <summary>The version of the standard batteries and stimuli last installed; 0 if none.</summary>
        public static int StandardDataVersion
        {
            get { return Store.GetInt(StandardDataVersionKey, 0); }
            set { Store.SetInt(StandardDataVersionKey, value); }
        }

        /// <summary>Writes the settings to their file.</summary>
        public static void Serialize()
        {
            Store.Serialize();
        }

        // Loaded on first use, and again if the data folder moved.
        private static SettingsFile Store
        {
            get
            {
                if (file == null || file.DataPath != Application.persistentDataPath)
                {
                    file = new SettingsFile(FileName);
                    file.Deserialize();
                }

                return file;
            }
        }
    }
}

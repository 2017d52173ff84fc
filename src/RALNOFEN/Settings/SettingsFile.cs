using System.IO;
using RALNOFEN.Users;
using UnityEngine;

namespace RALNOFEN.Settings
{
    /// <summary>A file of device settings in the <c>System</c> folder under the data folder.</summary>
    internal sealed class SettingsFile : ProfileData
    {
        private readonly string fileName;

        public SettingsFile(string fileName)
        {
            this.fileName = fileName;
            DataPath = Application.persistentDataPath;
        }

        /// <summary>The data folder the file was placed in when it was made.</summary>
        public string DataPath { get; }

        protected override string FilePath
        {
            get { return Path.Combine(DataPath, "System", fileName); }
        }
    }
}

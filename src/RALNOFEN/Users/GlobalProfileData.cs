using System.IO;
using UnityEngine;

namespace RALNOFEN.Users
{
    /// <summary>
    /// Values shared by all users of the device, kept in <c>System/GlobalData.json</c> under the data folder.
    /// </summary>
    public class GlobalProfileData : ProfileData
    {
        private const string IsLockedKey = "IsLocked";

        /// <summary>Whether the device is locked to study use (quitting tasks and editing are not offered).</summary>
        public bool IsLocked
        {
            get { return GetBool(IsLockedKey); }
        }

        protected override string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "System", "GlobalData.json"); }
        }
    }
}

using System.IO;
using UnityEngine;

namespace RALNOFEN.Users
{
    /// <summary>
    /// The values of one user, kept in <c>Users/&lt;user name&gt;.json</c> under the data folder.
    /// </summary>
    public class UserData : ProfileData
    {
        public string UserName { get; }

        public UserData(string userName)
        {
            UserName = userName;
        }

        protected override string FilePath
        {
            get { return PathFor(UserName); }
        }

        internal static string UsersFolder
        {
            get { return Path.Combine(Application.persistentDataPath, "Users"); }
        }

        internal static string PathFor(string userName)
        {
            return Path.Combine(UsersFolder, userName + ".json");
        }
    }
}

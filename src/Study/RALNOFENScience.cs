using System;
using System.IO;
using LightJson;
using LightJson.Serialization;
using RALNOFEN.IO;
using RALNOFEN.Users;

namespace Study
{
    /// <summary>
    /// The study settings of a user (where their logs go, which protocol they follow), kept in a JSON file per
    /// user under Study/ in the data folder. The properties read and write the logged-in user's file.
    /// </summary>
    public static class RALNOFENScience
    {
        private const string StudyDirectory = "Study";

        private static string loadedUser;
        private static JsonObject values = new JsonObject();

        public static bool PushLogs
        {
            get => Values["PushLogs"].AsBoolean;
            set => Set("PushLogs", value);
        }

        public static bool HasUserBatteries
        {
            get => Values["HasUserBatteries"].AsBoolean;
            set => Set("HasUserBatteries", value);
        }

        public static bool AllDownloaded
        {
            get => Values["AllDownloaded"].AsBoolean;
            set => Set("AllDownloaded", value);
        }

        public static string Organization
        {
            get => Values["Organization"].AsString;
            set => Set("Organization", value);
        }

        public static string Study
        {
            get => Values["Study"].AsString;
            set => Set("Study", value);
        }

        public static string ServerCode
        {
            get => Values["ServerCode"].AsString;
            set => Set("ServerCode", value);
        }

        public static string ProtocolSet
        {
            get => Values["ProtocolSet"].AsString;
            set => Set("ProtocolSet", value);
        }

        public static string ProtocolKey => Values["ProtocolKey"].AsString;

        public static string StudyPassword => Values["StudyPassword"].AsString;

        public static int SessionCount
        {
            get => Values["SessionCount"].AsInteger;
            set => Set("SessionCount", value);
        }

        public static int SessionNumber
        {
            get => Values["SessionNumber"].AsInteger;
            set => Set("SessionNumber", value);
        }

        /// <summary>How many elements of the current session the user has begun.</summary>
        public static int ElementNumber
        {
            get => Values["ElementNumber"].AsInteger;
            set => Set("ElementNumber", value);
        }

        /// <summary>Marks the logged-in user's study finished (their last session ended).</summary>
        public static void SetStudyFinished()
        {
            Set("StudyFinished", true);
        }

        /// <summary>Whether a user has finished their study (users who have sort last).</summary>
        public static bool GetStudyFinished(UserData userData)
        {
            return Load(userData.UserName)["StudyFinished"].AsBoolean;
        }

        /// <summary>When a user's lockout between sessions ends; DateTime.MinValue when they aren't locked out.</summary>
        public static DateTime GetLockoutRelease(UserData userData)
        {
            string release = Load(userData.UserName)["LockoutRelease"].AsString;
            return DateTime.TryParse(release, null, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime date)
                ? date
                : DateTime.MinValue;
        }

        private static JsonObject Values
        {
            get
            {
                string user = PlayerData.UserName;
                if (user != loadedUser)
                {
                    values = Load(user);
                    loadedUser = user;
                }
                return values;
            }
        }

        private static void Set(string key, JsonValue value)
        {
            JsonObject current = Values;
            current[key] = value;
            File.WriteAllText(PathFor(loadedUser), current.ToString(true));
        }

        private static JsonObject Load(string userName)
        {
            string path = PathFor(userName);
            if (!File.Exists(path))
            {
                return new JsonObject();
            }
            return JsonReader.Parse(File.ReadAllText(path)).AsJsonObject ?? new JsonObject();
        }

        private static string PathFor(string userName)
        {
            return DataManagement.PathForDataFile(StudyDirectory, FilePath.SanitizeForFilename(userName, '_', "Anonymous") + ".json");
        }
    }
}

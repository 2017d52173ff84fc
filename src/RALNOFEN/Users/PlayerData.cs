using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LightJson;
using UnityEngine;

namespace RALNOFEN.Users
{
    /// <summary>
    /// The users of the device and the one logged in. The value accessors read and write the
    /// logged-in user's values; <see cref="Save"/> writes them and the global values to their files.
    /// Until someone logs in, the user who was logged in last is current, and failing that the
    /// built-in user "Default", which is not listed among the users.
    /// </summary>
    public static class PlayerData
    {
        private const string DefaultUserName = "Default";
        private const string LoggingNameKey = "LoggingName";
        private const string LastUserKey = "LastUser";

        private static string loadedDataPath;
        private static GlobalProfileData globalData;
        private static UserData currentUser;

        /// <summary>Values shared by all users.</summary>
        public static GlobalProfileData GlobalData
        {
            get
            {
                EnsureLoaded();
                return globalData;
            }
        }

        /// <summary>The logged-in user's name.</summary>
        public static string UserName
        {
            get { return CurrentUser.UserName; }
        }

        /// <summary>The name the user's logs are written under: the one given at <see cref="AddUser"/>, else the user name.</summary>
        public static string LoggingName
        {
            get
            {
                string loggingName = CurrentUser.GetString(LoggingNameKey);
                return string.IsNullOrEmpty(loggingName) ? CurrentUser.UserName : loggingName;
            }
        }

        private static UserData CurrentUser
        {
            get
            {
                EnsureLoaded();
                return currentUser;
            }
        }

        /// <summary>Creates a user with no values; false if the name is blank, reserved or taken.</summary>
        public static bool AddUser(string userName, string loggingName = null)
        {
            if (!IsValidUserName(userName) || UserExists(userName))
            {
                return false;
            }

            var user = new UserData(userName);
            if (!string.IsNullOrEmpty(loggingName))
            {
                user.SetString(LoggingNameKey, loggingName);
            }

            return user.Serialize();
        }

        /// <summary>Deletes the user's file. If the user is logged in, "Default" becomes current.</summary>
        public static bool DeleteUserData(string userName)
        {
            EnsureLoaded();
            if (!IsValidUserName(userName))
            {
                return false;
            }

            if (currentUser.UserName == userName)
            {
                LoadUser(DefaultUserName);
                globalData.RemoveKey(LastUserKey);
                globalData.Serialize();
            }

            string path = UserData.PathFor(userName);
            if (!File.Exists(path))
            {
                return false;
            }

            File.Delete(path);
            return true;
        }

        /// <summary>The names of all users, in order.</summary>
        public static IEnumerable<string> GetUserNames()
        {
            if (!Directory.Exists(UserData.UsersFolder))
            {
                return Enumerable.Empty<string>();
            }

            return Directory.GetFiles(UserData.UsersFolder, "*.json")
                .Select(Path.GetFileNameWithoutExtension)
                .Where(IsValidUserName)
                .OrderBy(name => name, StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>The values of all users; the logged-in user's as they are now, the others' as saved.</summary>
        public static IEnumerable<UserData> GetAllUserData()
        {
            EnsureLoaded();
            var users = new List<UserData>();
            foreach (string userName in GetUserNames())
            {
                if (userName == currentUser.UserName)
                {
                    users.Add(currentUser);
                    continue;
                }

                var user = new UserData(userName);
                user.Deserialize();
                users.Add(user);
            }

            return users;
        }

        /// <summary>
        /// Saves the current user, runs <paramref name="onUserChanging"/> and makes <paramref name="userName"/>
        /// current with its saved values; false (and no change) if there is no such user.
        /// </summary>
        public static bool LogIn(string userName, Action onUserChanging)
        {
            EnsureLoaded();
            if (!IsValidUserName(userName) || !UserExists(userName))
            {
                return false;
            }

            currentUser.Serialize();
            onUserChanging?.Invoke();
            LoadUser(userName);
            globalData.SetString(LastUserKey, userName);
            globalData.Serialize();
            return true;
        }

        /// <summary>Saves the current user and makes "Default" current.</summary>
        public static void LogOut()
        {
            EnsureLoaded();
            currentUser.Serialize();
            LoadUser(DefaultUserName);
            globalData.RemoveKey(LastUserKey);
            globalData.Serialize();
        }

        /// <summary>Writes the current user's values and the global values to their files.</summary>
        public static void Save()
        {
            EnsureLoaded();
            currentUser.Serialize();
            globalData.Serialize();
        }

        public static bool HasKey(string key)
        {
            return CurrentUser.HasKey(key);
        }

        public static void RemoveKey(string key)
        {
            CurrentUser.RemoveKey(key);
        }

        public static bool GetBool(string key, bool defaultValue = false)
        {
            return CurrentUser.GetBool(key, defaultValue);
        }

        public static void SetBool(string key, bool value)
        {
            CurrentUser.SetBool(key, value);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return CurrentUser.GetInt(key, defaultValue);
        }

        public static void SetInt(string key, int value)
        {
            CurrentUser.SetInt(key, value);
        }

        public static void SetJsonValue(string key, JsonValue value)
        {
            CurrentUser.SetJsonValue(key, value);
        }

        private static bool IsValidUserName(string userName)
        {
            return !string.IsNullOrWhiteSpace(userName)
                && userName != DefaultUserName
                && userName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        private static bool UserExists(string userName)
        {
            return File.Exists(UserData.PathFor(userName));
        }

        private static void LoadUser(string userName)
        {
            currentUser = new UserData(userName);
            currentUser.Deserialize();
        }

        // Loads the global values and the current user on first use, and again if the data folder moved.
        private static void EnsureLoaded()
        {
            string dataPath = Application.persistentDataPath;
            if (globalData != null && loadedDataPath == dataPath)
            {
                return;
            }

            loadedDataPath = dataPath;
            globalData = new GlobalProfileData();
            globalData.Deserialize();

            string lastUser = globalData.GetString(LastUserKey);
            LoadUser(IsValidUserName(lastUser) && UserExists(lastUser) ? lastUser : DefaultUserName);
        }
    }
}

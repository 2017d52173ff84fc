using RALNOFEN.IO;
using LightJson;
using System.Collections.Generic;
using System.Linq;
using Stimuli;
using System.IO;
using UnityEngine;
using RALNOFEN.Web;
using System;

namespace Serialization
{
    /// <summary>
    /// The saved batteries, one JSON file each: downloaded standard ones in StandardBatteries, the user's own in
    /// Batteries, and those of the current study user (see <see cref="SetUser"/>) in UserBatteries/&lt;user&gt;.
    /// </summary>
    public static class BatterySerialization
    {
        static readonly string STANDARD_BATTERY_DIR = "StandardBatteries";
        static readonly string CUSTOM_BATTERY_DIR = "Batteries";
        static readonly string USER_BATTERY_DIR = "UserBatteries";

        static class Keys
        {
            public const string ProtocolElements = "Elements";
        }

        /// <summary>
        /// Keyed by battery name, so a name is unique across all three folders. The default
        /// comparer makes the keys case-sensitive.
        /// </summary>
        static Dictionary<string, BatteryInfo> batteries = new Dictionary<string, BatteryInfo>();

        static string currentUser;

        /// <summary>The loaded battery of that name (the same object each time), or null.</summary>
        public static BatteryInfo GetBattery(string name)
        {
            // The null check comes first because ContainsKey throws on a null key.
            if (name == null || !batteries.ContainsKey(name))
                return null;

            return batteries[name];
        }
        public static IEnumerable<string> GetBatteryNames()
        {
            // Sorted case-insensitively for display, although two names that differ only in case
            // are separate keys.
            return batteries.Keys.OrderBy(x => x, StringComparer.OrdinalIgnoreCase);
        }
        public static bool HasBattery(string name)
        {
            return name != null && batteries.ContainsKey(name);
        }

        /// <summary>
        /// Chooses whose user batteries are loaded beside the standard and custom ones (null: nobody's), and reloads.
        /// </summary>
        public static void SetUser(string userName)
        {
            // An unchanged user returns without reloading. Use DeserializeAll to pick up new
            // files.
            if (currentUser == userName)
                return;

            currentUser = userName;
            DeserializeAll();
        }
        public static void DeserializeAll()
        {
            // Folders load in a fixed order: standard, custom, then user. A later file whose name
            // is already loaded throws inside its callback, so the earlier folder's battery is the
            // one kept.
            batteries.Clear();
            foreach (string path in DataManagement.GetDataFiles(STANDARD_BATTERY_DIR).Where(x => x.EndsWith(".json")))
                DeserializeFile(path, BatteryFolder.Standard);
            foreach (string path in DataManagement.GetDataFiles(CUSTOM_BATTERY_DIR).Where(x => x.EndsWith(".json")))
                DeserializeFile(path, BatteryFolder.Custom);
            if (currentUser != null)
            {
                foreach (string path in DataManagement.GetDataFiles(GetUserBatteryDirectory()).Where(x => x.EndsWith(".json")))
                    DeserializeFile(path, BatteryFolder.User);
            }
        }
        static void DeserializeFile(string filePath, BatteryFolder folder)
        {
            FileReader.ReadJsonFile(filePath,
                (batteryData) =>
                {
                    BatteryInfo info = new BatteryInfo(batteryData, folder);

                    if (string.IsNullOrEmpty(info.Name))
                        throw new Exception("Battery without a name in " + filePath + ".");

                    if (batteries.ContainsKey(info.Name))
                        throw new Exception("Battery named " + info.Name + " already loaded.  Erroring out " + filePath + ".");

                    // The path is kept so that deleting or overwriting the battery finds its file.
                    info.filePath = filePath;

                    batteries.Add(info.Name, info);
                });
        }

        /// <summary>Forgets the battery and deletes its file, whichever folder it is in (a download replaces it).</summary>
        public static void DeleteBattery(string name)
        {
            if (!HasBattery(name))
                return;

            BatteryInfo info = batteries[name];
            batteries.Remove(name);
            if (File.Exists(info.filePath))
                File.Delete(info.filePath);
        }

        /// <summary>
        /// Saves a battery under its name. A name already taken asks first: OverwriteLocked for a standard battery,
        /// OverwriteQuery for another; with <paramref name="replace"/> it is overwritten (a standard one becomes the
        /// user's own, and its downloaded file goes).
        /// </summary>
        public static SaveDataResult AddBattery(BatteryInfo battery, bool replace = false)
        {
            // Battery.Name must not be null, or ContainsKey throws.
            if (batteries.ContainsKey(battery.Name))
            {
                BatteryInfo currentData = batteries[battery.Name];

                if (!replace)
                {
                    if (currentData.batteryFolder == BatteryFolder.Standard) return SaveDataResult.OverwriteLocked;
                    else return SaveDataResult.OverwriteQuery;
                }
                else
                {
                    if (currentData.batteryFolder == BatteryFolder.Standard)
                    {
                        // The replacement moves to the custom folder and the downloaded file is
                        // deleted. Otherwise the next reload would meet the name twice and throw.
                        battery.batteryFolder = BatteryFolder.Custom;
                        battery.filePath = FilePath.NextAvailableFilePath(battery.GetDesiredFilePath());
                        if (File.Exists(currentData.filePath))
                        {
                            File.Delete(currentData.filePath);
                        }
                    }
                    else
                    {
                        // A custom or user battery is rewritten in place, in its own folder and
                        // file.
                        battery.batteryFolder = currentData.batteryFolder;
                        battery.filePath = currentData.filePath;
                    }
                    batteries[battery.Name] = battery;
                    WriteBattery(battery);
                    return SaveDataResult.Overwritten;
                }
            }
            else
            {
                battery.batteryFolder = BatteryFolder.Custom;
                battery.filePath = FilePath.NextAvailableFilePath(battery.GetDesiredFilePath());
                batteries.Add(battery.Name, battery);
                WriteBattery(battery);
                return SaveDataResult.SavedNew;
            }
        }
        public static bool HasUnsavedChanges(BatteryInfo info)
        {
            // Battery is new, i.e., unsaved, unless nothing has been entered yet
            if (!HasBattery(info.Name))
                return !string.IsNullOrEmpty(info.Name) || !string.IsNullOrEmpty(info.Description) || info.StageCount > 0;

            // Compared as compact serialized text, so any difference that reaches the JSON counts
            // as a change.
            string serializedInfo = info.Serialize().ToString(false);
            string serializedSaved = batteries[info.Name].Serialize().ToString(false);
            return serializedInfo != serializedSaved;
        }
        static void WriteBattery(BatteryInfo battery)
        {
            FileWriter.WriteJson(battery.filePath, () => battery.Serialize());
        }

        /// <summary>The names of the batteries that the battery's (conditional) sub-battery stages run.</summary>
        public static string[] GetSubBatteries(string name)
        {
            BatteryInfo battery = GetBattery(name);
            if (battery == null)
                return new string[0];

            // Stages of other types map to null and are dropped. A name used by several stages
            // appears once.
            return battery.Stages
                .Select(x => x is SubBatteryStageInfo subBattery ? subBattery.BatteryName
                    : x is ConditionalSubBatteryStageInfo conditionalSubBattery ? conditionalSubBattery.BatteryName
                    : null)
                .Where(x => !string.IsNullOrEmpty(x))
                .Distinct()
                .ToArray();
        }

        /// <summary>The names of the shared assessments that the battery's own stages run.</summary>
        public static IEnumerable<string> GetSharedAssessments(string name)
        {
            BatteryInfo battery = GetBattery(name);
            if (battery == null)
                return Enumerable.Empty<string>();

            // ToArray takes a snapshot, so later changes to the stages do not show in the result.
            return battery.Stages
                .OfType<SharedAssessmentStageInfo>()
                .Select(x => x.AssessmentName)
                .Where(x => !string.IsNullOrEmpty(x))
                .Distinct()
                .ToArray();
        }

        /// <summary>Adds the downloadable modules that the battery's own stages need.</summary>
        public static void GetBatteryDependencies(string name, ICollection<ModuleType> moduleTypes)
        {
            BatteryInfo battery = GetBattery(name);
            if (battery == null)
                return;

            // Adds to the caller's collection without clearing it, so the dependencies of several
            // batteries can be gathered into one.
            foreach (BatteryStageInfo stage in battery.Stages)
                stage.PopulateModuleTypes(moduleTypes);
        }

        /// <summary>Adds the files that the battery's own stages download by address.</summary>
        public static void GetBatteryURLs(string name, ISet<string> urls)
        {
            BatteryInfo battery = GetBattery(name);
            if (battery == null)
                return;

            // UnionWith drops addresses already in the set, including those added for other
            // batteries.
            foreach (BatteryStageInfo stage in battery.Stages)
                urls.UnionWith(stage.DirectDownloadURLs());
        }

        static string GetUserBatteryDirectory()
        {
            // Only called while currentUser is set. The user name is sanitized before it becomes a
            // folder name.
            return Path.Combine(USER_BATTERY_DIR, FilePath.SanitizeForFilename(currentUser, ' ', "User"));
        }
        static string GetDesiredFilePath(this BatteryInfo battery)
        {
            // New and replacing batteries get a path in the custom folder, even while a user is
            // set.
            return DataManagement.PathForDataFile(CUSTOM_BATTERY_DIR, GetSanitizedBatteryFilename(battery.Name));
        }
        //Warning: This is not a unique name!  Its possible for multiple battery names to sanitize down to the same filename
        public static string GetSanitizedBatteryFilename(string batteryName)
        {
            return FilePath.SanitizeForFilename(batteryName + ".json", ' ', "Battery.json");
        }

        /// <summary>
        /// Downloads battery files (by file name) into the standard batteries, from the standards store or from a
        /// server code's folder there; call <see cref="DeserializeAll"/> to load them.
        /// </summary>
        public static void DownloadBatteries(IEnumerable<string> batteryFilenames, string serverCode, Action successCallback, Action<int, string> errorCallback)
        {
            AWSServer.GetResources("PART", "Battery", batteryFilenames, serverCode, (result) =>
            {
                try
                {
                    foreach (var (filename, jsonBattery) in result)
                    {
                        // A name with a directory part, invalid characters, "." or ".." is
                        // skipped, so every write lands inside StandardBatteries.
                        if (!IsPlainFileName(filename))
                        {
                            Debug.LogWarning("Skipping downloaded battery with invalid filename: " + filename);
                            continue;
                        }
                        string path = DataManagement.PathForDataFile(STANDARD_BATTERY_DIR, filename);
                        if (File.Exists(path))
                            File.Delete(path);
                        File.WriteAllText(path, jsonBattery.ToString(false));
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Failure handling GetResources Response: " + e.Message);
                    // The request itself succeeded, so failures here are reported with status 200.
                    // Files written before the failure stay on disk.
                    errorCallback?.Invoke(200, e.Message);
                    return;
                }
                // Reached only once every file has been handled.
                successCallback?.Invoke();
            }, errorCallback);
        }

        /// <summary>
        /// Downloads a server code's protocol files and hands on their elements, in order: each protocol file holds
        /// them in its "Elements" array, and an element that runs a battery names it under "Battery".
        /// </summary>
        public static void DownloadServerCodeProtocol(IEnumerable<string> protocolFilenames, string serverCode, Action<JsonArray> successCallback, Action<int, string> errorCallback)
        {
            AWSServer.GetResources("PART", "Protocol", protocolFilenames, serverCode, (result) =>
            {
                // Elements of all protocols are concatenated in the order the response lists the
                // files.
                var elements = new JsonArray();
                try
                {
                    foreach (var (filename, jsonProtocol) in result)
                    {
                        JsonArray protocolElements = jsonProtocol[Keys.ProtocolElements].AsJsonArray;
                        // AsJsonArray gives null when the value is not an array. A protocol
                        // without an Elements array therefore fails the whole download, and
                        // nothing is handed on.
                        if (protocolElements == null)
                            throw new Exception("Protocol " + filename + " has no " + Keys.ProtocolElements + ".");

                        foreach (JsonValue element in protocolElements)
                            elements.Add(element);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Failure handling GetResources Response: " + e.Message);
                    errorCallback?.Invoke(200, e.Message);
                    return;
                }
                successCallback?.Invoke(elements);
            }, errorCallback);
        }
        static bool IsPlainFileName(string filename)
        {
            // GetFileName must return the name unchanged: "sub/a.json" gives "a.json" and is
            // rejected.
            return !string.IsNullOrEmpty(filename)
                && filename != "." && filename != ".."
                && filename.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && Path.GetFileName(filename) == filename;
        }
    }
}

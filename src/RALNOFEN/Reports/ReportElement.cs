/*
 * Stores and reloads battery-run reports as one JSON file each, under a per-user folder in Unity's
 * persistent data path. SaveIfNecessary writes a report at most once per instance, guarded by the
 * saved flag. LoadReports rebuilds instances from every JSON file in that folder and marks them as
 * already saved, so saving a loaded report does not write a second copy. Both locate the folder
 * through GetReportDirectory, so the folder name is the sanitized user name in both directions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using LightJson;
using LightJson.Serialization;
using RALNOFEN.IO;
using UnityEngine;

namespace RALNOFEN.Reports
{
    /// <summary>The report of one battery run: who ran which battery, and when it started.</summary>
    public class ReportElement
    {
        public string UserName { get; }
        public string BatteryName { get; }
        public DateTime StartTime { get; }

        /// <summary>
        /// Set after the first write and for loaded reports. A write that throws leaves it false,
        /// so a later call tries again.
        /// </summary>
        private bool saved;

        public ReportElement(string userName, string batteryName, DateTime startTime)
        {
            UserName = userName;
            BatteryName = batteryName;
            StartTime = startTime;
        }

        /// <summary>The folder of a user's reports.</summary>
        public static string GetReportDirectory(string userName) =>
            Path.Combine(Application.persistentDataPath, "Reports", userName.SanitizeForFilename());

        /// <summary>Writes the report to the user's report folder, the first time it is asked to.</summary>
        public void SaveIfNecessary()
        {
            if (saved)
            {
                return;
            }

            string directory = GetReportDirectory(UserName);
            // CreateDirectory does nothing when the folder already exists, so a user's first
            // report creates it and later reports reuse it.
            Directory.CreateDirectory(directory);
            // The round-trip "o" format keeps full precision and the DateTimeKind, which
            // LoadReports restores with RoundtripKind.
            var data = new JsonObject
            {
                { "UserName", UserName },
                { "BatteryName", BatteryName },
                { "StartTime", StartTime.ToString("o", CultureInfo.InvariantCulture) }
            };
            // The name starts with the start time to the millisecond, so an alphabetical listing
            // of the folder runs oldest first; the sanitized battery name follows.
            string name = $"{StartTime:yyyyMMdd_HHmmss_fff}_{BatteryName.SanitizeForFilename()}.json";
            File.WriteAllText(Path.Combine(directory, name), data.ToString());
            saved = true;
        }

        /// <summary>The saved reports of a user, newest first.</summary>
        public static List<ReportElement> LoadReports(string userName)
        {
            string directory = GetReportDirectory(userName);
            // A user who has never saved a report has no folder, and gets an empty list rather
            // than an exception.
            if (!Directory.Exists(directory))
            {
                return new List<ReportElement>();
            }
            // Every *.json file is parsed, and parse errors are not caught here but reach the
            // caller. The order comes from the parsed StartTime, not from the file names.
            return Directory.GetFiles(directory, "*.json")
                .Select(file => JsonReader.Parse(File.ReadAllText(file)).AsJsonObject)
                .Select(data => new ReportElement(data["UserName"], data["BatteryName"],
                    DateTime.Parse(data["StartTime"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)) { saved = true })
                .OrderByDescending(x => x.StartTime)
                .ToList();
        }
    }
}

/*
 * Keeps a shared in-memory registry of assessments keyed by name, filled from JSON files in a
 * standard and a custom data directory, and keeps those files in step with it. DeserializeAll
 * builds the registry, and it must run before the lookups return anything loaded from disk. Files
 * stored in an older data format are upgraded step by step and written back before they are
 * parsed. AddSharedAssessment and DeleteAssessment change the registry and the files together,
 * while DownloadAssessments only writes server files into the standard directory.
 */
using RALNOFEN.IO;
using LightJson;
using System.Collections.Generic;
using System.Linq;
using Stimuli;
using System.IO;
using UnityEngine;
using RALNOFEN.Web;
using Study;
using System;

namespace Serialization
{
    public static class AssessmentSerialization
    {
        static readonly string STANDARD_ASSESSMENT_DIR = "StandardAssessments";
        static readonly string CUSTOM_ASSESSMENT_DIR = "Assessments";
        /// <summary>
        /// Files with a lower "Version" are upgraded on load, and every write stamps this number.
        /// </summary>
        const int DataFormatVersion = 4;

        static class Keys
        {
            public const string DataVersion = "Version";
        }

        /// <summary>
        /// Shared by every method here, keyed by AssessmentInfo.Name, so each name maps to exactly
        /// one loaded assessment.
        /// </summary>
        static Dictionary<string, AssessmentInfo> assessments = new Dictionary<string, AssessmentInfo>();

        /// <summary>
        /// Returns null rather than throwing when the name is not registered.
        /// </summary>
        public static AssessmentInfo GetSharedAssessment(string name)
        {
            if (!assessments.ContainsKey(name))
                return null;

            return assessments[name];
        }
        public static IEnumerable<string> GetSharedAssessmentNames()
        {
            return assessments.Values.Select(x => x.Name);
        }
        public static bool HasAssessment(string name)
        {
            return assessments.ContainsKey(name);
        }
        public static void DeserializeAll()
        {
            // Clearing first means a reload drops entries whose files are gone. Standard files are
            // read before custom ones, so a custom file reusing a standard name hits the
            // duplicate-name exception below.
            assessments.Clear();
            foreach (string path in DataManagement.GetDataFiles(STANDARD_ASSESSMENT_DIR).Where(x => x.EndsWith(".json")))
                DeserializeFile(path, true);
            foreach (string path in DataManagement.GetDataFiles(CUSTOM_ASSESSMENT_DIR).Where(x => x.EndsWith(".json")))
                DeserializeFile(path, false);
        }
        static void DeserializeFile(string filePath, bool standard)
        {
            FileReader.ReadJsonFile(filePath,
                (assessmentData) =>
                {
                    // Upgrading and writing back before constructing AssessmentInfo means the
                    // constructor only ever sees the current format. For example, a Version 2 file
                    // runs the version 3 and version 4 steps, then is saved as version 4.
                    if (assessmentData["Version"].AsInteger < DataFormatVersion)
                    {
                        ApplyAssessmentDataUpdates(assessmentData);
                        // saving updates to disk
                        FileWriter.WriteJson(filePath, () => { return assessmentData; });
                    }
                    AssessmentInfo info = new AssessmentInfo(assessmentData, standard);

                    // The first file loaded under a name stays registered.
                    if (assessments.ContainsKey(info.Name))
                        throw new System.Exception("Assessment named " + info.Name + " already loaded.  Erroring out " + filePath + ".");

                    string desiredPath = info.GetDesiredFilePath();

                    // The file is renamed only when the target is free. If the target is taken,
                    // the file keeps its old path, and filePath records that actual path so later
                    // saves and deletes reach the right file.
                    if (filePath != desiredPath && !File.Exists(desiredPath))
                    {
                        Debug.LogWarning("Assessment Name/Path Mismatch, corrected: " + filePath + " | " + desiredPath);
                        File.Move(filePath, desiredPath);
                        filePath = desiredPath;
                    }

                    info.filePath = filePath;

                    assessments.Add(info.Name, info);
                });
        }
        /// <summary>
        /// Returns false for unknown names and for standard assessments, which cannot be deleted.
        /// The entry is removed from memory even when its file no longer exists.
        /// </summary>
        public static bool DeleteAssessment(string name)
        {
            if (assessments.ContainsKey(name) && !assessments[name].Standard)
            {
                AssessmentInfo info = assessments[name];
                assessments.Remove(name);
                if (File.Exists(info.filePath))
                    File.Delete(info.filePath);
                return true;
            }
            return false;
        }
        public static SaveDataResult AddSharedAssessment(AssessmentInfo assessment, bool replace = false)
        {
            if (assessments.ContainsKey(assessment.Name))
            {
                AssessmentInfo currentData = assessments[assessment.Name];

                if (!replace)
                {
                    // Without replace, nothing is written. The caller gets a status to act on:
                    // locked for a standard assessment, a query for a custom one.
                    if (currentData.Standard) return SaveDataResult.OverwriteLocked;
                    else return SaveDataResult.OverwriteQuery;
                }
                else
                {
                    if (currentData.Standard)
                    {
                        // Replacing a standard assessment turns the new copy into a custom one
                        // with its own file. The standard file is deleted so that the next
                        // DeserializeAll does not find two files with the same name and throw.
                        assessment.Standard = false;
                        assessment.filePath = FilePath.NextAvailableFilePath(assessment.GetDesiredFilePath());
                        if (File.Exists(currentData.filePath))
                        {
                            File.Delete(currentData.filePath);
                        }
                    }
                    else
                    {
                        // Reusing the existing custom file avoids leaving a second file under the
                        // same name.
                        assessment.filePath = currentData.filePath;
                    }
                    assessments[assessment.Name] = assessment;
                    WriteAssessment(assessment);
                    return SaveDataResult.Overwritten;
                }
            }
            else
            {
                // Sanitized names can collide, so the desired path goes through
                // FilePath.NextAvailableFilePath before a new file is written.
                assessment.filePath = FilePath.NextAvailableFilePath(assessment.GetDesiredFilePath());
                assessments.Add(assessment.Name, assessment);
                WriteAssessment(assessment);
                return SaveDataResult.SavedNew;
            }
        }
        public static bool HasUnsavedChanges(AssessmentInfo info)
        {
            // Assessment is new, i.e., unsaved
            if (!assessments.ContainsKey(info.Name))
                return true;

            // Compares the compact JSON text of both objects. If info is the very object already
            // registered, the two strings match and false is returned.
            string serializedInfo = info.Serialize().ToString(false);
            string serializedSaved = assessments[info.Name].Serialize().ToString(false);
            return serializedInfo != serializedSaved;
        }
        static void WriteAssessment(AssessmentInfo assessment)
        {
            FileWriter.WriteJson(assessment.filePath, () =>
            {
                JsonObject json = assessment.Serialize();
                // Version is added only at write time and is not part of Serialize, so the
                // comparison in HasUnsavedChanges ignores it.
                json.Add(Keys.DataVersion, DataFormatVersion);
                return json;
            });
        }
        static void ApplyAssessmentDataUpdates(JsonObject assessmentData)
        {
            // The steps run in order, each raising Version so the next check sees it. Later steps
            // depend on earlier ones: version 3 expects the top-level Templates and the
            // "Algorithm" controller values that version 2 creates.
            if (assessmentData[Keys.DataVersion] < 2)
            {
                UpdateAssessmentToVer2(assessmentData);
                assessmentData[Keys.DataVersion] = 2;
            }
            if (assessmentData[Keys.DataVersion] < 3)
            {
                UpdateAssessmentToVer3(assessmentData);
                assessmentData[Keys.DataVersion] = 3;
            }
            if (assessmentData[Keys.DataVersion] < 4)
            {
                UpdateAssessmentToVer4(assessmentData);
                assessmentData[Keys.DataVersion] = 4;
            }
        }
        /// <summary>
        /// Moves Templates from under Algorithm to the top level and replaces AlgorithmSlot with a
        /// numeric ControllerParameter. Dimension_2 becomes 1, Dimension_3 becomes 2, Dimension_4
        /// becomes 3, and any other value becomes 0.
        /// </summary>
        public static void UpdateAssessmentToVer2(JsonObject assessment)
        {
            JsonObject old_algorithm = assessment["Algorithm"];
            JsonArray old_templates = old_algorithm["Templates"];
            old_algorithm.Remove("Templates");
            foreach (JsonObject template in old_templates)
            {
                template["Controller"] = "Algorithm";
                string controllerSlot = template["AlgorithmSlot"];
                template.Remove("AlgorithmSlot");
                int slotNumber = 0;
                switch (controllerSlot)
                {
                    case "Dimension_2": slotNumber = 1; break;
                    case "Dimension_3": slotNumber = 2; break;
                    case "Dimension_4": slotNumber = 3; break;
                }
                template["ControllerParameter"] = slotNumber;
            }
            assessment.Add("Templates", old_templates);
        }
        public static void UpdateAssessmentToVer3(JsonObject assessment)
        {
            JsonObject old_algorithm = assessment["Algorithm"];
            // Algorithm moves under Task Configuration. A Dial task also gets its algorithm Type
            // set to Fixed Collection.
            assessment.Remove("Algorithm"); // temporarily remove

            JsonObject task_config = assessment["Task Configuration"];
            if (task_config["Type"] == "Dial")
                old_algorithm["Type"] = "Fixed Collection"; // removing "Dial" assistance
            task_config.Add("Algorithm", old_algorithm);

            JsonArray templates = assessment["Templates"];
            foreach (JsonObject template in templates)
            {
                // Controller references are rewritten as a dotted path matching Algorithm's new
                // location.
                if (template["Controller"] == "Algorithm")
                    template["Controller"] = "Task Configuration.Algorithm";
            }
        }
        public static void UpdateAssessmentToVer4(JsonObject assessment)
        {
            JsonObject task_config = assessment["Task Configuration"];
            // Only Four Interval tasks change. CartoonVersion true becomes Style "Cartoon", and
            // false becomes "Sterile".
            if (task_config["Type"] == "Four Interval")
            {
                bool cartoonVersion = task_config["CartoonVersion"].AsBoolean;
                task_config.Remove("CartoonVersion");
                task_config.Add("Style", cartoonVersion ? "Cartoon" : "Sterile");
            }
        }
        static string GetDesiredFilePath(this AssessmentInfo assessment)
        {
            // The Standard flag picks the directory, so a name moves between directories if that
            // flag changes.
            string directory = assessment.Standard ? STANDARD_ASSESSMENT_DIR : CUSTOM_ASSESSMENT_DIR;
            string filename = GetSanitizedAssessmentFilename(assessment.Name);
            return DataManagement.PathForDataFile(directory, filename);
        }
        //Warning: This is not a unique name!  Its possible for multiple assessment names to sanitize down to the same filename
        public static string GetSanitizedAssessmentFilename(string assessmentName)
        {
            return FilePath.SanitizeForFilename(assessmentName + ".json", ' ', "Assessment.json");
        }
        /// <summary>
        /// Downloaded files go into the standard directory, overwriting existing files with the
        /// same name. The registry is not touched here, so the new files appear only after
        /// DeserializeAll.
        /// </summary>
        public static void DownloadAssessments(IEnumerable<string> assessments, Action successCallback, Action<int, string> errorCallback)
        {
            AWSServer.GetResources("PART", "Assessment", assessments, RALNOFENScience.ServerCode, (result) =>
            {
                try
                {
                    foreach (var (filename, jsonAssessment) in result)
                    {
                        // Each server-supplied filename is checked so the write stays inside the
                        // standard directory.
                        if (!IsPlainFileName(filename))
                        {
                            Debug.LogWarning("Skipping downloaded assessment with invalid filename: " + filename);
                            continue;
                        }
                        string path = DataManagement.PathForDataFile(STANDARD_ASSESSMENT_DIR, filename);
                        if (File.Exists(path))
                            File.Delete(path);
                        File.WriteAllText(path, jsonAssessment.ToString(false));
                    }   
                } catch (Exception e)
                {
                    // An exception stops the loop and skips the success callback. Files written
                    // before the failure stay on disk.
                    Debug.LogError("Failure handling GetResources Response: " + e.Message);
                    errorCallback?.Invoke(200, e.Message);
                    return;
                }
                successCallback?.Invoke();
            }, errorCallback);
        }
        /// <summary>
        /// For example, "a.json" passes, while "", "..", and "sub/a.json" fail, the last because
        /// Path.GetFileName strips the directory part.
        /// </summary>
        static bool IsPlainFileName(string filename)
        {
            return !string.IsNullOrEmpty(filename)
                && filename != "." && filename != ".."
                && filename.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && Path.GetFileName(filename) == filename;
        }
    }
}

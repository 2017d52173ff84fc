/*
 * Writes task events for the spatial-release and Pipes tasks as one JSON object per line into a
 * Logs folder under a platform-dependent root, and records exceptions through a separate
 * LocalLogger. Each Log method serialises a labelled JsonObject into the static
 * serializedJsonToString field and then calls UpdateLogFile, which appends that same line to the
 * current per-task file and to the session file. CreateNewAssessmentLogFile starts a new per-task
 * file and writes its header line; until it runs, the per-task name is fixed on first use. All
 * state is static, so no instance is needed.
 */
using System;
using System.IO;
using LightJson;
using LightJson.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Stimuli.SpatialRelease
{
    public class SpatialReleaseLogManager : MonoBehaviour
    {
        /// <summary>
        /// Invalid sits after All and is what ConvertLogType returns for a LogType it does not map.
        /// </summary>
        public enum LogLevel
        {
            None, // Ignore everything.
            Exceptions, // Exceptions
            Asserts, // Exceptions, Asserts
            Errors, // Exceptions, Asserts, Errors
            Warnings, // Exceptions, Asserts, Errors, Warning,
            Logs, // Exceptions, Asserts, Errors, Warning, Logs
            All, // Everything
            Invalid
        }
        /// <summary>
        /// Cached root path: null until RootDirectory first computes it, then reused for the rest
        /// of the process.
        /// </summary>
        private static string rootDirectory = null;
        private static string newLogFilePerTask = null;
        private static string newLogFilePerSession = null;
        /// <summary>
        /// Holds the most recently serialised line between a Log method and UpdateLogFile. Each Log
        /// method overwrites it, so the append must follow the serialisation before any other Log
        /// call runs.
        /// </summary>
        private static string serializedJsonToString = null;

        /// <summary>
        /// Header object for the current assessment and its Events array, both replaced by
        /// CreateNewAssessmentLogFile.
        /// </summary>
        private static JsonObject newLogFilePerTaskObject = null;
        private static JsonArray newLogFilePerTaskEvents = null;

        private static readonly string LOG_TITLE = "LogPipesTask";
        private static readonly string LOG_TITLE_DIRECTORY = "Logs";

        public static string RootDirectory
        {
            get
            {
                if (rootDirectory != null)
                {
                    return rootDirectory;
                }
                // For OSXEditor, WindowsPlayer and LinuxEditor the data path is cut at its last
                // '/', so "/apps/Game/Game_Data" becomes "/apps/Game". WindowsEditor and every
                // other platform use persistentDataPath as it is.
                switch (Application.platform)
                {
                    case RuntimePlatform.OSXEditor:
                    case RuntimePlatform.WindowsPlayer:
                    case RuntimePlatform.LinuxEditor:
                        rootDirectory = Application.dataPath;
                        // Move up one folder to log the StandAlone_Data folder.
                        rootDirectory = rootDirectory.Substring(0, rootDirectory.LastIndexOf('/'));
                        return rootDirectory;
                    case RuntimePlatform.WindowsEditor:
                        rootDirectory = Application.persistentDataPath;
                        return rootDirectory;
                    default:
                        rootDirectory = Application.persistentDataPath;
                        return rootDirectory;
                }
            }
        }

        public static string NewLogFilePerTask
        {
            get
            {
                // Named from the epoch time on first access, so every event before the first
                // CreateNewAssessmentLogFile shares one file; that method later replaces the name.
                if (newLogFilePerTask == null)
                {
                    newLogFilePerTask = LOG_TITLE + "_" + RALNOFEN.Utility.Epoch.Time + ".json";
                }
                return newLogFilePerTask;
            }
        }

        public static string NewLogFilePerSession
        {
            get
            {
                // The session file name has no timestamp, so every run appends to the same
                // LogPipesTask.json until ClearAllLogs deletes it.
                if (newLogFilePerSession == null)
                {
                    newLogFilePerSession = LOG_TITLE + ".json";
                }
                return newLogFilePerSession;
            }
        }

        // Exception logger.
        //
        private static LocalLogger _exceptionLog;
        private static LocalLogger ExceptionLog
        {
            // Created on first access and then shared by every LogException call.
            get { return _exceptionLog != null ? _exceptionLog : _exceptionLog = new LocalLogger("Exceptions", "Exception"); }
        }

        // Called to delete all file loggers on the hard drive.
        //
        public static void ClearAllLogs()
        {
            // Creates the Logs folder if needed. UpdateLogFile depends on this, because
            // File.AppendAllText creates a missing file but not a missing folder.
            string folderPath = Path.Combine(RootDirectory, LOG_TITLE_DIRECTORY);
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            string[] allLoggers = Directory.GetFiles(Path.Combine(RootDirectory, LOG_TITLE_DIRECTORY));

            if (allLoggers == null)
            {
                Debug.LogError("Previous logs could not be cleared");
            }
            foreach (string filePath in allLoggers)
            {
                // Deletes only files whose path contains LOG_TITLE, which covers both the
                // timestamped per-task files and the session file; other files in the folder are
                // kept.
                if (filePath.Contains(LOG_TITLE))
                {
                    File.Delete(filePath);
                }
            }
        }

        // Real-time logging called from subclasses. All exceptions are treated as errors.
        //
        public static void LogException(string excpMessage, string excpSource = "", string excpStackTrace = "", string excpDescription = "")
        {

            // The header uses the local date and time at the moment of logging. Source, stack
            // trace and description follow only when they are non-empty, and a dashed separator
            // closes every entry.
            ExceptionLog.PushLines("Exception logged on " + DateTime.Now.ToLongDateString() + " at " + DateTime.Now.ToLongTimeString(),
                                   "Exception Message:",
                                   excpMessage,
                                   "");

            if (excpSource != "")
            {
                ExceptionLog.PushLine(excpSource);
            }

            if (excpStackTrace != "")
            {
                ExceptionLog.PushLine(excpStackTrace);
            }

            if (excpDescription != "")
            {
                ExceptionLog.PushLines("",
                                       "User Description:",
                                       excpDescription);
            }
            ExceptionLog.PushLines("", "------------------------------------------", "");
            
        }

        public static string GetLogLevelName(int level)
        {
            // The int is cast without a range check. For example, 3 gives "Errors", while Invalid
            // (7) or any value outside the enum falls through, logs an error and returns an empty
            // string.
            switch ((LogLevel)level)
            {
                case LogLevel.None:
                    return "None";
                case LogLevel.Exceptions:
                    return "Exceptions";
                case LogLevel.Asserts:
                    return "Asserts";
                case LogLevel.Errors:
                    return "Errors";
                case LogLevel.Warnings:
                    return "Warnings";
                case LogLevel.Logs:
                    return "Logs";
                case LogLevel.All:
                    return "All";
            }
            Debug.LogError(string.Format("Unexpected LogLevel: {0}", (LogLevel)level));
            return "";
        }

        private static LogLevel ConvertLogType(LogType type)
        {
            // Maps each Unity LogType onto the level of the same kind; any other value logs an
            // error and returns Invalid.
            switch (type)
            {
                case LogType.Error:
                    return LogLevel.Errors;
                case LogType.Assert:
                    return LogLevel.Asserts;
                case LogType.Warning:
                    return LogLevel.Warnings;
                case LogType.Log:
                    return LogLevel.Logs;
                case LogType.Exception:
                    return LogLevel.Exceptions;
            }
            Debug.LogError(string.Format("Unexpected LogType: {0}", type));
            return LogLevel.Invalid;
        }

        // Updates the current log with the newest version of the current Json line.
        //
        private static void UpdateLogFile()
        {   
            // The same line goes to both files, per-task first; the per-task file is whichever
            // name is current at this call.
            File.AppendAllText(Path.Combine(RootDirectory, LOG_TITLE_DIRECTORY, NewLogFilePerTask), serializedJsonToString + Environment.NewLine);
            File.AppendAllText(Path.Combine(RootDirectory, LOG_TITLE_DIRECTORY, NewLogFilePerSession), serializedJsonToString + Environment.NewLine);
        }

        // Logs a single trial in the log file.
        //
        public static void LogPipesTrial(double trialTime, int trial, int grid, int gridTrial, SelectionColor responseColor, SelectionNumber responseNumber, bool correctResponse, double responseTime, double presentationTime, JsonObject parameters, JsonObject algorithmMetaData)
        {
            // RESPONSE lines carry color and number as integers via ToInt. This Pipes form adds
            // the grid position and whether the response was correct, which LogSRTrial leaves out.
            serializedJsonToString = JsonWriter.Serialize(
                new JsonObject()
                {
                    ["Label"] = "RESPONSE",
                    ["Time"] = trialTime,
                    ["Trial"] = trial,
                    ["GridNumber"] = grid,
                    ["NumberofTrialsonGrid"] = gridTrial,
                    ["ResponseColor"] = responseColor.ToInt(),
                    ["ResponseNumber"] = responseNumber.ToInt(),
                    ["CorrectResponse"] = correctResponse,
                    ["PresentationTime"] = presentationTime,
                    ["ResponseTime"] = responseTime,
                    ["Parameters"] = parameters,
                    ["MetaData"] = algorithmMetaData
                });
            UpdateLogFile();
        }

        // Logs a single trial in the log file.
        //
        public static void LogSRTrial(double trialTime, int trial, SelectionColor responseColor, SelectionNumber responseNumber, double responseTime, double presentationTime, JsonObject parameters, JsonObject algorithmMetaData)
        {
            // Shares the RESPONSE label with LogPipesTrial; only the absence of GridNumber,
            // NumberofTrialsonGrid and CorrectResponse sets these lines apart.
            serializedJsonToString = JsonWriter.Serialize(
                new JsonObject()
                {
                    ["Label"] = "RESPONSE",
                    ["Time"] = trialTime,
                    ["Trial"] = trial,
                    ["ResponseColor"] = responseColor.ToInt(),
                    ["ResponseNumber"] = responseNumber.ToInt(),
                    ["PresentationTime"] = presentationTime,
                    ["ResponseTime"] = responseTime,
                    ["Parameters"] = parameters,
                    ["MetaData"] = algorithmMetaData
                });
            UpdateLogFile();
        }

        // Logs a single trial stimulus in the log file.
        //
        public static void LogPipesTrialStimuli(double stimulusTime, int trial, int grid, int gridTrial, JsonObject targetTrackInfo, JsonObject maskerATrackInfo, JsonObject maskerBTrackInfo, double targetLevel, double maskerALevel, double maskerBLevel, double targetSpatialOffset, double maskerASpatialOffset, double maskerBSpatialOffset, JsonObject parameters, JsonObject algorithmMetaData)
        {
            var JsonLog = new JsonObject()
            {
                ["Label"] = "STIMULUS",
                ["Time"] = stimulusTime,
                ["Trial"] = trial,
                ["GridNumber"] = grid,
                ["NumberofTrialsonGrid"] = gridTrial,
                ["TargetTrackInfo"] = targetTrackInfo,
                ["MaskerATrackInfo"] = maskerATrackInfo,
                ["MaskerBTrackInfo"] = maskerBTrackInfo,

            };

            // The level and offset keys are added to the caller's track objects after those
            // objects were placed in JsonLog. Because JsonLog refers to the same objects, the keys
            // still appear in the serialised line, and the caller's objects keep them afterwards.
            targetTrackInfo.Add("level", targetLevel);
            targetTrackInfo.Add("offset", targetSpatialOffset);
            maskerATrackInfo.Add("level", maskerALevel);
            maskerATrackInfo.Add("offset", maskerASpatialOffset);
            maskerBTrackInfo.Add("level", maskerBLevel);
            maskerBTrackInfo.Add("offset", maskerBSpatialOffset);

            JsonLog["Parameters"] = parameters;
            JsonLog["MetaData"] = algorithmMetaData;

            serializedJsonToString = JsonWriter.Serialize(JsonLog);
            UpdateLogFile();
        }

        // New log file for each new assessment
        // Main log file writes to another file.
        public static void CreateNewAssessmentLogFile(double currentTime, string name, TaskType taskType, AssessmentInfo assessment, JsonObject scriptContext)
        {
            // Unlike the default name, this one puts the assessment name before the epoch time, so
            // each assessment gets its own file.
            newLogFilePerTask = LOG_TITLE + "_" + name + "_" + RALNOFEN.Utility.Epoch.Time + ".json";
            // Creates the file empty only if it is absent, so an existing file with the same name
            // is appended to rather than truncated.
            if (!File.Exists(Path.Combine(RootDirectory, LOG_TITLE_DIRECTORY, newLogFilePerTask)))
            {
                File.WriteAllText(Path.Combine(RootDirectory, LOG_TITLE_DIRECTORY, newLogFilePerTask), string.Empty);
            }

            newLogFilePerTaskObject = new JsonObject();
            newLogFilePerTaskEvents = new JsonArray();

            newLogFilePerTaskObject["Label"] = "START NEW TASK";
            newLogFilePerTaskObject["Time"] = currentTime;
            newLogFilePerTaskObject["AssessmentName"] = name;
            newLogFilePerTaskObject["TaskType"] = taskType.ToString();
            newLogFilePerTaskObject["AssessmentInfo"] = assessment.Serialize();
            newLogFilePerTaskObject["ScriptContext"] = scriptContext;
            // The Events array is serialised as part of this header and is still empty at that
            // moment.
            newLogFilePerTaskObject["Events"] = newLogFilePerTaskEvents;
            serializedJsonToString = JsonWriter.Serialize(newLogFilePerTaskObject);

            // The START NEW TASK header also goes to the session file, marking where this
            // assessment begins there.
            UpdateLogFile();
        }

        // Writes grid and correct tile in grid if player selects the wrong tile.
        public static void LogPipesNewGrid(double currentTime, JsonArray solvedGrid, JsonArray correctTile)
        {
            // Both grids are written as given; the CURRENT GRID label separates this wrong-tile
            // report from the START NEW GRID lines of LogPipesStartNewGrid.
            serializedJsonToString = JsonWriter.Serialize(
                new JsonObject
                {
                    ["Label"] = "CURRENT GRID",
                    ["Time"] = currentTime,
                    ["SolvedGrid"] = solvedGrid,
                    ["CorrectTile"] = correctTile
                });

            UpdateLogFile();
        }

        public static void LogPipesStartNewGrid(double currentTime, JsonArray newGrid, JsonArray correctTile)
        {
            serializedJsonToString = JsonWriter.Serialize(
                new JsonObject
                {
                    ["Label"] = "START NEW GRID",
                    ["Time"] = currentTime,
                    ["NewGrid"] = newGrid,
                    ["CorrectTile"] = correctTile
                });

            UpdateLogFile();
        }

        /// <summary>
        /// Unlike the other events, this line has no Time field, only the thresholds.
        /// </summary>
        public static void LogPipesAlgorithmComplete(JsonArray thresholds)
        {
            serializedJsonToString = JsonWriter.Serialize(
                new JsonObject
                {
                    ["Label"] = "ALGORITHM COMPLETION",
                    ["AlgorithmCompletion"] = thresholds
                });
            
            UpdateLogFile();
        }

        public static void LogPipesGridComplete(double currentTime, bool completedRace)
        {
            serializedJsonToString = JsonWriter.Serialize(
                new JsonObject
                {
                    ["Label"] = "GRID COMPLETION",
                    ["Time"] = currentTime,
                    ["HasCompletedRace"] = completedRace
                });
            
            UpdateLogFile();
        }

        // Only log boost if all is well in stimulus generation. 
        public static void LogPipesBoostPressed(double timeOfPress)
        {
            serializedJsonToString = JsonWriter.Serialize(
                new JsonObject
                {
                    ["Label"] = "BOOST PRESSED",
                    ["Time"] = timeOfPress,
                });

            UpdateLogFile();
        }

        public static void LogPipesListenPressed(double timeOfPress)
        {
            serializedJsonToString = JsonWriter.Serialize(
                new JsonObject
                {
                    ["Label"] = "LISTEN PRESSED",
                    ["Time"] = timeOfPress,
                });

            UpdateLogFile();
        }

        /// <summary>
        /// The date arrives as a string formatted by the caller and is stored next to the numeric
        /// time.
        /// </summary>
        public static void LogPipesStartTaskDate(string dateOfTask, double timeOfTask)
        {
            serializedJsonToString = JsonWriter.Serialize(
                new JsonObject
                {
                    ["Label"] = "START TASK DATE",
                    ["Time"] = timeOfTask,
                    ["Date"] = dateOfTask
                });

            UpdateLogFile();
        }

        public static void LogPipesFinishRoundDate(string dateOfRoundFinished, double timeOfRoundFinished)
        {
            serializedJsonToString = JsonWriter.Serialize(
                new JsonObject
                {
                    ["Label"] = "FINISHED ROUND DATE",
                    ["Time"] = timeOfRoundFinished,
                    ["Date"] = dateOfRoundFinished
                });

            UpdateLogFile();
        }

        public static void LogPipesFinishRunDate(string dateOfRunFinished, double timeOfRunFinished)
        {
            serializedJsonToString = JsonWriter.Serialize(
                new JsonObject
                {
                    ["Label"] = "FINISHED RUN DATE",
                    ["Time"] = timeOfRunFinished,
                    ["Date"] = dateOfRunFinished
                });

            UpdateLogFile();
        }
    }
}

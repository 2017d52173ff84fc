using System;
using System.Collections.Generic;
using System.IO;
using Cognitive.CorsiBlocks;
using LightJson;
using RALNOFEN.IO;
using RALNOFEN.Users;
using Stimuli;
using Stimuli.PL;
using Study;
using UnityEngine;

/// <summary>
/// Creates the run's log files and writes the battery log. Logs go to the logged-in user's log directory:
/// the staging one when the study pushes logs to its server, the permanent one otherwise (see LogDirectories).
/// </summary>
public static class LogManager
{
    /// <summary>Set when a task run by a server battery has logged its summary.</summary>
    public static bool serverTaskEnded;

    /// <summary>Set when the server battery has reached its study's trial limit.</summary>
    public static bool serverBatteryEnded;

    private static readonly List<GeneralPartLog> openLogs = new List<GeneralPartLog>();
    private static BatteryLog batteryLog;
    private static readonly JsonArray serverTaskSummaries = new JsonArray();
    private static int serverTrialCount;
    private static LocalLogger exceptionLog;

    public static string LogDirectory => RALNOFENScience.PushLogs
        ? LogDirectories.UserStagingDirectory(PlayerData.LoggingName)
        : LogDirectories.UserPermanentDirectory(PlayerData.LoggingName);

    /// <summary>The log of the running battery, started on first use.</summary>
    public static BatteryLog GetBatteryLog()
    {
        if (batteryLog == null)
        {
            batteryLog = new BatteryLog(CreateLog("Battery", new JsonObject()));
        }
        return batteryLog;
    }

    /// <summary>Ends the battery log: the next battery starts a new one.</summary>
    public static void ClearBatteryLogs()
    {
        batteryLog?.Close();
        batteryLog = null;
    }

    /// <summary>Ends every open log and forgets the server battery's state (on log-in and on a fresh start).</summary>
    public static void ClearAllLogs()
    {
        foreach (GeneralPartLog log in openLogs)
        {
            log.CloseFile(false);
        }
        openLogs.Clear();
        ClearBatteryLogs();
        serverTaskSummaries.Clear();
        serverTrialCount = 0;
        serverTaskEnded = false;
        serverBatteryEnded = false;
    }

    public static GeneralPartLog CreateGeneralLog(string logName, JsonObject parameters, JsonObject scriptContext,
        JsonObject extra = null)
    {
        var header = new JsonObject
        {
            { "Parameters", parameters },
            { "ScriptContext", scriptContext }
        };
        AddAll(header, extra);
        return CreateLog(logName, header);
    }

    public static GeneralPartLog CreateNewAssessmentLogFile(string assessmentName, TaskType taskType,
        AssessmentInfo assessment, JsonObject scriptContext)
    {
        return CreateAssessmentLog(assessmentName, taskType.ToString(), assessment.Serialize(), scriptContext);
    }

    public static GeneralPartLog CreateNewAssessmentLogFile(string assessmentName, PLTaskType taskType,
        PLAssessmentInfo assessment, JsonObject scriptContext)
    {
        return CreateAssessmentLog(assessmentName, taskType.ToString(), assessment.Serialize(), scriptContext);
    }

    /// <summary>Records a finished assessment's outputs in the battery log.</summary>
    public static void LogAssessment(string assessmentName, double taskStartTime, JsonArray outputs,
        JsonObject scriptContext, JsonObject summary = null)
    {
        var data = new JsonObject
        {
            { "Outputs", outputs },
            { "ScriptContext", scriptContext }
        };
        if (summary != null)
        {
            data.Add("Summary", summary);
        }
        GetBatteryLog().LogJsonObject(assessmentName, taskStartTime, data);
    }

    public static void LogPLAssessment(string assessmentName, PLTaskType taskType, double taskStartTime,
        JsonArray outputs, JsonObject scriptContext)
    {
        GetBatteryLog().LogJsonObject(assessmentName, taskStartTime, new JsonObject
        {
            { "TaskType", taskType.ToString() },
            { "Outputs", outputs },
            { "ScriptContext", scriptContext }
        });
    }

    /// <summary>Records a finished controlled stage (its parameters after the run) in the battery log.</summary>
    public static void LogControlled(BatteryStageInfo stageInfo, double taskStartTime, JsonObject scriptContext)
    {
        GetBatteryLog().LogJsonObject(stageInfo.DisplayName, taskStartTime, new JsonObject
        {
            { "Parameters", stageInfo.Serialize() },
            { "ScriptContext", scriptContext }
        });
    }

    /// <summary>
    /// Records a Corsi blocks run in the battery log and among the results sent to the server battery's study,
    /// and marks the server task as ended.
    /// </summary>
    public static void LogCorsiBlockSummary(CorsiStimulusType stimulusType, int longestForwardSequenceLength,
        int longestReverseSequenceLength, int hits, int misses, int noResponse, int totalImperfectSequence,
        int numCorrectResponsesInCorrectSpot, int numCorrectResponsesInWrongSpot, int distractorHits,
        int distractorMisses, int distractorNoResponse, CorsiTask corsiTask, double startTime)
    {
        var summary = new JsonObject
        {
            { "StimulusType", stimulusType.ToString() },
            { "CorsiTask", corsiTask.ToString() },
            { "LongestForwardSequenceLength", longestForwardSequenceLength },
            { "LongestReverseSequenceLength", longestReverseSequenceLength },
            { "Hits", hits },
            { "Misses", misses },
            { "NoResponse", noResponse },
            { "TotalImperfectSequence", totalImperfectSequence },
            { "NumCorrectResponsesInCorrectSpot", numCorrectResponsesInCorrectSpot },
            { "NumCorrectResponsesInWrongSpot", numCorrectResponsesInWrongSpot },
            { "DistractorHits", distractorHits },
            { "DistractorMisses", distractorMisses },
            { "DistractorNoResponse", distractorNoResponse },
            { "StartTime", startTime }
        };

        GetBatteryLog().LogJsonObject("CorsiBlocks", startTime, summary);
        serverTaskSummaries.Add(summary);
        serverTrialCount += hits + misses + noResponse;
        serverTaskEnded = true;
    }

    /// <summary>
    /// The results the server battery's study gets to choose the next battery: the Corsi summaries logged so far.
    /// Marks the server battery as ended once their trials reach the stage's trial limit.
    /// </summary>
    public static JsonObject LogServerLogs(ServerBatteryStageInfo stageInfo)
    {
        serverBatteryEnded = stageInfo.StudyTrialLimit > 0 && serverTrialCount >= stageInfo.StudyTrialLimit;

        var tasks = new JsonArray();
        foreach (JsonValue summary in serverTaskSummaries)
        {
            tasks.Add(summary);
        }
        return new JsonObject
        {
            { "StudyName", stageInfo.StudyName },
            { "StudyTrialLimit", stageInfo.StudyTrialLimit },
            { "TrialCount", serverTrialCount },
            { "Tasks", tasks }
        };
    }

    public static bool hasServerTaskEnded()
    {
        return serverTaskEnded;
    }

    /// <summary>A free path in the log directory for a binary file (a screenshot, a drawing).</summary>
    public static string GetBinaryFileWritePath(int index, string label, string extension)
    {
        string fileName = FilePath.SanitizeForFilename($"{LoggingPrefix}_{label}_{index:000}_{DateTime.Now:yy_MM_dd_HH_mm_ss}{extension}");
        return Path.Combine(LogDirectory, fileName).NextAvailableFilePath();
    }

    public static void LogBinaryFile(byte[] data, string filePath)
    {
        File.WriteAllBytes(filePath, data);
    }

    /// <summary>Writes a binary file into the log directory and returns its path.</summary>
    public static string LogBinaryFile(byte[] data, int index, string label, string extension)
    {
        string filePath = GetBinaryFileWritePath(index, label, extension);
        LogBinaryFile(data, filePath);
        return filePath;
    }

    public static void LogException(Exception exception, string context)
    {
        if (exceptionLog == null)
        {
            exceptionLog = new LocalLogger("Exceptions", "Exception");
        }
        exceptionLog.PushLines(
            $"[{DateTime.Now:MM/dd/yyyy HH:mm:ss K}] {context}",
            exception.GetType().FullName + ": " + exception.Message,
            exception.StackTrace ?? "",
            "");
        Debug.LogException(exception);
    }

    private static string LoggingPrefix => FilePath.SanitizeForFilename(PlayerData.LoggingName, '_', "Anonymous");

    private static GeneralPartLog CreateAssessmentLog(string assessmentName, string taskType, JsonObject assessment,
        JsonObject scriptContext)
    {
        return CreateLog(assessmentName, new JsonObject
        {
            { "TaskType", taskType },
            { "Assessment", assessment },
            { "ScriptContext", scriptContext }
        });
    }

    private static GeneralPartLog CreateLog(string logName, JsonObject headerContent)
    {
        var header = new JsonObject
        {
            { "Log", logName },
            { "User", PlayerData.LoggingName },
            { "Date", DateTime.Now.ToString("o") }
        };
        AddAll(header, headerContent);

        string fileName = FilePath.SanitizeForFilename($"{LoggingPrefix}_{logName}_{DateTime.Now:yy_MM_dd_HH_mm_ss}.json");
        var log = new GeneralPartLog(Path.Combine(LogDirectory, fileName).NextAvailableFilePath(), header);
        openLogs.Add(log);
        return log;
    }

    private static void AddAll(JsonObject target, JsonObject source)
    {
        if (source == null)
        {
            return;
        }
        foreach (KeyValuePair<string, JsonValue> item in source)
        {
            target[item.Key] = item.Value;
        }
    }
}

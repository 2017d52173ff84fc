using System;
using System.IO;
using LightJson;
using LightJson.Serialization;
using UnityEngine;

/// <summary>
/// A task's log file: one compact JSON object a line. The first line is the header that
/// LogManager writes when it creates the log; each LogJsonObject call adds a line.
/// </summary>
public class GeneralPartLog
{
    private readonly string path;
    private bool closed;

    /// <summary>The log file's name (without its directory).</summary>
    public string JsonFilename => Path.GetFileName(path);

    internal GeneralPartLog(string path, JsonObject header)
    {
        this.path = path;
        File.WriteAllText(path, JsonWriter.Serialize(header) + "\n");
    }

    public void LogJsonObject(JsonObject json)
    {
        if (closed)
        {
            Debug.LogError($"Log {JsonFilename} is closed; entry dropped: {JsonWriter.Serialize(json)}");
            return;
        }
        File.AppendAllText(path, JsonWriter.Serialize(json) + "\n");
    }

    /// <summary>Ends the log; with <paramref name="writeEnd"/>, a last line records when.</summary>
    public void CloseFile(bool writeEnd)
    {
        if (closed)
        {
            return;
        }
        if (writeEnd)
        {
            LogJsonObject(new JsonObject { { "LogEnd", DateTime.Now.ToString("o") } });
        }
        closed = true;
    }
}

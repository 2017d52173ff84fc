using System;
using System.IO;
using RALNOFEN.IO;
using UnityEngine;

/// <summary>
/// A plain text log kept on the device: lines appended to Logs/DIRECTORY/PREFIX_DATE.txt in the data folder
/// (one file per logger and day).
/// </summary>
public class LocalLogger
{
    private readonly object writeLock = new object();
    private readonly string directory;
    private readonly string prefix;

    public LocalLogger(string directory, string prefix)
    {
        this.directory = directory;
        this.prefix = FilePath.SanitizeForFilename(prefix, '_', "Log");
    }

    private string CurrentPath => Path.Combine(
        DataManagement.PathForDataSubDirectory(LogDirectories.LogsDirectory, directory),
        $"{prefix}_{DateTime.Now:yyyy_MM_dd}.txt");

    public void PushLine(string line)
    {
        PushLines(line);
    }

    public void PushLines(params string[] lines)
    {
        try
        {
            // Pod and meter loggers write from background threads.
            lock (writeLock)
            {
                File.AppendAllLines(CurrentPath, lines);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Failed to write to log {prefix}: {e.Message}");
        }
    }
}

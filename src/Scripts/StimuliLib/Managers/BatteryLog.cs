using LightJson;

/// <summary>
/// The log of one battery run: after the header, one line a finished task with its name, start time and results.
/// </summary>
public class BatteryLog
{
    private readonly GeneralPartLog log;

    internal BatteryLog(GeneralPartLog log)
    {
        this.log = log;
    }

    internal void Close()
    {
        log.CloseFile(true);
    }

    public void LogJsonObject(string taskName, double startTime, JsonObject data)
    {
        log.LogJsonObject(new JsonObject
        {
            { "Task", taskName },
            { "StartTime", startTime },
            { "Data", data }
        });
    }
}

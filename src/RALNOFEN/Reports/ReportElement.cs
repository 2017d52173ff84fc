using System;

namespace RALNOFEN.Reports
{
    /// <summary>The report of one battery run: who ran which battery, and when it started.</summary>
    public class ReportElement
    {
        public string UserName { get; }
        public string BatteryName { get; }
        public DateTime StartTime { get; }

        public ReportElement(string userName, string batteryName, DateTime startTime)
        {
            UserName = userName;
            BatteryName = batteryName;
            StartTime = startTime;
        }
    }
}

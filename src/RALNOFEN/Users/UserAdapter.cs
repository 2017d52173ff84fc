using RALNOFEN.Reports;

namespace RALNOFEN.Users
{
    /// <summary>
    /// Links the logged-in user to the report of the battery being run: <c>BatteryManager</c>
    /// sets it when a battery starts and saves it before each stage.
    /// </summary>
    public static class UserAdapter
    {
        public static ReportElement currentReport;
    }
}

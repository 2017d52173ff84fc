/*
 * Lists the current user's saved reports as buttons and, when one is pressed, shows its user,
 * battery and start time, followed by the names of log files last written during that report's
 * time window. FocusAcquired rebuilds the whole list each time the panel gains focus. Each
 * button's handler captures its own report and an end time taken from the report listed before it.
 * Initialize has to supply the menu manager before the back button is pressed, since the click
 * handler reads that field.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RALNOFEN.Reports;
using RALNOFEN.UI.Panels;
using UnityEngine;
using UnityEngine.UI;
using static RALNOFEN.Users.PlayerData;

/// <summary>
/// The user's saved reports, one button each, newest first; the chosen one shows who ran which battery when, and
/// the logs that run wrote.
/// </summary>
public class ViewReportsPanelUI : ModePanel
{
    [Header("Reports UI Elements")]
    [SerializeField] private GameObject reportListArea = null;
    [SerializeField] private Text reportContentsText = null;
    [SerializeField] private Button backButton = null;

    [Header("Prefabs")]
    [SerializeField] private GameObject reportButtonTemplate = null;

    private MenuManager menuManager;

    private void Awake()
    {
        backButton.onClick.AddListener(() => menuManager.PopWindowState());
    }

    public void Initialize(MenuManager menuManager)
    {
        this.menuManager = menuManager;
    }

    public override void FocusAcquired()
    {
        // Clearing the old buttons first keeps refocusing from adding a second copy of every
        // entry.
        foreach (Transform child in reportListArea.transform)
        {
            Destroy(child.gameObject);
        }
        reportContentsText.text = "";

        List<ReportElement> reports = ReportElement.LoadReports(UserName);
        for (int i = 0; i < reports.Count; i++)
        {
            ReportElement report = reports[i];
            // The first listed report has no upper bound, and every later one ends where the
            // report before it in the list starts. For example, with reports starting at 10:30 and
            // 10:00, in that order, the 10:00 report's window ends at 10:30.
            System.DateTime end = i == 0 ? System.DateTime.MaxValue : reports[i - 1].StartTime;
            GameObject button = Instantiate(reportButtonTemplate);
            button.transform.SetParent(reportListArea.transform, false);
            button.name = $"{report.BatteryName} {report.StartTime:yyyy-MM-dd HH:mm:ss}";
            button.GetComponentInChildren<Text>().text = button.name;
            // report and end are declared inside the loop, so each lambda keeps its own pair
            // rather than the last iteration's.
            button.GetComponent<Button>().onClick.AddListener(() => ShowReport(report, end));
        }
    }

    private void ShowReport(ReportElement report, System.DateTime end)
    {
        var contents = new StringBuilder();
        contents.AppendLine($"User: {report.UserName}");
        contents.AppendLine($"Battery: {report.BatteryName}");
        contents.AppendLine($"Started: {report.StartTime:yyyy-MM-dd HH:mm:ss}");
        // Without the log directory, only the three header lines are shown.
        if (Directory.Exists(LogManager.LogDirectory))
        {
            // The window is half-open, [StartTime, end), by last write time, so a file written
            // exactly when the next report starts belongs to that next report. Matches are listed
            // oldest first.
            foreach (string file in Directory.GetFiles(LogManager.LogDirectory)
                .Where(f => File.GetLastWriteTime(f) >= report.StartTime && File.GetLastWriteTime(f) < end)
                .OrderBy(File.GetLastWriteTime))
            {
                contents.AppendLine(Path.GetFileName(file));
            }
        }
        reportContentsText.text = contents.ToString();
    }

    public override void FocusLost()
    {
    }
}

using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The settings screen, the first the app shows: one tab per settings page (audio calibration, pod and meter
/// calibration, visual calibration, modules and standard batteries, study login), one page shown at a time, and
/// the way on to the title screen.
/// </summary>
public class SettingsInnerPanel : ModePanel
{
    [Header("Pages")]
    [SerializeField] private CalibrationPanel calibrationPanel = null;
    [SerializeField] private PodCalibrationPanel podCalibrationPanel = null;
    [SerializeField] private PL.VisualCalibrationPanel visualCalibrationPanel = null;
    [SerializeField] private ModulesUI modulesUI = null;
    [SerializeField] private RALNOFENScienceUserIDMenu userIDMenu = null;

    [Header("Tabs")]
    [SerializeField] private Button calibrationTab = null;
    [SerializeField] private Button podCalibrationTab = null;
    [SerializeField] private Button visualCalibrationTab = null;
    [SerializeField] private Button modulesTab = null;
    [SerializeField] private Button userIDTab = null;
    [SerializeField] private Button continueButton = null;

    private MenuManager menuManager;
    private SubFrame currentPage;

    private void Awake()
    {
        calibrationTab.onClick.AddListener(() => ShowPage(calibrationPanel));
        podCalibrationTab.onClick.AddListener(() => ShowPage(podCalibrationPanel));
        visualCalibrationTab.onClick.AddListener(() => ShowPage(visualCalibrationPanel));
        modulesTab.onClick.AddListener(() => ShowPage(modulesUI));
        userIDTab.onClick.AddListener(() => ShowPage(userIDMenu));
        continueButton.onClick.AddListener(() => menuManager.SetWindowState(MenuManager.WindowState.Title));
    }

    public void Initialize(MenuManager menuManager, DownloadCache downloadCache, StatusPanel statusPanel)
    {
        this.menuManager = menuManager;
        podCalibrationPanel.Initialize(menuManager);
        visualCalibrationPanel.Initialize(menuManager);
        userIDMenu.Initialize(downloadCache, statusPanel);
    }

    /// <summary>An audio calibration run has ended (saved or cancelled): its page starts over.</summary>
    public void CalibrationRunFinished()
    {
        ShowPage(calibrationPanel);
    }

    private void ShowPage(SubFrame page)
    {
        if (currentPage != null)
        {
            currentPage.FocusLost();
        }
        foreach (SubFrame other in new SubFrame[] { calibrationPanel, podCalibrationPanel, visualCalibrationPanel, modulesUI, userIDMenu })
        {
            other.SetVisibility(other == page);
        }
        currentPage = page;
        page.FocusAcquired();
    }

    public override void FocusAcquired()
    {
        ShowPage(currentPage != null ? currentPage : userIDMenu);
    }

    /// <summary>The screen leaves: a page that still shows (a swipe away, not a scene switch) lets go of what it plays.</summary>
    public override void FocusLost()
    {
        if (currentPage != null && currentPage.gameObject.activeInHierarchy)
        {
            currentPage.FocusLost();
        }
    }
}

using RALNOFEN.UI.Panels;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The title screen: the way to a new battery in the battery editor, to the saved batteries and assessments, to the
/// reports and back to the settings.
/// </summary>
public class TitleScreenUI : ModePanel
{
    [Header("Title Buttons")]
    [SerializeField] private Button newBatteryButton = null;
    [SerializeField] private Button manageButton = null;
    [SerializeField] private Button viewReportsButton = null;
    [SerializeField] private Button settingsButton = null;

    private MenuManager menuManager;

    private void Awake()
    {
        newBatteryButton.onClick.AddListener(() => menuManager.PushBatteryToEditor(null));
        manageButton.onClick.AddListener(() => menuManager.PushWindowState(MenuManager.WindowState.Manage));
        viewReportsButton.onClick.AddListener(() => menuManager.PushWindowState(MenuManager.WindowState.ViewReports));
        settingsButton.onClick.AddListener(() => menuManager.SetWindowState(MenuManager.WindowState.Settings));
    }

    public void Initialize(MenuManager menuManager)
    {
        this.menuManager = menuManager;
    }

    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
    }
}

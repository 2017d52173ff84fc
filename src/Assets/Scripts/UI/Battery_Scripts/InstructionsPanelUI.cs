using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows an instructions stage (its header and text) until the user continues, and the lockdown screen that ends
/// a study session.
/// </summary>
public class InstructionsPanelUI : ModePanel
{
    [Header("Instructions UI Elements")]
    [SerializeField] private Text headerText = null;
    [SerializeField] private Text bodyText = null;
    [SerializeField] private Button continueButton = null;
    [SerializeField] private Button quitButton = null;

    private StatusPanel statusPanel;
    private Stimuli.InstructionsStageInfo stageInfo;
    private RALNOFEN.Scripting.GlobalRuntimeContext scriptContext;
    private double startTime;

    private void Awake()
    {
        continueButton.onClick.AddListener(ContinueButtonPressed);
        quitButton.onClick.AddListener(Application.Quit);
    }

    public void Initialize(StatusPanel statusPanel)
    {
        this.statusPanel = statusPanel;
    }

    public void ShowInstructions(Stimuli.InstructionsStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        this.stageInfo = stageInfo;
        this.scriptContext = scriptContext;
        startTime = Time.time;
        headerText.text = stageInfo.HeaderText;
        bodyText.text = stageInfo.InstructionsText;
        continueButton.gameObject.SetActive(true);
        quitButton.gameObject.SetActive(false);
    }

    /// <summary>A screen the user can't leave: the session is over, and only quitting the app (when allowed) remains.</summary>
    public void ShowLockdown(string title, string message, bool showQuitButton)
    {
        headerText.text = title;
        bodyText.text = message;
        continueButton.gameObject.SetActive(false);
        quitButton.gameObject.SetActive(showQuitButton);
        statusPanel.gameObject.SetActive(false);
    }

    /// <summary>The instructions were read: the battery log notes the stage, and the battery goes on.</summary>
    private void ContinueButtonPressed()
    {
        LogManager.LogControlled(stageInfo, startTime, scriptContext.Serialize());
        BatteryManager.AdvanceBatteryStage();
    }

    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
    }
}

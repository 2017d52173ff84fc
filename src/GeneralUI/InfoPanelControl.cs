using Stimuli;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The battery editor's panel that describes the selected stage: its type, its name and its summary.
/// </summary>
public class InfoPanelControl : MonoBehaviour
{
    [SerializeField] private Text stageTypeText = null;
    [SerializeField] private Text stageNameText = null;
    [SerializeField] private Text stageDescriptionText = null;

    public void ShowBatteryStage(BatteryStageInfo stageInfo)
    {
        stageTypeText.text = stageInfo.DisplayStageTypeText;
        stageNameText.text = stageInfo.DisplayName;
        stageDescriptionText.text = stageInfo.DisplayText;
    }

    public void ClearPanel()
    {
        stageTypeText.text = "";
        stageNameText.text = "";
        stageDescriptionText.text = "";
    }
}

/*
 * Fills the panel for one report stage by replacing any earlier rows with one row per listed
 * element, each reading "label: value" from the script context. It keeps no state between calls,
 * since everything comes from the arguments to ShowReport.
 */
using System;
using System.Globalization;
using RALNOFEN.UI.Panels;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a report stage: its header and body, then the label and current value of each battery variable it lists.
/// </summary>
public class ReportPanelUI : ModePanel
{
    [Header("Report UI Elements")]
    [SerializeField] private Text headerText = null;
    [SerializeField] private Text bodyText = null;
    [SerializeField] private GameObject elementArea = null;
    [SerializeField] private Button continueButton = null;

    [Header("Prefabs")]
    [SerializeField] private GameObject reportElementTemplate = null;

    private void Awake()
    {
        // Continue moves the battery on directly, with no logging or checks.
        continueButton.onClick.AddListener(BatteryManager.AdvanceBatteryStage);
    }

    public void ShowReport(Stimuli.ReportStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        headerText.text = stageInfo.HeaderText;
        bodyText.text = stageInfo.BodyText;
        foreach (Transform child in elementArea.transform)
        {
            Destroy(child.gameObject);
        }

        foreach (Stimuli.ReportStageElement element in stageInfo.Elements)
        {
            // Values are formatted in invariant culture, and a key the context doesn't hold shows
            // as, for example, "Score: (not set)".
            string value = scriptContext.VariableExists(element.Key)
                ? Convert.ToString(scriptContext.GetExistingValue<object>(element.Key), CultureInfo.InvariantCulture)
                : "(not set)";
            GameObject row = Instantiate(reportElementTemplate);
            row.transform.SetParent(elementArea.transform, false);
            row.name = element.Key;
            row.GetComponentInChildren<Text>().text = $"{element.LabelText}: {value}";
        }
    }

    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
    }
}

/*
 * Lists the user's saved batteries and shared assessments as buttons in two areas, and rebuilds
 * both lists each time the panel gains focus. Clicking an item makes it the single selection,
 * since picking a battery clears any assessment and the reverse, and enables Open and Delete. Open
 * sends the selection to the menu manager's editor. Delete asks for confirmation, deletes through
 * the matching serialization class and then refreshes everything. Initialize must supply the menu
 * manager before Back or Open is pressed.
 */
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using Serialization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The saved batteries and shared assessments of the user: one button each, which selects it; the selection opens
/// in its editor or is deleted.
/// </summary>
public class ManagePanelUI : ModePanel
{
    [Header("Manage UI Elements")]
    [SerializeField] private GameObject batteryListArea = null;
    [SerializeField] private GameObject assessmentListArea = null;
    [SerializeField] private Button openButton = null;
    [SerializeField] private Button deleteButton = null;
    [SerializeField] private Button backButton = null;

    [Header("Prefabs")]
    [SerializeField] private GameObject itemButtonTemplate = null;

    private MenuManager menuManager;
    private string selectedBattery;
    private string selectedAssessment;

    private void Awake()
    {
        openButton.onClick.AddListener(OpenButtonPressed);
        deleteButton.onClick.AddListener(DeleteButtonPressed);
        // The lambda reads menuManager only when clicked, so Initialize may run after Awake.
        backButton.onClick.AddListener(() => menuManager.PopWindowState());
    }

    public void Initialize(MenuManager menuManager)
    {
        this.menuManager = menuManager;
    }

    public override void FocusAcquired()
    {
        // Clearing first means a selection cannot outlive a rebuild, such as the one after a
        // delete.
        selectedBattery = null;
        selectedAssessment = null;
        FillList(batteryListArea, BatterySerialization.GetBatteryNames(), name => { selectedBattery = name; selectedAssessment = null; });
        FillList(assessmentListArea, AssessmentSerialization.GetSharedAssessmentNames(), name => { selectedAssessment = name; selectedBattery = null; });
        UpdateButtons();
    }

    public override void FocusLost()
    {
    }

    private void FillList(GameObject area, System.Collections.Generic.IEnumerable<string> names, System.Action<string> select)
    {
        // Destroy takes effect at the end of the frame, so the old buttons go away while the new
        // ones are added alongside them.
        foreach (Transform child in area.transform)
        {
            Destroy(child.gameObject);
        }
        foreach (string name in names)
        {
            GameObject item = Instantiate(itemButtonTemplate);
            // Passing false keeps the template's local layout under the area instead of its world
            // position.
            item.transform.SetParent(area.transform, false);
            item.name = name;
            item.GetComponentInChildren<Text>().text = name;
            // Each listener captures its own name and refreshes the buttons after selecting.
            item.GetComponent<Button>().onClick.AddListener(() =>
            {
                select(name);
                UpdateButtons();
            });
        }
    }

    private void UpdateButtons()
    {
        bool selected = selectedBattery != null || selectedAssessment != null;
        openButton.interactable = selected;
        deleteButton.interactable = selected;
    }

    private void OpenButtonPressed()
    {
        if (selectedBattery != null)
        {
            menuManager.PushBatteryToEditor(selectedBattery);
        }
        else if (selectedAssessment != null)
        {
            menuManager.PushSharedAssessmentToEditor(AssessmentSerialization.GetSharedAssessment(selectedAssessment));
        }
    }

    private void DeleteButtonPressed()
    {
        // A refresh clears both fields, and a click sets one and nulls the other, so at most one
        // is set; the enabled Delete means exactly one.
        string name = selectedBattery ?? selectedAssessment;
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Confirm Delete", $"Are you sure you want to delete \"{name}\"?",
            response =>
            {
                if (response != ModalDialog.Response.Yes)
                {
                    return;
                }
                // The selection is read when the dialog answers, not when it opened.
                if (selectedBattery != null)
                {
                    BatterySerialization.DeleteBattery(selectedBattery);
                }
                else
                {
                    AssessmentSerialization.DeleteAssessment(selectedAssessment);
                }
                // Rebuilds both lists and clears the selection, which disables Open and Delete.
                FocusAcquired();
            });
    }
}

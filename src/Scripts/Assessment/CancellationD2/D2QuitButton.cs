/*
 * Runs a stage-ending button: a click advances the battery to its next stage, unless the label
 * reads "Quit", in which case a Yes/No dialog appears and only Yes aborts the battery. The button
 * hides itself when global player data is locked.
 */
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Users;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class D2QuitButton : MonoBehaviour
{
    Button button;
    TMP_Text text;
    void Awake()
    {
        button = GetComponent<Button>();
        text = GetComponentInChildren<TMP_Text>();
        button.onClick.AddListener(ReturnToAssessmentRoot);
    }

    void Start()
    {
        if (PlayerData.GlobalData.IsLocked)
            {
                gameObject.SetActive(false);
            }

        text.text = "Continue";
    }

    void ReturnToAssessmentRoot()
    {
        // The branch keys on the label text; Start sets it to "Continue", so clicks advance unless
        // the label is later changed to exactly "Quit".
        if (text.text == "Quit")
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Confirm Quit", "Are you sure you want to quit?", (response) => {
                switch (response)
                {
                    case ModalDialog.Response.Yes:
                        BatteryManager.AbortBattery();
                        break;
                    case ModalDialog.Response.No:
                        break;
                    default:
                        Debug.LogError($"Unexpected ModalDialog.Response: {response}");
                        break;
                }
            });
        }
        else
        {
            BatteryManager.AdvanceBatteryStage();
        }
    }
}

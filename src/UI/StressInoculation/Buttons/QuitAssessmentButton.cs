/*
 * Wires its button on Awake, hides itself at Start when GlobalData.IsLocked, and sets the label to
 * "Quit". On click the label decides the action: "Quit" aborts the battery, and any other text
 * advances it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static RALNOFEN.Users.PlayerData;

public class QuitAssessmentButton : MonoBehaviour {
    private Button button;
    private TMP_Text text;
    private void Awake() {
        button = GetComponent<Button>();
        text = GetComponentInChildren<TMP_Text>();
        button.onClick.AddListener(ReturnToAssessmentRoot);
    }

    void Start() {
        if (GlobalData.IsLocked) gameObject.SetActive(false);
        text.text = "Quit";
    }

    void ReturnToAssessmentRoot() {
        if (text.text == "Quit") {
            BatteryManager.AbortBattery();
        } else {
            BatteryManager.AdvanceBatteryStage();
        }
    }
}

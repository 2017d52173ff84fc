/*
 * Looks up its Button and the first child TMP_Text on Awake, and keeps both in fields.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PasatQuitAssessmentButton : MonoBehaviour {
    private Button button;
    private TMP_Text text;
    private void Awake() {
        button = GetComponent<Button>();
        text = GetComponentInChildren<TMP_Text>();
    }

    void Start() {
    }

    void ReturnToAssessmentRoot() {
    }
}

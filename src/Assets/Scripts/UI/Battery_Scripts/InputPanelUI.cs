/*
 * Builds one labelled input row per stage element from a template and prefills it with the
 * variable's current value when the script context already holds one. When the user submits, every
 * row is checked before anything is written. StartInput must run before submit: it stores the
 * context and fills the list that SubmitButtonPressed reads. The first field that fails to parse
 * shows a modal and stops, so no variable is declared and the stage stays put. Only when all
 * fields parse are the variables declared and the battery advanced.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks the user for the values of an input stage: one field per element, each set as a battery variable of the
/// element's type when the user submits.
/// </summary>
public class InputPanelUI : ModePanel
{
    [Header("Input UI Elements")]
    [SerializeField] private Text headerText = null;
    [SerializeField] private Text bodyText = null;
    [SerializeField] private GameObject elementArea = null;
    [SerializeField] private Button submitButton = null;

    [Header("Prefabs")]
    [SerializeField] private GameObject inputElementTemplate = null;

    /// <summary>
    /// Pairs each element with the field built for it, in stage order; it is cleared and rebuilt on
    /// every StartInput call.
    /// </summary>
    private readonly List<(Stimuli.InputStageElement element, InputField field)> fields = new List<(Stimuli.InputStageElement, InputField)>();
    private RALNOFEN.Scripting.GlobalRuntimeContext scriptContext;

    private void Awake()
    {
        submitButton.onClick.AddListener(SubmitButtonPressed);
    }

    public void StartInput(Stimuli.InputStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        this.scriptContext = scriptContext;
        headerText.text = stageInfo.HeaderText;
        bodyText.text = stageInfo.BodyText;

        foreach (Transform child in elementArea.transform)
        {
            Destroy(child.gameObject);
        }
        fields.Clear();
        foreach (Stimuli.InputStageElement element in stageInfo.Elements)
        {
            GameObject row = Instantiate(inputElementTemplate);
            // Passing false keeps the template's local layout values instead of preserving its
            // world position under the new parent.
            row.transform.SetParent(elementArea.transform, false);
            row.name = element.Key;
            row.GetComponentInChildren<Text>().text = element.LabelText;
            InputField field = row.GetComponentInChildren<InputField>();
            // An existing value is formatted in invariant culture, for example a double 2.5 as
            // "2.5" rather than "2,5", matching how TryParse reads it back; an unset key gives an
            // empty field.
            field.text = scriptContext.VariableExists(element.Key)
                ? Convert.ToString(scriptContext.GetExistingValue<object>(element.Key), CultureInfo.InvariantCulture)
                : "";
            fields.Add((element, field));
        }
    }

    private void SubmitButtonPressed()
    {
        // Values are collected first and declared only after the loop, so a bad entry in any row
        // leaves the context untouched.
        var values = new List<(string key, Type type, object value)>();
        foreach ((Stimuli.InputStageElement element, InputField field) in fields)
        {
            if (!TryParse(field.text, element.type, out object value))
            {
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Invalid Input",
                    $"\"{element.LabelText}\" needs a value of type {element.type.Name}.");
                return;
            }
            values.Add((element.Key, element.type, value));
        }

        foreach ((string key, Type type, object value) in values)
        {
            scriptContext.DeclareVariable(key, type, value);
        }
        BatteryManager.AdvanceBatteryStage();
    }

    /// <summary>
    /// Trims the text, then parses by the element type: int and double in invariant culture, bool
    /// by bool.TryParse ("true" or "false" in any case), and string as it stands, so an empty
    /// string passes. Any other type, or a failed parse, leaves value null and returns false. For
    /// example, " 3 " as int gives 3 and true, while "3.5" as int gives false.
    /// </summary>
    private static bool TryParse(string text, Type type, out object value)
    {
        text = text.Trim();
        value = null;
        if (type == typeof(int) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int intValue))
        {
            value = intValue;
        }
        else if (type == typeof(double) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double doubleValue))
        {
            value = doubleValue;
        }
        else if (type == typeof(bool) && bool.TryParse(text, out bool boolValue))
        {
            value = boolValue;
        }
        else if (type == typeof(string))
        {
            value = text;
        }
        return value != null;
    }

    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
    }
}

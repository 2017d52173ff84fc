using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// buttonList, pressedList, actionList and hotkeyGroupList are parallel: index i in each refers to
/// the same button. MakeButton is the only place that adds to all four together.
/// </summary>
public class ButtonModifier : MonoBehaviour
{
    //***LISTS***
    public List<Button> buttonList = new List<Button>();
    public List<Button> optionalButtonList = new List<Button>();
    public List<List<KeyCode>> hotkeyGroupList = new List<List<KeyCode>>();
    public List<bool> pressedList = new List<bool>(); //bool that determines if the button was pressed
    public List<Action> actionList = new List<Action>();

    private float buttonTime; //time for button modicifcation
    [SerializeField] private float buttonTimeMax = 0.5f;

    private void Update()
    {
        //BUTTON PRESS - Button is pressed, if the button is clickable
        for (int i = 0; i < buttonList.Count; i++)
        {
            if (buttonList[i].interactable)
            {
                // Every key in the group is checked. Two of them going down in the same frame
                // invoke the action twice.
                foreach (KeyCode hotkey in hotkeyGroupList[i])
                {
                    if (Input.GetKeyDown(hotkey))
                    {
                        pressedList[i] = true;
                        ChangeButtonColor(buttonList[i].colors.pressedColor, i);
                        actionList[i].Invoke();
                    }
                }
            }
        }

        //BUTTON DURATION - Button is pressed down for a moment before it rises
        if (pressedList.Count > 0)
        {
            for (int i = 0; i < pressedList.Count; i++)
            {
                if (pressedList[i])
                {
                    // A single timer is shared by all buttons, and each pressed entry adds this
                    // frame's delta to it.
                    buttonTime += Time.deltaTime;
                    if (buttonTime >= buttonTimeMax)
                    {
                        pressedList[i] = false;
                        // The colour is reset to white, not to whatever it was before the press.
                        ChangeButtonColor(Color.white, i);
                        buttonTime = 0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Change the button into the buttonmodifier list while assigning an action to the button
    /// </summary>
    public void MakeButton(Button button, Action action, params KeyCode[] hotkeys)
    {
        //Add a button, add the button pressed list, add the action
        buttonList.Add(button);
        pressedList.Add(false);
        actionList.Add(action);

        List<KeyCode> keyCodeList = new List<KeyCode>();
        foreach (KeyCode hotkey in hotkeys)
        {
            keyCodeList.Add(hotkey);
        }
        hotkeyGroupList.Add(keyCodeList);
    }

    /// <summary>
    /// Change the button into the buttonmodifier list while assigning an action to the button, but make it so that the color change can be applied to another button
    /// </summary>
    public void MakeButton(Button button, Button optionalButton, Action action, params KeyCode[] hotkeys)
    {
        // Use either this overload for every button or the other one for every button. Whenever
        // optionalButtonList is non-empty, ChangeButtonColor and DisableAllButtons index it with
        // the same index as buttonList.
        optionalButtonList.Add(optionalButton);
        MakeButton(button, action, hotkeys);
    }

    /// <summary>
    /// Sets the normal color for multiple buttons
    /// </summary>
    public void SetButtonNormalColor(Color newColor, params Button[] buttons)
    {
        foreach (Button button in buttons)
        {
            // ColorBlock is a struct, so it is copied, changed and assigned back; changing
            // button.colors in place would not reach the button.
            ColorBlock tempColor = button.colors;
            tempColor.normalColor = newColor;
            button.colors = tempColor;
        }
    }

    /// <summary>
    /// Sets the disabled color for multiple buttons
    /// </summary>
    public void SetButtonDisabledColor(Color newColor, params Button[] buttons)
    {
        foreach (Button button in buttons)
        {
            ColorBlock tempColor = button.colors;
            tempColor.disabledColor = newColor;
            button.colors = tempColor;
        }
    }

    /// <summary>
    /// Changes the color of the button by its index
    /// </summary>
    public void ChangeButtonColor(Color newColor, int index)
    {
        if (optionalButtonList.Count == 0) //change color of only one button
        {
            // Both the normal and the disabled colour are set, so the press colour shows whether
            // or not the action has made the button non-interactable.
            SetButtonNormalColor(newColor, buttonList[index]);
            SetButtonDisabledColor(newColor, buttonList[index]);
        }
        else //change color of both buttons
        {
            SetButtonNormalColor(newColor, buttonList[index], optionalButtonList[index]);
            SetButtonDisabledColor(newColor, buttonList[index], optionalButtonList[index]);
        }

    }

    /// <summary>
    /// Disables all buttons in the button list
    /// </summary>
    public void DisableAllButtons()
    {
        if (optionalButtonList.Count == 0) //change button state for only one button
        {
            foreach (Button button in buttonList)
            {
                button.interactable = false;
            }
        }
        else ///change button state for both
        {
            for (int i = 0; i < buttonList.Count; i++)
            {
                buttonList[i].interactable = false;
                optionalButtonList[i].interactable = false;
            }
        }
    }


}

using System.Collections;
using System.Collections.Generic;
using LightJson;
using RALNOFEN.Utility;
using UnityEngine;
using UnityEngine.UI;

// The instruction rows (pictures, letters, smileys and checkmarks revealed one by one), the feedback screens, and the
// scoring of an assessment row.
public partial class D2Engine
{
    // A row of plain pictures (the smileys and blanks above an example row).
    void CreateImageRow<T>(T layout, int width, int height, Sprite[] sprites, TextAnchor alignment, string itemName) where T : HorizontalOrVerticalLayoutGroup
    {
        SetUpRowLayout(layout, alignment);
        foreach (Sprite sprite in sprites)
        {
            GameObject item = new GameObject(itemName);
            Image image = item.AddComponent<Image>();
            image.sprite = sprite;
            image.preserveAspect = true;
            SetSize(item, width, height);
            item.transform.SetParent(layout.transform, false);
        }
    }

    // The same row, hidden until SequentiallyRevealRow shows it item by item.
    void CreateXAndChecksRow<T>(T layout, int width, int height, Sprite[] sprites, TextAnchor alignment, string itemName) where T : HorizontalOrVerticalLayoutGroup
    {
        CreateImageRow(layout, width, height, sprites, alignment, itemName);
        foreach (Transform item in layout.transform)
        {
            item.gameObject.SetActive(false);
        }
    }

    // An example row of picture buttons; the dog and monkey targets count as targets.
    void CreateD2ButtonRow<T>(T layout, int width, int height, Sprite[] sprites, TextAnchor alignment) where T : HorizontalOrVerticalLayoutGroup
    {
        SetUpRowLayout(layout, alignment);
        for (int i = 0; i < sprites.Length; i++)
        {
            D2StimulusSet.D2Stim stim = D2StimulusSet.D2Stim.MAX;
            foreach (KeyValuePair<D2StimulusSet.D2Stim, Sprite> pair in d2StimSpritePairs)
            {
                if (pair.Value == sprites[i])
                {
                    stim = pair.Key;
                    break;
                }
            }
            bool target = stim == D2StimulusSet.D2Stim.DogTarget || stim == D2StimulusSet.D2Stim.MonkeyTarget;
            D2Button button = CreateExampleButton(layout, width, height, i);
            button.SetPictureImage(sprites[i], stim, target);
            button.ShowPicture(true);
            button.ShowText(false);
        }
    }

    // An example row of letter buttons, stored in `buttons`; the letters that are not non-targets are targets.
    void CreateLetterButtonRow<T>(T layout, int width, int height, D2Button[] buttons, string[] letters, TextAnchor alignment) where T : HorizontalOrVerticalLayoutGroup
    {
        SetUpRowLayout(layout, alignment);
        for (int i = 0; i < letters.Length; i++)
        {
            buttons[i] = CreateExampleButton(layout, width, height, i);
            buttons[i].SetText(letters[i], !NonTargets.Contains(letters[i]));
            buttons[i].ShowPicture(false);
            buttons[i].ShowText(true);
        }
    }

    void SequentiallyRevealRow(List<GameObject> items, float[] delays)
    {
        StartCoroutine(RevealOneByOne(items.Count, delays, i => items[i] != null, i => items[i].SetActive(true)));
    }

    // Marks the example buttons flagged in `checks`, in step with the row revealed above them.
    void SequentiallyRevealCheckmarks(List<D2Button> buttons, float[] delays, bool[] checks)
    {
        StartCoroutine(RevealOneByOne(buttons.Count, delays, i => buttons[i] != null && checks[i], i => buttons[i].ShowCheckmark(true)));
    }

    // After `delaySeconds`, a button under the instructions that starts the game like the play button.
    IEnumerator AddClickableInstructionButton(IList<GameObject> texts, int delaySeconds)
    {
        yield return new WaitForSeconds(delaySeconds);
        GameObject holder = texts[texts.Count - 1];
        if (holder == null || !holder.activeInHierarchy)
        {
            yield break;
        }
        currentInstructionButton = Instantiate(clickableInstructionButton, holder.transform, false);
        currentInstructionButton.gameObject.SetActive(true);
        currentInstructionButton.onClick.AddListener(Play);
    }

    // The tutorial time is over: the play button may be pressed.
    void ActivatePlayButton()
    {
        playButton.interactable = true;
    }

    void BuildSmiley()
    {
        BuildFeedback(smileyFace.sprite);
    }

    void BuildSad()
    {
        BuildFeedback(sadFace.sprite);
    }

    // Removes the row on screen, leaving a blank screen until the next row is built.
    void ClearD2Buttons()
    {
        foreach (List<D2Button> rowButtons in D2Buttons)
        {
            foreach (D2Button button in rowButtons)
            {
                Destroy(button.gameObject);
            }
        }
        D2Buttons.Clear();
        nextButton.gameObject.SetActive(false);
    }

    // Shows the tapping finger over what the participant should tap next.
    void ScreenTapObject(GameObject target)
    {
        tempTapper = Instantiate(floatingScreenTapper, overlayPanel.transform, false);
        tempTapper.transform.position = target.transform.position;
        tempTapper.SetActive(true);
        tapperActive = true;
    }

    // Scores the current row (targets marked are hits, unmarked misses; distractors marked are false alarms,
    // unmarked correct rejections) into the assessment totals and writes it to the trial log.
    void LogRow()
    {
        int hits = 0;
        int misses = 0;
        int falseAlarms = 0;
        int correctRejections = 0;
        foreach (D2Button button in D2Buttons[0])
        {
            bool marked = button.GetState() == D2Button.State.Marked;
            if (button.IsTarget())
            {
                if (marked)
                {
                    hits++;
                }
                else
                {
                    misses++;
                }
            }
            else if (marked)
            {
                falseAlarms++;
            }
            else
            {
                correctRejections++;
            }
        }

        mainAssessmentHits += hits;
        mainAssessmentMisses += misses;
        mainAssessmentFalseAlarms += falseAlarms;
        mainAssessmentCorrectRejections += correctRejections;
        assessmentHits += hits;
        assessmentMisses += misses;
        assessmentFalseAlarms += falseAlarms;
        assessmentCorrectRejections += correctRejections;
        assessmentNumItems += D2Buttons[0].Count;

        JsonObject rowLog = new JsonObject();
        rowLog.Add("Event", "Row");
        rowLog.Add("stateName", d2stateMachine.CurrentState.Name);
        rowLog.Add("row", row);
        rowLog.Add("trialNumber", trialNumber);
        rowLog.Add("hits", hits);
        rowLog.Add("misses", misses);
        rowLog.Add("falseAlarms", falseAlarms);
        rowLog.Add("correctRejections", correctRejections);
        rowLog.Add("perfect", misses == 0 && falseAlarms == 0);
        rowLog.Add("time", Epoch.Time);
        trialLog.LogJsonObject(rowLog);
    }

    void SetGameModes(StimSet mode)
    {
        stimSet = mode;
    }

    void SetUpRowLayout(HorizontalOrVerticalLayoutGroup layout, TextAnchor alignment)
    {
        layout.childAlignment = alignment;
        layout.childControlHeight = false;
        layout.childControlWidth = false;
        layout.childForceExpandHeight = false;
        layout.childForceExpandWidth = false;
    }

    void SetSize(GameObject item, float width, float height)
    {
        RectTransform rect = item.GetComponent<RectTransform>();
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
    }

    D2Button CreateExampleButton(HorizontalOrVerticalLayoutGroup layout, int width, int height, int position)
    {
        D2Button button = Instantiate(cancellationButton, layout.transform, false);
        button.gameObject.SetActive(true);
        SetSize(button.gameObject, width, height);
        button.Initialize(this, -1, position);
        button.ShowCheckmark(false);
        button.ShowFeedback(false);
        return button;
    }

    IEnumerator RevealOneByOne(int count, float[] delays, System.Func<int, bool> applies, System.Action<int> reveal)
    {
        for (int i = 0; i < count; i++)
        {
            yield return new WaitForSeconds(delays[i]);
            if (applies(i))
            {
                reveal(i);
            }
        }
    }

    // The smiley or sad face between a practice and what follows; the play button moves on.
    void BuildFeedback(Sprite face)
    {
        foreach (Transform t in statsTextArea.transform)
        {
            Destroy(t.gameObject);
        }
        statsTitleField.text = "";
        GameObject faceObject = new GameObject("Feedback");
        Image image = faceObject.AddComponent<Image>();
        image.sprite = face;
        image.preserveAspect = true;
        SetSize(faceObject, StimulusSize, StimulusSize);
        faceObject.transform.SetParent(statsTextArea.transform, false);

        playButton.GetComponentInChildren<TMPro.TMP_Text>().text = configuration.ContinueButton;
        playButton.interactable = true;
        playButton.gameObject.SetActive(true);
        statsPanel.gameObject.SetActive(true);
    }
}

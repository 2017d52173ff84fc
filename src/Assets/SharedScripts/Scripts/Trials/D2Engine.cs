using System.Collections.Generic;
using RALNOFEN.UI.Panels;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using RALNOFEN.Utility;
using DG.Tweening;

public partial class D2Engine : ModePanel, IPointerClickHandler
{
    //Introduction Panel Functions
    //(Title of configuration data) 
    //(Instructions of configuration data)
    #region Introduction
    private void PopulateMonkeyIntro()
    {
        // Builds the monkeys-only intro and resets state so the next StartTrialMonkeyOnly begins a
        // fresh timed run. Row goes back to 0, firstTrial becomes true so the long timer starts
        // again, and all assessment counters are zeroed at the end.
        row = 0;
        playButton.gameObject.SetActive(true);
        firstTrial = true;
        //Clear out the text area
        foreach (Transform child in statsTextArea.transform)
        {
            // Destroy only takes effect at the end of the frame, so destroying children while
            // looping over them is fine. The old rows stay in the hierarchy next to the new ones
            // until then.
            Destroy(child.gameObject);
        }

        //Make sure the play button works
        playButton.interactable = true;

        //Populate this panel with the appropriate title and text
        statsTitleField.text = configuration.MonkeysGameTitle;

        //Create a couple of empty container objects to hold our elements
        GameObject[] pictureRows = new GameObject[4];
        // Four containers, parented top to bottom in this order. TappingFingers gets no component
        // here.
        for (int i = 0; i < 4; i++)
        {
            pictureRows[i] = new GameObject();
        }

        //Give our container objects generic names
        pictureRows[0].name = "Instructions";
        // These names only label the containers in the hierarchy. The code here reaches them by
        // array index, never by name.
        pictureRows[1].name = "XandChecks";
        pictureRows[2].name = "Pictures";
        pictureRows[3].name = "TappingFingers";

        //Add the Text component that will hold our instructions
        Text instructions = pictureRows[0].AddComponent<Text>();
        instructions.text = configuration.MonkeysGameInstructions;
        instructions.font = textFont;
        instructions.alignment = TextAnchor.MiddleCenter;
        instructions.fontSize = instructionsFontSize;
        // Best fit shrinks the text to fit its box but never grows it past instructionsFontSize.
        instructions.resizeTextForBestFit = true;
        instructions.resizeTextMaxSize = instructionsFontSize;
        
        //Add a Horizontal Layout Group component to our next two GameObjects,
        //which have specific layout properties to work
        HorizontalLayoutGroup correctCheckboxLayout = pictureRows[1].AddComponent<HorizontalLayoutGroup>();
        HorizontalLayoutGroup instruxImageLayout = pictureRows[2].AddComponent<HorizontalLayoutGroup>();

        //Configure the two Horizontal Layout Group components
        CreateImageRow(correctCheckboxLayout,StimulusSize, StimulusSize,
            new Sprite[] { smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite },
            TextAnchor.LowerCenter,"default");
        CreateD2ButtonRow(instruxImageLayout,StimulusSize, StimulusSize,
            new Sprite[] { MonkeyTarget, MonkeyDistractor1, MonkeyDistractor2, MonkeyTarget, MonkeyTarget, MonkeyDistractor3, MonkeyDistractor1, MonkeyTarget },
            TextAnchor.UpperCenter);

        //Assemble the instructions panel elements here!
        pictureRows[0].transform.SetParent(statsTextArea.transform);
        // SetParent keeps world scale by default, which can leave an odd localScale under a scaled
        // canvas. The localScale resets below undo that.
        pictureRows[1].transform.SetParent(statsTextArea.transform);
        pictureRows[2].transform.SetParent(statsTextArea.transform);
        pictureRows[3].transform.SetParent(statsTextArea.transform);

        //Make sure the elements are scaled to fit the container
        pictureRows[0].transform.localScale = Vector3.one;
        pictureRows[1].transform.localScale = Vector3.one;
        pictureRows[2].transform.localScale = Vector3.one;
        pictureRows[3].transform.localScale = Vector3.one;

        // Takes the first TMP_Text found under the play button, so the label must be that first
        // match.
        playButton.GetComponentInChildren<TMP_Text>().text = configuration.StartButton;

        //Show our Introduction panel
        statsPanel.gameObject.SetActive(true);
        
        //Animate the checkmarks onto the correct rows
        bool[] revealedGlyphOnMonkeyRows = { true, false, false, true, true, false, false, true };
        // Each true entry in the array above sits where the XandChecks sprites hold smileyFace
        // (positions 0, 3, 4 and 7), so checkmarks land under the same icons. Change both arrays
        // together.
        List<D2Button> monkeyButtons = new List<D2Button>();
        foreach (Transform child in pictureRows[2].transform)
        {
            // Every child of Pictures must carry a D2Button. A child without one adds null, and
            // ShowCheckmark would then throw.
            monkeyButtons.Add(child.GetComponent<D2Button>());
        }

        // Indexes the bool array by button position, so the array needs at least as many entries
        // as the Pictures row has children, or this throws. Here both hold eight.
        for (int i = 0; i < monkeyButtons.Count; i++)
        {
            if (revealedGlyphOnMonkeyRows[i])
            {
                monkeyButtons[i].ShowCheckmark(true);
            }
        }
        
        // Started after the rows are parented and shown, so the coroutine sees the final
        // hierarchy. The count is 8 here and in the letter panels, but 5 in the dogs-and-monkeys
        // intro.
        StartCoroutine(AddClickableInstructionButton(pictureRows,8));

        //Reset our assessment scoring
        assessmentHits = 0;
        assessmentMisses = 0;
        assessmentCorrectRejections = 0;
        assessmentFalseAlarms = 0;
        assessmentNumRows = 0;
        assessmentNumItems = 0;

        //Refresh our delegate to point to gameobjects in a scene
        trialBuilder.Refresh();
    }
    #endregion

    //Actionable functions for generating rows of stimuli
    //These happen in the following order:
    //Reset variables to initial values
    //Build trial (i.e. create the actual trials over on the Trial Prefab)
    //Start any trial timers (this is called within "BuildTrial")
    #region Primary Task

    private void StartTrialMonkeyOnly()
    {
        // Runs once per row of the monkeys assessment. Only the first row after an intro starts
        // the long timer: MonkeysOnly gets fullAssessmentTimeLimit, and any other stimSet gets
        // singleAssessmentTimeLimit.
        CurrentStimulusType = StimulusType.Monkey;
        
        // lastGlyph starts again from 0 on every new row.
        lastGlyph = 0;
        InPracticeState = false;

        //Start our test
        if (firstTrial)
        {           
            longTimer.gameObject.SetActive(true);
            trialNumber = 0;
            if (stimSet == StimSet.MonkeysOnly)
            {
                longTimer.StartTimer(fullAssessmentTimeLimit,EndAssessment);
            }
            else 
            {
                longTimer.StartTimer(singleAssessmentTimeLimit,EndAssessment);
            }
            // Cleared so later rows of the same run do not restart the long timer.
            firstTrial = false;
        }

        //Create the trial node
        trialBuilder.BuildTrial();

        // Rows count toward totalMainAssessmentRows only when monkeys are the whole set.
        if (stimSet == StimSet.MonkeysOnly)
        {
            totalMainAssessmentRows++;
        }

        // The row timer starts after BuildTrial, so a row's time limit counts from when the row
        // exists. Every row restarts it with NextTimeOut.
        shortTimer.StartTimer(timePerRow,NextTimeOut);

        return;

    }

    /// <summary>
    /// Row-end bookkeeping for scored rows. Unlike state_EndTrialRow, this one counts into
    /// assessmentNumRows and leaves InPracticeState alone.
    /// </summary>
    private void State_EndTrialRow()
    {
        // Marks the start of the next row for selection timing.
        lastSelectionTimeorStartOfRow = Epoch.Time;
        lastSelectionPosition = 0;
        row++;
        trialNumber++;
        assessmentNumRows++;

        return;

    }
    #endregion

    //Practice Dogs and Monkeys Functions
    //(customized trial introduction info)
    //(tutorial for initiation of stim rows)
    #region PreTask Dogs and Monkeys

    private void PrepareForDogsMonkeysTutorial()
    {
        row = 0;
        playButton.gameObject.SetActive(true);

        //Clear out the text area
        foreach (Transform child in statsTextArea.transform)
        {
            Destroy(child.gameObject);
        }

        //Make sure the play button works
        firstTrial = true;
        // Locked until shortTimer calls ActivatePlayButton after MixedTutorialTime, so the
        // tutorial cannot be skipped at once.
        playButton.interactable = false;

        //Populate this panel with the appropriate title and text
        statsTitleField.text = configuration.PracticeDogsMonkeysTitle;

        //Create a couple of empty container objects to hold our elements
        GameObject[] pictureRows = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            pictureRows[i] = new GameObject();
        }

        //Give our container objects generic names
        pictureRows[0].name = "Instructions";
        pictureRows[1].name = "XandChecks";
        pictureRows[2].name = "Pictures";
        pictureRows[3].name = "TappingFingers";

        //Add the Text component that will hold our instructions
        Text instructions = pictureRows[0].AddComponent<Text>();
        instructions.text = configuration.PracticeDogsMonkeysTap;
        instructions.font = textFont;
        instructions.alignment = TextAnchor.MiddleCenter;
        instructions.fontSize = instructionsFontSize;
        instructions.resizeTextForBestFit = true;
        instructions.resizeTextMaxSize = instructionsFontSize;

        //Add a Horizontal Layout Group component to our next two GameObjects,
        //which have specific layout properties to work
        HorizontalLayoutGroup correctCheckboxLayout = pictureRows[1].AddComponent<HorizontalLayoutGroup>();
        HorizontalLayoutGroup instruxImageLayout = pictureRows[2].AddComponent<HorizontalLayoutGroup>();

        //Configure the two Horizontal Layout Group components
        CreateXAndChecksRow(correctCheckboxLayout,StimulusSize, StimulusSize,
            new Sprite[] { blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, smileyFace.sprite },
            TextAnchor.LowerCenter,"default");
        CreateD2ButtonRow(instruxImageLayout,StimulusSize, StimulusSize,
            new Sprite[] { DogDistractor2, MonkeyDistractor1, DogTarget, MonkeyDistractor3, DogDistractor1, MonkeyDistractor2, MonkeyTarget, MonkeyTarget },
            TextAnchor.UpperCenter);

        //Assemble the instructions panel elements here!
        pictureRows[0].transform.SetParent(statsTextArea.transform);
        pictureRows[1].transform.SetParent(statsTextArea.transform);
        pictureRows[2].transform.SetParent(statsTextArea.transform);
        pictureRows[3].transform.SetParent(statsTextArea.transform);

        //Make sure the elements are scaled to fit the container
        pictureRows[0].transform.localScale = Vector3.one;
        pictureRows[1].transform.localScale = Vector3.one;
        pictureRows[2].transform.localScale = Vector3.one;
        pictureRows[3].transform.localScale = Vector3.one;

        tutorialTapAnim.StartMixedSetTutorial();
        playButton.GetComponentInChildren<TMP_Text>().text = configuration.PracticeBegin;

        shortTimer.StartTimer(MixedTutorialTime,ActivatePlayButton);

        //Show our Introduction panel
        statsPanel.gameObject.SetActive(true);

        //Animate the checkmarks onto the correct rows
        float[] mixedFadeInDurations = {0.1f, 0.1f, 0.3f, 0.5f, 0.5f, 0.5f, 0.5f, 1.0f};
        // One duration and one flag per icon, eight of each. Both reveals get the same durations,
        // so each smiley and its checkmark appear in step. The true entries match the smileyFace
        // positions (2, 6 and 7) in the XandChecks sprites.
        bool[] revealedGlyphOnMixedRows = { false, false, true, false, false, false, true, true };
        
        //Create a couple of empty container objects to hold our elements
        List<GameObject> mixedRows = new List<GameObject>();
        List<D2Button> mixedButtons = new List<D2Button>();
        
        foreach (Transform child in pictureRows[1].transform)
        {
            mixedRows.Add(child.gameObject);
        }
        foreach (Transform child in pictureRows[2].transform)
        {
            mixedButtons.Add(child.GetComponent<D2Button>());
        }

        // The lists follow child order, which is the order of the sprite arrays passed above.
        SequentiallyRevealRow(mixedRows,mixedFadeInDurations);
        SequentiallyRevealCheckmarks(mixedButtons, mixedFadeInDurations, revealedGlyphOnMixedRows);
        
        StartCoroutine(AddClickableInstructionButton(pictureRows,8));
        
        //Refresh our delegate to point to gameobjects in a scene
        trialBuilder.Refresh();

        return;
    }

    /// <summary>
    /// Practice row. It starts no timer and adds nothing to totalMainAssessmentRows. rowErrors
    /// resets every row, but imperfectRows resets only on the first practice row, so it accumulates
    /// across the practice.
    /// </summary>
    private void StartTrialMixedInit()
    {
        CurrentStimulusType = StimulusType.Mixed;
        lastGlyph = 0;
        InPracticeState = true;
        rowErrors = 0;

        //Start our test
        if (firstTrial)
        {
            trialNumber = 0;
            imperfectRows = 0;
            firstTrial = false;
        }

        //Create the trial node
        trialBuilder.BuildTrial();

        return;

    }

    /// <summary>
    /// Practice row end. It does not count into assessmentNumRows, and it clears InPracticeState.
    /// Its name differs from State_EndTrialRow only by case.
    /// </summary>
    private void state_EndTrialRow()
    {
        lastSelectionTimeorStartOfRow = Epoch.Time;
        lastSelectionPosition = 0;
        row++;
        trialNumber++;
        InPracticeState = false;

        return;

    }

    #endregion

    //More pretask introduction functions
    //(customized trial introduction info for redo)
    //(natural tutorial for stimulus intitiation)
    #region PreTask Redo Intro
    private void PrepareForDogMonkeyTutorialRedo()
    {
        // Same panel as PrepareForDogsMonkeysTutorial except for the PracticeAgain text. Row and
        // firstTrial are reset so the practice restarts from its first row.
        row = 0;
        playButton.gameObject.SetActive(true);

        //Clear out the text area
        foreach (Transform child in statsTextArea.transform)
        {
            Destroy(child.gameObject);
        }

        //Make sure the play button works
        firstTrial = true;
        playButton.interactable = false;

        //Populate this panel with the appropriate title and text
        statsTitleField.text = configuration.PracticeDogsMonkeysTitle;

        //Create a couple of empty container objects to hold our elements
        GameObject[] pictureRows = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            pictureRows[i] = new GameObject();
        }

        //Give our container objects generic names
        pictureRows[0].name = "Instructions";
        pictureRows[1].name = "XandChecks";
        pictureRows[2].name = "Pictures";
        pictureRows[3].name = "TappingFingers";

        //Add the Text component that will hold our instructions
        Text instructions = pictureRows[0].AddComponent<Text>();
        instructions.text = configuration.PracticeAgain;
        instructions.font = textFont;
        instructions.alignment = TextAnchor.MiddleCenter;
        instructions.fontSize = instructionsFontSize;
        instructions.resizeTextForBestFit = true;
        instructions.resizeTextMaxSize = instructionsFontSize;

        //Add a Horizontal Layout Group component to our next two GameObjects,
        //which have specific layout properties to work
        HorizontalLayoutGroup correctCheckboxLayout = pictureRows[1].AddComponent<HorizontalLayoutGroup>();
        HorizontalLayoutGroup instruxImageLayout = pictureRows[2].AddComponent<HorizontalLayoutGroup>();

        //Configure the two Horizontal Layout Group components
        CreateXAndChecksRow(correctCheckboxLayout,StimulusSize, StimulusSize,
            new Sprite[] { blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, smileyFace.sprite },
            TextAnchor.LowerCenter,"default");
        CreateD2ButtonRow(instruxImageLayout,StimulusSize, StimulusSize,
            new Sprite[] { DogDistractor2, MonkeyDistractor1, DogTarget, MonkeyDistractor3, DogDistractor1, MonkeyDistractor2, MonkeyTarget, MonkeyTarget },
            TextAnchor.UpperCenter);

        //Assemble the instructions panel elements here!
        pictureRows[0].transform.SetParent(statsTextArea.transform);
        pictureRows[1].transform.SetParent(statsTextArea.transform);
        pictureRows[2].transform.SetParent(statsTextArea.transform);
        pictureRows[3].transform.SetParent(statsTextArea.transform);

        //Make sure the elements are scaled to fit the container
        pictureRows[0].transform.localScale = Vector3.one;
        pictureRows[1].transform.localScale = Vector3.one;
        pictureRows[2].transform.localScale = Vector3.one;
        pictureRows[3].transform.localScale = Vector3.one;

        tutorialTapAnim.StartMixedSetTutorial();
        playButton.GetComponentInChildren<TMP_Text>().text =configuration.PracticeBegin;

        shortTimer.StartTimer(MixedTutorialTime,ActivatePlayButton);

        //Show our Introduction panel
        statsPanel.gameObject.SetActive(true);

        //Animate the checkmarks onto the correct rows
        float[] mixedFadeInDurations = {0.1f, 0.1f, 0.3f, 0.5f, 0.5f, 0.5f, 0.5f, 1.0f};
        // Same arrays as in PrepareForDogsMonkeysTutorial. Keep the two copies in step.
        bool[] revealedGlyphOnMixedRows = { false, false, true, false, false, false, true, true };
        
        //Create a couple of empty container objects to hold our elements
        List<GameObject> mixedRows = new List<GameObject>();
        List<D2Button> mixedButtons = new List<D2Button>();
        
        foreach (Transform child in pictureRows[1].transform)
        {
            mixedRows.Add(child.gameObject);
        }
        foreach (Transform child in pictureRows[2].transform)
        {
            mixedButtons.Add(child.GetComponent<D2Button>());
        }

        SequentiallyRevealRow(mixedRows,mixedFadeInDurations);
        SequentiallyRevealCheckmarks(mixedButtons, mixedFadeInDurations, revealedGlyphOnMixedRows);
        
        StartCoroutine(AddClickableInstructionButton(pictureRows,8));

        //Refresh our delegate to point to gameobjects in a scene
        trialBuilder.Refresh();

        return;
    }
    #endregion

    //Dogs and Monkeys Introduction and Assessment
    #region Dogs and Monkeys Assessment
    private void PopulateDogsMonkeysIntro()
    {
        // As PopulateMonkeyIntro, but checkmarks sit only on positions 3 and 4, and the coroutine
        // gets 5.
        row = 0;
        firstTrial = true;
        playButton.gameObject.SetActive(true);

        //Clear out the text area
        foreach (Transform child in statsTextArea.transform)
        {
            Destroy(child.gameObject);
        }

        //Make sure the play button works
        playButton.interactable = true;

        //Populate this panel with the appropriate title and text
        statsTitleField.text = configuration.DogsMonkeysGameTitle;

        //Create a couple of empty container objects to hold our elements
        GameObject[] pictureRows = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            pictureRows[i] = new GameObject();
        }

        //Give our container objects generic names
        pictureRows[0].name = "Instructions";
        pictureRows[1].name = "XandChecks";
        pictureRows[2].name = "Pictures";
        pictureRows[3].name = "TappingFingers";

        //Add the Text component that will hold our instructions
        Text instructions = pictureRows[0].AddComponent<Text>();
        instructions.text = configuration.DogsMonkeysGameInstructions;
        instructions.font = textFont;
        instructions.alignment = TextAnchor.MiddleCenter;
        instructions.fontSize = instructionsFontSize;
        instructions.resizeTextForBestFit = true;
        instructions.resizeTextMaxSize = instructionsFontSize;

        //Add a Horizontal Layout Group component to our next two GameObjects,
        //which have specific layout properties to work
        HorizontalLayoutGroup correctCheckboxLayout = pictureRows[1].AddComponent<HorizontalLayoutGroup>();
        HorizontalLayoutGroup instruxImageLayout = pictureRows[2].AddComponent<HorizontalLayoutGroup>();

        //Configure the two Horizontal Layout Group components
        CreateImageRow(correctCheckboxLayout, StimulusSize, StimulusSize,
            new Sprite[] { blankIcon.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, blankIcon.sprite },
            TextAnchor.LowerCenter, "default");
        CreateD2ButtonRow(instruxImageLayout, StimulusSize, StimulusSize,
            new Sprite[] { DogDistractor1, DogDistractor2, DogDistractor3, DogTarget, MonkeyTarget, MonkeyDistractor1, MonkeyDistractor2, MonkeyDistractor3 },
            TextAnchor.UpperCenter);

        //Assemble the instructions panel elements here!
        pictureRows[0].transform.SetParent(statsTextArea.transform);
        pictureRows[1].transform.SetParent(statsTextArea.transform);
        pictureRows[2].transform.SetParent(statsTextArea.transform);
        pictureRows[3].transform.SetParent(statsTextArea.transform);

        //Make sure the elements are scaled to fit the container
        pictureRows[0].transform.localScale = Vector3.one;
        pictureRows[1].transform.localScale = Vector3.one;
        pictureRows[2].transform.localScale = Vector3.one;
        pictureRows[3].transform.localScale = Vector3.one;

        playButton.GetComponentInChildren<TMP_Text>().text = configuration.StartButton;

        //Show our Introduction panel
        statsPanel.gameObject.SetActive(true);

        //Show the checkmarks on the target pictures
        bool[] revealedGlyphOnMixedRows = { false, false, false, true, true, false, false, false };
        // The true entries at 3 and 4 match the smileyFace positions in the XandChecks sprites.
        List<D2Button> mixedButtons = new List<D2Button>();
        foreach (Transform child in pictureRows[2].transform)
        {
            mixedButtons.Add(child.GetComponent<D2Button>());
        }

        for (int i = 0; i < mixedButtons.Count; i++)
        {
            if (revealedGlyphOnMixedRows[i])
            {
                mixedButtons[i].ShowCheckmark(true);
            }
        }

        StartCoroutine(AddClickableInstructionButton(pictureRows, 5));

        //Reset our assessment scoring
        assessmentHits = 0;
        assessmentMisses = 0;
        assessmentCorrectRejections = 0;
        assessmentFalseAlarms = 0;
        assessmentNumRows = 0;
        assessmentNumItems = 0;

        //Refresh our delegate to point to gameobjects in a scene
        trialBuilder.Refresh();
    }

    /// <summary>
    /// Unlike StartTrialMonkeyOnly, this always uses fullAssessmentTimeLimit and always counts the
    /// row in totalMainAssessmentRows, whatever stimSet is. lastRowPerfect is cleared on every row.
    /// </summary>
    private void StartTrialMixedOnly()
    {
        CurrentStimulusType = StimulusType.Mixed;
        lastRowPerfect = false;
        lastGlyph = 0;
        InPracticeState = false;

        //Start our test
        if (firstTrial)
        {
            longTimer.gameObject.SetActive(true);
            trialNumber = 0;
            longTimer.StartTimer(fullAssessmentTimeLimit, EndAssessment);
            firstTrial = false;
        }

        //Create the trial node
        trialBuilder.BuildTrial();

        totalMainAssessmentRows++;

        shortTimer.StartTimer(timePerRow, NextTimeOut);
    }

    /// <summary>
    /// Same bookkeeping as State_EndTrialRow, for mixed rows.
    /// </summary>
    private void State_EndTrialMixedRow()
    {
        lastSelectionTimeorStartOfRow = Epoch.Time;
        lastSelectionPosition = 0;
        row++;
        trialNumber++;
        assessmentNumRows++;
    }
    #endregion

    //This function handles the transition between pretask Dogs and Monkeys and pretask Letters
    #region Pre Letter Assessment Shenanigans

    private void PrepareForLetterAssessmentIntro()
    {
        // Leaves row, firstTrial and playButton.interactable as the previous panel left them.
        playButton.gameObject.SetActive(true);

        //Clear out the text area
        foreach (Transform child in statsTextArea.transform)
        {
            Destroy(child.gameObject);
        }

        //Populate this panel with the appropriate title and text
        statsTitleField.text = configuration.IntroTitle;

        //Create a couple of empty container objects to hold our elements
        List<GameObject> textRows = new List<GameObject>();
        // count is the index of the row just added until it is incremented. The first Add lands at
        // 0, then count becomes 1 for the layout row.
        int count = 0;

        //Add the Text component that will hold our instructions
        textRows.Add(new GameObject(string.Format("TextArea{0}", count)));
        Text instructions = textRows[count].AddComponent<Text>();
        count++;
        instructions.text = configuration.IntroDescLetters;
        instructions.font = textFont;
        instructions.alignment = TextAnchor.MiddleCenter;
        instructions.fontSize = instructionsFontSize;
        instructions.resizeTextForBestFit = true;
        instructions.resizeTextMaxSize = instructionsFontSize;

        textRows.Add(new GameObject(string.Format("TextArea{0}", count)));
        HorizontalLayoutGroup correctCheckboxLayout = textRows[count].AddComponent<HorizontalLayoutGroup>();
        // With child control and expansion off, the layout group only positions the letter
        // buttons. Their size stays as CreateLetterButtonRow sets it.
        correctCheckboxLayout.childControlHeight = false;
        correctCheckboxLayout.childControlWidth = false;
        correctCheckboxLayout.childForceExpandHeight = false;
        correctCheckboxLayout.childForceExpandWidth = false;
        correctCheckboxLayout.childAlignment = TextAnchor.MiddleCenter;
        count++;

        // One null D2Button slot per letter, so the two arrays have the same length.
        CreateLetterButtonRow(correctCheckboxLayout,StimulusSize, StimulusSize,
            new D2Button[] {null, null, null},
            new string[] { "a", "b", "c" },
            TextAnchor.MiddleCenter);

        //Assemble the instructions panel elements here!
        for (int i=0; i<textRows.Count; i++) {
            // SetParent keeps world scale by default, hence the localScale reset right after.
            textRows[i].transform.SetParent(statsTextArea.transform);

            //Make sure the elements are scaled to fit the container
            textRows[i].transform.localScale = Vector3.one;
        }

        playButton.GetComponentInChildren<TMP_Text>().text = configuration.NextButton;

        //Show our Introduction panel
        statsPanel.gameObject.SetActive(true);

        menuButton.GetComponentInChildren<TMP_Text>().text = configuration.QuitButton;
        playButton.gameObject.SetActive(true);
        
    }

    #endregion

    //Letter Tutorial Functions
    //(intro info customized for trial type)
    //(tutorial for stim row initiation)
    #region Letter Assessment

    private void PrepareForLetterAssessmentTutorial()
    {
        row++;
        playButton.gameObject.SetActive(true);

        //Clear out the text area
        foreach (Transform child in statsTextArea.transform)
        {
            Destroy(child.gameObject);
        }

        //Make sure the play button works
        firstTrial = true;
        // Locked until ActivatePlayButton fires after LetterTutorialTime.
        playButton.interactable = false;

        //Populate this panel with the appropriate title and text
        statsTitleField.text = configuration.PracticeLettersTitle;

        //Create a couple of empty container objects to hold our elements
        GameObject[] pictureRows = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            pictureRows[i] = new GameObject();
        }

        //Give our container objects generic names
        pictureRows[0].name = "Instructions";
        pictureRows[1].name = "XandChecks";
        pictureRows[2].name = "Pictures";
        pictureRows[3].name = "TappingFingers";

        //Add the Text component that will hold our instructions
        Text instructions = pictureRows[0].AddComponent<Text>();
        instructions.text = configuration.PracticeLettersTap;
        instructions.font = textFont;
        instructions.alignment = TextAnchor.MiddleCenter;
        instructions.fontSize = instructionsFontSize;
        instructions.resizeTextForBestFit = true;
        instructions.resizeTextMaxSize = instructionsFontSize;

        //Add a Horizontal Layout Group component to our next two GameObjects,
        //which have specific layout properties to work
        HorizontalLayoutGroup correctCheckboxLayout = pictureRows[1].AddComponent<HorizontalLayoutGroup>();
        HorizontalLayoutGroup instruxImageLayout = pictureRows[2].AddComponent<HorizontalLayoutGroup>();

        //Configure the two Horizontal Layout Group components
        CreateXAndChecksRow(correctCheckboxLayout,StimulusSize, StimulusSize,
            new Sprite[] { smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite },
            TextAnchor.LowerCenter,"default");
        CreateLetterButtonRow(instruxImageLayout,StimulusSize, StimulusSize,
            new D2Button[] {null, null, null, null, null, null, null, null},
            new string[] { "a", "p", "l", "f", "b", "g", "j", "c" },
            TextAnchor.UpperCenter);

        //Assemble the instructions panel elements here!
        pictureRows[0].transform.SetParent(statsTextArea.transform);
        pictureRows[1].transform.SetParent(statsTextArea.transform);
        pictureRows[2].transform.SetParent(statsTextArea.transform);
        pictureRows[3].transform.SetParent(statsTextArea.transform);

        //Make sure the elements are scaled to fit the container
        pictureRows[0].transform.localScale = Vector3.one;
        pictureRows[1].transform.localScale = Vector3.one;
        pictureRows[2].transform.localScale = Vector3.one;
        pictureRows[3].transform.localScale = Vector3.one;

        tutorialTapAnim.StartLetterTutorial();
        playButton.GetComponentInChildren<TMP_Text>().text = configuration.PracticeBegin;

        shortTimer.StartTimer(LetterTutorialTime,ActivatePlayButton);

        //Show our Introduction panel
        statsPanel.gameObject.SetActive(true);

        //Animate the checkmarks onto the correct rows
        float[] letterFadeInDurations = {0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.75f, 0.5f, 0.75f};
        

        //Create a couple of empty container objects to hold our elements
        List<GameObject> mixedRows = new List<GameObject>();
        
        foreach (Transform child in pictureRows[1].transform)
        {
            mixedRows.Add(child.gameObject);
        }

        // Only the XandChecks row fades in here. The letter buttons get no checkmark reveal,
        // unlike the mixed tutorial.
        SequentiallyRevealRow(mixedRows,letterFadeInDurations);
        
        StartCoroutine(AddClickableInstructionButton(pictureRows,8));

        //Refresh our delegate to point to gameobjects in a scene
        trialBuilder.Refresh();
    }

    //Letter-task functions
    private void StartTrialLettersInit()
    {
        // Same practice setup as StartTrialMixedInit, for letters: no timers, and imperfectRows
        // resets only on the first row.
        CurrentStimulusType = StimulusType.Letter;
        lastGlyph = 0;
        InPracticeState = true;
        rowErrors = 0;

        //Start our test
        if (firstTrial)
        {
            trialNumber = 0;
            imperfectRows = 0;
            firstTrial = false;
        }

        //Create the trial node
        trialBuilder.BuildTrial();
    }

    /// <summary>
    /// Clears InPracticeState. It does not touch assessmentNumRows, lastSelectionTimeorStartOfRow
    /// or lastSelectionPosition.
    /// </summary>
    private void state_EndTrialLetterRow()
    {
        row++;
        trialNumber++;

        InPracticeState = false;

        return;
    }

    #endregion

    //PreLetter populate function, which after it it leads into letter assessment function.
    #region PreLetter Redo Intro

    private void PreLetterRedoIntro()
    {
        // Same panel as PrepareForLetterAssessmentTutorial, but with PracticeAgainLetters text and
        // row reset to 0.
        row = 0;
        playButton.gameObject.SetActive(true);

        //Clear out the text area
        foreach (Transform child in statsTextArea.transform)
        {
            Destroy(child.gameObject);
        }

        //Make sure the play button works
        firstTrial = true;
        playButton.interactable = false;

        //Populate this panel with the appropriate title and text
        statsTitleField.text = configuration.PracticeLettersTitle;

        //Create a couple of empty container objects to hold our elements
        GameObject[] pictureRows = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            pictureRows[i] = new GameObject();
        }

        //Give our container objects generic names
        pictureRows[0].name = "Instructions";
        pictureRows[1].name = "XandChecks";
        pictureRows[2].name = "Pictures";
        pictureRows[3].name = "TappingFingers";

        //Add the Text component that will hold our instructions
        Text instructions = pictureRows[0].AddComponent<Text>();
        instructions.text = configuration.PracticeAgainLetters;
        instructions.font = textFont;
        instructions.alignment = TextAnchor.MiddleCenter;
        instructions.fontSize = instructionsFontSize;
        instructions.resizeTextForBestFit = true;
        instructions.resizeTextMaxSize = instructionsFontSize;

        //Add a Horizontal Layout Group component to our next two GameObjects,
        //which have specific layout properties to work
        HorizontalLayoutGroup correctCheckboxLayout = pictureRows[1].AddComponent<HorizontalLayoutGroup>();
        HorizontalLayoutGroup instruxImageLayout = pictureRows[2].AddComponent<HorizontalLayoutGroup>();

        //Configure the two Horizontal Layout Group components
        CreateXAndChecksRow(correctCheckboxLayout,StimulusSize, StimulusSize,
            new Sprite[] { smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite },
            TextAnchor.LowerCenter,"default");
        CreateLetterButtonRow(instruxImageLayout,StimulusSize, StimulusSize,
            new D2Button[] {null, null, null, null, null, null, null, null},
            new string[] { "a", "p", "l", "f", "b", "g", "j", "c" },
            TextAnchor.UpperCenter);

        //Assemble the instructions panel elements here!
        pictureRows[0].transform.SetParent(statsTextArea.transform);
        pictureRows[1].transform.SetParent(statsTextArea.transform);
        pictureRows[2].transform.SetParent(statsTextArea.transform);
        pictureRows[3].transform.SetParent(statsTextArea.transform);

        //Make sure the elements are scaled to fit the container
        pictureRows[0].transform.localScale = Vector3.one;
        pictureRows[1].transform.localScale = Vector3.one;
        pictureRows[2].transform.localScale = Vector3.one;
        pictureRows[3].transform.localScale = Vector3.one;

        tutorialTapAnim.StartLetterTutorial();
        playButton.GetComponentInChildren<TMP_Text>().text = configuration.PracticeBegin;

        shortTimer.StartTimer(LetterTutorialTime, ActivatePlayButton);

        //Show our Introduction panel
        statsPanel.gameObject.SetActive(true);

        //Animate the checkmarks onto the correct rows
        float[] letterFadeInDurations = {0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.75f, 0.5f, 0.75f};
        
        
        //Create a couple of empty container objects to hold our elements
        List<GameObject> mixedRows = new List<GameObject>();
        
        foreach (Transform child in pictureRows[1].transform)
        {
            mixedRows.Add(child.gameObject);
        }

        SequentiallyRevealRow(mixedRows,letterFadeInDurations);
        
        StartCoroutine(AddClickableInstructionButton(pictureRows,8));

        //Refresh our delegate to point to gameobjects in a scene
        trialBuilder.Refresh();
    }

    #endregion

    //Letters Introduction
    //How to actually use these stimuli
    #region Letter Intro
    private void ActivateLetterIntro()
    {
        // Letters intro. It uses the practice layout but has no fade-in and no checkmarks. The
        // play button works at once and the assessment counters are zeroed.
        row = 0;
        firstTrial = true;
        playButton.gameObject.SetActive(true);

        //Clear out the text area
        foreach (Transform child in statsTextArea.transform)
        {
            Destroy(child.gameObject);
        }

        //Make sure the play button works
        playButton.interactable = true;

        //Populate this panel with the appropriate title and text
        statsTitleField.text = configuration.LettersGameTitle;

        //Create a couple of empty container objects to hold our elements
        GameObject[] pictureRows = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            pictureRows[i] = new GameObject();
        }

        //Give our container objects generic names
        pictureRows[0].name = "Instructions";
        pictureRows[1].name = "XandChecks";
        pictureRows[2].name = "Pictures";
        pictureRows[3].name = "TappingFingers";

        //Add the Text component that will hold our instructions
        Text instructions = pictureRows[0].AddComponent<Text>();
        instructions.text = configuration.LettersGameInstructions;
        instructions.font = textFont;
        instructions.alignment = TextAnchor.MiddleCenter;
        instructions.fontSize = instructionsFontSize;
        instructions.resizeTextForBestFit = true;
        instructions.resizeTextMaxSize = instructionsFontSize;

        //Add a Horizontal Layout Group component to our next two GameObjects,
        //which have specific layout properties to work
        HorizontalLayoutGroup correctCheckboxLayout = pictureRows[1].AddComponent<HorizontalLayoutGroup>();
        HorizontalLayoutGroup instruxImageLayout = pictureRows[2].AddComponent<HorizontalLayoutGroup>();

        //Configure the two Horizontal Layout Group components
        CreateImageRow(correctCheckboxLayout, StimulusSize, StimulusSize,
            new Sprite[] { smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite},
            TextAnchor.LowerCenter,"default");
        CreateLetterButtonRow(instruxImageLayout,StimulusSize, StimulusSize,
            new D2Button[] {null, null, null, null, null, null, null, null},
            new string[] { "a", "p", "l", "f", "b", "g", "j", "c" },
            TextAnchor.UpperCenter);

        //Assemble the instructions panel elements here!
        pictureRows[0].transform.SetParent(statsTextArea.transform);
        pictureRows[1].transform.SetParent(statsTextArea.transform);
        pictureRows[2].transform.SetParent(statsTextArea.transform);
        pictureRows[3].transform.SetParent(statsTextArea.transform);

        //Make sure the elements are scaled to fit the container
        pictureRows[0].transform.localScale = Vector3.one;
        pictureRows[1].transform.localScale = Vector3.one;
        pictureRows[2].transform.localScale = Vector3.one;
        pictureRows[3].transform.localScale = Vector3.one;

        playButton.GetComponentInChildren<TMP_Text>().text =configuration.LettersGameBegin;

        //Show our Introduction panel
        statsPanel.gameObject.SetActive(true);

        StartCoroutine(AddClickableInstructionButton(pictureRows,8));

        //Reset our assessment scoring
        assessmentHits = 0;
        assessmentMisses = 0;
        assessmentCorrectRejections = 0;
        assessmentFalseAlarms = 0;
        assessmentNumRows = 0;
        assessmentNumItems = 0;

        //Refresh our delegate to point to gameobjects in a scene
        trialBuilder.Refresh();

    }
    #endregion

    //Letters Assessment      
    #region Letter Assessment 

    private void StartTrialLettersOnly()
    {
        // Always uses fullAssessmentTimeLimit, and every row counts in totalMainAssessmentRows.
        CurrentStimulusType = StimulusType.Letter;
        lastGlyph = 0;
        InPracticeState = false;

        //Start our test
        if (firstTrial)
        {          
            longTimer.gameObject.SetActive(true);
            trialNumber = 0;
            longTimer.StartTimer(fullAssessmentTimeLimit, EndAssessment);

            firstTrial = false;
        }

        //Create the trial node
        trialBuilder.BuildTrial();

        totalMainAssessmentRows++;

        // Started after BuildTrial, as in the other scored rows.
        shortTimer.StartTimer(timePerRow,NextTimeOut);

        return;

    }

    /// <summary>
    /// Counts into assessmentNumRows but, unlike State_EndTrialRow, leaves
    /// lastSelectionTimeorStartOfRow and lastSelectionPosition as they were.
    /// </summary>
    private void State_EndTrialLettersOnlyRow()
    {
        row++;
        trialNumber++;
        assessmentNumRows++;
    }

    #endregion
}

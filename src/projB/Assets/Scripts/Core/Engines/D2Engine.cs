/*
 * Builds the screens and per-row setup for each stage of a task that has a dog block and a monkey
 * block. The stages are an intro screen, first and repeat practice screens, an assessment
 * instruction screen, and the row builders. Each screen method clears statsTextArea, creates its
 * child objects, parents them there at unit scale, shows statsPanel and calls
 * trialBuilder.Refresh, so a trial already exists before the play button is pressed. The builders
 * consume the shared firstTrial flag: a screen method sets it true, and the next builder resets
 * the block counters once and clears it. Every row builder ends in trialBuilder.BuildTrial. The
 * row-variable methods stamp the row start with Epoch.Time and advance row and trialNumber.
 */
using System.Collections.Generic;
using RALNOFEN.StateMachine;
using RALNOFEN.UI.Panels;
using RALNOFEN.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = System.Object;

public partial class D2Engine : ModePanel, IPointerClickHandler
{
	#region Private Vars -------------------------------------------------------

	/// <summary>
	/// Inspector default only: SetToGame overwrites it with baseStageInfo.SingleBlockLength, and
	/// SetToDogAssessmentStages hands it to longTimer with EndAssessment as the callback on the
	/// block's first row.
	/// </summary>
	[SerializeField] private float singleAssessmentTimeLimit = 70f;
	/// <summary>
	/// Passed to shortTimer with NextTimeOut each time SetToDogAssessmentStages builds a row, so
	/// the row limit restarts on every row rather than running once per block.
	/// </summary>
	[SerializeField] private float timePerRow = 6f;
	/// <summary>
	/// Used as both fontSize and resizeTextMaxSize on every instruction Text, so best-fit may
	/// shrink long text but never grows it past this size.
	/// </summary>
	[SerializeField] private int instructionsFontSize = 60;

    readonly Dictionary<int, GameObject> highlightedLetters = new Dictionary<int, GameObject>(5);
	#endregion

	#region Public Vars --------------------------------------------------------

	/// <summary>
	/// The visible size of the stimulus
	/// </summary>
	public int StimulusSize { get; private set; } = 200;
    /// <summary>
    /// Links the screen methods to the row builders. Each screen method sets it true, and the next
    /// builder call resets trialNumber (plus imperfectRows in practice, or starts the long timer in
    /// assessment) before setting it false. Later rows in the same block keep their counts.
    /// </summary>
    bool firstTrial = true;
	#endregion

    #region MonoBehaviour Callbacks --------------------------------------------

    private void ApplyConfiguration()
    {
        // Every screen method reads its titles, descriptions and button labels from configuration,
        // so this must have run before any of them is called.
        configuration = BatteryManager.GetConfiguration<ConfigurationOptions>();
    }

    /// <summary>
    /// Required ModePanel overrides; neither focus change does anything in this part of the class.
    /// </summary>
    public override void FocusAcquired()
    {

    }

    public override void FocusLost()
    {

    }

    #endregion

    #region Game Trigger Methods

    /// <summary>
    /// Starts a fresh run by recreating D2Buttons and NonTargets and copying both block lengths
    /// from baseStageInfo. The trigger it returns depends on stimSet: any non-default value gives
    /// NextState, and the default value gives NextLetterState.
    /// </summary>
    private D2StateEnums.StateTrigger? SetToGame()
    {
        D2Buttons = new List<List<D2Button>>();
        // Rebuilt on every call instead of reused, so each run starts from the same thirteen
        // letters.
        NonTargets = new List<string> { "d", "e", "f", "g", "h", "i", "j", "k", "l", "m", "n", "o", "p" };


        // Overwrites the Inspector value, so the configured block length is the one longTimer
        // later receives.
        singleAssessmentTimeLimit = baseStageInfo.SingleBlockLength;
        fullAssessmentTimeLimit = baseStageInfo.MixedBlockLength;

        if (stimSet != default(StimSet))
        {
            return D2StateEnums.StateTrigger.NextState;
        }

        return D2StateEnums.StateTrigger.NextLetterState;
    }

    /// <summary>
    /// Builds the intro screen from two children. TextArea0 holds the description text, chosen by
    /// stimSet. TextArea1 is a horizontal row laid out as dog text, dog target, spacer, monkey
    /// target, monkey text. With StimSet.MonkeysOnly only the monkey pair is added.
    /// </summary>
    private void SetToIntro()
    {
        //Turn play button on
        playButton.gameObject.SetActive(true);
        

        // Clear stats area
        foreach (Transform child in statsTextArea.transform)
        {
            // Destroy is deferred until after the current update, so the old children still sit
            // under statsTextArea while the new ones are appended. They are gone before the frame
            // renders.
            Destroy(child.gameObject);
        }

        //Create list of parts to be added to Stats text area
        int TextboxParent = 0;
        // Ends at 3 before the monkey items when the dog branch runs (DogDescription 0, DogTarget
        // 1, ImagePadding 2), and stays 0 for MonkeysOnly.
        int DescParent = 0;
        List<GameObject> newText = new List<GameObject>();
        List<GameObject> imageHolder = new List<GameObject>();

        Text textScript;

        //Title
        statsTitleField.text = configuration.IntroTitle;

        //TEXT AREA
        //Create parent holder object
        newText.Add(new GameObject(string.Format("TextArea{0}", TextboxParent)));
        // AddComponent<Text> also brings the RectTransform that UI graphics require, so the object
        // can be laid out once it is parented.
        textScript = newText[TextboxParent].AddComponent<Text>();
        TextboxParent++;

        // Monkey-only runs get their own description; every other stimSet uses the pets text.
        if (stimSet == StimSet.MonkeysOnly)
        {
            textScript.text = configuration.IntroDescMonkeyOnly;
        }
        else
        {
            textScript.text = configuration.IntroDescPets;
        }
        textScript.font = textFont;

        textScript.alignment = TextAnchor.MiddleCenter;
        textScript.fontSize = instructionsFontSize;
        // Best-fit is capped at instructionsFontSize, so text only shrinks to fit the box.
        textScript.resizeTextForBestFit = true;
        textScript.resizeTextMaxSize = instructionsFontSize;

        //DESCRIPTIONS
        //Create parent holder object
        newText.Add(new GameObject(string.Format("TextArea{0}", TextboxParent)));
        // The row's children are parented to this group, but the group itself only reaches
        // statsTextArea in the loop near the end of the method.
        HorizontalLayoutGroup LayoutParent = newText[TextboxParent].AddComponent<HorizontalLayoutGroup>();

        // With child control and force-expand off, the group only positions its children. Each
        // keeps the explicit sizes set below (410 by 230 for text, StimulusSize squares for
        // images).
        LayoutParent.childControlHeight = false;
        LayoutParent.childControlWidth = false;
        LayoutParent.childForceExpandHeight = false;
        LayoutParent.childForceExpandWidth = false;
        LayoutParent.childAlignment = TextAnchor.MiddleCenter;
        TextboxParent++;


        // Dog description, target and spacer are added only for runs that include pets, which puts
        // them to the left of the monkey items.
        if (stimSet != StimSet.MonkeysOnly)
        {
            //Fill with dog stuffs
            imageHolder.Add(new GameObject("DogDescription"));
            imageHolder[DescParent].transform.SetParent(LayoutParent.transform);
            textScript = imageHolder[DescParent].AddComponent<Text>();
            textScript.text = configuration.IntroDogDesc;
            textScript.font = textFont;
            // Right-aligned so the dog text hugs the dog image beside it. The monkey text later is
            // left-aligned for the same reason on the other side.
            textScript.alignment = TextAnchor.MiddleRight;
            textScript.fontSize = instructionsFontSize;
            textScript.resizeTextForBestFit = true;
            textScript.resizeTextMaxSize = instructionsFontSize;
            textScript.rectTransform.sizeDelta = new Vector2(410, 230);

            //Dog target
            DescParent++;
            imageHolder.Add(new GameObject("DogTarget"));
            imageHolder[DescParent].transform.SetParent(LayoutParent.transform);
            Image tempimg = imageHolder[DescParent].AddComponent<Image>();
            tempimg.sprite = DogTarget;
            tempimg.preserveAspect = true;
            // Both axes are set to StimulusSize (200 by default), giving a square slot.
            // preserveAspect then fits the sprite inside that square without stretching it.
            tempimg.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, StimulusSize);
            tempimg.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, StimulusSize);

            //Spacing
            DescParent++;
            imageHolder.Add(new GameObject("ImagePadding"));
            imageHolder[DescParent].transform.SetParent(LayoutParent.transform);
            // An empty object with only a RectTransform, 200 wide and 0 tall, acts as a gap
            // between the dog target and the monkey target.
            imageHolder[DescParent].AddComponent<RectTransform>().sizeDelta = new Vector2(200, 0);
            DescParent++;
        }

        //Fill with monkey stuffs
        imageHolder.Add(new GameObject("MonkeyTarget"));
        imageHolder[DescParent].transform.SetParent(LayoutParent.transform);
        Image tempimg2 = imageHolder[DescParent].AddComponent<Image>();
        tempimg2.sprite = MonkeyTarget;
        tempimg2.preserveAspect = true;
        tempimg2.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, StimulusSize);
        tempimg2.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, StimulusSize);

        DescParent++;
        imageHolder.Add(new GameObject("MonkeyDescription"));
        imageHolder[DescParent].transform.SetParent(LayoutParent.transform);
        textScript = imageHolder[DescParent].AddComponent<Text>();
        textScript.text = configuration.IntroMonkeyDesc;
        textScript.font = textFont;

        textScript.alignment = TextAnchor.MiddleLeft;
        textScript.fontSize = instructionsFontSize;
        textScript.resizeTextForBestFit = true;
        textScript.resizeTextMaxSize = instructionsFontSize;
        textScript.rectTransform.sizeDelta = new Vector2(410, 230);

        //Add textboxes to stats area
        for (int i = 0; i < newText.Count; i++)
        {
            // SetParent keeps world scale by default, which can change localScale under a scaled
            // canvas. Resetting it to one keeps the children at their authored size.
            newText[i].transform.SetParent(statsTextArea.transform);
            newText[i].transform.localScale = Vector3.one;
        }

        // The intro's play button advances with the NextButton label, and the menu button shows
        // QuitButton.
        playButton.GetComponentInChildren<TMP_Text>().text = configuration.NextButton;
        statsPanel.gameObject.SetActive(true);
        menuButton.GetComponentInChildren<TMP_Text>().text = configuration.QuitButton;
        playButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows the first dog practice screen. It resets row to 0 and arms firstTrial, and keeps the
    /// play button disabled until shortTimer calls ActivatePlayButton after DogTutorialTime. It
    /// also plays a tap tutorial over an eight-picture row in which the smileys, the targets and
    /// the checkmarks share positions 0, 3 and 6.
    /// </summary>
    private void SetToDogPractice()
    {
        //Set variables for checking exact row and incorrect answers
        row = 0;

        //Turn play button on
        playButton.gameObject.SetActive(true);

        // Clear stats area
        foreach (Transform child in statsTextArea.transform)
        {
            Destroy(child.gameObject);
        }
        firstTrial = true;
        // Keeps the player from starting before the tutorial timer set below fires
        // ActivatePlayButton.
        playButton.interactable = false;

        // Slot 0 holds the instruction text, 1 the smiley row, 2 the D2Button row, and 3 an object
        // that receives no component here.
        GameObject[] newText = new GameObject[4];

        //Title
        statsTitleField.text = configuration.PracticeDogsTitle;

        // Create stats textboxes
        newText[0] = new GameObject("Instructions");
        newText[1] = new GameObject("Smileys");
        newText[2] = new GameObject("Pictures");
        newText[3] = new GameObject("TappingFingers");

        // Tap on the Pets instruction
        Text textScript = newText[0].AddComponent<Text>();

        // Only this instruction string differs from SetToDogAgainPractice, which is otherwise
        // built the same way.
        textScript.text = configuration.PracticeDogsTap;
        textScript.font = textFont;

        textScript.alignment = TextAnchor.MiddleCenter;
        textScript.fontSize = instructionsFontSize;
        textScript.resizeTextForBestFit = true;
        textScript.resizeTextMaxSize = instructionsFontSize;

        // Display X And check
        CreateXAndChecksRow(newText[1].AddComponent<HorizontalLayoutGroup>(),
          StimulusSize, StimulusSize,
          new Sprite[8] {
                smileyFace.sprite, blankIcon.sprite, blankIcon.sprite,
                smileyFace.sprite, blankIcon.sprite, blankIcon.sprite,
                smileyFace.sprite, blankIcon.sprite },
                TextAnchor.LowerCenter, "default");



        // Display D2 Button Row
        CreateD2ButtonRow(newText[2].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize,
            new Sprite[8] {
                DogTarget, DogDistractor1, DogDistractor2,
                DogTarget, DogDistractor3, DogDistractor2,
                DogTarget, DogDistractor1 },
                TextAnchor.UpperCenter);

        // Add textboxes to stats area
        newText[0].transform.SetParent(statsTextArea.transform);
        // The parenting order sets the sibling order, so the screen reads top to bottom as text,
        // smileys, pictures, then the empty slot.
        newText[1].transform.SetParent(statsTextArea.transform);
        newText[2].transform.SetParent(statsTextArea.transform);
        newText[3].transform.SetParent(statsTextArea.transform);
        newText[0].transform.localScale = Vector3.one;
        newText[1].transform.localScale = Vector3.one;
        newText[2].transform.localScale = Vector3.one;
        newText[3].transform.localScale = Vector3.one;
        // Starts the dog tap demonstration alongside the staged reveal below.
        tutorialTapAnim.StartDogTutorial();

        // Set play button text
        playButton.GetComponentInChildren<TMP_Text>().text = configuration.PracticeBegin;
        // The button becomes clickable only when this timer runs out, so the tutorial length is
        // set by DogTutorialTime.
        shortTimer.StartTimer(DogTutorialTime, ActivatePlayButton);
        
        // Display Stats Area
        statsPanel.gameObject.SetActive(true);
        
        // Sequentially reveal the checked boxes along with their checkmarks
        float[] randomTimes = { 0.5f, 0.75f, 0.75f, 0.5f, 0.75f, 0.75f, 0.5f, 0.75f };
        // Indexed in step with the eight sprites above: true exactly where DogTarget sits (0, 3,
        // 6). randomTimes has the same eight entries, one per position.
        bool[] markAsSeen = { true, false, false, true, false, false, true, false };

        // Be careful here. Getting references here to the resultant game objects
        // under newText is better than relying on shifty array indices.
        List<GameObject> faces = new List<GameObject>();
        List<D2Button> stims = new List<D2Button>();
        // Iterating the transforms yields the children that the row helpers actually created, in
        // sibling order, rather than assuming their indices.
        foreach (Transform child in newText[1].transform)
        {
            faces.Add(child.gameObject);
        }
        foreach (Transform child in newText[2].transform)
        {
            stims.Add(child.GetComponent<D2Button>());
        }

        // Both reveals get the same randomTimes, so each smiley and its checkmark appear on the
        // same schedule.
        SequentiallyRevealRow(faces, randomTimes);
        SequentiallyRevealCheckmarks(stims, randomTimes, markAsSeen);

        // Runs as a coroutine, so it continues over later frames after this method has returned.
        StartCoroutine(AddClickableInstructionButton(newText, 7));

        // Spawn the first trial early so there isn't a delay before the tapping begins.
        trialBuilder.Refresh();

    }

    /// <summary>
    /// Prepares one dog practice row. lastGlyph and rowErrors reset on every row, while trialNumber
    /// and imperfectRows reset only on the first row after a screen method set firstTrial.
    /// </summary>
    private void SetToDogPracticeBuilder()
    {
        CurrentStimulusType = D2Engine.StimulusType.Dog;
        lastGlyph = 0;
        InPracticeState = true;
        rowErrors = 0;
        if (firstTrial)
        {
            trialNumber = 0;
            imperfectRows = 0;
            firstTrial = false;
        }
        trialBuilder.BuildTrial();

        // With practiceBlockAmount at 0 or below, the row is still built, but NextState fires at
        // once. For example, a value of 0 moves straight on after a single BuildTrial.
        if (practiceBlockAmount <= (0))
        {
            d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextState);
        }

    }

    /// <summary>
    /// Stamps the row start and resets lastSelectionPosition for the new row. Because the screen
    /// set row to 0, the first call makes row 1, and trialNumber advances in step.
    /// </summary>
    private void SetRowVariables()
    {
        lastSelectionTimeorStartOfRow = Epoch.Time;
        lastSelectionPosition = 0;

        row++;

        trialNumber++;

        InPracticeState = false;
    }

    /// <summary>
    /// Repeat dog practice screen, built the same way as SetToDogPractice but with the
    /// PracticeAgain instruction. It resets row and firstTrial, so the repeat counts restart.
    /// </summary>
    private void SetToDogAgainPractice()
    {
        //Set variables for checking exact row and incorrect answers
        row = 0;

        //Turn play button on
        playButton.gameObject.SetActive(true);

        // Clear stats area
        foreach (Transform child in statsTextArea.transform)
        {
            Destroy(child.gameObject);
        }
        firstTrial = true;
        playButton.interactable = false;

        GameObject[] newText = new GameObject[4];

        //Title
        statsTitleField.text = configuration.PracticeDogsTitle;

        // Create stats textboxes
        newText[0] = new GameObject("Instructions");
        newText[1] = new GameObject("XandChecks");
        newText[2] = new GameObject("Pictures");
        newText[3] = new GameObject("TappingFingers");

        // Tap on the Pets instruction
        Text textScript = newText[0].AddComponent<Text>();

        textScript.text = configuration.PracticeAgain;
        textScript.font = textFont;

        textScript.alignment = TextAnchor.MiddleCenter;
        textScript.fontSize = instructionsFontSize;
        textScript.resizeTextForBestFit = true;
        textScript.resizeTextMaxSize = instructionsFontSize;

        // Display image row
        CreateXAndChecksRow(newText[1].AddComponent<HorizontalLayoutGroup>(),
            StimulusSize, StimulusSize,
            new Sprite[8] {
                smileyFace.sprite, blankIcon.sprite, blankIcon.sprite,
                smileyFace.sprite, blankIcon.sprite, blankIcon.sprite,
                smileyFace.sprite, blankIcon.sprite },
                TextAnchor.LowerCenter, "default");

        // Display D2 Button Row
        CreateD2ButtonRow(newText[2].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize,
            new Sprite[8] {
                DogTarget, DogDistractor1, DogDistractor2,
                DogTarget, DogDistractor3, DogDistractor2,
                DogTarget, DogDistractor1 },
                TextAnchor.UpperCenter);

        // Add textboxes to stats area
        newText[0].transform.SetParent(statsTextArea.transform);
        newText[1].transform.SetParent(statsTextArea.transform);
        newText[2].transform.SetParent(statsTextArea.transform);
        newText[3].transform.SetParent(statsTextArea.transform);
        newText[0].transform.localScale = Vector3.one;
        newText[1].transform.localScale = Vector3.one;
        newText[2].transform.localScale = Vector3.one;
        newText[3].transform.localScale = Vector3.one;
        tutorialTapAnim.StartDogTutorial();





        // Set play button text
        playButton.GetComponentInChildren<TMP_Text>().text = configuration.PracticeBegin;
        shortTimer.StartTimer(DogTutorialTime, ActivatePlayButton);

        // Display Stats Area
        statsPanel.gameObject.SetActive(true);

        // Sequentially reveal the checked boxes along with their checkmarks
        float[] randomTimes = { 0.5f, 0.75f, 0.75f, 0.5f, 0.75f, 0.75f, 0.5f, 0.75f };
        bool[] markAsSeen = { true, false, false, true, false, false, true, false };

        // Be careful here. Getting references here to the resultant game objects
        // under newText is better than relying on shifty array indices.
        List<GameObject> faces = new List<GameObject>();
        List<D2Button> stims = new List<D2Button>();
        foreach (Transform child in newText[1].transform)
        {
            faces.Add(child.gameObject);
        }
        foreach (Transform child in newText[2].transform)
        {
            stims.Add(child.GetComponent<D2Button>());
        }

        SequentiallyRevealRow(faces, randomTimes);
        SequentiallyRevealCheckmarks(stims, randomTimes, markAsSeen);

        StartCoroutine(AddClickableInstructionButton(newText, 7));

        // Spawn the first trial early so there isn't a delay before the tapping begins.
        trialBuilder.Refresh();
    }

    /// <summary>
    /// Dog assessment instruction screen. Unlike practice, the play button is usable at once, there
    /// is no tap animation or tutorial timer, and the example checkmarks are shown immediately
    /// instead of revealed over time.
    /// </summary>
    private void SetToDogAssessment()
    {
        row = 0;

        //Turn play button on
        playButton.gameObject.SetActive(true);
        firstTrial = true;

        // Clear stats area
        foreach (Transform child in statsTextArea.transform)
        {
            Destroy(child.gameObject);
        }
        // No tutorial timer gates this screen, so the button is enabled right away.
        playButton.interactable = true;
        // Set Title
        statsTitleField.text = configuration.DogsGameTitle;

        GameObject[] newText = new GameObject[4];

        // Create stats textboxes
        newText[0] = new GameObject("Instructions");
        newText[1] = new GameObject("XandChecks");
        newText[2] = new GameObject("Pictures");
        newText[3] = new GameObject("TappingFingers");

        // Tap on the Pets instruction
        Text textScript = newText[0].AddComponent<Text>();
        textScript.text = configuration.DogsGameTitle;
        textScript.font = textFont;

        textScript.alignment = TextAnchor.MiddleCenter;
        textScript.fontSize = instructionsFontSize;
        textScript.resizeTextForBestFit = true;
        textScript.resizeTextMaxSize = instructionsFontSize;

        // Display image row
        CreateImageRow(newText[1].AddComponent<HorizontalLayoutGroup>(),
            StimulusSize, StimulusSize,
            new Sprite[8] {
                smileyFace.sprite, blankIcon.sprite, blankIcon.sprite,
                smileyFace.sprite, blankIcon.sprite, blankIcon.sprite,
                smileyFace.sprite, blankIcon.sprite },
                TextAnchor.LowerCenter, "default");

        // Display D2 Button Row
        CreateD2ButtonRow(newText[2].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize,
            new Sprite[8] {
                DogTarget, DogDistractor1, DogDistractor2,
                DogTarget, DogDistractor3, DogDistractor2,
                DogTarget, DogDistractor1 },
                TextAnchor.UpperCenter);

        // Add textboxes to stats area
        newText[0].transform.SetParent(statsTextArea.transform);
        newText[1].transform.SetParent(statsTextArea.transform);
        newText[2].transform.SetParent(statsTextArea.transform);
        newText[3].transform.SetParent(statsTextArea.transform);
        newText[0].transform.localScale = Vector3.one;
        newText[1].transform.localScale = Vector3.one;
        newText[2].transform.localScale = Vector3.one;
        newText[3].transform.localScale = Vector3.one;

        // Set play button text
        playButton.GetComponentInChildren<TMP_Text>().text = configuration.StartButton;

        // Display Stats Area
        statsPanel.gameObject.SetActive(true);

        // Show the checkmarks with their correct buttons on the instructions screen
        bool[] markAsSeen = { true, false, false, true, false, false, true, false };
        // Collected from the created children so each checkmark lands on the button actually built
        // at that position.
        List<D2Button> stims = new List<D2Button>();
        foreach (Transform child in newText[2].transform)
        {
            stims.Add(child.GetComponent<D2Button>());
        }

        // markAsSeen is read by the same index as stims, so the row must hold no more than its
        // eight entries. Positions 0, 3 and 6 get checkmarks, matching DogTarget.
        for (int videoClipIdx = 0; videoClipIdx < stims.Count; ++videoClipIdx)
        {
            if (markAsSeen[videoClipIdx])
            {
                stims[videoClipIdx].ShowCheckmark(true);
            }
        }


        StartCoroutine(AddClickableInstructionButton(newText, 7));

        // Reset calculation variables
        assessmentHits = 0;
        assessmentMisses = 0;
        assessmentCorrectRejections = 0;
        assessmentFalseAlarms = 0;
        assessmentNumRows = 0;
        assessmentNumItems = 0;

        // Spawn the first trial early so there isn't a delay after the instructions reveal before they are able to start.
        trialBuilder.Refresh();

    }

    /// <summary>
    /// Builds one dog assessment row. Only the first row after the instruction screen shows
    /// longTimer and starts the block timer, while the per-row shortTimer is restarted on every
    /// call.
    /// </summary>
    private void SetToDogAssessmentStages()
    {
        CurrentStimulusType = D2Engine.StimulusType.Dog;
        lastGlyph = 0;
        InPracticeState = false;
        if (firstTrial)
        {
            longTimer.gameObject.SetActive(true);
            trialNumber = 0;
            // Start exercise timer
            longTimer.StartTimer(singleAssessmentTimeLimit, EndAssessment);
            firstTrial = false;
        }
        trialBuilder.BuildTrial();

        // Start row timer for this row
        shortTimer.StartTimer(timePerRow, NextTimeOut);
    }

    /// <summary>
    /// Like SetRowVariables, but it also counts completed rows in assessmentNumRows and leaves
    /// InPracticeState alone.
    /// </summary>
    private void SetAssessmentVariables()
    {
        // Record row start time for reporting
        lastSelectionTimeorStartOfRow = Epoch.Time;
        // Reset row position tracker
        lastSelectionPosition = 0;

        // Move onto the next row
        row++;

        // Keep track of trial number
        trialNumber++;

        // Keep track of how many rows have been completed
        assessmentNumRows++;
    }

    /// <summary>
    /// First monkey practice screen. It follows the dog practice pattern but places targets,
    /// smileys and checkmarks at positions 0, 3, 4 and 7, uses MonkeyTutorialTime, and plays the
    /// monkey tap animation.
    /// </summary>
    private void SetToMonkeyPractice()
    {
        row = 0;

        //Turn play button on
        playButton.gameObject.SetActive(true);

        // Clear stats area
        foreach (Transform child in statsTextArea.transform)
        {
            Destroy(child.gameObject);
        }
        firstTrial = true;
        playButton.interactable = false;

        GameObject[] newText = new GameObject[4];

        //Title
        statsTitleField.text = configuration.PracticeMonkeysTitle;

        // Create stats textboxes
        newText[0] = new GameObject("Instructions");
        newText[1] = new GameObject("XandChecks");
        newText[2] = new GameObject("Pictures");
        newText[3] = new GameObject("TappingFingers");


        // Tap on the Pets instruction
        Text textScript = newText[0].AddComponent<Text>();

        textScript.text = configuration.PracticeMonkeysTap;
        textScript.font = textFont;

        textScript.alignment = TextAnchor.MiddleCenter;
        textScript.fontSize = instructionsFontSize;
        textScript.resizeTextForBestFit = true;
        textScript.resizeTextMaxSize = instructionsFontSize;

        // Display X And check
        CreateXAndChecksRow(newText[1].AddComponent<HorizontalLayoutGroup>(),
          StimulusSize, StimulusSize,
          new Sprite[8] {smileyFace.sprite, blankIcon.sprite, blankIcon.sprite,
                smileyFace.sprite, smileyFace.sprite, blankIcon.sprite,
                blankIcon.sprite, smileyFace.sprite }, TextAnchor.LowerCenter, "default");


        // Display D2 Button Row
        CreateD2ButtonRow(newText[2].AddComponent<HorizontalLayoutGroup>(),
            StimulusSize, StimulusSize,
            new Sprite[8] {
                MonkeyTarget, MonkeyDistractor1, MonkeyDistractor2,
                MonkeyTarget, MonkeyTarget, MonkeyDistractor3,
                MonkeyDistractor1, MonkeyTarget }, TextAnchor.UpperCenter);

        // Add textboxes to stats area
        newText[0].transform.SetParent(statsTextArea.transform);
        newText[1].transform.SetParent(statsTextArea.transform);
        newText[2].transform.SetParent(statsTextArea.transform);
        newText[3].transform.SetParent(statsTextArea.transform);
        newText[0].transform.localScale = Vector3.one;
        newText[1].transform.localScale = Vector3.one;
        newText[2].transform.localScale = Vector3.one;
        newText[3].transform.localScale = Vector3.one;
        tutorialTapAnim.StartMonkeyTutorial();

        // Set play button text
        playButton.GetComponentInChildren<TMP_Text>().text = configuration.PracticeBegin;
        // Monkey practice uses its own tutorial length before the play button becomes clickable.
        shortTimer.StartTimer(MonkeyTutorialTime, ActivatePlayButton);

        // Display Stats Area
        statsPanel.gameObject.SetActive(true);

        // Sequentially reveal the checked boxes along with their checkmarks
        float[] randomTimes = { 0.5f, 0.75f, 0.75f, 0.5f, 1f, 0.75f, 0.75f, 0.45f };
        // True exactly where MonkeyTarget sits in the button row (0, 3, 4, 7), aligned by index
        // with randomTimes.
        bool[] markAsSeen = { true, false, false, true, true, false, false, true };

        // Be careful here. Getting references here to the resultant game objects
        // under newText is better than relying on shifty array indices.
        List<GameObject> faces = new List<GameObject>();
        List<D2Button> stims = new List<D2Button>();
        foreach (Transform child in newText[1].transform)
        {
            faces.Add(child.gameObject);
        }
        foreach (Transform child in newText[2].transform)
        {
            stims.Add(child.GetComponent<D2Button>());
        }

        SequentiallyRevealRow(faces, randomTimes);
        SequentiallyRevealCheckmarks(stims, randomTimes, markAsSeen);

        // Passes 8 where the dog screens pass 7.
        StartCoroutine(AddClickableInstructionButton(newText, 8));

        // Spawn the first trial early so there isn't a delay before the tapping begins.
        trialBuilder.Refresh();
    }

    /// <summary>
    /// Monkey counterpart of SetToDogPracticeBuilder, with the same per-row and first-row resets.
    /// It has no practiceBlockAmount check, so it always builds the row and stays in this state.
    /// </summary>
    private void SetToMonkeyPracticeBuilder()
    {
        CurrentStimulusType = D2Engine.StimulusType.Monkey;
        lastGlyph = 0;
        InPracticeState = true;
        rowErrors = 0;
        if (firstTrial)
        {
            trialNumber = 0;
            imperfectRows = 0;
            firstTrial = false;
        }
        trialBuilder.BuildTrial();

    }

    /// <summary>
    /// Same steps as SetRowVariables: stamps the row start, advances row and trialNumber, and
    /// clears InPracticeState.
    /// </summary>
    private void SetRowVariablesAgain()
    {
        lastSelectionTimeorStartOfRow = Epoch.Time;
        // Reset row position tracker
        lastSelectionPosition = 0;

        //Move onto the next row
        row++;

        trialNumber++;

        InPracticeState = false;
    }

    /// <summary>
    /// Repeat monkey practice screen: the same layout and timings as SetToMonkeyPractice with the
    /// PracticeAgain instruction. It resets row and firstTrial so the repeat counts start over.
    /// </summary>
    private void SetToMonkeyAgainPractice()
    {
        //Set variables for checking exact row and incorrect answers
        row = 0;

        //Turn play button on
        playButton.gameObject.SetActive(true);

        // Clear stats area
        foreach (Transform child in statsTextArea.transform)
        {
            Destroy(child.gameObject);
        }
        firstTrial = true;
        playButton.interactable = false;

        GameObject[] newText = new GameObject[4];

        //Title
        statsTitleField.text = configuration.PracticeMonkeysTitle;

        // Create stats textboxes
        newText[0] = new GameObject("Instructions");
        newText[1] = new GameObject("XandChecks");
        newText[2] = new GameObject("Pictures");
        newText[3] = new GameObject("TappingFingers");


        // Tap on the Pets instruction
        Text textScript = newText[0].AddComponent<Text>();

        textScript.text = configuration.PracticeAgain;
        textScript.font = textFont;

        textScript.alignment = TextAnchor.MiddleCenter;
        textScript.fontSize = instructionsFontSize;
        textScript.resizeTextForBestFit = true;
        textScript.resizeTextMaxSize = instructionsFontSize;

        // Display image row
        CreateXAndChecksRow(newText[1].AddComponent<HorizontalLayoutGroup>(),
            StimulusSize, StimulusSize,
            new Sprite[8] {
                smileyFace.sprite, blankIcon.sprite, blankIcon.sprite,
                smileyFace.sprite, smileyFace.sprite, blankIcon.sprite,
                blankIcon.sprite, smileyFace.sprite },
                TextAnchor.LowerCenter, "default");

        // Display D2 Button Row
        CreateD2ButtonRow(newText[2].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize,
            new Sprite[8] {
                MonkeyTarget, MonkeyDistractor1, MonkeyDistractor2,
                MonkeyTarget, MonkeyTarget, MonkeyDistractor3,
                MonkeyDistractor1, MonkeyTarget  },TextAnchor.UpperCenter);

        // Add textboxes to stats area
        newText[0].transform.SetParent(statsTextArea.transform);
        newText[1].transform.SetParent(statsTextArea.transform);
        newText[2].transform.SetParent(statsTextArea.transform);
        newText[3].transform.SetParent(statsTextArea.transform);
        newText[0].transform.localScale = Vector3.one;
        newText[1].transform.localScale = Vector3.one;
        newText[2].transform.localScale = Vector3.one;
        newText[3].transform.localScale = Vector3.one;
        tutorialTapAnim.StartMonkeyTutorial();
        // Set play button text
        playButton.GetComponentInChildren<TMP_Text>().text = configuration.PracticeBegin;
        shortTimer.StartTimer(MonkeyTutorialTime, ActivatePlayButton);

        // Display Stats Area
        statsPanel.gameObject.SetActive(true);


        // Sequentially reveal the checked boxes along with their checkmarks
        float[] randomTimes = { 0.5f, 0.75f, 0.75f, 0.5f, 1f, 0.75f, 0.75f, 0.45f };
        // Matches the MonkeyTarget positions 0, 3, 4 and 7 in the button row created above.
        bool[] markAsSeen = { true, false, false, true, true, false, false, true };

        // Be careful here. Getting references here to the resultant game objects
        // under newText is better than relying on shifty array indices.
        List<GameObject> faces = new List<GameObject>();
        List<D2Button> stims = new List<D2Button>();
        foreach (Transform child in newText[1].transform)
        {
            faces.Add(child.gameObject);
        }
        foreach (Transform child in newText[2].transform)
        {
            stims.Add(child.GetComponent<D2Button>());
        }

        SequentiallyRevealRow(faces, randomTimes);
        SequentiallyRevealCheckmarks(stims, randomTimes, markAsSeen);

        StartCoroutine(AddClickableInstructionButton(newText, 8));

        // Spawn the first trial early so there isn't a delay before the tapping begins.
        trialBuilder.Refresh();
    }

    #endregion
}

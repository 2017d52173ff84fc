/*
 * Runs a timed side task on the UI grid: after a random 5 to 7 second delay, a marker appears over
 * the pipe recorded by SaveStimulus, and the player must drag the matching tool onto it before a
 * 10 second fill bar drains. A private state field (Ready, Playing, Finished) is polled in Update.
 * StartDistraction moves it to Playing; a correct drop ends it through the AnimateCorrectToolType
 * coroutine, and a timeout ends it directly. Misses come from the timeout or from RepairPipe
 * drops; they spawn a distraction object, play particle prompts and swing the other tool. Finished
 * lasts one frame, because FinishDistraction resets the panel, re-arms the delay and returns to
 * Ready. When enableDistractionSync is set, no delay is armed, so StartDistraction has to be
 * called from outside.
 */
using Stimuli.SpatialRelease;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static SpaceRaceEngine;
using static Distraction;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Stimuli;

public class DistractionTaskEngine : MonoBehaviour
{
    [Header("Panel Objects")]
    [SerializeField] GameObject gridPanel;

    [Header("Tool Panel Objects")]
    [SerializeField] GameObject wrenchToolObject;
    [SerializeField] GameObject sprayToolObject;
    [SerializeField] GameObject sprayToolObjectNozzle;
    [SerializeField] Image distractionTimerImage;
    [SerializeField] Animator distractionTimerAnimator;
    [SerializeField] Text distractionTimerText;
    [SerializeField] GameObject currentPipePosition;
    [SerializeField] Animator toolPanelLidAnimator;

    /// <summary>
    /// Draggable tools. SetToolTypes needs at least two entries: index 0 becomes the wrench and
    /// index 1 the spray.
    /// </summary>
    [Header("Tools Array")]
    [SerializeField] Tool[] toolsArray;

    /// <summary>
    /// Icons are copied into currentToolImage by index: 0 is the wrench, 1 the spray, 2 the check
    /// mark shown on a solve and 3 the exclamation mark shown on a miss, so at least four entries
    /// are needed.
    /// </summary>
    [Header("Distraction Timer Tool Images")]
    [SerializeField] RawImage[] toolImageArray;
    [SerializeField] RawImage currentToolImage;

    [Header("Distraction Prefabs")]
    [SerializeField] GameObject distractionWrench;
    [SerializeField] GameObject distractionSpray;

    [Header("Particle Effects")]
    [SerializeField] GameObject incorrectDistractionEffect;
    [SerializeField] GameObject incorrectWrenchPromptParticleEffect;
    [SerializeField] GameObject incorrectFirePromptParticleEffect;
    [SerializeField] GameObject correctFireDistractionEffect;

    [Header("Dialogue Manager")]
    [SerializeField] DialogueManager dialogueManager;

    [Header("Dialogue Triggers")]
    [SerializeField] DialogueTrigger dialogueTriggerWrongDistraction;

    // Constants
    static readonly int distractionTimerSeconds = 10;
    /// <summary>
    /// Bounds in seconds of the random pause between distractions. Random.Range with floats can
    /// return any value from 5 to 7 inclusive.
    /// </summary>
    static readonly float DISTRACTION_DELAY_MIN = 5;
    static readonly float DISTRACTION_DELAY_MAX = 7;
    static readonly float TOOL_ANIMATION_DURATION_WRENCH = 0.75f;
    static readonly float TOOL_ANIMATION_DURATION_SPRAY = 1.5f;

    // Animator params
    static readonly string IS_DISTRACTION_PLAYING = "IsDistractionPresent";
    /// <summary>
    /// Names passed to Animator.SetBool must match the bool parameters on the timer and lid
    /// animator controllers. IS_DISTRACTION_PLAYING writes the parameter named
    /// IsDistractionPresent.
    /// </summary>
    static readonly string IS_DISTRACTION_DONE = "IsDistractionDone";
    static readonly string IS_DISTRACTION_ON = "IsDistractionOn";
    static readonly string IS_DISTRACTION_OFF = "IsDistractionOff";

    // Enums-------------------------------------------------------------------------------
    private enum DistractionState
    {
        /// <summary>
        /// Ready hides the pipe marker, Playing drains the timer, and Finished resets the panel on
        /// the next frame and falls back to Ready.
        /// </summary>
        DistractionReady, DistractionPlaying, DistractionFinished
    }

    // Distraction task variables ----------------------------------------------------------
    public Tool.ToolType currentRandToolType = Tool.ToolType.MAX;
    /// <summary>
    /// Static, so one stack is shared by every instance of this component; SpawnDistraction pushes
    /// each spawned object onto it.
    /// </summary>
    public static Stack<GameObject> distractionObjects = new Stack<GameObject>();
    /// <summary>
    /// Cleared by SaveStimulus and when the delay expires, and set again by FinishDistraction.
    /// </summary>
    public bool isDistractionFinished = true;
    /// <summary>
    /// True from a correct drop until the next StartDistraction; while true, the timer bar stops
    /// draining.
    /// </summary>
    public bool isDistractionCorrect;
    public bool isDistractionFailed;
    /// <summary>
    /// While true, an expired delay is held instead of starting a distraction, and ResetDistraction
    /// arms no new delay.
    /// </summary>
    public bool isBoostPhaseEnabled;
    DistractionState distractionState;
    string currentColorString;
    string currentNumberString;
    int currentDistractionPipeIndex;
    /// <summary>
    /// Counts every miss and is not reset here. AnimateIncorrectToolType opens the wrong-tool
    /// dialogue only when it reads 1.
    /// </summary>
    int incorrectDistractionCnt;
    Vector3 wrenchToolInitialPosition = new Vector3(0, 0);
    Vector3 sprayToolInitialPosition = new Vector3(0, 0);
    Quaternion wrenchToolInitialRotation = Quaternion.Euler(new Vector3(0, 0, 0));
    Quaternion sprayToolInitialRotation = Quaternion.Euler(new Vector3(0, 0, 0));
    /// <summary>
    /// Counted down in Update. The Elapsed field keeps the originally drawn value only for the log
    /// message.
    /// </summary>
    float distractionDelaySeconds;
    float distractionDelaySecondsElapsed;
    /// <summary>
    /// Arms the countdown in Update. It is cleared when the countdown fires and set again by
    /// StartDistractionDelay.
    /// </summary>
    bool toggleDistractionDelay;
    /// <summary>
    /// Lets MissedDistraction spawn one distraction object. It is set in Start and by
    /// SolvedDistraction and cleared right after a spawn, so later misses before the next solve
    /// spawn nothing.
    /// </summary>
    bool toggleDistractionsInTimer;
    bool missedFirstDistraction;
    /// <summary>
    /// Pauses the timer bar while the wrong-tool dialogue is open. Update clears it once
    /// dialogueManager reports dialogueEnded.
    /// </summary>
    bool toggleDistractionDialogueIncorrect;
    /// <summary>
    /// The most recently spawned object, destroyed when a correct tool animation completes.
    /// </summary>
    GameObject currentDistraction;
    Stimuli.SpaceRaceTutorialStageInfo tutorialStageInfo;

    // Particle system mains
    ParticleSystem.MainModule incorrectWrenchDistractionEffectMain;
    /// <summary>
    /// Cached in Start. Writing loop through these module structs changes the particle systems they
    /// were read from.
    /// </summary>
    ParticleSystem.MainModule incorrectFireDistractionEffectMain;
    ParticleSystem.MainModule incorrectDistractionEffectMain;

    // Dictionaries-------------------------------------------------------------------------
    Dictionary<SelectionColor, string> colorDictionary = new Dictionary<SelectionColor, string>()
    {
        { SelectionColor.Blue, "B" }, { SelectionColor.Green, "G" }, { SelectionColor.Red, "R" }, { SelectionColor.White, "W" }, { SelectionColor.MAX, "M" },
    };
    /// <summary>
    /// Together with colorDictionary, this builds the timer label; for example, Blue and _3 give
    /// B3. A value missing from either map makes SaveStimulus throw KeyNotFoundException.
    /// </summary>
    Dictionary<SelectionNumber, string> numberDictionary = new Dictionary<SelectionNumber, string>()
    {
        { SelectionNumber._1, "1" }, { SelectionNumber._2, "2" }, { SelectionNumber._3, "3" }, { SelectionNumber._4, "4" },
        { SelectionNumber._5, "5" }, {SelectionNumber._6, "6" }, { SelectionNumber._7, "7" }, { SelectionNumber._8, "8" }, { SelectionNumber.MAX, "M"}
    };

    /// <summary>
    /// Maps the required tool to the type given to a spawned distraction object; SpawnDistraction
    /// indexes it with the tool drawn in SaveStimulus.
    /// </summary>
    Dictionary<Tool.ToolType, DistractionType> toolToDistractionDictionary = new Dictionary<Tool.ToolType, DistractionType>()
    {
        { Tool.ToolType.Wrench, DistractionType.DistractionWrench },
        { Tool.ToolType.Spray, DistractionType.DistractionSpray },
        { Tool.ToolType.MAX, DistractionType.MAX }
    };

    private void Awake()
    {
        // The initial tool placement is captured only when distractors are enabled.
        // ResetDistraction and AnimateIncorrectToolType put the tools back to these values after a
        // drag or swing.
        if(enableDistractors)
        {
            distractionTimerImage.fillAmount = 1;
            distractionTimerText.text = "";

            wrenchToolInitialPosition = wrenchToolObject.GetComponent<RectTransform>().anchoredPosition;
            sprayToolInitialPosition = sprayToolObject.GetComponent<RectTransform>().anchoredPosition;
            wrenchToolInitialRotation = wrenchToolObject.GetComponent<RectTransform>().transform.rotation;
            sprayToolInitialRotation = sprayToolObject.GetComponent<RectTransform>().transform.rotation;

            SetToolTypes();
        }
    }

    void Update()
    {
        // Countdown to the next distraction. It runs only in delay mode, not when
        // enableDistractionSync is set.
        if (toggleDistractionDelay && enableDistractors && !enableDistractionSync)
        {
            distractionDelaySeconds -= Time.deltaTime;

            // During a boost phase the delay may drop below zero without firing, so the
            // distraction starts on the first frame after the boost phase ends.
            if (distractionDelaySeconds <= 0 && !isBoostPhaseEnabled)
            {
                toggleDistractionDelay = false;
                isDistractionFinished = false;
                Debug.Log("Starting distraction after delay of:" + distractionDelaySecondsElapsed.ToString());
                StartDistraction();
            }
        }

        // The state is polled every frame, so each branch reapplies its effects rather than acting
        // only on entry.
        switch (distractionState)
        {
            case (DistractionState.DistractionReady):
                currentPipePosition.gameObject.SetActive(false);
                break;

            case (DistractionState.DistractionPlaying):
                AnimateStartDistraction();
                currentPipePosition.gameObject.SetActive(true);

                // Ends the dialogue pause set by AnimateIncorrectToolType, letting the bar drain
                // again from this frame.
                if (dialogueManager.dialogueEnded == true)
                {
                    toggleDistractionDialogueIncorrect = false;
                }

                // If distraction not correctly solved, decrement distraction timer
                if (!isDistractionCorrect && enableDistractionTimer && toggleDistractionDialogueIncorrect == false)
                {
                    // Drains 1/10 of the bar per second. For example, at 60 frames per second a
                    // full bar loses about 0.00167 per frame and empties after 10 seconds. It
                    // pauses while the tool is correct, the timer is disabled or the wrong-tool
                    // dialogue is showing.
                    distractionTimerImage.fillAmount -= (1.0f / distractionTimerSeconds) * Time.deltaTime;
                }

                // If distraction timer ends, missed this distraction
                if (distractionTimerImage.fillAmount == 0)
                {
                    // Image clamps fillAmount to the 0 to 1 range, so the exact comparison with 0
                    // is met once the drain overshoots. The timeout then counts as a miss, and the
                    // state moves to Finished.
                    MissedDistraction();
                    SetDistractionState(DistractionState.DistractionFinished);
                }

                break;

            case (DistractionState.DistractionFinished):
                // FinishDistraction ends in ResetDistraction, which sets the state back to Ready,
                // so this branch runs for a single frame.
                FinishDistraction();
                break;
        }
    }

    void Start()
    {
        // Caches the particle modules whose loop flags MissedDistraction and SolvedDistraction
        // toggle, and hides the fire prompt until a missed spray distraction enables it.
        incorrectWrenchDistractionEffectMain = incorrectWrenchPromptParticleEffect.GetComponent<ParticleSystem>().main;
        incorrectFireDistractionEffectMain = incorrectFirePromptParticleEffect.GetComponent<ParticleSystem>().main;
        incorrectDistractionEffectMain = incorrectDistractionEffect.GetComponent<ParticleSystem>().main;

        incorrectFirePromptParticleEffect.gameObject.SetActive(false);

        // Allows the first miss to spawn a distraction object.
        toggleDistractionsInTimer = true;

        // In sync mode no delay is armed, so StartDistraction must be called from outside.
        if(!enableDistractionSync)
        {
            StartDistractionDelay();
        }
    }

    /// <summary>
    /// Get random distraction type 
    /// </summary>
    /// <typeparam name="ToolType"></typeparam>
    /// <returns></returns>
    public ToolType GetRandomToolType<ToolType>()
    {
        // The type parameter named ToolType is whatever enum the caller supplies; SaveStimulus
        // passes Tool.ToolType. GetValues returns Wrench, Spray and MAX in value order. Integer
        // Random.Range excludes its upper bound, so Range(0, 2) yields 0 or 1, and the MAX
        // sentinel is never chosen.
        Array values = Enum.GetValues(typeof(ToolType));
        return (ToolType)values.GetValue(Random.Range(0, values.Length - 1));
    }

    /// <summary>
    /// Returns the current distraction's pipe index
    /// </summary>
    /// <returns></returns>
    public int GetDistractionStimulusPipeIndex()
    {
        return currentDistractionPipeIndex;
    }

    /// <summary>
    /// Sets the tool types accordingly
    /// </summary>
    public void SetToolTypes()
    {
        // Assumes toolsArray holds at least two tools. The order matches toolImageArray, where 0
        // is the wrench icon and 1 the spray icon.
        toolsArray[0].SetToolType(Tool.ToolType.Wrench);
        toolsArray[1].SetToolType(Tool.ToolType.Spray);
    }

    public void StartDistraction()
    {
        // SaveStimulus must run first because it supplies the label strings and the tool type.
        // Otherwise currentRandToolType is still MAX, the null strings concatenate to an empty
        // label, and the default branch logs an error.
        isDistractionCorrect = false;
        // Moves the state to Playing, so the bar starts draining on the next Update.
        StartDistractionTimer();
        SetToolTypes();

        // Shows the stimulus letter and number; for example, Green and _5 give G5.
        distractionTimerText.text = currentColorString + currentNumberString;

        switch (currentRandToolType)
        {
            case Tool.ToolType.Wrench:
                currentToolImage.texture = toolImageArray[0].texture;
                currentToolImage.color = toolImageArray[0].color;
                break;

            case Tool.ToolType.Spray:
                currentToolImage.texture = toolImageArray[1].texture;
                currentToolImage.color = toolImageArray[1].color;
                break;

            default:
                Debug.LogError("Unknown tool type");
                break;
        }
    }

    /// <summary>
    /// Starts the timer between each subsequent distraction
    /// </summary>
    private void StartDistractionDelay()
    {
        // Draws the pause, for example 6.2 seconds, which Update counts down to zero.
        distractionDelaySeconds = Random.Range(DISTRACTION_DELAY_MIN, DISTRACTION_DELAY_MAX);
        distractionDelaySecondsElapsed = distractionDelaySeconds;

        if (!enableDistractionSync)
        {
            toggleDistractionDelay = true;
        }
    }

    /// <summary>
    /// Spawns distraction
    /// </summary>
    private void SpawnDistraction(GameObject distractionPrefab, Tool.ToolType distractionToolType)
    {
        // With worldPositionStays false, the prefab keeps its local layout under the grid panel
        // before it is moved onto the pipe marker.
        GameObject distractionObject = Object.Instantiate(distractionPrefab, gridPanel.transform, worldPositionStays: false);
        RectTransform distractionRectTransform = distractionObject.GetComponent<RectTransform>();
        Transform distractionTransform = distractionObject.GetComponent<Transform>();

        //Set distraction object to distraction timer image pipe position
        distractionRectTransform.anchoredPosition = currentPipePosition.GetComponent<RectTransform>().anchoredPosition;
        // The world position is assigned last, so it decides where the object ends up, matching
        // the marker's world position.
        distractionTransform.position = currentPipePosition.GetComponent<Transform>().position;

        //push distraction to stack
        distractionObjects.Push(distractionObject);

        //set distraction type
        distractionObject.GetComponent<Distraction>().SetDistractionType(toolToDistractionDictionary[distractionToolType]);
        // Kept so that AnimateCorrectToolType can destroy it once the correct tool is used.
        currentDistraction = distractionObject;
    }

    /// <summary>
    /// Saves the current stimulus to initialize for distractions
    /// </summary>
    /// <param name="nextColor"></param>
    /// <param name="nextNumber"></param>
    /// <param name="nextStimulus"></param>
    /// <param name="nextIndex"></param>
    public void SaveStimulus(SelectionColor nextColor, SelectionNumber nextNumber, GameObject nextStimulus, int nextIndex)
    {
        //setting color and number strings
        currentColorString = colorDictionary[nextColor];
        // Records the stimulus that the next distraction targets and draws its required tool now,
        // so StartDistraction only displays what is saved here.
        currentNumberString = numberDictionary[nextNumber];
        // GetDistractionStimulusPipeIndex returns this value.
        currentDistractionPipeIndex = nextIndex;

        //set wrench or hose type
        currentRandToolType = GetRandomToolType<Tool.ToolType>();

        //set pipe position
        currentPipePosition.GetComponent<RectTransform>().anchoredPosition = nextStimulus.GetComponent<RectTransform>().anchoredPosition;
        // Moves the marker onto the stimulus. SpawnDistraction and the miss particle prompts later
        // use the marker position for placement.
        currentPipePosition.GetComponent<Transform>().position = nextStimulus.GetComponent<Transform>().position;

        // Marks a distraction as pending before the delay or an outside caller starts it.
        isDistractionFinished = false;
    }

    private void StartDistractionTimer()
    {
        SetDistractionState(DistractionState.DistractionPlaying);
    }
    public void FinishDistraction()
    {
        // Called on each frame the state is Finished. It raises the finished flag, plays the
        // closing animator states and resets the panel, which leaves the state at Ready.
        isDistractionFinished = true;
        AnimateEndDistraction();
        ResetDistraction();
    }

    void AnimateStartDistraction()
    {
        //Animator
        distractionTimerAnimator.SetBool(IS_DISTRACTION_DONE, false);
        distractionTimerAnimator.SetBool(IS_DISTRACTION_PLAYING, true);
        toolPanelLidAnimator.SetBool(IS_DISTRACTION_ON, true);
        toolPanelLidAnimator.SetBool(IS_DISTRACTION_OFF, false);
    }

    void AnimateEndDistraction()
    {
        distractionTimerAnimator.SetBool(IS_DISTRACTION_DONE, true);
        distractionTimerAnimator.SetBool(IS_DISTRACTION_PLAYING, false);
        toolPanelLidAnimator.SetBool(IS_DISTRACTION_ON, false);
        toolPanelLidAnimator.SetBool(IS_DISTRACTION_OFF, true);
    }

    private void ResetDistraction()
    {
        // Refills the bar and clears the label, so the next StartDistraction begins from a full 10
        // seconds.
        distractionTimerImage.fillAmount = 1;
        distractionTimerText.text = "";

        // Puts both tools back where Awake found them, undoing drags and swing rotations.
        wrenchToolObject.GetComponent<RectTransform>().anchoredPosition = wrenchToolInitialPosition;
        sprayToolObject.GetComponent<RectTransform>().anchoredPosition = sprayToolInitialPosition;

        wrenchToolObject.GetComponent<RectTransform>().transform.rotation = wrenchToolInitialRotation;
        sprayToolObject.GetComponent<RectTransform>().transform.rotation = sprayToolInitialRotation;

        // Arms the next random delay unless a boost phase holds distractions or sync mode drives
        // them.
        if(!isBoostPhaseEnabled && !enableDistractionSync)
        {
            StartDistractionDelay();
        }

        // Setting Ready last hides the pipe marker from the next Update.
        SetDistractionState(DistractionState.DistractionReady);
    }

    /// <summary>
    /// Called by RepairPipe when the dropped tool matches. The bar stops draining at once, the
    /// looping miss effects stop, and the required tool's coroutine completes the distraction.
    /// </summary>
    public void SolvedDistraction()
    {
        //Set current tool image 
        isDistractionCorrect = true;
        //set distraction tool image to check mark
        currentToolImage.texture = toolImageArray[2].texture;
        currentToolImage.color = toolImageArray[2].color;

        // A solve starts a fresh cycle, so the next miss may spawn an object again.
        toggleDistractionsInTimer = true;

        incorrectDistractionEffect.GetComponentInChildren<ParticleSystem>().Stop();
        // Stops the looping effect that MissedDistraction started at the pipe.
        incorrectDistractionEffectMain.loop = false;

        incorrectFirePromptParticleEffect.gameObject.SetActive(false);
        incorrectFirePromptParticleEffect.GetComponent<ParticleSystem>().Play();

        switch (currentRandToolType)
        {
            case Tool.ToolType.Wrench:
                //Stop incorrect prompt practicle system
                incorrectWrenchDistractionEffectMain.loop = false;
                incorrectWrenchPromptParticleEffect.GetComponent<ParticleSystem>().Stop();
                // The wrench swing takes about 0.75 s and the spray effect waits 1.5 s; afterwards
                // the coroutine destroys the spawned object and sets Finished.
                StartCoroutine(AnimateCorrectToolType(Tool.ToolType.Wrench, wrenchToolObject.GetComponent<RectTransform>()));
                break;

            case Tool.ToolType.Spray:
                StartCoroutine(AnimateCorrectToolType(Tool.ToolType.Spray, sprayToolObject.GetComponent<RectTransform>()));
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Reached from a timeout in Update and from a wrong drop in RepairPipe. It shows the
    /// exclamation icon, loops the miss effect at the pipe and counts the miss, but only the
    /// timeout path then changes state.
    /// </summary>
    public void MissedDistraction()
    {
        //Set current tool image 
        isDistractionCorrect = false;
        //set distraction tool image to exclamation mark
        currentToolImage.texture = toolImageArray[3].texture;
        currentToolImage.color = toolImageArray[3].color;

        //Play incorrect prompt
        incorrectDistractionEffect.transform.position = currentPipePosition.GetComponent<Transform>().position;
        incorrectDistractionEffect.GetComponentInChildren<ParticleSystem>().Play();
        incorrectDistractionEffectMain.loop = true;

        incorrectDistractionCnt++;

        switch (currentRandToolType)
        {
            case Tool.ToolType.Wrench:
                // Spawns at most once until the next solve; later misses only replay the
                // wrong-tool swing and prompt.
                if (toggleDistractionsInTimer)
                {
                    SpawnDistraction(distractionWrench, Tool.ToolType.Wrench);
                    //play wrench particle system on pipe
                    incorrectWrenchDistractionEffectMain.loop = true;
                    incorrectWrenchPromptParticleEffect.transform.position = currentPipePosition.transform.position;
                    incorrectWrenchPromptParticleEffect.GetComponent<ParticleSystem>().Play();
                    toggleDistractionsInTimer = false;
                }
                // Swings the tool that was not required; here a wrench distraction swings the
                // spray tool.
                StartCoroutine(AnimateIncorrectToolType(Tool.ToolType.Spray, sprayToolObject.GetComponent<RectTransform>()));
                break;

            case Tool.ToolType.Spray:
                if (toggleDistractionsInTimer)
                {
                    SpawnDistraction(distractionSpray, Tool.ToolType.Spray);
                    toggleDistractionsInTimer = false;
                }
                //play fire particle system on pipe
                incorrectFirePromptParticleEffect.transform.position = currentPipePosition.transform.position;
                // The fire prompt is moved, activated and played on every spray miss, not only the
                // one that spawned the object.
                incorrectFirePromptParticleEffect.gameObject.SetActive(true);
                incorrectFirePromptParticleEffect.GetComponent<ParticleSystem>().Play();
                StartCoroutine(AnimateIncorrectToolType(Tool.ToolType.Wrench, wrenchToolObject.GetComponent<RectTransform>()));
                break;

            default:
                // Reached when no tool type was saved and currentRandToolType is still MAX.
                Debug.LogError("Unknown distraction type");
                break;
        }
    }

    /// <summary>
    /// Plays the success motion for the required tool, then destroys the spawned object and sets
    /// Finished, which Update turns into a reset on the next frame.
    /// </summary>
    IEnumerator AnimateCorrectToolType(Tool.ToolType toolTypeToAnimate, RectTransform toolTransform)
    {
        Quaternion startPosition = toolTransform.transform.rotation;
        Quaternion endPosition = Quaternion.Euler(new Vector3(0, 0, 55));
        float currentTime = 0.0f;

        if (toolTypeToAnimate == Tool.ToolType.Wrench)
        {
            while (currentTime < TOOL_ANIMATION_DURATION_WRENCH)
            {
                currentTime += Time.deltaTime;

                // Turns toward 55 degrees on z. Quaternion.Lerp clamps t to 1, so with t = time /
                // 0.25 the tool arrives at 0.25 s; for example, at 0.125 s t is 0.5, about 27.5
                // degrees. It then holds until 0.375 s.
                if (currentTime < 0.375f)
                {
                    toolTransform.transform.rotation = Quaternion.Lerp(startPosition, endPosition, currentTime / 0.25f);
                    yield return new WaitForEndOfFrame();
                }

                // From 0.375 s the rotation is lerped back toward its start with t = time / 0.5,
                // already 0.75 or more, so it returns within a few frames, and the loop ends at
                // 0.75 s.
                if (currentTime >= 0.375f && currentTime < TOOL_ANIMATION_DURATION_WRENCH)
                {
                    toolTransform.transform.rotation = Quaternion.Lerp(toolTransform.transform.rotation, startPosition, currentTime / 0.5f);
                    yield return new WaitForEndOfFrame();
                }
            }
        }
        else if (toolTypeToAnimate == Tool.ToolType.Spray)
        {
            // The spray has no rotation; it plays the success effect at the nozzle and waits out
            // 1.5 s.
            correctFireDistractionEffect.transform.position = sprayToolObjectNozzle.transform.position;
            correctFireDistractionEffect.GetComponent<ParticleSystem>().Play();

            while (currentTime < TOOL_ANIMATION_DURATION_SPRAY)
            {
                currentTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
        }


        Destroy(currentDistraction);
        SetDistractionState(DistractionState.DistractionFinished);
    }

    /// <summary>
    /// Swings the wrong tool to -55 degrees and back, then restores the icon of the required tool,
    /// opens the wrong-tool dialogue on the first miss and resets both tools.
    /// </summary>
    IEnumerator AnimateIncorrectToolType(Tool.ToolType toolTypeToAnimate, RectTransform toolTransform)
    {
        Quaternion startPosition = toolTransform.transform.rotation;
        Quaternion endPosition = Quaternion.Euler(new Vector3(0, 0, -55));
        float currentTime = 0.0f;

        if (toolTypeToAnimate == Tool.ToolType.Wrench)
        {
            while (currentTime < TOOL_ANIMATION_DURATION_WRENCH)
            {
                currentTime += Time.deltaTime;

                if (currentTime < 0.25f)
                {
                    // t = time / 0.25 reaches 1 at 0.25 s, so the tool is fully turned by then.
                    toolTransform.transform.rotation = Quaternion.Lerp(startPosition, endPosition, currentTime / 0.25f);
                    yield return new WaitForEndOfFrame();
                }

                if (currentTime >= 0.3 && currentTime < TOOL_ANIMATION_DURATION_WRENCH)
                {
                    // From 0.3 s, t is at least 1.2, which Lerp clamps to 1, so the tool snaps
                    // back to its start rotation.
                    toolTransform.transform.rotation = Quaternion.Lerp(toolTransform.transform.rotation, startPosition, currentTime / 0.25f);
                    yield return new WaitForEndOfFrame();
                }
            }

            // The wrench is swung only when the spray was required, so the icon changes from the
            // exclamation mark back to the spray.
            currentToolImage.texture = toolImageArray[1].texture;
            currentToolImage.color = toolImageArray[1].color;

        }
        else if (toolTypeToAnimate == Tool.ToolType.Spray)
        {
            // The spray swing also uses the 0.75 s wrench duration.
            while (currentTime < TOOL_ANIMATION_DURATION_WRENCH)
            {
                currentTime += Time.deltaTime;

                if (currentTime < 0.25f)
                {
                    toolTransform.transform.rotation = Quaternion.Lerp(startPosition, endPosition, currentTime / 0.25f);
                    yield return new WaitForEndOfFrame();
                }

                if (currentTime >= 0.3 && currentTime < TOOL_ANIMATION_DURATION_WRENCH)
                {
                    toolTransform.transform.rotation = Quaternion.Lerp(toolTransform.transform.rotation, startPosition, currentTime / 0.25f);
                    yield return new WaitForEndOfFrame();
                }
            }

            // The spray is swung only when the wrench was required, so the wrench icon is
            // restored.
            currentToolImage.texture = toolImageArray[0].texture;
            currentToolImage.color = toolImageArray[0].color;

        }

        // The count is read when the swing ends, so the dialogue opens only if this is still the
        // first miss. The flag then pauses the bar until the dialogue ends.
        if (incorrectDistractionCnt == 1)
        {
            dialogueTriggerWrongDistraction.TriggerDialogue(tutorialStageInfo);
            toggleDistractionDialogueIncorrect = true;
        }

        //Reset tool image
        wrenchToolObject.GetComponent<RectTransform>().anchoredPosition = wrenchToolInitialPosition;
        // Undoes the drag offset and any rotation left by the swing.
        sprayToolObject.GetComponent<RectTransform>().anchoredPosition = sprayToolInitialPosition;

        wrenchToolObject.GetComponent<RectTransform>().transform.rotation = wrenchToolInitialRotation;
        sprayToolObject.GetComponent<RectTransform>().transform.rotation = sprayToolInitialRotation;
    }

    /// <summary>
    /// Assigns a new state unless it equals the current one. The switch on the old state has no
    /// exit actions and only logs for a value outside the enum.
    /// </summary>
    void SetDistractionState(DistractionState newState)
    {
        // There is nothing to propagate if the new state is same as the previous one
        if (distractionState == newState)
        {
            return;
        }

        switch (distractionState)
        {
            case (DistractionState.DistractionReady):
                break;
            case (DistractionState.DistractionPlaying):
                break;
            case (DistractionState.DistractionFinished):
                break;
            default:
                Debug.LogError("Unknown distraction state");
                break;
        }

        distractionState = newState;
    }
}

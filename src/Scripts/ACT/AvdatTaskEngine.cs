/*
 * Runs the digit span session as a coroutine started once the portrait panel is acquired. For each
 * length it runs the trials TrialKinds lists: it presents a fresh series, opens the keypad until
 * Done or a deadline, scores the entry with ScoreAnswer and logs one row. BeginTask must run
 * first, as it supplies the stage settings and texts every later step reads. Quitting only raises
 * a flag; Update acts on it, stopping coroutines and audio and aborting the battery.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ACT.Utility;
using AVDAT;
using LightJson;
using RALNOFEN.Audio;
using RALNOFEN.Localization;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The auditory-visual digit span task: a series of digits is heard or seen, one at a time, and then entered on the
/// keypad or typed. Each length is tried a number of times; the series grow until too few at a length are right.
/// </summary>
public class AvdatTaskEngine : PortraitModePanel
{
    /// <summary>
    /// Texts fetched in BeginTask; ListenText and WatchText are the cues of cued trials, and
    /// ResponseText is the prompt while the keypad is open.
    /// </summary>
    [PropertyChoiceTitle("Avdat Options", "AvdatOptions")]
    [StringFieldDisplay("DoneButtonText", "Done Button Text", "Done")]
    [StringFieldDisplay("ClearButtonText", "Clear Button Text", "Clear")]
    [StringFieldDisplay("ListenText", "Listen Text", "Listen")]
    [StringFieldDisplay("WatchText", "Watch Text", "Watch")]
    [StringFieldDisplay("ResponseText", "Response Text", "Enter the digits in order")]
    public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
    {
        public string BatteryStageName
        {
            get { return "EPEET: Avdat"; }
        }

        [DisplayInputField("DoneButtonText")]
        public string DoneButtonText { get; set; }
        [DisplayInputField("ClearButtonText")]
        public string ClearButtonText { get; set; }
        [DisplayInputField("ListenText")]
        public string ListenText { get; set; }
        [DisplayInputField("WatchText")]
        public string WatchText { get; set; }
        [DisplayInputField("ResponseText")]
        public string ResponseText { get; set; }
    }

    /// <summary>
    /// How one trial presents its digits.
    /// </summary>
    struct TrialKind
    {
        /// <summary>
        /// True plays each digit's recording; false shows the digit in digitText.
        /// </summary>
        public bool auditory;
        /// <summary>
        /// True shows ListenText or WatchText for one item's show and blank time before the digits.
        /// </summary>
        public bool cued;
    }

    [SerializeField]
    RALNOFENClipPlayer clipPlayer;
    [SerializeField]
    Text promptText;
    [SerializeField]
    Text digitText;
    [SerializeField]
    InputField responseField;
    [SerializeField]
    RectTransform keypadContainer;
    [SerializeField]
    Button keypadButtonPrefab;
    [SerializeField]
    Button clearButton;
    [SerializeField]
    Button doneButton;
    [SerializeField]
    Button quitButton;

    ConfigurationOptions configurationOptions;
    AvdatStageInfo stageInfo;
    GlobalRuntimeContext scriptContext;
    GeneralPartLog trialLog;
    /// <summary>
    /// True only between the two SetResponding calls of a trial; the Done button and the keypad do
    /// nothing outside that window.
    /// </summary>
    bool responding;
    /// <summary>
    /// Set by Done while responding and cleared by every SetResponding, so a press from one trial
    /// cannot end the next.
    /// </summary>
    bool responded;
    /// <summary>
    /// Raised by the quit dialog's callback and consumed in Update.
    /// </summary>
    bool quitting;

    void Awake()
    {
        for (int digit = 1; digit <= 9; digit++)
        {
            // A for loop shares one variable across iterations, so without this copy every key
            // would add 10.
            int pressed = digit;
            Button key = Instantiate(keypadButtonPrefab, keypadContainer);
            key.GetComponentInChildren<Text>().text = digit.ToString();
            key.onClick.AddListener(() => KeyPressed(pressed));
        }
        clearButton.onClick.AddListener(() => responseField.text = "");
        doneButton.onClick.AddListener(() => responded = responding);
        quitButton.onClick.AddListener(QuitButtonPressed);

        if (PlayerData.GlobalData.IsLocked)
        {
            quitButton.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        if (quitting)
        {
            // Cleared first so the abort runs once; StopAllCoroutines ends RunTask midway, which
            // is why the trial log is closed here instead.
            quitting = false;
            StopAllCoroutines();
            clipPlayer.Stop(false);
            // trialLog is null before RunTask starts and after it finishes, hence the null check.
            trialLog?.CloseFile(true);
            trialLog = null;
            BatteryManager.AbortBattery();
        }
    }

    public void BeginTask(AvdatStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        this.stageInfo = stageInfo;
        this.scriptContext = scriptContext;
        // Parameters are initialized before anything reads them, and stageInfo and
        // configurationOptions are both in place before AllowPortraitAcquired is set.
        stageInfo.InitializeParameters(scriptContext);
        configurationOptions = BatteryManager.GetConfiguration<ConfigurationOptions>();
        doneButton.GetComponent<LocalizedButton>().SetText(configurationOptions.DoneButtonText);
        clearButton.GetComponent<LocalizedButton>().SetText(configurationOptions.ClearButtonText);
        SetResponding(false);
        promptText.text = "";
        digitText.text = "";
        AllowPortraitAcquired = true;
    }

    protected override void PortraitAcquired()
    {
        // Stops any earlier run first, so a repeated acquisition restarts from the first length
        // with a new trial log instead of running two sessions.
        StopAllCoroutines();
        StartCoroutine(RunTask());
    }

    /// <summary>
    /// Whether a response matches the series: its digits (other characters ignored) in the same order.
    /// </summary>
    /// <param name="correctPositions">How many digits stand in their right place.</param>
    public static bool ScoreAnswer(IList<int> series, string response, out int correctPositions)
    {
        // Non-digits are dropped and a null response counts as empty. Example: series 3 7 2 and
        // response "3, 7, 5, 2" give digits 3 7 5 2; positions 0 and 1 match, so correctPositions
        // is 2, and the count 4 differs from 3, so the answer is wrong.
        var digits = (response ?? "").Where(char.IsDigit).Select(c => c - '0').ToList();
        correctPositions = 0;
        for (int i = 0; i < series.Count && i < digits.Count; i++)
        {
            if (digits[i] == series[i])
            {
                correctPositions++;
            }
        }
        // Both the count and every position must match; an extra or missing digit fails even when
        // the overlap is all right.
        return digits.Count == series.Count && correctPositions == series.Count;
    }

    IEnumerator RunTask()
    {
        double taskStartTime = Epoch.Time;
        trialLog = LogManager.CreateGeneralLog("AvdatTrials", stageInfo.Serialize(), scriptContext.Serialize());
        var lengthResults = new JsonArray();
        int longestCorrect = 0;
        int totalCorrect = 0;
        int trialNumber = 0;

        // A StartingLength below 1 is raised to 1; if it exceeds MaximumLength no trial runs and
        // the summary holds zeros.
        for (int length = Mathf.Max(1, stageInfo.StartingLength); length <= stageInfo.MaximumLength; length++)
        {
            int correctAtLength = 0;
            foreach (TrialKind kind in TrialKinds())
            {
                int[] series = MakeSeries(length);
                yield return PresentSeries(series, kind);

                double responseStart = Epoch.Time;
                // The time allowed grows with the series: a 5 s base plus 0.5 s per digit gives 7
                // s for four digits.
                float limit = (float)(stageInfo.TimeLimitPerTrial + stageInfo.AdditionalTimePerLetter * length);
                float deadline = Time.time + limit;
                SetResponding(true);
                // Polls once per frame until Done is pressed or the deadline passes.
                while (!responded && Time.time < deadline)
                {
                    yield return null;
                }
                // Read before SetResponding(false), which clears responded.
                bool answered = responded;
                SetResponding(false);

                // A timed-out trial is still scored on whatever had been entered by then.
                bool correct = ScoreAnswer(series, responseField.text, out int correctPositions);
                if (correct)
                {
                    correctAtLength++;
                    totalCorrect++;
                    longestCorrect = Mathf.Max(longestCorrect, length);
                }
                // trialNumber is incremented as it is logged, so rows count from 1 and it ends as
                // the total number of trials.
                trialLog.LogJsonObject(new JsonObject
                {
                    { "Trial", ++trialNumber },
                    { "Length", length },
                    { "Modality", kind.auditory ? "Auditory" : "Visual" },
                    { "Cued", kind.cued },
                    { "Series", string.Concat(series) },
                    { "Response", responseField.text },
                    { "TimedOut", !answered },
                    { "ResponseTime", Epoch.Time - responseStart },
                    { "CorrectPositions", correctPositions },
                    { "IsCorrect", correct },
                });
            }

            lengthResults.Add(new JsonObject { { "Length", length }, { "Correct", correctAtLength } });
            // Below the minimum length a miss does not end the session.
            if (correctAtLength < stageInfo.AvdatModalityType.MinimumCorrectTrials && length >= stageInfo.MinimumLength)
            {
                // Example: with MinimumCorrectTrials 2 and MinimumLength 3, one correct at length
                // 2 continues, while one correct at length 3 ends the session here.
                break;
            }
        }

        // Closed and nulled so the quit path in Update does not close it a second time.
        trialLog.CloseFile(true);
        trialLog = null;
        LogManager.GetBatteryLog().LogJsonObject("Avdat", taskStartTime, new JsonObject
        {
            { "Parameters", stageInfo.Serialize() },
            { "Lengths", lengthResults },
            { "LongestCorrectLength", longestCorrect },
            { "TotalCorrect", totalCorrect },
            { "TotalTrials", trialNumber },
        });
        PlayerData.Save();
        BatteryManager.AdvanceBatteryStage();
    }

    /// <summary>
    /// The trials of one length, in the order the modality type gives them.
    /// </summary>
    IEnumerable<TrialKind> TrialKinds()
    {
        // Rebuilt for every length from the current modality type; an unknown type gives no
        // trials, so correctAtLength stays 0.
        switch (stageInfo.AvdatModalityType)
        {
            case AvdatSingleModalityType single:
                // Only the exact StimulusType "Visual" gives visual trials; every other string is
                // auditory.
                var kind = new TrialKind { auditory = single.StimulusType != "Visual", cued = single.IsCued };
                return Enumerable.Repeat(kind, single.TrialsPerLength);
            case AvdatDualModalityType dual:
                // Dual trials run in blocks: auditory uncued, auditory cued, visual uncued, then
                // visual cued, each repeated its per-length count.
                return Enumerable.Repeat(new TrialKind { auditory = true, cued = false }, dual.AuditoryUncuedTrialsPerLength)
                    .Concat(Enumerable.Repeat(new TrialKind { auditory = true, cued = true }, dual.AuditoryCuedTrialsPerLength))
                    .Concat(Enumerable.Repeat(new TrialKind { auditory = false, cued = false }, dual.VisualUncuedTrialsPerLength))
                    .Concat(Enumerable.Repeat(new TrialKind { auditory = false, cued = true }, dual.VisualCuedTrialsPerLength));
            default:
                return Enumerable.Empty<TrialKind>();
        }
    }

    /// <summary>
    /// Random digits 1-9, no digit twice in a row.
    /// </summary>
    static int[] MakeSeries(int length)
    {
        var series = new int[length];
        for (int i = 0; i < length; i++)
        {
            do
            {
                // Random.Range with int arguments excludes the upper bound, so draws are 1 to 9; a
                // draw equal to the previous digit, such as 4 after 4, is redrawn.
                series[i] = Random.Range(1, 10);
            }
            while (i > 0 && series[i] == series[i - 1]);
        }
        return series;
    }

    IEnumerator PresentSeries(int[] series, TrialKind kind)
    {
        // Milliseconds to seconds: 750 ms gives 0.75 s; the same times pace the cue and each
        // digit.
        float showTime = stageInfo.ItemShowTimeMS / 1000f;
        float blankTime = stageInfo.ItemBlankTimeMS / 1000f;
        // Cleared so the last trial's entry is not scored against this series.
        responseField.text = "";
        promptText.text = "";
        if (kind.cued)
        {
            // The cue names the modality the digits come in.
            promptText.text = kind.auditory ? configurationOptions.ListenText : configurationOptions.WatchText;
            yield return new WaitForSeconds(showTime);
            promptText.text = "";
            yield return new WaitForSeconds(blankTime);
        }

        foreach (int digit in series)
        {
            if (kind.auditory)
            {
                IBGCStream track = AVDATLibrary.GetDigitTrack(digit, stageInfo.AvdatLanguage);
                if (track == null)
                {
                    // A missing recording is logged and its slot passes silently with the usual
                    // timing, so the trial still counts.
                    Debug.LogError($"AVDAT recording of digit {digit} is missing.");
                }
                else
                {
                    clipPlayer.PlayStream(track);
                }
            }
            else
            {
                digitText.text = digit.ToString();
            }
            // Playback is only started here, so digits are paced by showTime and blankTime, not by
            // the recording's length.
            yield return new WaitForSeconds(showTime);
            digitText.text = "";
            yield return new WaitForSeconds(blankTime);
        }
    }

    void SetResponding(bool value)
    {
        responding = value;
        responded = false;
        promptText.text = value ? configurationOptions.ResponseText : "";
        responseField.gameObject.SetActive(value);
        keypadContainer.gameObject.SetActive(value);
        clearButton.gameObject.SetActive(value);
        doneButton.gameObject.SetActive(value);
    }

    void KeyPressed(int digit)
    {
        if (responding)
        {
            responseField.text += digit.ToString();
        }
    }

    void QuitButtonPressed()
    {
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Confirm Quit", "Are you sure you want to quit the current battery?", response =>
        {
            if (response == ModalDialog.Response.Yes)
            {
                // Only a flag is set here; Update performs the abort on its next frame.
                quitting = true;
            }
        });
    }
}

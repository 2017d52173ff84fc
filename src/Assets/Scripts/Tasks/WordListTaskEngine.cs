/*
 * Runs one stage of a word-list battery per BeginTask call and picks its behaviour from the
 * runtime type of the stage info. The stage kinds are timed word display, yes/no recognition,
 * voice recording after a prompt, audio word-pair playback and recall, picture naming, and
 * multiple choice from downloaded JSON. PortraitAcquired dispatches to a Start method, and after
 * that Update dispatches every frame to the matching Update method. Microphone audio is drained
 * each frame and Ogg-compressed on a chain of background tasks held in lastCompressTask. Once any
 * path sets finishTask, Update stops recording, waits for that chain, then logs results, uploads
 * recordings and advances or aborts the battery.
 */
using System.Collections.Generic;
using ACT;
using ACT.WordList;
using LightJson;
using LightJson.Serialization;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Audio.Synthesis;
using RALNOFEN.Users;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Web;
using ACT.Utility;
using System.Threading.Tasks;
using RALNOFEN.Utility;
using RALNOFEN.IO;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using RALNOFEN.Localization;
using System.Linq;
using SerializationManager = Serialization.SerializationManager;
using UnityEngine.Assertions;
using RALNOFEN.Mathematics;
using System;
using RALNOFEN.Parameters;
using Stimuli;
using Study;
using Action = System.Action;

/// <summary>
/// Each stage kind keeps its state in its own group of fields below, and only that kind's Start
/// method reinitialises them. Fields of other kinds, such as recallState, keep whatever an earlier
/// stage left in them.
/// </summary>
public class WordListTaskEngine : PortraitModePanel
{
	/// <summary>Holds the configurable options for the <see cref="WordListTaskEngine"/>.</summary>
	[PropertyChoiceTitle("Word List Options", "WordListOptions", ChoiceRenderingModifier.Normal)]
	[StringFieldDisplay("ContinueButtonText", "Continue Button Text", "Continue")]
	[StringFieldDisplay("TapArrowText", "Tap Arrow Text", "TAP")]
	[StringFieldDisplay("NextWordButtonText", "Next Word Button Text", "Next Word")]
	[StringFieldDisplay("YesButtonText", "Yes Button Text", "YES")]
	[StringFieldDisplay("NoButtonText", "No Button Text", "NO")]
	[StringFieldDisplay("SayTheWordsText", "Say the Words Text", "Say the Words")]
	[StringFieldDisplay("TimesUpText", "Time's Up Text", "Time's up")]
	[StringFieldDisplay("InstructionsTitleText", "Instructions Title Text", "Instructions")]
	[StringFieldDisplay("ShowWordsTitleText", "Show Words Title Text", "Word List")]
	[StringFieldDisplay("RecognitionTitleText", "Recognition Title Text", "Word List Recognition")]
	[BoolDisplay("Landscape", "Landscape Orientation", false)]
	public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
	{

		/// <summary>
		/// Fixed name reported for this stage type through IBatteryStageConfiguration; it does not
		/// depend on any configured value.
		/// </summary>
		public string BatteryStageName
		{
			get { return "ACT: Word List"; }
		}

		[DisplayInputField("ContinueButtonText")]
		public string ContinueButtonText { get; set; }

		[DisplayInputField("TapArrowText")]
		public string TapArrowText { get; set; }

		[DisplayInputField("NextWordButtonText")]
		public string NextWordButtonText { get; set; }

		[DisplayInputField("YesButtonText")]
		public string YesButtonText { get; set; }

		[DisplayInputField("NoButtonText")]
		public string NoButtonText { get; set; }

		[DisplayInputField("TimesUpText")]
		public string TimesUpText { get; set; }

		[DisplayInputField("InstructionsTitleText")]
		public string InstructionsTitleText { get; set; }

		[DisplayInputField("ShowWordsTitleText")]
		public string ShowWordsTitleText { get; set; }

		[DisplayInputField("RecognitionTitleText")]
		public string RecognitionTitleText { get; set; }

		/// <summary>
		/// True if the battery stage should be landscape. Default is false (portrait).
		/// </summary>
		[DisplayInputField("Landscape")]
		public bool Landscape { get; set; }
	}

	/// <summary>
	/// This is a class rather than a struct, so the instance returned by Last() can have its
	/// endTime filled in place. An endTime of 0.0 marks a word that has not yet been logged as
	/// hidden.
	/// </summary>
	private class ShowWordsLogEntry
	{
		public string word;
		public double startTime;
		public double endTime;
	}

	/// <summary>
	/// Created on a background thread by StartRecording and then handed from link to link of the
	/// compression chain, so every queued action works on the same file and compressor.
	/// </summary>
	private class RecordingState : IDisposable
	{
		public RecordingState(FileStream fileStream, OggCompressor oggCompressor)
		{
			FileStream = fileStream;
			OggCompressor = oggCompressor;
		}

		public FileStream FileStream { get; private set; }

		public OggCompressor OggCompressor { get; private set; }

		/// <summary>
		/// The compressor is disposed before the stream it writes into, so it is released while
		/// that stream is still open. Both references are nulled, which makes a second Dispose do
		/// nothing.
		/// </summary>
		public void Dispose()
		{
			OggCompressor?.Dispose();
			OggCompressor = null;
			FileStream?.Dispose();
			FileStream = null;
		}
	}

	/// <summary>
	/// This is a value type, so adding recordedClip to a list stores a copy, and resetting
	/// recordedClip afterwards leaves the stored entry intact. A default instance has a null
	/// filePath, which UploadRecording skips.
	/// </summary>
	private struct RecordedClipInfo
	{
		public double startTime;
		public double endTime;
		public string clipName;
		public string filePath;

		/// <summary>
		/// RecordingLength is derived from the two times; for example, a start of 1000 and an end
		/// of 4500 give 3500. A default instance serialises to zeros and a null filename.
		/// </summary>
		public JsonObject Serialized
		{
			get
			{
				return new JsonObject
				{
					["RecordingStart"] = startTime,
					["RecordingEnd"] = endTime,
					["RecordingLength"] = endTime - startTime,
					["RecordingFilename"] = clipName
				};
			}
		}
	}

	#region Inspector Variables

	[Header("Engine References")]

	[SerializeField]
	private RALNOFENClipPlayer clipPlayer;

	[Header("Task Elements")]

	[SerializeField]
	private RectTransform paperBackground;

	[SerializeField]
	private Text titleText;

	[SerializeField]
	private Text instructionsText;

	[SerializeField]
	private Text wordText;

	[SerializeField]
	private Text wordCenterText;

	[SerializeField]
	private Text recordStatusText;

	[SerializeField]
	private Text timesUpText;

	[SerializeField]
	private Button continueButton;

	[SerializeField]
	private Button yesButton;

	[SerializeField]
	private Button noButton;

	[SerializeField]
	private Button quitButton;

	[SerializeField]
	private Button skipButton;

	[SerializeField]
	private RawImage stimulusImage;

	[SerializeField]
	private Image recordingDotImage;

	[SerializeField]
	private Text multipleChoiceInstructionsText;

	[SerializeField]
	private Text multipleChoicePromptText;

	[SerializeField]
	private Button[] answerButtons;

	[Header("Instructions")]
	[SerializeField]
	private float arrowBounceLength = 75f;
	[SerializeField]
	private float arrowBounceSpeed = 2f;

	[Header("Prefabs")]
	[SerializeField]
	private GameObject arrowPrefab;

	#endregion

	#region Local Variables

	/// <summary>
	/// Sample rate shared by the microphone clip and the Ogg compressor. With the 3-second looping
	/// clip from StartRecording, the ring buffer holds 3 × 44100 = 132300 samples.
	/// </summary>
	private const int microphoneFreq = 44100;

	private GameObject arrowGameObject;
	private Bouncer arrowBouncer;

	private DownloadCache downloadCache;

	private WordListBaseStageInfo baseStageInfo;
	private ConfigurationOptions configurationOptions;
	private double taskStartTime;
	private bool quitting = false;
	private bool finishTask = false;
	private bool abortSubBattery = false;

	private double startRecordingTimestamp;
	private int recordingOffset; // A copy of the offset, as we can't assume the microphone is alive after recording ends
	/// <summary>
	/// Tail of the chain of background compression steps for the current recording file. Its result
	/// is the RecordingState shared by every step, and null means no compression work is pending.
	/// </summary>
	private Task<RecordingState> lastCompressTask;
	private AudioClip recordingClip;
	/// <summary>
	/// Describes the recording in progress, or the last one made. Stages that make several
	/// recordings move it into a list and reset it after each one.
	/// </summary>
	private RecordedClipInfo recordedClip;

	/// <summary>
	/// Show-words state machine: the state, the time it was entered, a log of word display
	/// intervals, and the word source. wordShowTime and wordBlankTime are copied from the stage
	/// info in StartShowingWords.
	/// </summary>
	private ShowWordsState showWordsState;
	private double showWordsStateTimstamp;
	private List<ShowWordsLogEntry> showWordsLogList;
	private IEnumerator<string> taskWordsEnumerator;
	private double wordShowTime;
	private double wordBlankTime;

	/// <summary>
	/// Recall state persists after a recall stage ends. ContinueButtonPressed consults it on every
	/// stage type, and SetRecallState ignores a transition to the state already held.
	/// </summary>
	private RecallState recallState;
	private double recallStateTimstamp;

	private Color yesButtonTextColor;
	private Color noButtonTextColor;
	/// <summary>
	/// A non-zero lastButtonPressTime means the recognition word is hidden and waiting to reappear.
	/// lastWordDisplayTime is when the current word became visible, and reaction times are measured
	/// from it.
	/// </summary>
	private double lastButtonPressTime = 0.0;
	private double lastWordDisplayTime = 0.0;
	private string lastWord = "";

	private RecognitionStats recognitionStats;
	/// <summary>
	/// Decides whether correctness comes from the stage's own word elements or from
	/// WordListPicker.IsFixedWord.
	/// </summary>
	private bool recognitionUsesCustomWordList;

	private PlaybackState playbackState;
	private double playbackStateTimestamp;

	private WordPairTrainingState wordPairTrainingState;
	/// <summary>
	/// Pairs still to be played in word-pair training, plus the time the last pair finished, which
	/// is used to space out the next pair.
	/// </summary>
	private IEnumerator<(ACTLibrary.RALNOFENStreamInfo, ACTLibrary.RALNOFENStreamInfo)> wordPairTrainingEnum;
	private double wordPairTrainingLastWordTime;
	private JsonArray wordPairTrainingLogArray;

	private WordPairRecallState wordPairRecallState;
	private double wordPairRecallStateTimestamp;
	/// <summary>
	/// Each item pairs the clip to play with the file name of the expected answer; the Record log
	/// entry extracts that answer from Item2.
	/// </summary>
	private IEnumerator<(ACTLibrary.RALNOFENStreamInfo, string)> wordPairRecallEnum;
	private List<RecordedClipInfo> wordPairRecallRecordings;
	private JsonArray wordPairRecallLogArray;

	private List<RecordedClipInfo> bostonNamingRecordings;
	private IEnumerator<Texture2D> bostonNamingEnumerator;
	/// <summary>
	/// One-step lookahead on the image enumerator. The continue button label can then say whether
	/// another image follows before the current one is finished.
	/// </summary>
	private bool bostonNamingHasNext = true;
	private JsonArray bostonNamingLogArray;

	/// <summary>
	/// Text colour taken from the answer buttons in Awake and restored on every answer button
	/// whenever a trial is applied.
	/// </summary>
	private Color answerButtonColor;
	private string multipleChoiceQuestion = string.Empty;
	private string multipleChoiceCorrectAnswer = string.Empty;
	private string multipleChoiceSelectedAnswer = string.Empty;

	/// <summary>
	/// multipleChoiceData stays null until the download callback parses it. UpdateMultipleChoice
	/// polls for it and uses multipleChoiceStarted so that the first trial is applied only once.
	/// </summary>
	private JsonArray multipleChoiceData;
	private bool multipleChoiceStarted;
	private int multipleChoiceIndex;
	private readonly List<MultipleChoiceAnswer> multipleChoiceAnswers = new List<MultipleChoiceAnswer>();
	private double multipleChoicePresentAnswerTime;

	/// <summary>
	/// One logged multiple-choice response. answerTime is the time elapsed since the trial was
	/// presented, not an absolute timestamp like the other logs in this class use.
	/// </summary>
	private struct MultipleChoiceAnswer
	{
		public readonly double answerTime;
		public readonly string question;
		public readonly string answer;
		public readonly bool isCorrect;

		public MultipleChoiceAnswer(double answerTime, string question, string answer, bool isCorrect)
		{
			this.answerTime = answerTime;
			this.question = question;
			this.answer = answer;
			this.isCorrect = isCorrect;
		}
	}

	#endregion

	#region Unity Callbacks

	/// <summary>
	/// Listeners are registered once for the lifetime of the panel, and each stage reuses them. The
	/// handlers branch on baseStageInfo, so the same buttons behave differently per stage.
	/// </summary>
	private void Awake()
	{
		continueButton.onClick.AddListener(ContinueButtonPressed);
		quitButton.onClick.AddListener(QuitButtonPressed);
		yesButton.onClick.AddListener(YesButtonPressed);
		noButton.onClick.AddListener(NoButtonPressed);
		skipButton.onClick.AddListener(SkipButtonPressed);

		foreach (var ansBtn in answerButtons)
		{
			if(ansBtn != null)
			{
				// Copies the loop variable so that each lambda passes its own button to
				// AnswerButtonPressed.
				var answerButtonLocal = ansBtn;
				ansBtn.onClick.AddListener(()=> AnswerButtonPressed(answerButtonLocal));

				// Each non-null button overwrites this colour, so the last button's text colour is
				// the one restored later.
				answerButtonColor = ansBtn.GetComponentInChildren<Text>().color;
			}
		}
		// A single arrow instance is created here and re-parented under whichever button needs it
		// by AttachArrowGameObject.
		arrowGameObject = Instantiate(arrowPrefab);
		arrowGameObject.transform.localScale = Vector3.one;
		arrowGameObject.SetActive(false);
		arrowBouncer = new Bouncer(arrowGameObject, arrowBounceLength, arrowBounceSpeed);

		yesButtonTextColor = yesButton.GetComponentInChildren<Text>().color;
		noButtonTextColor = noButton.GetComponentInChildren<Text>().color;

		// When the global data is locked, the quit and skip buttons are hidden, which leaves no
		// way to abort from this panel.
		if (PlayerData.GlobalData.IsLocked)
		{
			quitButton.gameObject.SetActive(false);
			skipButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Stays true from BeginTask until PortraitAcquired has run the stage's Start method. This
	/// keeps Update from driving a stage whose state has not been initialised yet.
	/// </summary>
	private bool starting = true;

	/// <summary>
	/// Runs once as a Unity coroutine. It asks for microphone permission, and if permission is
	/// refused or no device is present, it goes through the same quit path as the quit button.
	/// </summary>
	System.Collections.IEnumerator Start()
	{
		yield return Application.RequestUserAuthorization(UserAuthorization.Microphone);

		if(!Application.HasUserAuthorization(UserAuthorization.Microphone) || Microphone.devices.Length == 0)
		{
			NoMicrophoneAbort();
		}
	}

	private void Update()
	{
		// Quit and skip requests only set flags here, so the shared finishing path below runs and
		// the stage's results are still logged.
		if (quitting || abortSubBattery)
		{
			finishTask = true;
		}

		arrowBouncer.Update();

		if(!starting)
		{
			switch (baseStageInfo)
			{
				case WordListInstructionsStageInfo instructionsStage:
					UpdateInstructions(instructionsStage);
					break;
				case WordListShowWordsStageInfo showWordsStage:
					UpdateShowingWords();
					break;
				case WordListRecallStageInfo recallStageInfo:
					UpdateRecall(recallStageInfo);
					break;
				case WordListRecognitionStageInfo recognitionStageInfo:
					UpdateRecognition(recognitionStageInfo);
					break;
				case WordListPlayAudioStageInfo playAudioStageInfo:
					UpdatePlayback(playAudioStageInfo);
					break;
				case WordListWordPairStageInfo trainWordPairStageInfo:
					UpdateTrainWordPair(trainWordPairStageInfo);
					break;
				case WordListWordPairRecallStageInfo recallWordPairStageInfo:
					UpdateRecallWordPair(recallWordPairStageInfo);
					break;
				case WordListBostonImagesStageInfo bostonImagesStageInfo:
					UpdateBostonNaming(bostonImagesStageInfo);
					break;
				case WordListMultipleChoiceStageInfo multipleChoiceStageInfo:
					UpdateMultipleChoice(multipleChoiceStageInfo);
					break;
			}
		}

		// While finishing, UI hiding and StopRecording repeat every frame, but StopRecording does
		// nothing after the first time. FinishTask waits for the compression chain, so finishing
		// can span several frames; with no recording, it runs in the same frame.
		if (finishTask)
		{
			HideAllUI();
			StopRecording();			
			// Wait on a completed task returns at once but rethrows a stored fault, which is
			// logged here instead of escaping Update.
			if (lastCompressTask != null && lastCompressTask.IsCompleted)
			{
				try
				{
					lastCompressTask.Wait();
				}
				catch (Exception e)
				{
					Debug.LogError($"Exception during {nameof(lastCompressTask)}:\n{e}");
				}
				lastCompressTask = null;
			}
			if (lastCompressTask == null)
			{
				FinishTask();
			}
		}
	}

	#endregion

	#region Control Functions

	/// <summary>
	/// Prepares a stage without starting it. The stage-specific Start method runs later, from
	/// PortraitAcquired, after orientation has been settled.
	/// </summary>
	public void BeginTask(WordListBaseStageInfo baseStageInfo, DownloadCache downloadCache)
	{
		starting = true;
		this.downloadCache = downloadCache;
		this.baseStageInfo = baseStageInfo;

		ApplyConfiguration();

		taskStartTime = Epoch.Time;
		// Resetting the clip info means a stage that records nothing reaches FinishTask with a
		// default clip, and UploadRecording skips it.
		recordedClip = new RecordedClipInfo();

		HideAllUI();
		AttachArrowGameObject();

		// Setting this flag is the step that leads to PortraitAcquired, and so to the stage's
		// Start method.
		AllowPortraitAcquired = true;
	}

    /// <summary>
    /// Reads the configuration each time it is asked: portrait unless the Landscape option is set.
    /// </summary>
    protected override bool WantPortrait => !BatteryManager.GetConfiguration<ConfigurationOptions>().Landscape;

    /// <summary>
    /// Unknown stage types fall through the switch without starting anything. Even then, starting
    /// is cleared so Update begins dispatching.
    /// </summary>
    protected override void PortraitAcquired()
	{
		switch (baseStageInfo)
		{
			case WordListInstructionsStageInfo instructionsStage:
				StartInstructions(instructionsStage);
				break;
			case WordListShowWordsStageInfo showWordsStage:
				StartShowingWords(showWordsStage);
				break;
			case WordListRecallStageInfo recallStageInfo:
				StartRecall(recallStageInfo);
				break;
			case WordListRecognitionStageInfo recognitionStageInfo:
				StartRecognition(recognitionStageInfo);
				break;
			case WordListPlayAudioStageInfo playAudioStageInfo:
				StartPlayback(playAudioStageInfo);
				break;
			case WordListWordPairStageInfo trainWordPairStageInfo:
				StartTrainWordPair(trainWordPairStageInfo);
				break;
			case WordListWordPairRecallStageInfo recallWordPairStageInfo:
				StartRecallWordPair(recallWordPairStageInfo);
				break;
			case WordListBostonImagesStageInfo bostonImagesStageInfo:
				StartBostonNaming(bostonImagesStageInfo);
				break;
			case WordListMultipleChoiceStageInfo multipleChoiceStageInfo:
				StartMultipleChoice(multipleChoiceStageInfo);
				break;
		}

		starting = false;
	}

	/// <summary>
	/// Finds the parent button, places and activates the arrow under it.
	/// </summary>
	private void AttachArrowGameObject(Button button = null)
	{
		// An explicit button wins. Otherwise the continue button is used if the stage asks for a
		// continue arrow; otherwise the arrow is hidden and its text reset. Every caller shown
		// passes no button.
		var parentRectTransform = button != null ? button.GetComponent<RectTransform>() : baseStageInfo != null && baseStageInfo.ShowContinueArrow ? continueButton.GetComponent<RectTransform>() : null;

		if (parentRectTransform != null)
		{
			arrowGameObject.transform.SetParent(parentRectTransform, false);
			arrowGameObject.GetComponentInChildren<LocalizedText>(true).SetText(configurationOptions.TapArrowText);
			arrowGameObject.SetActive(true);
		}
		else
		{
			arrowGameObject.GetComponentInChildren<LocalizedText>(true).ResetText();
			arrowGameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Runs only once the compression chain is empty, so every recording file is complete before it
	/// is uploaded or logged. Each stage type writes its own log record, and the flags then decide
	/// whether to abort the battery, abort the sub-battery, or advance.
	/// </summary>
	private void FinishTask()
	{
		// Covers single-recording stages. It also covers a recording still held in recordedClip
		// when a multi-recording stage is ended early, because those stages reset recordedClip
		// only after storing a finished clip.
		UploadRecording(recordedClip);

		switch (baseStageInfo)
		{
			case WordListInstructionsStageInfo _:
				LogManager.GetBatteryLog().LogJsonObject("WordListInstructions", taskStartTime, new JsonObject
				{
					{ "Parameters", baseStageInfo.Serialize() }
				});
				break;
			case WordListShowWordsStageInfo _:
				// save  word log
				LogManager.GetBatteryLog().LogJsonObject("WordListShowWords", taskStartTime, new JsonObject
				{
					{ "Parameters", baseStageInfo.Serialize() },
					{ "WordList", SerializeShowWordLog() }
				});
				break;
			case WordListRecallStageInfo _:
				LogManager.GetBatteryLog().LogJsonObject("Recording", taskStartTime, new JsonObject
				{
					{ "Parameters", baseStageInfo.Serialize() },
					{ "Summary", recordedClip.Serialized }
				});
				break;
			case WordListRecognitionStageInfo _:
				LogManager.GetBatteryLog().LogJsonObject("WordListRecognition", taskStartTime, new JsonObject
				{
					{"FirstAnswerTime", recognitionStats.FirstAnswerTime },
					{"LastAnswerTime", recognitionStats.LastAnswerTime },
					{ "Parameters", baseStageInfo.Serialize() },
					{ "Summary", recognitionStats.Serialized },
				});
				break;
			case WordListPlayAudioStageInfo _:
				LogManager.GetBatteryLog().LogJsonObject("VerbalQuestion", taskStartTime, new JsonObject
				{
					{ "RecordingStartTime", recordedClip.startTime },
					{ "RecordingEndTime", recordedClip.endTime },
					{ "RecordingName", recordedClip.clipName ?? "(none)" },
					{ "Parameters", baseStageInfo.Serialize() }
				});
				break;
			case WordListWordPairStageInfo _:
				LogManager.GetBatteryLog().LogJsonObject("WordPairTraining", taskStartTime, new JsonObject
				{
					{ "Parameters", baseStageInfo.Serialize() },
					{ "WordPairs", wordPairTrainingLogArray }
				});
				wordPairTrainingLogArray = null;
				break;
			case WordListWordPairRecallStageInfo _:
				LogManager.GetBatteryLog().LogJsonObject("WordPairRecall", taskStartTime, new JsonObject
				{
					{ "Parameters", baseStageInfo.Serialize() },
					{ "Recordings", wordPairRecallLogArray }
				});
				wordPairRecallLogArray = null;
				// Word-pair recall and image naming stored a copy of each recording as it
				// finished, so every one of them is uploaded here.
				foreach (var recording in wordPairRecallRecordings)
				{
					UploadRecording(recording);
				}
				break;
			case WordListBostonImagesStageInfo _:
				LogManager.GetBatteryLog().LogJsonObject("ImagesRecall", taskStartTime, new JsonObject
				{
					{ "Parameters", baseStageInfo.Serialize() },
					{ "Recordings", bostonNamingLogArray }
				});
				bostonNamingLogArray = null;
				foreach (var recording in bostonNamingRecordings)
				{
					UploadRecording(recording);
				}
				break;
			case WordListMultipleChoiceStageInfo _:
				var answersJson = new JsonArray();
				foreach (var answer in multipleChoiceAnswers)
				{
					answersJson.Add(new JsonObject
					{
						["Prompt"] = answer.question,
						["Answer"] = answer.answer,
						["AnswerTime"] = answer.answerTime,
						["IsCorrect"] = answer.isCorrect
					});
				}

				// PercentCorrect is a fraction, not a percentage: 3 correct out of 4 answers logs
				// 0.75. With no answers it logs null instead of dividing by zero.
				var numCorrect = multipleChoiceAnswers.Count(answer => answer.isCorrect);
				var numAnswers = multipleChoiceAnswers.Count;
				LogManager.GetBatteryLog().LogJsonObject("WordListMultipleChoice", taskStartTime, new JsonObject
				{
					{ "NumCorrect", numCorrect },
					{ "NumAnswers", numAnswers },
					{ "PercentCorrect", numAnswers > 0 ? numCorrect / (double) numAnswers : (double?) null },
					{ "Parameters", baseStageInfo.Serialize() },
					{ "Answered", answersJson }
				});
				break;
		}

		PlayerData.Save();

		ResetTask();

		continueButton.interactable = false;
		// Both flags are cleared before handing control to BatteryManager, so the next stage does
		// not inherit an abort request.
		if (quitting)
		{
			quitting = false;
			abortSubBattery = false;
			BatteryManager.AbortBattery();
		}
		else if (abortSubBattery)
		{
			abortSubBattery = false;
			BatteryManager.AbortSubBattery();
		}
		else
		{
			BatteryManager.AdvanceBatteryStage();
		}
		finishTask = false;
	}

	/// <summary>
	/// Recordings go to the staging directory when logs are pushed and to the permanent directory
	/// otherwise (see StartRecording). Only the staged case is uploaded, and the file is moved to
	/// the permanent directory once the upload succeeds.
	/// </summary>
	private void UploadRecording(RecordedClipInfo recording)
	{
		// Skips when pushing is off, since the file already sits in permanent storage, and also
		// skips a default clip with no path or a file that is absent.
		if (!RALNOFENScience.PushLogs || String.IsNullOrWhiteSpace(recording.filePath) || !File.Exists(recording.filePath))
		{
			return;
		}
		
		var loggingName = PlayerData.LoggingName;
		
		var srcPath = recording.filePath;

		var filename = Path.GetFileName(recording.filePath);
		var permanentDirPath = LogDirectories.UserPermanentDirectory(loggingName);
		// The destination keeps the original file name, only in the user's permanent directory.
		var dstPath = Path.Combine(permanentDirPath, filename);
		
		AWSServer.PostFileToAWS(
			PlayerData.LoggingName,
			srcPath,
			RALNOFENScience.Organization,
			RALNOFENScience.Study,
			ApplicationData.Name,
			request =>
			{
				if (!request.HasError)
				{
					// Move upload into permanent storage on success.
					RALNOFEN.IO.Utility.SafeMove(srcPath, dstPath, true);
				}
				else
				{
					Debug.LogError(
						$"Failed to upload \"{srcPath}\". Response Code: {request.StatusCode}, Error: {request.Error}");
				}
			});
	}

	/// <summary>
	/// Clearing baseStageInfo stops Update dispatching until the next BeginTask, even before the
	/// battery moves on.
	/// </summary>
	private void ResetTask()
	{
		baseStageInfo = null;
		taskStartTime = 0.0;
	}

	/// <summary>
	/// Each state transition calls this first and then re-enables only the elements its state
	/// needs. The title text, quit and skip buttons and the arrow are not touched here.
	/// </summary>
	private void HideAllUI()
	{
		instructionsText.gameObject.SetActive(false);
		wordText.gameObject.SetActive(false);
		wordCenterText.gameObject.SetActive(false);
		recordStatusText.gameObject.SetActive(false);
		timesUpText.gameObject.SetActive(false);
		continueButton.gameObject.SetActive(false);
		yesButton.gameObject.SetActive(false);
		noButton.gameObject.SetActive(false);
		stimulusImage.gameObject.SetActive(false);
		recordingDotImage.gameObject.SetActive(false);
		multipleChoiceInstructionsText.gameObject.SetActive(false);
		multipleChoicePromptText.gameObject.SetActive(false);

		foreach(var answerButton in answerButtons)
		{
			answerButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The button is disabled at once so a double tap cannot trigger the transition twice.
	/// Show-words, image-naming and multiple-choice stages handle it themselves; the remaining
	/// stages end.
	/// </summary>
	private void ContinueButtonPressed()
	{
		continueButton.interactable = false;

		switch (baseStageInfo)
		{
			case WordListShowWordsStageInfo _:
				// Showing next button
				if (showWordsState == ShowWordsState.ShowingNextButton)
				{
					SetShowingWordsState(ShowWordsState.ShowingWord);
					return;
				}

				break;
			case WordListBostonImagesStageInfo _:
				StopCurrentBostonNamingImage();
				return;
			case WordListMultipleChoiceStageInfo _:
				MultipleChoiceNextAnswer();
				return;
		}

		// Ending a recall stage through Done stops the microphone. For other stages recallState is
		// either Init or already Done, so SetRecallState returns without changes.
		if (recallState != RecallState.Init)
		{
			SetRecallState(RecallState.Done);
		}

		finishTask = true; // Task is actually completed after this.
	}

	/// <summary>
	/// Only the confirm response quits. Any other response besides cancel is logged, and the
	/// battery continues.
	/// </summary>
	private void QuitButtonPressed()
	{
		ModalDialog.ShowSimpleModal(
			ModalDialog.Mode.Confirm,
			"Confirm Quit",
			"Are you sure you want to quit the current battery?",
			response =>
			{
				switch (response)
				{
					case ModalDialog.Response.OkYesQuit:
						ConfirmQuit();
						break;
					case ModalDialog.Response.OkNoContinue:
						break;
					default:
						Debug.LogError($"Unexpected {nameof(ModalDialog)}.{nameof(ModalDialog.Response)}: {response}");
						break;
				}
			});
	}

	/// <summary>
	/// Confirming sets the flag that makes Update finish this stage and then abort the sub-battery
	/// instead of advancing.
	/// </summary>
	private void SkipButtonPressed()
	{
		ModalDialog.ShowSimpleModal(ModalDialog.Mode.Confirm, "Confirm Skip",
			"Skip remaining word list recall steps?",
			(ModalDialog.Response response) =>
			{
				switch (response)
				{
					case ModalDialog.Response.OkYesQuit:
						abortSubBattery = true;
						break;
					case ModalDialog.Response.OkNoContinue:
						break;
					default:
						Debug.LogError($"Unexpected {nameof(ModalDialog)}.{nameof(ModalDialog.Response)}: {response}");
						break;
				}
			});
	}

	/// <summary>
	/// Shows a message to the user indicating that no microphone was found and aborts the battery.
	/// </summary>
	private void NoMicrophoneAbort()
	{
		// Any response to this notice leads to ConfirmQuit, so the battery always aborts after it.
		ModalDialog.ShowSimpleModal(
			ModalDialog.Mode.Notify,
			"Microphone Error",
			"This battery cannot be performed because no microphone has been dectected!",
			_ => ConfirmQuit());
	}

	/// <summary>
	/// Stops any playing audio and leaves the rest to Update, which turns quitting into finishTask
	/// and then into an aborted battery.
	/// </summary>
	private void ConfirmQuit()
	{
		clipPlayer.Stop(false);
		quitting = true;
	}

	#endregion

	#region Instructions

	/// <summary>
	/// With a zero Timeout the user ends the stage with the continue button; a positive Timeout is
	/// handled by UpdateInstructions instead.
	/// </summary>
	private void StartInstructions(WordListInstructionsStageInfo instructionsStageInfo)
	{
		titleText.text = configurationOptions.InstructionsTitleText;

		instructionsText.gameObject.SetActive(true);
		instructionsText.text = instructionsStageInfo.Instructions;

		// This allows for the use of timeout for future instructions
		if (instructionsStageInfo.Timeout == 0)
		{
			continueButton.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Timeout is compared with the raw Epoch.Time difference, unscaled, so it is in the same units
	/// as Epoch.Time.
	/// </summary>
	private void UpdateInstructions(WordListInstructionsStageInfo instructionsStageInfo)
	{
		// This allows for the use of timeout for future instructions
		if (instructionsStageInfo.Timeout > 0 &&
		    Epoch.Time - taskStartTime >= instructionsStageInfo.Timeout)
		{
			finishTask = true;
		}
	}

	#endregion

	#region Show Words

	/// <summary>
	/// Normal cycle: ShowingWord, then Blank, then ShowingNextButton, then back to ShowingWord for
	/// the next word, ending in Done. Blank or the button wait are removed by configuration in
	/// SetShowingWordsState.
	/// </summary>
	private enum ShowWordsState
	{
		Init,
		ShowingWord,
		Blank,
		ShowingNextButton,
		Done
	}

	/// <summary>
	/// The continue button is relabelled as the next-word button; only the last wait before
	/// finishing switches it back to the continue text.
	/// </summary>
	private void StartShowingWords(WordListShowWordsStageInfo showWordsStageInfo)
	{
		showWordsState = ShowWordsState.Init;

		titleText.text = configurationOptions.ShowWordsTitleText;
		continueButton.GetComponent<LocalizedButton>().SetText(configurationOptions.NextWordButtonText);

		wordShowTime = showWordsStageInfo.WordShowTime;
		wordBlankTime = showWordsStageInfo.WordBlankTime;

		showWordsLogList = new List<ShowWordsLogEntry>(10);

		// A custom order reads the words from the stage info itself; any other order takes a list
		// from WordListPicker.
		var wordOrderType = SerializationManager.ParseWordOrderType(showWordsStageInfo.WordOrder);
		if (wordOrderType == WordOrderType.Custom)
		{
			taskWordsEnumerator = GetCustomWordList().GetEnumerator();
		}
		else
		{
			taskWordsEnumerator = WordListPicker.GetWordList(wordOrderType).GetEnumerator();
		}

		SetShowingWordsState(ShowWordsState.ShowingWord);
	}

	/// <summary>
	/// An iterator, so the stage's words are read only when enumeration starts. ToList takes a
	/// snapshot at that moment. A stage info of another type yields nothing.
	/// </summary>
	private IEnumerable<string> GetCustomWordList()
	{
		if (baseStageInfo is WordListShowWordsStageInfo showWordsStageInfo)
		{
			foreach(var element in showWordsStageInfo.Words.ToList())
			{
				yield return element.Word;
			}
		}
	}

	/// <summary>
	/// The enumerator is advanced in only two places: the first call out of Init, and the
	/// ShowingNextButton handling. Current therefore always holds the word for the next
	/// ShowingWord.
	/// </summary>
	private void SetShowingWordsState(ShowWordsState state)
	{
		// Common enumerator move next
		if (showWordsState == ShowWordsState.Init && !taskWordsEnumerator.MoveNext())
		{
			state = ShowWordsState.ShowingNextButton;
		}

		// If the configuration dictates we skip the blank, skip it.
		if (baseStageInfo is WordListShowWordsStageInfo showWordsStageInfo)
		{
			if (state == ShowWordsState.Blank && showWordsStageInfo.WordBlankTime <= 0)
			{
				state = ShowWordsState.ShowingNextButton;
			}

			// If we are automatically progressing, we resolve the skip immediately.
			if (state == ShowWordsState.ShowingNextButton && showWordsStageInfo.AutoProgress)
			{
				// With AutoProgress the button never appears: the next word is fetched here. If
				// none is left, the stage ends, with Done set and finishTask raised.
				if (!taskWordsEnumerator.MoveNext())
				{
					state = ShowWordsState.Done;
					finishTask = true;
				}
				else
				{
					state = ShowWordsState.ShowingWord;
				}
			}
		}

		showWordsState = state;
		showWordsStateTimstamp = Epoch.Time;

		HideAllUI();

		switch (showWordsState)
		{
			case ShowWordsState.ShowingWord:
				wordCenterText.gameObject.SetActive(true);
				wordCenterText.text = taskWordsEnumerator.Current;
				// Without a blank between words the word before ends as this one shows.
				LogHideWord();
				LogShowWord(wordCenterText.text);
				break;

			case ShowWordsState.Blank:
				LogHideWord();
				break;

			case ShowWordsState.ShowingNextButton:
				continueButton.gameObject.SetActive(true);
				continueButton.interactable = true;

				//If continue button is active because we are at the end of the list, change the text to continue
				if (!taskWordsEnumerator.MoveNext())
				{
					continueButton.GetComponent<LocalizedButton>().SetText(configurationOptions.ContinueButtonText);
					showWordsState = ShowWordsState.Done;
				}
				break;
		}
	}

	/// <summary>
	/// Times are compared unscaled against Epoch.Time. For example, if WordShowTime is 2000, the
	/// word disappears once 2000 Epoch.Time units have passed since ShowingWord was entered.
	/// </summary>
	private void UpdateShowingWords()
	{
		var currTime = Epoch.Time;
		switch (showWordsState)
		{
			case ShowWordsState.ShowingWord:
				if ((currTime - showWordsStateTimstamp) >= wordShowTime)
				{
					SetShowingWordsState(ShowWordsState.Blank);
				}
				break;

			case ShowWordsState.Blank:
				if (currTime - showWordsStateTimstamp >= wordBlankTime)
				{
					SetShowingWordsState(ShowWordsState.ShowingNextButton);
				}
				break;
		}
	}

	private void LogShowWord(string word)
	{
		showWordsLogList.Add(new ShowWordsLogEntry
		{
			word = word,
			startTime = Epoch.Time
		});
	}
	/// <summary>
	/// Closes only an entry that is still open, so calling it twice, or before any word was shown,
	/// does nothing.
	/// </summary>
	private void LogHideWord()
	{
		if (showWordsLogList.Count > 0 && showWordsLogList.Last().endTime == 0.0)
		{
			showWordsLogList.Last().endTime = Epoch.Time;
		}
	}

	/// <summary>
	/// A word still on screen when the stage ends is given the serialisation time as its end, so
	/// every logged entry has both times.
	/// </summary>
	private JsonArray SerializeShowWordLog()
	{
		if (showWordsLogList.Count > 0)
		{
			var lastEntry = showWordsLogList.Last();
			if (lastEntry.endTime == 0.0)
			{
				lastEntry.endTime = Epoch.Time;
			}
		}

		var logJsonArray = new JsonArray();
		foreach (var logListEntry in showWordsLogList)
		{
			logJsonArray.Add(new JsonObject
			{
				["Word"] = logListEntry.word,
				["StartTime"] = logListEntry.startTime,
				["EndTime"] = logListEntry.endTime
			});
		}

		return logJsonArray;
	}

	#endregion

	#region Recall

	/// <summary>
	/// Recording with the button hidden comes first, then recording with a continue button, and
	/// finally Done, which stops the microphone.
	/// </summary>
	private enum RecallState
	{
		Init,
		Recording,
		RecordingWithContinueButton,
		Done
	}

	/// <summary>
	/// Returning on an unchanged state keeps a repeated Done from stopping the recording twice or
	/// resetting the timestamp.
	/// </summary>
	private void SetRecallState(RecallState newRecallState)
	{
		if (recallState == newRecallState)
		{
			return;
		}

		var time = Epoch.Time;
		recallStateTimstamp = time;

		HideAllUI();
		// Recall states re-attach the continue arrow on every transition, because HideAllUI does
		// not move or hide it.
		AttachArrowGameObject();

		var recallStageInfo = baseStageInfo as WordListRecallStageInfo;
		switch (newRecallState)
		{
			case RecallState.Recording:
				StartRecording();

				recordingDotImage.gameObject.SetActive(true);
				recordStatusText.GetComponent<LocalizedText>().SetText(recallStageInfo?.InstructionsText);
				break;

			case RecallState.RecordingWithContinueButton:
				continueButton.gameObject.SetActive(true);
				continueButton.interactable = true;

				recordingDotImage.gameObject.SetActive(true);
				recordStatusText.GetComponent<LocalizedText>().SetText(recallStageInfo?.InstructionsText);
				break;

			case RecallState.Done:
				timesUpText.text = configurationOptions.TimesUpText;
				timesUpText.gameObject.SetActive(true);

				continueButton.gameObject.SetActive(true);
				continueButton.interactable = true;

				StopRecording();
				break;
		}

		recallState = newRecallState;
	}

	/// <summary>
	/// Starting from Init forces SetRecallState past its same-state check, and the first transition
	/// starts the microphone.
	/// </summary>
	private void StartRecall(WordListRecallStageInfo recallStageInfo)
	{
		titleText.text = recallStageInfo.TitleText;

		recallState = RecallState.Init;
		recallStateTimstamp = 0.0f;

		SetRecallState(RecallState.Recording);
	}

	/// <summary>
	/// Opens a new recording: it first waits for the previous file's compression chain, starts a
	/// looping microphone clip, names a new Ogg file, and begins a new chain whose first step
	/// creates the file and compressor in the background.
	/// </summary>
	private void StartRecording()
	{
		// Ensure prev compression covered the previous file completely!
		if (lastCompressTask != null)
		{
			try
			{
				lastCompressTask?.Wait();
			}
			catch (Exception e)
			{
				Debug.LogError($"Exception during {nameof(lastCompressTask)}:\n{e}");
			}

			lastCompressTask = null;
		}

		startRecordingTimestamp = Epoch.Time;
		// The clip is a 3-second ring buffer that keeps looping. UpdateRecording must therefore
		// drain it every frame, before it wraps past unread samples.
		recordingClip = Microphone.Start(null, true, 3, microphoneFreq);
		recordingOffset = 0;

		var loggingName = PlayerData.LoggingName;
		var fileTimestamp = DateTime.Now.ToString("yy_MM_dd_HH_mm_ss");
		// The name combines the logging name, the zero-padded battery and run numbers, and the
		// local start time; for example, battery 2 and run 5 give "_002_005_".
		var filename = $"{loggingName}_{SettingsMenu.BatteryNumber:000}_{SettingsMenu.RunNumber:000}_Recording_{fileTimestamp}.ogg";

		var dirPath = RALNOFENScience.PushLogs
			? LogDirectories.UserStagingDirectory(loggingName)
			: LogDirectories.UserPermanentDirectory(loggingName);
		var filePath = Path.Combine(dirPath, filename);
		recordedClip = new RecordedClipInfo
		{
			startTime = Epoch.Time,
			endTime = 0.0,
			clipName = filename,
			filePath = filePath
		};

		// The file is created off the main thread. Every later step is chained onto this task, so
		// no write can run before the compressor exists.
		lastCompressTask = Task.Run(() => 
		{
			var fileStream = new FileStream(filePath, FileMode.Create);
			var oggCompressor = new OggCompressor(fileStream, 1, microphoneFreq, 0.5f);
			return new RecordingState(fileStream, oggCompressor);
		});
	}

	/// <summary>
	/// Reads only the samples written since the last call and queues them for compression. The
	/// closure captures a new array for each batch, so later batches cannot overwrite one still
	/// waiting in the chain.
	/// </summary>
	private void UpdateRecording()
	{
		if(recordingClip == null)
		{
			return;
		}

		var offset = Microphone.GetPosition(null);
		var count = 0;
		// Normal case: the write position has moved forward since the last read, so the count is
		// the difference. Equal positions mean nothing new, and count stays 0.
		if(recordingOffset < offset)
		{
			count = offset - recordingOffset;
		}
		else if(recordingOffset > offset)
		{
			// The write position has wrapped around. With 132300 samples, a previous offset of
			// 130000 and a current one of 2000 give 132300 − 130000 + 2000 = 4300 samples.
			count = recordingClip.samples - recordingOffset + offset;
		}

		if(count > 0)
		{
			var samples = new float[count];
			// For the wrapped case this depends on AudioClip.GetData continuing from the start of
			// the clip when the read runs past its end.
			recordingClip.GetData(samples, recordingOffset);
			recordingOffset = offset;

			// The clip's end time moves forward only when samples actually arrive, so it marks the
			// last audio captured.
			recordedClip.endTime = Epoch.Time;
			QueueCompressTask(recordingState => recordingState.OggCompressor.CompressSamples(samples));
		}
	}

	/// <summary>
	/// Stops the microphone and destroys the clip at once. Closing the file is queued at the end of
	/// the chain, after all pending sample batches, so their data reaches the file first.
	/// </summary>
	private void StopRecording()
	{
		if (recordingClip != null)
		{
			Microphone.End(null);
			Destroy(recordingClip);
			recordingClip = null;

			QueueCompressTask(recordingState => recordingState.Dispose());
		}
	}

	private void UpdateRecall(WordListRecallStageInfo recallStageInfo)
	{
		UpdateRecording();

		var currTime = Epoch.Time;
		switch (recallState)
		{
			case RecallState.Recording:
				// ShowDoneButtonDelay is multiplied by 1000 before comparing. A delay of 5 shows
				// the continue button 5000 units after Recording was entered.
				if((currTime - recallStateTimstamp) > (recallStageInfo.ShowDoneButtonDelay * 1000.0))
				{
					SetRecallState(RecallState.RecordingWithContinueButton);
				}
				break;

			case RecallState.RecordingWithContinueButton:
				// This limit is measured from the start of recording, not from when the button
				// appeared. A limit of 60 ends recording 60000 units after it began, including the
				// earlier button-hidden phase.
				if ((currTime - startRecordingTimestamp) > (recallStageInfo.RecallTimeLimit * 1000.0))
				{
					SetRecallState(RecallState.Done);
				}
				break;
		}
	}

	/// <summary>
	/// Queue a compression operation on a background thread. Operations will execute in the order added.
	/// </summary>
	private void QueueCompressTask(Action<RecordingState> action)
	{
		// Requires a chain already begun by StartRecording. Because of OnlyOnRanToCompletion, a
		// fault in one link cancels every later link, and the next Wait throws, which the callers
		// catch and log.
		lastCompressTask = lastCompressTask.ContinueWith(
			prevTask =>
			{
				var recordingState = prevTask.Result;
				action(recordingState);
				return recordingState;
			},
			TaskContinuationOptions.OnlyOnRanToCompletion |
			TaskContinuationOptions.RunContinuationsAsynchronously);
	}

	#endregion

	#region Recognition

	/// <summary>
	/// displayTime is when the word last became visible, and answerTime is when the button was
	/// pressed. Their difference feeds the stats accumulators.
	/// </summary>
	private struct RecognitionWordResult
	{
		public readonly string word;
		public readonly double displayTime;
		public readonly double answerTime;
		public readonly bool isCorrect;
		public readonly bool isYes;

		public RecognitionWordResult(string word, double displayTime, double answerTime, bool isCorrect, bool isYes)
		{
			this.word = word;
			this.displayTime = displayTime;
			this.answerTime = answerTime;
			this.isCorrect = isCorrect;
			this.isYes = isYes;
		}
	}

	/// <summary>
	/// Accumulates reaction times into overlapping groups: all answers, correct or incorrect, yes
	/// or no, and each correctness paired with each button. The counts therefore add up two ways:
	/// NumAnswers equals correct plus incorrect, and also yes plus no.
	/// </summary>
	private class RecognitionStats
	{
		public List<RecognitionWordResult> WordResults { get; } = new List<RecognitionWordResult>();

		public StatsAccumulator TimeBeforeAnswerStats { get; private set; } = new StatsAccumulator();
		public StatsAccumulator TimeCorrectAnswerStats { get; private set; } = new StatsAccumulator();
		public StatsAccumulator TimeIncorrectAnswerStats { get; private set; } = new StatsAccumulator();

		public StatsAccumulator TimeBeforeYesAnswerStats { get; private set; } = new StatsAccumulator();
		public StatsAccumulator TimeBeforeNoAnswerStats { get; private set; } = new StatsAccumulator();

		public StatsAccumulator TimeBeforeCorrectYesAnswerStats { get; private set; } = new StatsAccumulator();
		public StatsAccumulator TimeBeforeCorrectNoAnswerStats { get; private set; } = new StatsAccumulator();
		public StatsAccumulator TimeBeforeIncorrectYesAnswerStats { get; private set; } = new StatsAccumulator();
		public StatsAccumulator TimeBeforeIncorrectNoAnswerStats { get; private set; } = new StatsAccumulator();

		/// <summary>
		/// A value of 0.0 means no answer has been recorded yet. Both values stay 0.0 if the stage
		/// ends without any answer.
		/// </summary>
		public double FirstAnswerTime { get; private set; }
		public double LastAnswerTime { get; private set; }

		public JsonObject Serialized
		{
			get
			{
				return new JsonObject
				{
					["NumAnswers"] = TimeBeforeAnswerStats.Count,
					["NumCorrectAnswers"] = TimeCorrectAnswerStats.Count,
					["NumIncorrectAnswers"] = TimeIncorrectAnswerStats.Count,
					["NumYesAnswers"] = TimeBeforeYesAnswerStats.Count,
					["NumNoAnswers"] = TimeBeforeNoAnswerStats.Count,
					["NumCorrectYesAnswers"] = TimeBeforeCorrectYesAnswerStats.Count,
					["NumCorrectNoAnswers"] = TimeBeforeCorrectNoAnswerStats.Count,
					["NumIncorrectYesAnswers"] = TimeBeforeIncorrectYesAnswerStats.Count,
					["NumIncorrectNoAnswers"] = TimeBeforeIncorrectNoAnswerStats.Count,
					["TimeBeforeAnswerAvg"] = TimeBeforeAnswerStats.Mean,
					["TimeBeforeAnswerStdDev"] = TimeBeforeAnswerStats.StdDev,
					["TimeBeforeCorrectAnswerAvg"] = TimeCorrectAnswerStats.Mean,
					["TimeBeforeCorrectAnswerStdDev"] = TimeCorrectAnswerStats.StdDev,
					["TimeBeforeIncorrectAnswerAvg"] = TimeIncorrectAnswerStats.Mean,
					["TimeBeforeIncorrectAnswerStdDev"] = TimeIncorrectAnswerStats.StdDev,
					["TimeBeforeYesAnswerAvg"] = TimeBeforeYesAnswerStats.Mean,
					["TimeBeforeYesAnswerStdDev"] = TimeBeforeYesAnswerStats.StdDev,
					["TimeBeforeNoAnswerAvg"] = TimeBeforeNoAnswerStats.Mean,
					["TimeBeforeNoAnswerStdDev"] = TimeBeforeNoAnswerStats.StdDev,
					["TimeBeforeCorrectYesAnswerAvg"] = TimeBeforeCorrectYesAnswerStats.Mean,
					["TimeBeforeCorrectYesAnswerStdDev"] = TimeBeforeCorrectYesAnswerStats.StdDev,
					["TimeBeforeCorrectNoAnswerAvg"] = TimeBeforeCorrectNoAnswerStats.Mean,
					["TimeBeforeCorrectNoAnswerStdDev"] = TimeBeforeCorrectNoAnswerStats.StdDev,
					["TimeBeforeIncorrectYesAnswerAvg"] = TimeBeforeIncorrectYesAnswerStats.Mean,
					["TimeBeforeIncorrectYesAnswerStdDev"] = TimeBeforeIncorrectYesAnswerStats.StdDev,
					["TimeBeforeIncorrectNoAnswerAvg"] = TimeBeforeIncorrectNoAnswerStats.Mean,
					["TimeBeforeIncorrectNoAnswerStdDev"] = TimeBeforeIncorrectNoAnswerStats.StdDev,
					["WordResults"] = WordResultsSerialized,
				};
			}
		}

		public JsonArray WordResultsSerialized
		{
			get
			{
				var json = new JsonArray();
				foreach (var result in WordResults)
				{
					json.Add(new JsonObject
					{
						["Word"] = result.word,
						["DisplayTime"] = result.displayTime,
						["AnswerTime"] = result.answerTime,
						["IsCorrect"] = result.isCorrect,
						["IsYes"] = result.isYes,
					});
				}
				return json;
			}
		}

		/// <summary>
		/// Each answer goes into three accumulators: the overall one, one by correctness and one by
		/// button. A correct yes, for instance, lands in all, correct, correct-yes and yes.
		/// </summary>
		public void RecordAnswer(string word, double lastWordDisplayTime, bool isCorrect, bool isYes)
		{
			var answerTime = Epoch.Time;
			WordResults.Add(new RecognitionWordResult(word, lastWordDisplayTime, answerTime, isCorrect, isYes));

			if (FirstAnswerTime == 0.0)
			{
				FirstAnswerTime = answerTime;
			}

			LastAnswerTime = answerTime;

			// Time before answer is the answer time minus the time the word appeared. A word shown
			// at 10000 and answered at 11250 records 1250.
			var timeBeforeAnswer = answerTime - lastWordDisplayTime;
			TimeBeforeAnswerStats.Append(timeBeforeAnswer);
			if (isCorrect)
			{
				TimeCorrectAnswerStats.Append(timeBeforeAnswer);
				if (isYes)
				{
					TimeBeforeCorrectYesAnswerStats.Append(timeBeforeAnswer);
				}
				else
				{
					TimeBeforeCorrectNoAnswerStats.Append(timeBeforeAnswer);
				}
			}
			else
			{
				TimeIncorrectAnswerStats.Append(timeBeforeAnswer);
				if (isYes)
				{
					TimeBeforeIncorrectYesAnswerStats.Append(timeBeforeAnswer);
				}
				else
				{
					TimeBeforeIncorrectNoAnswerStats.Append(timeBeforeAnswer);
				}
			}
			if (isYes)
			{
				TimeBeforeYesAnswerStats.Append(timeBeforeAnswer);
			}
			else
			{
				TimeBeforeNoAnswerStats.Append(timeBeforeAnswer);
			}
		}
	}

	/// <summary>
	/// Resets all recognition state and shows the first word straight away. Later words reappear
	/// through UpdateRecognition after each answer.
	/// </summary>
	private void StartRecognition(WordListRecognitionStageInfo recognitionStageInfo)
	{
		titleText.text = configurationOptions.RecognitionTitleText;
		recognitionStats = new RecognitionStats();
		lastWord = "";
		lastWordDisplayTime = 0.0;
		lastButtonPressTime = 0.0;

		// A custom order reads words and their correct flags from the stage info; other orders
		// take a list from WordListPicker.
		var wordOrderType = SerializationManager.ParseRecognitionWordOrderType(recognitionStageInfo.WordOrder);
		recognitionUsesCustomWordList = wordOrderType == RecognitionWordOrderType.Custom;
		if (recognitionUsesCustomWordList)
		{
			taskWordsEnumerator = GetCustomRecognitionWordList().GetEnumerator();
		}
		else
		{
			taskWordsEnumerator = WordListPicker.GetRecognitionWordList(wordOrderType).GetEnumerator();
		}

		// An empty or missing word list ends the stage with no answers, and the stats still log
		// their zero counts.
		if(taskWordsEnumerator != null && taskWordsEnumerator.MoveNext())
		{
			wordText.gameObject.SetActive(true);
			yesButton.gameObject.SetActive(true);
			noButton.gameObject.SetActive(true);
			wordText.text = lastWord = taskWordsEnumerator.Current;
			lastWordDisplayTime = Epoch.Time;
		}
		else
		{
			finishTask = true;
		}
	}

	/// <summary>
	/// Lazy like GetCustomWordList: it yields the stage's words in stage order, or nothing if the
	/// stage info has another type.
	/// </summary>
	private IEnumerable<string> GetCustomRecognitionWordList()
	{
		if (baseStageInfo is WordListRecognitionStageInfo recognitionStageInfo)
		{
			foreach (var element in recognitionStageInfo.Words.ToList())
			{
				yield return element.Word;
			}
		}
	}

	/// <summary>
	/// Says whether the word belongs to the list the user should answer YES to. For a custom list,
	/// the first element with a matching word decides, and a word not found counts as not
	/// belonging.
	/// </summary>
	bool IsCorrectRecognitionWord(string word)
	{
		if(!recognitionUsesCustomWordList)
		{
			return WordListPicker.IsFixedWord(word);
		}
		if (baseStageInfo is WordListRecognitionStageInfo recognitionStageInfo)
		{
			var wordElement = recognitionStageInfo.Words.FirstOrDefault(element => element.Word == word);
			return wordElement?.IsCorrect ?? false;
		}
		return false;
	}

	/// <summary>
	/// Ends the pause that follows an answer once more than 500 units have passed. The next word is
	/// shown again, the buttons are re-enabled, and timing restarts from this moment.
	/// </summary>
	private void UpdateRecognition(WordListRecognitionStageInfo recognitionStageInfo)
	{
		if (lastButtonPressTime > 0.0 && Epoch.Time - lastButtonPressTime > 500.0)
		{
			yesButton.interactable = true;
			noButton.interactable = true;
			yesButton.GetComponentInChildren<Text>().color = yesButtonTextColor;
			noButton.GetComponentInChildren<Text>().color = noButtonTextColor;
			wordText.gameObject.SetActive(true);
			lastWordDisplayTime = Epoch.Time;

			lastButtonPressTime = 0.0;
		}
	}

	private void YesButtonPressed()
	{
		ContinueRecognition(true);
	}

	private void NoButtonPressed()
	{
		ContinueRecognition(false);
	}

	/// <summary>
	/// Records the answer and then either starts the pause before the next word or ends the stage.
	/// The next word's text is set now but stays hidden until UpdateRecognition.
	/// </summary>
	private void ContinueRecognition(bool isYes)
	{
		// An answer is correct when the button matches membership: YES on a listed word or NO on
		// an unlisted word is correct, and the other two combinations are incorrect.
		var correct = isYes == IsCorrectRecognitionWord(wordText.text);
		recognitionStats.RecordAnswer(lastWord, lastWordDisplayTime, correct, isYes);

		if (taskWordsEnumerator.MoveNext())
		{
			yesButton.interactable = false;
			noButton.interactable = false;
			yesButton.GetComponentInChildren<Text>().color = Color.gray;
			noButton.GetComponentInChildren<Text>().color = Color.gray;
			wordText.text = lastWord = taskWordsEnumerator.Current;
			wordText.gameObject.SetActive(false);
			lastButtonPressTime = Epoch.Time;
		}
		else
		{
			wordText.gameObject.SetActive(false);
			yesButton.gameObject.SetActive(false);
			noButton.gameObject.SetActive(false);
			finishTask = true;
		}
	}

	#endregion

	#region Playback

	private enum PlaybackState
	{
		Init,
		PlayingClip,
		Recording,
		RecordingWithContinueButton,
		Done
	}

	/// <summary>
	/// PlayingClip lasts until the prompt audio stops, then recording starts. A missing stream ends
	/// the stage immediately, without recording.
	/// </summary>
	private void StartPlayback(WordListPlayAudioStageInfo playAudioStageInfo)
	{
		playbackState = PlaybackState.Init;
		titleText.text = playAudioStageInfo.TitleText;

		var stream = playAudioStageInfo.AudioType.AudioStream;
		if (stream == null)
		{
			Debug.LogError("Failed to load audio stream for playback!");
			SetPlaybackState(PlaybackState.Done);
			FinishTask();
			return;
		}

		clipPlayer.PlayStream(stream);
		SetPlaybackState(PlaybackState.PlayingClip);
	}

	/// <summary>
	/// Every transition restamps the state time, and Recording starts the microphone on entry. Done
	/// shows the completed text and stops recording; if recording never started, that stop does
	/// nothing.
	/// </summary>
	private void SetPlaybackState(PlaybackState state)
	{
		playbackState = state;
		playbackStateTimestamp = Epoch.Time;

		HideAllUI();

		var playbackStageInfo = baseStageInfo as WordListPlayAudioStageInfo;
		switch (playbackState)
		{
			case PlaybackState.PlayingClip:
				recordStatusText.GetComponent<LocalizedText>().SetText(playbackStageInfo.PlaybackText);
				break;
			case PlaybackState.Recording:
				StartRecording();
				recordingDotImage.gameObject.SetActive(true);
				recordStatusText.GetComponent<LocalizedText>().SetText(playbackStageInfo.RecordingText);
				break;
			case PlaybackState.RecordingWithContinueButton:
				continueButton.gameObject.SetActive(true);
				continueButton.interactable = true;
				recordingDotImage.gameObject.SetActive(true);
				recordStatusText.GetComponent<LocalizedText>().SetText(playbackStageInfo.RecordingText);
				break;
			case PlaybackState.Done:
				timesUpText.text = playbackStageInfo.CompletedText;
				timesUpText.gameObject.SetActive(true);

				continueButton.gameObject.SetActive(true);
				continueButton.interactable = true;

				StopRecording();
				break;
		}
	}

	/// <summary>
	/// MinimumRecordingTime is scaled by 1000 and measured from entering Recording.
	/// MaximumRecordingTime is measured from the start of recording, so with 10 and 30 the button
	/// appears at 10000 and recording ends at 30000.
	/// </summary>
	private void UpdatePlayback(WordListPlayAudioStageInfo playAudioStageInfo)
	{
		UpdateRecording();

		var currTime = Epoch.Time;
		switch (playbackState)
		{
			case PlaybackState.PlayingClip:
				if (!clipPlayer.IsPlaying)
				{
					SetPlaybackState(PlaybackState.Recording);
				}
				break;

			case PlaybackState.Recording:
				if ((currTime - playbackStateTimestamp) > (playAudioStageInfo.MinimumRecordingTime * 1000.0))
				{
					SetPlaybackState(PlaybackState.RecordingWithContinueButton);
				}
				break;

			case PlaybackState.RecordingWithContinueButton:
				if ((currTime - startRecordingTimestamp) > (playAudioStageInfo.MaximumRecordingTime * 1000.0))
				{
					SetPlaybackState(PlaybackState.Done);
				}
				break;
		}
	}

	#endregion

	#region Word Pair Training

	private enum WordPairTrainingState
	{
		Init,
		PlayingWords,
		WaitingBetweenWords,
		Done
	}

	/// <summary>
	/// The last-word time starts at the stage start, so the first pair plays only after a full
	/// TimeBetweenPairsMS gap.
	/// </summary>
	private void StartTrainWordPair(WordListWordPairStageInfo trainWordPairStageInfo)
	{
		wordPairTrainingState = WordPairTrainingState.Init;

		titleText.text = trainWordPairStageInfo.TitleText;

		recordStatusText.GetComponent<LocalizedText>().SetText(trainWordPairStageInfo.PlaybackText);

		wordPairTrainingLastWordTime = Epoch.Time;
		wordPairTrainingEnum = ACTLibrary.GetTrainingWordPairs(ACTLibrary.GetWordPairOrderIndex(trainWordPairStageInfo.WordPairOrder)).GetEnumerator();
		wordPairTrainingLogArray = new JsonArray();
	}

	/// <summary>
	/// Alternates between waiting TimeBetweenPairsMS after the previous pair ended and playing one
	/// pair. It finishes when PlayNextWordPair has nothing left.
	/// </summary>
	private void UpdateTrainWordPair(WordListWordPairStageInfo trainWordPairStageInfo)
	{
		if (wordPairTrainingState == WordPairTrainingState.Done || finishTask)
		{
			return;
		}

		var currTime = Epoch.Time;
		switch (wordPairTrainingState)
		{
			case WordPairTrainingState.Init:
			case WordPairTrainingState.WaitingBetweenWords:
				if ((currTime - wordPairTrainingLastWordTime) >= trainWordPairStageInfo.TimeBetweenPairsMS)
				{
					if(!PlayNextWordPair(trainWordPairStageInfo))
					{
						wordPairTrainingState = WordPairTrainingState.Done;
						finishTask = true;
					}
				}
				break;

			case WordPairTrainingState.PlayingWords:
				if (!clipPlayer.IsPlaying)
				{
					wordPairTrainingState = WordPairTrainingState.WaitingBetweenWords;
					wordPairTrainingLastWordTime = Epoch.Time;
				}
				break;
		}
	}

	/// <summary>
	/// Plays both words of a pair as one stream: the first clip, then silence, then the second
	/// clip. A Word1/Word2 log entry is appended with the expected onset times. It returns false,
	/// and drops the enumerator, once the pairs run out.
	/// </summary>
	private bool PlayNextWordPair(WordListWordPairStageInfo trainWordPairStageInfo)
	{
		if(wordPairTrainingEnum == null || !wordPairTrainingEnum.MoveNext())
		{
			wordPairTrainingEnum = null;
			return false;
		}

		var wordPair = wordPairTrainingEnum.Current;

		var clip1 = wordPair.Item1.stream;
		var clip2 = wordPair.Item2.stream;

		var clip1Duration = clip1.Duration();
		// The silence is chosen so the second word starts TimeBetweenWordsMS after the first, with
		// a floor of 0.1 s. For 1500 ms and a 0.8 s clip it is 0.7 s, or 30870 samples at 44100
		// Hz; a 2 s clip gets 0.1 s.
		var spaceBetweenWordsInSeconds = Math.Max(trainWordPairStageInfo.TimeBetweenWordsMS / 1000.0 - clip1Duration, 0.1);
		var sampleDuration = (int) (clip1.SamplingRate * spaceBetweenWordsInSeconds);

		var silence = new SilenceStream(clip1.Channels, sampleDuration);
		var stream = new StreamConcatenator(clip1, silence, clip2);

		clipPlayer.PlayStream(stream, false);
		wordPairTrainingState = WordPairTrainingState.PlayingWords;

		// Word2Timestamp adds the first clip's length and the silence, both converted from
		// seconds, to the start time.
		wordPairTrainingLogArray.Add(new JsonObject
		{
			["Word1"] = ExtractWordPairName(wordPair.Item1.filename),
			["Word1Timestamp"] = Epoch.Time,
			["Word2"] = ExtractWordPairName(wordPair.Item2.filename),
			["Word2Timestamp"] = Epoch.Time + clip1Duration * 1000.0 + spaceBetweenWordsInSeconds * 1000.0
		});

		return true;
	}

	/// <summary>
	/// Returns the text after the first hyphen, or the whole name if there is none: "03-apple"
	/// gives "apple", and "a-b-c" gives "b-c". It is also used for image texture names.
	/// </summary>
	private static string ExtractWordPairName(string filename)
	{
		var index = filename.IndexOf('-');
		if(index < 0)
		{
			return filename;
		}
		return filename.Substring(index + 1);
	}

	#endregion

	#region Word Pair Recall

	/// <summary>
	/// For each word: play it (PlayingWord), record the answer (Recording), and wait for the file
	/// to be written (Saving), then move to the next word. Done is reached when the enumerator runs
	/// out.
	/// </summary>
	private enum WordPairRecallState
	{
		Init,
		PlayingWord,
		Recording,
		Saving,
		Done
	}

	/// <summary>
	/// Entering PlayingWord at once advances to the first word, or goes to Done if there are none.
	/// </summary>
	private void StartRecallWordPair(WordListWordPairRecallStageInfo recallWordPairStageInfo)
	{
		wordPairRecallState = WordPairRecallState.Init;

		titleText.text = recallWordPairStageInfo.TitleText;

		recordStatusText.GetComponent<LocalizedText>().SetText(recallWordPairStageInfo.PlaybackText);

		wordPairRecallEnum = ACTLibrary.GetRecallWords(ACTLibrary.GetWordPairOrderIndex(recallWordPairStageInfo.WordPairOrder)).GetEnumerator();
		wordPairRecallRecordings = new List<RecordedClipInfo>(8);
		wordPairRecallLogArray = new JsonArray();

		SetRecallWordPairState(WordPairRecallState.PlayingWord);
	}

	private void SetRecallWordPairState(WordPairRecallState state)
	{
		// Leaving Recording for any state closes out that recording. It is logged with the
		// expected word, copied into the list, and recordedClip is reset, so FinishTask does not
		// upload it a second time.
		var isRecordingState = wordPairRecallState == WordPairRecallState.Recording;
		if (isRecordingState)
		{
			wordPairRecallLogArray.Add(new JsonObject
				{
					["Type"] = "Record",
					["StartTime"] = recordedClip.startTime,
					["EndTime"] = recordedClip.endTime,
					["Name"] = recordedClip.clipName,
					["ExpectedWord"] = ExtractWordPairName(wordPairRecallEnum.Current.Item2)
				});

			wordPairRecallRecordings.Add(recordedClip);
			recordedClip = new RecordedClipInfo();

			StopRecording();
		}

		wordPairRecallState = state;
		wordPairRecallStateTimestamp = Epoch.Time;

		HideAllUI();

		var stageInfo = baseStageInfo as WordListWordPairRecallStageInfo;
		switch (wordPairRecallState)
		{
			case WordPairRecallState.PlayingWord:
				if (wordPairRecallEnum != null && wordPairRecallEnum.MoveNext())
				{
					recordStatusText.GetComponent<LocalizedText>().SetText(stageInfo.PlaybackText);

					var clip = wordPairRecallEnum.Current.Item1;
					var stream = clip.stream;

					// PlaybackSilenceTime is in milliseconds and is prepended as silence: 500
					// gives 0.5 s, or 22050 samples at 44100 Hz.
					var spaceBeforeInSeconds = stageInfo.PlaybackSilenceTime / 1000.0;
					var sampleDuration = (int)(stream.SamplingRate * spaceBeforeInSeconds);

					var silence = new SilenceStream(stream.Channels, sampleDuration);
					var newStream = new StreamConcatenator(silence, stream);

					clipPlayer.PlayStream(newStream, false);

					// EndTime adds the word clip's own duration, converted from seconds, to the
					// time playback was started.
					wordPairRecallLogArray.Add(new JsonObject
					{
						["Type"] = "Play",
						["StartTime"] = Epoch.Time,
						["EndTime"] = Epoch.Time + stream.Duration() * 1000.0,
						["Word"] = ExtractWordPairName(clip.filename)
					});
				}
				else
				{
					// The recursive call finds the state at PlayingWord, not Recording, so it logs
					// nothing and only raises finishTask.
					wordPairRecallEnum = null;
					SetRecallWordPairState(WordPairRecallState.Done);
				}

				break;

			case WordPairRecallState.Recording:
				StartRecording();

				recordingDotImage.gameObject.SetActive(true);
				recordStatusText.GetComponent<LocalizedText>().SetText(stageInfo.RecordingText);
				break;

			case WordPairRecallState.Done:
				finishTask = true;
				break;
		}
	}

	/// <summary>
	/// Returning while finishing stops the state machine from starting another word or recording
	/// while the stage is being closed.
	/// </summary>
	private void UpdateRecallWordPair(WordListWordPairRecallStageInfo recallWordPairStageInfo)
	{
		if (finishTask)
		{
			return;
		}

		UpdateRecording();

		var currTime = Epoch.Time;
		switch (wordPairRecallState)
		{
			case WordPairRecallState.Init:
			case WordPairRecallState.Done:
				return;

			case WordPairRecallState.PlayingWord:
				if (!clipPlayer.IsPlaying)
				{
					SetRecallWordPairState(WordPairRecallState.Recording);
				}
				break;

			case WordPairRecallState.Recording:
				// RecordTime is compared unscaled against the Epoch.Time difference, unlike the
				// recording limits of the other stages.
				if ((currTime - wordPairRecallStateTimestamp) >= recallWordPairStageInfo.RecordTime)
				{
					SetRecallWordPairState(WordPairRecallState.Saving);
				}
				break;

			// The next word waits until the previous file's chain has completed, so each recording
			// is fully written before the next one opens.
			case WordPairRecallState.Saving:
				if (lastCompressTask != null && lastCompressTask.IsCompleted)
				{
					try
					{
						lastCompressTask?.Wait();
					}
					catch (Exception e)
					{
						Debug.LogError($"Exception during {nameof(lastCompressTask)}:\n{e}");
					}

					lastCompressTask = null;
				}

				if (lastCompressTask == null)
				{
					SetRecallWordPairState(WordPairRecallState.PlayingWord);
				}
				break;
		}
	}

	#endregion

	#region Boston Naming

	/// <summary>
	/// The first image is fetched before the first call, so SetNextBostonNamingImage can show it
	/// and look one ahead. An empty set ends the stage at once.
	/// </summary>
	private void StartBostonNaming(WordListBostonImagesStageInfo bostonImagesStageInfo)
	{
		titleText.text = bostonImagesStageInfo.TitleText;

		var setIndex = ACTLibrary.GetBostonSetIndex(bostonImagesStageInfo.ImageSet);
		bostonNamingEnumerator = ACTLibrary.GetBostonImages(setIndex, bostonImagesStageInfo.UseNewImages).GetEnumerator();
		bostonNamingHasNext = bostonNamingEnumerator != null && bostonNamingEnumerator.MoveNext();
		bostonNamingRecordings = new List<RecordedClipInfo>(23);
		bostonNamingLogArray = new JsonArray();

		if (!SetNextBostonNamingImage(bostonImagesStageInfo))
		{
			finishTask = true;
		}
	}

	/// <summary>
	/// While recording, it enforces the time limit and reveals the continue button. Once recording
	/// has stopped, it waits for the file to be written and then shows the next image or ends the
	/// stage.
	/// </summary>
	private void UpdateBostonNaming(WordListBostonImagesStageInfo bostonImagesStageInfo)
	{
		if (finishTask)
		{
			return;
		}

		UpdateRecording();

		if(recordingClip != null)
		{
			var currTime = Epoch.Time;
			var currRecordingTime = (currTime - startRecordingTimestamp);
			// RecordTime is scaled by 1000. The continue button appears 2000 units into recording,
			// labelled with the next-image text if another image follows, and with the continue
			// text otherwise.
			if (currRecordingTime >= (bostonImagesStageInfo.RecordTime * 1000.0))
			{
				StopCurrentBostonNamingImage();
			}
			else if (currRecordingTime >= 2000 && !continueButton.gameObject.activeSelf)
			{
				if (bostonNamingHasNext)
				{
					continueButton.GetComponent<LocalizedButton>().SetText(bostonImagesStageInfo.NextButtonText);
				}
				else
				{
					continueButton.GetComponent<LocalizedButton>().SetText(configurationOptions.ContinueButtonText);
				}
				continueButton.gameObject.SetActive(true);
				continueButton.interactable = true;
			}
		}

		// The clip is null only after StopCurrentBostonNamingImage, which makes this the step
		// between two images.
		if(recordingClip == null)
		{
			if(lastCompressTask != null && lastCompressTask.IsCompleted)
			{
				try
				{
					lastCompressTask?.Wait();
				}
				catch (Exception e)
				{
					Debug.LogError($"Exception during {nameof(lastCompressTask)}:\n{e}");
				}

				lastCompressTask = null;
			}

			if(lastCompressTask == null && !SetNextBostonNamingImage(bostonImagesStageInfo))
			{
				finishTask = true;
			}
		}
	}

	/// <summary>
	/// Shows the current image and starts recording for it, then advances the lookahead. It returns
	/// false when no image remains.
	/// </summary>
	private bool SetNextBostonNamingImage(WordListBostonImagesStageInfo bostonImagesStageInfo)
	{
		if(!bostonNamingHasNext)
		{
			return false;
		}

		stimulusImage.texture = bostonNamingEnumerator.Current;
		stimulusImage.gameObject.SetActive(true);

		var imageRectTransform = stimulusImage.GetComponent<RectTransform>();
		// The image's top offset is reset every time, so a squeeze applied for one image's caption
		// does not carry over to the next.
		imageRectTransform.offsetMax = Vector2.zero;

		if (!string.IsNullOrWhiteSpace(bostonImagesStageInfo.ImageCaption))
		{
			timesUpText.text = bostonImagesStageInfo.ImageCaption;
			timesUpText.gameObject.SetActive(true);

			var imagePaperBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(paperBackground, imageRectTransform);
			var imageHeight = imagePaperBounds.size.y;

			var captionRectTransform = timesUpText.GetComponent<RectTransform>();
			var captionPaperBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(paperBackground, captionRectTransform);
			var captionHeight = captionPaperBounds.size.y;

			// Space left for the caption is the paper height minus the image height. With paper
			// 1000, image 900 and caption 150, the 100 available is 50 short, so the image top
			// moves down by 50.
			var siblingHeight = paperBackground.rect.height - imageHeight;
			if (siblingHeight < captionHeight)
			{
				imageRectTransform.offsetMax = new Vector2(0, (siblingHeight - captionHeight));
			}
		}
		else
		{
			timesUpText.gameObject.SetActive(false);
		}

		recordingDotImage.gameObject.SetActive(true);
		StartRecording();

		bostonNamingHasNext = bostonNamingEnumerator.MoveNext();

		return true;
	}

	/// <summary>
	/// Closes the current image's recording: logs it, stores a copy, resets recordedClip and hides
	/// the UI. UpdateBostonNaming then advances once the file is written.
	/// </summary>
	private void StopCurrentBostonNamingImage()
	{
		// Guarded by the live clip, so a continue press and the time limit landing together log
		// the image only once.
		if(recordingClip != null)
		{
			bostonNamingLogArray.Add(new JsonObject
			{
				["StartTime"] = recordedClip.startTime,
				["EndTime"] = recordedClip.endTime,
				["Image"] = ExtractWordPairName(stimulusImage.texture.name),
				["RecordingName"] = recordedClip.clipName
			});

			bostonNamingRecordings.Add(recordedClip);
			recordedClip = new RecordedClipInfo();

			StopRecording();
			HideAllUI();
		}
	}

	#endregion

	#region Multiple Choice

	/// <summary>
	/// Only resets state and requests the word JSON. The first trial is applied later by
	/// UpdateMultipleChoice, once the download callback has stored the data.
	/// </summary>
	private void StartMultipleChoice(WordListMultipleChoiceStageInfo multipleChoiceStageInfo)
	{
		titleText.text = multipleChoiceStageInfo.TitleText;

		if (!string.IsNullOrWhiteSpace(multipleChoiceStageInfo.InstructionsText))
		{
			multipleChoiceInstructionsText.text = multipleChoiceStageInfo.InstructionsText;
			multipleChoiceInstructionsText.gameObject.SetActive(true);
		}

		multipleChoiceData = null;
		multipleChoiceStarted = false;
		multipleChoiceIndex = 0;
		multipleChoiceAnswers.Clear();
		
		downloadCache.GetURL(
			multipleChoiceStageInfo.WordsJsonURL,
			data =>
			{
				// Expects a JSON object whose "words" array holds trial objects with "prompt",
				// "correct" and "choices" entries.
				var json = (JsonObject) JsonReader.Parse(Encoding.UTF8.GetString(data));
				multipleChoiceData = (JsonArray) json["words"];
			},
			error =>
			{
				Debug.LogError($"Failed to download multiple choice word list: {error}");
				finishTask = true;
			});
	}

	/// <summary>
	/// Waits for the downloaded data, then applies the first trial once. Later trials are applied
	/// by MultipleChoiceNextAnswer from the continue button.
	/// </summary>
	private void UpdateMultipleChoice(WordListMultipleChoiceStageInfo multipleChoiceStageInfo)
	{
		if (finishTask)
		{
			return;
		}

		if (multipleChoiceData == null)
		{
			return;
		}

		if (!multipleChoiceStarted)
		{
			var trial = (JsonObject) multipleChoiceData[0];

			MultipleChoiceApplyAnswers(trial);

			multipleChoiceIndex = 0;
			multipleChoiceStarted = true;
		}
	}

	/// <summary>
	/// Makes every answer button tappable again, hides the Correct and Incorrect children, and
	/// hides continue until an answer is chosen.
	/// </summary>
	private void ResetAnswerButtons()
	{
		foreach (var ansBtn in answerButtons)
		{
			ansBtn.interactable = true;

			var incorrect = ansBtn.transform.Find("Incorrect");
			if (incorrect != null)
			{
				incorrect.gameObject.SetActive(false);
			}

			var correct = ansBtn.transform.Find("Correct");
			if (correct != null)
			{
				correct.gameObject.SetActive(false);
			}
		}

		continueButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Compares the tapped button's text with the correct answer. A wrong answer on a practice
	/// stage shows feedback; any other tap just marks the selection and offers continue.
	/// </summary>
	private void AnswerButtonPressed(Button selectedButton)
	{
		var multipleChoiceStageInfo = baseStageInfo as WordListMultipleChoiceStageInfo;
		var practice = multipleChoiceStageInfo != null && multipleChoiceStageInfo.Practice;

		multipleChoiceSelectedAnswer = selectedButton.GetComponentInChildren<Text>().text;
		var correct = multipleChoiceSelectedAnswer == multipleChoiceCorrectAnswer;

		if (practice && !correct) // Only give feedback on the practice trial.
		{
			// Disable continue button until the user clicks the correct answer.
			continueButton.interactable = false;
			continueButton.gameObject.SetActive(false);

			// Display feedback and disable the selected button
			foreach (var ansBtn in answerButtons)
			{
				var ansText = ansBtn.GetComponentInChildren<Text>();
				var incorrect = ansBtn.transform.Find("Incorrect");
				if (incorrect != null)
				{
					incorrect.gameObject.SetActive(ansBtn == selectedButton);
				}

				var correct2 = ansBtn.transform.Find("Correct");
				if (correct2 != null)
				{
					correct2.gameObject.SetActive(ansText.text == multipleChoiceCorrectAnswer);
				}

				ansBtn.interactable = ansBtn != selectedButton;
			}

			// A wrong practice answer is logged here. The final selection is logged again by
			// MultipleChoiceNextAnswer, so a practice trial with one wrong tap yields two entries.
			multipleChoiceAnswers.Add(new MultipleChoiceAnswer(
				answerTime: Epoch.Time - multipleChoicePresentAnswerTime,
				question: multipleChoiceQuestion,
				answer: multipleChoiceSelectedAnswer,
				isCorrect: multipleChoiceCorrectAnswer == multipleChoiceSelectedAnswer));
		}
		else
		{
			// Outside practice feedback, only the selected button is disabled. The user can still
			// change the choice, and the selection held when continue is pressed is the one
			// logged.
			foreach (var answerButton in answerButtons)
			{
				answerButton.interactable = answerButton != selectedButton;

				var incorrect = answerButton.transform.Find("Incorrect");
				if (incorrect != null)
				{
					incorrect.gameObject.SetActive(false);
				}

				var correct2 = answerButton.transform.Find("Correct");
				if (correct2 != null)
				{
					correct2.gameObject.SetActive(false);
				}
			}

			// Re-enable continue button
			continueButton.interactable = true;
			continueButton.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Fills the buttons in order from the trial's choices and hides the buttons left over. It
	/// restarts the answer timer and clears the previous selection.
	/// </summary>
	private void MultipleChoiceApplyAnswers(JsonObject trial)
	{
		multipleChoiceQuestion = trial["prompt"].AsString;
		// The prompt is wrapped in rich-text bold tags for display, while the plain prompt is what
		// gets logged.
		multipleChoicePromptText.text = "<b>" + multipleChoiceQuestion + "</b>";
		multipleChoicePromptText.gameObject.SetActive(true);

		multipleChoiceCorrectAnswer = (string) trial["correct"];
		multipleChoiceSelectedAnswer = String.Empty;
		multipleChoicePresentAnswerTime = Epoch.Time;

		var choices = (JsonArray) trial["choices"];
		for (var index = 0; index < choices.Count; index++)
		{
			var ansBtn = answerButtons[index];
			var ansText = ansBtn.GetComponentInChildren<Text>(true);
			ansText.color = answerButtonColor;

			ansText.text = (string) choices[index];
			ansBtn.gameObject.SetActive(true);
		}

		for (var index = choices.Count; index < answerButtons.Length; index++)
		{
			answerButtons[index].gameObject.SetActive(false);
		}

		ResetAnswerButtons();
	}

	private void MultipleChoiceNextAnswer()
	{
		// Logs the final selection, measured from when the trial was presented, then moves to the
		// next trial. It ends the stage after the last trial.
		multipleChoiceAnswers.Add(new MultipleChoiceAnswer(
			answerTime: Epoch.Time - multipleChoicePresentAnswerTime,
			question: multipleChoiceQuestion,
			answer: multipleChoiceSelectedAnswer,
			isCorrect: multipleChoiceCorrectAnswer == multipleChoiceSelectedAnswer));

		multipleChoiceIndex++;
		if (multipleChoiceIndex < multipleChoiceData.Count)
		{
			var trial = (JsonObject) multipleChoiceData[multipleChoiceIndex];
			MultipleChoiceApplyAnswers(trial);
		}
		else
		{
			finishTask = true;
		}
	}

	#endregion

	#region Configuration

	/// <summary>
	/// Reloads the options at the start of every stage, so edits between stages take effect. The
	/// recognition button labels are written directly to their Text children.
	/// </summary>
	private void ApplyConfiguration()
	{
		configurationOptions = BatteryManager.GetConfiguration<ConfigurationOptions>();

		continueButton.GetComponent<LocalizedButton>().SetText(configurationOptions.ContinueButtonText);
		// A stage after another of the word list finds the buttons hidden by the last one.
		yesButton.GetComponentInChildren<Text>(true).text = configurationOptions.YesButtonText;
		noButton.GetComponentInChildren<Text>(true).text = configurationOptions.NoButtonText;
	}

	#endregion

	/// <summary>
	/// Regaining focus re-enables the continue button, whatever the current stage state is.
	/// </summary>
	public override void FocusAcquired()
	{
		base.FocusAcquired();

		continueButton.interactable = true;
	}

	/// <summary>
	/// Beyond the base handling, nothing is paused or stopped here, so stage timers keep running
	/// while focus is lost.
	/// </summary>
	public override void FocusLost()
	{
		base.FocusLost();

	}
}

/*
 * Runs a matrix reasoning task as a UI mode panel, moving through a stage sequence: instruction
 * screens, a practice set with feedback, a timed assessment, then a done state.
 * PrepareMRAssessment sets the task options and creates the trial log, and it has to run before
 * any navigation is logged. FocusAcquired loads the configuration and the tutorial images, then
 * shows the first instructions. Play starts each stage: it loads a problem file into matrixAssets
 * and fills selectionList with one unanswered entry per trial. DisplayIndex, answer clicks, Next
 * and Previous then read and update that shared list, and Submit scores it against the answer
 * indexes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALNOFEN.IO;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using LightJson;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;

namespace Cognitive.MatrixReasoning
{
	/// <summary>
	/// Its FocusAcquired and FocusLost overrides reset per-session state each time the panel gains
	/// or loses focus.
	/// </summary>
	public class MatrixReasoningEngine : ModePanel
	{
		/// <summary>
		/// AdvanceStage moves forward by adding one to the integer value, so the order of these
		/// members is the order of the task; inserting a member changes the flow.
		/// </summary>
		public enum Stage
		{
			None,
			Tutorial_1,
			Tutorial_2,
			Tutorial_3,
			Tutorial_4,
			Tutorial_5,
			Tutorial_6,
			Practice,
			Assessment,
			Done,
		}

		/// <summary>
		/// Cast to int to index problemSetNames, so A to D must stay aligned with the four file
		/// names; MAX has no file, and using it as a form would index past the array.
		/// </summary>
		public enum ProblemSet
		{
			A,
			B,
			C,
			D,
			MAX
		}

		[Header("Engine References")]
		[SerializeField]
		private AssessmentTimer assessmentTimer;
		[SerializeField]
		private MatrixReasoningStats statsPanel;
		[SerializeField]
		private MatrixPanel matrixPanel;
		[SerializeField]
		private MatrixPanel responsePanel;
		[SerializeField]
		private MatrixReasoningAssets matrixAssets;

		[Header("UI Elements")]
		[SerializeField]
		private Button nextButton;
		[SerializeField]
		private Button previousButton;
		[SerializeField]
		private Text countText;
		[SerializeField]
		private Text explanationText;

		[Header("Prefabs")]
		[SerializeField]
		private GameObject matrixButtonPrefab;

		/// <summary>
		/// Index into selectionList of the problem on screen; only DisplayIndex assigns it.
		/// </summary>
		private int currentIndex;
		/// <summary>
		/// Set when practice feedback replaces a wrong answer with the correct one, so that the
		/// next click on that same answer keeps it selected instead of clearing it.
		/// </summary>
		private bool incorrectAnswerOverride;
		/// <summary>
		/// Passed as the timer length together with Submit as the callback, so running out of time
		/// submits the same way as a confirmed submit.
		/// </summary>
		private int duration = 600;
		/// <summary>
		/// Counts wrong practice answers; Play resets it to zero each time it starts a stage, so it
		/// covers one practice pass only.
		/// </summary>
		private int tutorialIncorrectCount;
		/// <summary>
		/// True during the repeat practice pass; it selects the second tutorial file and stops a
		/// third pass.
		/// </summary>
		private bool remedialTutorial;
		
		/// <summary>
		/// One entry per trial: -1 means unanswered, otherwise it is the index of the chosen
		/// response cell.
		/// </summary>
		private List<int> selectionList = new List<int>();

		/// <summary>
		/// Set when Play starts the trials and used as the timestamp of Submit's battery log entry.
		/// </summary>
		private double assessmentStartTime = -1;
		/// <summary>
		/// Practice is repeated only when errors strictly exceed this value; with 3 allowed, 4
		/// wrong answers trigger a repeat and 3 do not. PrepareMRAssessment overwrites the default.
		/// </summary>
		private int tutorialAllowedErrors = 3;

		private const string tutorialSetA = "TutSet1.txt";
		private const string tutorialSetB = "TutSet2.txt";

		private readonly string[] problemSetNames = { "MSetA.txt", "MSetB.txt", "MSetC.txt", "MSetD.txt" };
		/// <summary>
		/// Name of the file loaded most recently; Submit records it in the battery log.
		/// </summary>
		private string problemSet = "";

		/// <summary>
		/// Created in PrepareMRAssessment and dropped in FocusLost; LogAction writes every action
		/// here.
		/// </summary>
		private GeneralPartLog trialLog;

		private ConfigurationOptions configuration;
		public ConfigurationOptions Configuration
		{
			get
			{
				return configuration;
			}
		}

		/// <summary>
		/// Four slots filled once; a slot stays null if its PNG is missing or fails to decode.
		/// </summary>
		private Sprite[] tutorialImages;
		/// <summary>
		/// During practice, Next alternates between showing feedback for the current problem and
		/// moving on.
		/// </summary>
		private bool showingExplanation;
		private bool showTutorial = true;
		private bool showScore;
		private ProblemSet formNumber;
		private GlobalRuntimeContext scriptContext;
		private Stage currentStage;
		

		#region Configuration
		/// <summary>
		/// The keys in these attributes match the DisplayInputField keys on the properties below;
		/// the third argument is the default text.
		/// </summary>
		[PropertyChoiceTitle("Matrix Reasoning Options", "MatrixReasoningOptions")]
		[StringFieldDisplay("BeginButton", "Begin Button", "Begin")]
		[StringFieldDisplay("NextButton", "Next Button", "Next")]
		[StringFieldDisplay("PreviousButton", "Previous Button", "Previous")]
		[StringFieldDisplay("BeginPracticeButton", "Begin Practice Button", "Begin Practice")]
		[StringFieldDisplay("BeginTestButton", "Begin Test Button", "Begin Test")]
		[StringFieldDisplay("ContinueButton", "Continue Button", "Continue")]
		[StringFieldDisplay("SubmitButton", "Submit Button", "Submit")]
		[StringFieldDisplay("CancelButton", "Cancel Button", "Cancel")]
		[StringFieldDisplay("InstructionsTitle", "Instructions Title", "Instructions")]
		[StringFieldDisplay("EstimatedTime", "Estimated Time", "Time: 10 Minutes")]
		[StringFieldDisplay("InstructionsLine1", "Instructions Line 1", "The following task consists of several sets of problems.")]
		[StringFieldDisplay("InstructionsLine2", "Instructions Line 2", "You will solve a few practice problems before starting the test.")]
		[StringFieldDisplay("InstructionsLine3", "Instructions Line 3", "Tap <b><i>Next</i></b> to see 2 examples.")]
		[StringFieldDisplay("ExampleImageText1", "Example Image Text 1", "Problem")]
		[StringFieldDisplay("ExampleImageText2", "Example Image Text 2", "Answer Alternatives")]
		[StringFieldDisplay("ExampleTitle", "Example Title", "Example {N}")]
		[MultiLineStringFieldDisplay("ExampleText1", "Example Text 1", "Each problem consists of 9 boxes on the left.\nOne box is empty.\nLook across the rows and columns to find a pattern.")]
		[MultiLineStringFieldDisplay("ExampleText2", "Example Text 2", "There are 8 possible\nanswers on the right.\n\nYou will be asked to\nselect the one that\nlogically completes the\npattern on the left.")]
		[MultiLineStringFieldDisplay("ExampleText3", "Example Text 3", "The correct answer is\nindicated by a green\nbox.\n\nThis object matches the\nrow and column pattern\nin shape, color, and size.")]
		[StringFieldDisplay("PracticeText1", "Practice 1", "You will now do the practice portion of the task.")]
		[StringFieldDisplay("PracticeText2", "Practice 2", "Looks like there were a few errors.  Go ahead and try again.")]
		[StringFieldDisplay("PracticeText3", "Practice 3", "Select the appropriate answer and tap next to go to the next problem.")]
		[StringFieldDisplay("PracticeText4", "Practice 4", "During practice, you will receive feedback indicating if your answer is correct.")]
		[StringFieldDisplay("PracticeText5", "Practice 5", "Press <b><i>Submit</i></b> at the end of the practice set.")]
		[StringFieldDisplay("AssessmentText1", "Assessment 1", "You will now do the real test.")]
		[StringFieldDisplay("AssessmentText2", "Assessment 2", "You have 10 minutes to solve {N} problems.")]
		[StringFieldDisplay("AssessmentText3", "Assessment 3", "Your remaining time will be shown in the top-left corner.")]
		[StringFieldDisplay("AssessmentText4", "Assessment 4", "Solve the problems in the presented order.")]
		[StringFieldDisplay("AssessmentText5", "Assessment 5", "You may skip and revisit the problems, if time permits.")]
		[StringFieldDisplay("AssessmentText6", "Assessment 6", "When you are done, press <b><i>Submit</i></b>.")]
		[StringFieldDisplay("FinishedTitle", "Finished Title", "Congratulations!")]
		[StringFieldDisplay("FinishedText", "Finished Finished", "You are finished with the {S}.")]
		[StringFieldDisplay("StatsHits", "Stats Hits", "Hits")]
		[StringFieldDisplay("StatsMisses", "Stats Misses", "Misses")]
		[StringFieldDisplay("StatsNoResponse", "Stats No Response", "No Response")]
		[MultiLineStringFieldDisplay("ExplanationText1", "Explanation 1", "There are 3 different sizes of a shape in each row and column.\nThe correct answer is marked with a green square.")]
		[MultiLineStringFieldDisplay("ExplanationText2", "Explanation 2", "Each row consists of 1 type of shape with 3 different shades.  Each column consists of 3 different shapes with 3 different shades.\nThe correct answer is marked with a green square.")]
		[MultiLineStringFieldDisplay("ExplanationText3", "Explanation 3", "This problem is different.  The row on the bottom contains all of the shapes from the rows above.  The last column (on the far right) contains all of the shapes from the columns to the left.\nThe correct answer is marked with a green square.")]
		[MultiLineStringFieldDisplay("ExplanationText4", "Explanation 4", "Each row contains 3 different shapes of the same color with 3 different orientations.  Each column contains 3 different shapes of 3 different colors that all have the same orientation.\nThe correct answer is marked with a green square.")]
		[MultiLineStringFieldDisplay("ExplanationText5", "Explanation 5", "Each row contains a shape of a specific color.  There are 3 different orientations of that shape in each row and column.  The size decreases from left to right and from top to bottom.\nThe correct answer is marked with a green square.")]
		[MultiLineStringFieldDisplay("ExplanationText6", "Explanation 6", "There are 3 different shapes with 3 different shades in each row and column.  The shapes are rotated clockwise from left to right.\nThe correct answer is marked with a green square.")]
		[MultiLineStringFieldDisplay("SubmitConfirmation", "Submit Confirmation", "Are you sure you want to submit all of your answers?\n\nThis can not be undone.")]
		public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
		{
			// Fixed stage name returned for the IBatteryStageConfiguration contract.
			public string BatteryStageName
			{
				get
				{
					return "Matrix Reasoning";
				}
			}

			// Navigation - Buttons

			[DisplayInputField("BeginButton")]
			public string BeginButton
			{ get; set; }

			[DisplayInputField("NextButton")]
			public string NextButton
			{ get; set; }

			[DisplayInputField("PreviousButton")]
			public string PreviousButton
			{ get; set; }

			[DisplayInputField("BeginPracticeButton")]
			public string BeginPracticeButton
			{ get; set; }

			[DisplayInputField("BeginTestButton")]
			public string BeginTestButton
			{ get; set; }

			[DisplayInputField("ContinueButton")]
			public string ContinueButton
			{ get; set; }

			[DisplayInputField("SubmitButton")]
			public string SubmitButton
			{ get; set; }

			[DisplayInputField("CancelButton")]
			public string CancelButton
			{ get; set; }

			// Instructions - Breif
			[DisplayInputField("InstructionsTitle")]
			public string InstructionsTitle
			{ get; set; }

			[DisplayInputField("EstimatedTime")]
			public string EstimatedTime
			{ get; set; }

			[DisplayInputField("InstructionsLine1")]
			public string InstructionsLine1
			{ get; set; }

			[DisplayInputField("InstructionsLine2")]
			public string InstructionsLine2
			{ get; set; }

			[DisplayInputField("InstructionsLine3")]
			public string InstructionsLine3
			{ get; set; }

			// Instructions - Example

			[DisplayInputField("ExampleTitle")]
			public string ExampleTitle
			{ get; set; }

			[DisplayInputField("ExampleText1")]
			public string ExampleText1
			{ get; set; }

			[DisplayInputField("ExampleText2")]
			public string ExampleText2
			{ get; set; }

			[DisplayInputField("ExampleImageText1")]
			public string ExampleImageText1
			{ get; set; }

			[DisplayInputField("ExampleImageText2")]
			public string ExampleImageText2
			{ get; set; }

			[DisplayInputField("ExampleText3")]
			public string ExampleText3
			{ get; set; }

			// Instructions - Practice

			[DisplayInputField("PracticeText1")]
			public string PracticeText1
			{ get; set; }

			[DisplayInputField("PracticeText2")]
			public string PracticeText2
			{ get; set; }

			[DisplayInputField("PracticeText3")]
			public string PracticeText3
			{ get; set; }

			[DisplayInputField("PracticeText4")]
			public string PracticeText4
			{ get; set; }

			[DisplayInputField("PracticeText5")]
			public string PracticeText5
			{ get; set; }

			// Instructions - Assessment

			[DisplayInputField("AssessmentText1")]
			public string AssessmentText1
			{ get; set; }

			[DisplayInputField("AssessmentText2")]
			public string AssessmentText2
			{ get; set; }

			[DisplayInputField("AssessmentText3")]
			public string AssessmentText3
			{ get; set; }

			[DisplayInputField("AssessmentText4")]
			public string AssessmentText4
			{ get; set; }

			[DisplayInputField("AssessmentText5")]
			public string AssessmentText5
			{ get; set; }

			[DisplayInputField("AssessmentText6")]
			public string AssessmentText6
			{ get; set; }

			// Finished

			[DisplayInputField("FinishedTitle")]
			public string FinishedTitle
			{ get; set; }

			[DisplayInputField("FinishedText")]
			public string FinishedText
			{ get; set; }

			[DisplayInputField("StatsHits")]
			public string StatsHits
			{ get; set; }

			[DisplayInputField("StatsMisses")]
			public string StatsMisses
			{ get; set; }

			[DisplayInputField("StatsNoResponse")]
			public string StatsNoResponse
			{ get; set; }

			// Explanation
			[DisplayInputField("ExplanationText1")]
			public string ExplanationText1
			{ get; set; }

			[DisplayInputField("ExplanationText2")]
			public string ExplanationText2
			{ get; set; }

			[DisplayInputField("ExplanationText3")]
			public string ExplanationText3
			{ get; set; }

			[DisplayInputField("ExplanationText4")]
			public string ExplanationText4
			{ get; set; }

			[DisplayInputField("ExplanationText5")]
			public string ExplanationText5
			{ get; set; }

			[DisplayInputField("ExplanationText6")]
			public string ExplanationText6
			{ get; set; }

			// Message of the confirmation dialog that Next raises on the last assessment problem.
			[DisplayInputField("SubmitConfirmation")]
			public string SubmitConfirmation
			{ get; set; }
		}
		#endregion

		/// <summary>
		/// Listeners are added once per component lifetime; adding them on every focus would stack
		/// duplicate handlers.
		/// </summary>
		private void Awake()
		{
			nextButton.onClick.AddListener(Next);
			previousButton.onClick.AddListener(Previous);
		}

		/// <summary>
		/// Taking the smaller of the two requested sizes gives equal cells that fit both the 3x3
		/// problem grid and the 4x2 grid of eight answer alternatives.
		/// </summary>
		private void Start()
		{
			// Make the cells as big as possible in each panel
			float size = Math.Min(matrixPanel.GetRequestedSize(3, 3), responsePanel.GetRequestedSize(4, 2));
			matrixPanel.PreparePanel(3, 3, size, false, matrixButtonPrefab);
			responsePanel.PreparePanel(4, 2, size, true, matrixButtonPrefab);
			responsePanel.SetUpButtons(this);
		}

		/// <summary>
		/// ApplyConfiguration runs first because later steps read Configuration. Setting the stage
		/// to None and then advancing lands on Tutorial_1 and shows its instructions.
		/// </summary>
		public override void FocusAcquired()
		{
			ApplyConfiguration();
			assessmentTimer.SetTimerVisible(false);
			selectionList.Clear();
			remedialTutorial = false;

			// Tutorial images only need to be loaded once
			if(tutorialImages == null)
			{
				List<string> tutorialAssets = new List<string>()
				{
					"MR1", "MR2", "MR3", "MR4"
				};

				// Load-in tutorial images
				tutorialImages = new Sprite[tutorialAssets.Count];

				for(int i = 0; i < tutorialAssets.Count; i++)
				{
					// A missing image is skipped and leaves its slot null, so GetExampleImage
					// returns null for that tutorial stage.
					Texture2D image = LoadPNG(DataManagement.PathForDataFile("Modules/MRTutorial", tutorialAssets[i] + ".png", true));

					if(image == null)
					{
						Debug.Log("Skipping assetname: " + tutorialAssets[i]);
						continue;
					}

					// The rect covers the whole texture, and the pivot is at its centre.
					tutorialImages[i] = Sprite.Create(image, new Rect(0f, 0f, image.width, image.height), new Vector2(0.5f, 0.5f));
				}
			}

			currentStage = Stage.None;
			AdvanceStage();
		}

		/// <summary>
		/// Clearing the context and the log means PrepareMRAssessment must run again before the
		/// next session logs anything.
		/// </summary>
		public override void FocusLost()
		{
			selectionList.Clear();
			scriptContext = null;
			trialLog = null;
		}

		/// <summary>
		/// InitializeParameters runs first so that the properties read afterwards reflect the
		/// runtime context.
		/// </summary>
		public void PrepareMRAssessment(MatrixReasoningStageInfo matrixReasoningStageInfo, GlobalRuntimeContext runtimeContext)
		{
			matrixReasoningStageInfo.InitializeParameters(runtimeContext);
			scriptContext = runtimeContext;

			showTutorial = matrixReasoningStageInfo.ShowTutorial;
			showScore = matrixReasoningStageInfo.ShowEndingScore;
			// FormNumber must be 0 to 3, because the cast value later indexes problemSetNames.
			formNumber = (ProblemSet)matrixReasoningStageInfo.FormNumber;
			tutorialAllowedErrors = matrixReasoningStageInfo.TutorialAllowedErrors;

			// The log is created with the serialized stage settings and context.
			trialLog = LogManager.CreateGeneralLog("MatrixReasoningLog", matrixReasoningStageInfo.Serialize(), scriptContext.Serialize());
		}

		/// <summary>
		/// Called once per stage: from None it advances, from Done it saves player data and moves
		/// the battery on, and on tutorial stages it only advances to the next instruction screen.
		/// </summary>
		public void Play()
		{
			if(currentStage == Stage.None)
			{
				AdvanceStage();
				return;
			}
			else if(currentStage == Stage.Done)
			{
				PlayerData.Save();
				BatteryManager.AdvanceBatteryStage();
				return;
			}

			tutorialIncorrectCount = 0;
			// The fractional count is shown only during the assessment.
			countText.gameObject.SetActive(currentStage == Stage.Assessment);

			switch(currentStage)
			{
				case Stage.Tutorial_1:
					AdvanceStage();
					return;
				case Stage.Tutorial_2:
					AdvanceStage();
					return;
				case Stage.Tutorial_3:
					AdvanceStage();
					return;
				case Stage.Tutorial_4:
					AdvanceStage();
					return;
				case Stage.Tutorial_5:
					AdvanceStage();
					return;
				case Stage.Tutorial_6:
					AdvanceStage();
					return;
				case Stage.Practice:
					showingExplanation = false;
					// The repeat pass uses the second tutorial file, so the learner sees different
					// problems.
					problemSet = remedialTutorial ? tutorialSetB : tutorialSetA;
					matrixAssets.PrepareTestData(problemSet);
					break;
				case Stage.Assessment:
					problemSet = problemSetNames[(int)formNumber];
					matrixAssets.PrepareTestData(problemSet);
					// Only the assessment is timed; practice ends through Next on its last problem
					// instead.
					assessmentTimer.StartTimer(duration, Submit);
					break;
				default:
					Debug.LogError("TaskStage Unsupported: " + currentStage);
					break;
			}

			// The list is rebuilt with one -1 per trial, so each problem starts unanswered; a set
			// of 6 trials gives six -1 entries.
			selectionList.Clear();
			int count = matrixAssets.GetTrialCount();

			for(int i = 0; i < count; i++)
				selectionList.Add(-1);

			DisplayIndex(0);
			assessmentStartTime = Epoch.Time;
		}

		/// <summary>
		/// navigationDirection is 1 for forward or submit, -1 for back and 0 for an answer click.
		/// It reads selectionList at currentIndex, so a trial must already be displayed.
		/// </summary>
		private void LogAction(int navigationDirection)
		{
			trialLog.LogJsonObject(new JsonObject()
			{
				{"Stage", currentStage.ToString()},
				{"ProblemNumber", currentIndex},
				{"CurrentResponse", selectionList[currentIndex]},
				{"CorrectResponse", matrixAssets.GetAnswerIndex(currentIndex)},
				{"NavDirection", navigationDirection},
				{"Time", Epoch.Time}
			});
		}

		/// <summary>
		/// Scores the assessment. With selections [2, -1, 5] and answers [2, 3, 1], the result is 1
		/// hit, 1 no response and 1 miss.
		/// </summary>
		private void Submit()
		{
			// Stopping the timer keeps a time-out from calling Submit again after a manual submit.
			assessmentTimer.KillTimer();
			int hits = 0, misses = 0, unanswered = 0;

			for(int i = 0; i < selectionList.Count; i++)
			{
				if(selectionList[i] == -1)
					unanswered++;
				else if(matrixAssets.GetAnswerIndex(i) == selectionList[i])
					hits++;
				else
					misses++;
			}

			// Records the state of the problem on screen at submission.
			LogAction(1);

			LogManager
				.GetBatteryLog()
				.LogJsonObject("MatrixReasoning", assessmentStartTime, 
					new JsonObject()
					{
						{"ProblemSet", problemSet},
						{"Hits", hits},
						{"Misses", misses},
						{"NoResponses", unanswered}
					});

			// Only the assessment results are shown here; nothing is displayed when the stage
			// advances to Done.
			if(showScore)
				statsPanel.DisplayStats(hits, misses, unanswered);
			else
				statsPanel.DisplayEnd();

			// Moves Assessment to Done; the next Play call saves and advances the battery.
			AdvanceStage();
		}		

		/// <summary>
		/// Only Practice and Assessment react to Next; on other stages the click does nothing.
		/// </summary>
		private void Next()
		{
			switch(currentStage)
			{
				case Stage.Practice:
					LogAction(1);

					if(!showingExplanation)
					{
						showingExplanation = true;
						// DisplayIndex labels the button Submit during practice; while feedback is
						// shown it reads Next.
						nextButton.GetComponentInChildren<Text>().text = Configuration.NextButton;
						explanationText.text = GetExplanationText(currentIndex);
						explanationText.gameObject.SetActive(true);

						// Correct
						if(selectionList[currentIndex] == matrixAssets.GetAnswerIndex(currentIndex))
						{
							responsePanel.PracticeHighlight(matrixAssets.GetAnswerIndex(currentIndex), -1);
						}
						// Incorrect
						else
						{
							tutorialIncorrectCount++;
							responsePanel.PracticeHighlight(matrixAssets.GetAnswerIndex(currentIndex), selectionList[currentIndex]);
							// The wrong choice is replaced by the correct one so the grid shows
							// the right answer, and the override flag keeps a click on it from
							// clearing it.
							selectionList[currentIndex] = matrixAssets.GetAnswerIndex(currentIndex);
							incorrectAnswerOverride = true;
						}
					}
					else
					{
						explanationText.gameObject.SetActive(false);
						showingExplanation = false;

						// On the last practice problem AdvanceStage decides whether practice
						// repeats or the assessment instructions follow.
						if(currentIndex == selectionList.Count - 1)
							AdvanceStage();
						else
							DisplayIndex(currentIndex + 1);
					}
					break;

				case Stage.Assessment:
					LogAction(1);

					if(currentIndex == selectionList.Count - 1)
					{
						// The first custom button carries the Submit label and answers Custom1;
						// Cancel leaves the learner on the last problem, and any other response
						// throws.
						ModalDialog.ShowCustomSimpleModal(Configuration.SubmitButton, Configuration.SubmitConfirmation, Configuration.SubmitButton, Configuration.CancelButton, null,
							(response) =>
							{
								switch(response)
								{
									case ModalDialog.Response.Custom1:
										Submit();
										break;
									case ModalDialog.Response.Cancel:
										break;
									default:
										throw new Exception("Unexpected Reponse: " + response);
								}
							}
						);
					}
					else
					{
						DisplayIndex(currentIndex + 1);
					}

					break;
			}
		}

		/// <summary>
		/// DisplayIndex disables this button on the first problem and throughout practice, so the
		/// index cannot go below zero through the UI.
		/// </summary>
		private void Previous()
		{
			LogAction(-1);
			DisplayIndex(currentIndex - 1);
		}

		private void DisplayIndex(int index)
		{
			currentIndex = index;

			// Display Next vs Submit 
			previousButton.interactable = currentIndex != 0 && currentStage != Stage.Practice;

			if(currentStage == Stage.Practice)
				nextButton.GetComponentInChildren<Text>().text = Configuration.SubmitButton;
			else
				nextButton.GetComponentInChildren<Text>().text = currentIndex < selectionList.Count - 1 ? Configuration.NextButton : Configuration.SubmitButton;

			incorrectAnswerOverride = false;

			// Problem - Grid
			for(int row = 0; row < 3; row++)
			{
				for(int column = 0; column < 3; column++)
				{
					// The asset getter takes column before row, while the panel takes row before
					// column.
					matrixPanel.SetImage(row, column, matrixAssets.GetSprite(currentIndex, column, row));
				}
			}

			// Answer Options - Grid
			for(int column = 0; column < 4; column++)
			{
				for(int row = 0; row < 2; row++)
				{
					// Choices run down each column in pairs: column 2, row 1 shows choice 2*2+1 =
					// 5.
					responsePanel.SetImage(column, row, matrixAssets.GetChoiceSprite(currentIndex, column * 2 + row));
				}
			}

			// Selections
			responsePanel.UpdateSelection(selectionList[currentIndex]);

			// Update fractional count
			countText.text = string.Format("{0}/{1}", currentIndex + 1, selectionList.Count);
		}

		/// <summary>
		/// Clicking the selected answer clears it to -1, unless the override is set, in which case
		/// it stays selected. Clicking a different answer selects it. For example, selection 4
		/// clicked again becomes -1, and clicking 6 then selects 6.
		/// </summary>
		public void MatrixButtonClicked(int index)
		{
			if(selectionList[currentIndex] == index)
			{
				if(incorrectAnswerOverride)
				{
					selectionList[currentIndex] = index;
					incorrectAnswerOverride = false;
				}
				else
				{
					selectionList[currentIndex] = -1;
				}
			}
			else
			{
				selectionList[currentIndex] = index;
				incorrectAnswerOverride = false;
			}

			responsePanel.UpdateSelection(selectionList[currentIndex]);
			LogAction(0);
		}

		private void AdvanceStage()
		{
			switch(currentStage)
			{
				case Stage.Tutorial_1:
					if(!showTutorial)
					{
						currentStage = Stage.Practice;
					}

					break;
				case Stage.Practice:
					// After a first pass with too many errors, the Practice instructions are shown
					// again without changing the stage, so the next Play reruns Practice with the
					// second file. The second pass skips this check.
					if(!remedialTutorial && tutorialIncorrectCount > tutorialAllowedErrors)
					{
						remedialTutorial = true;
						statsPanel.DisplayInstructions(currentStage, remedialTutorial);
						return;
					}

					break;
			}

			// Without a reset above, this moves to the next enum member. When showTutorial is
			// false, leaving Tutorial_1 sets Practice above and this step then moves on to
			// Assessment.
			currentStage = (Stage)((int)currentStage + 1);

			switch(currentStage)
			{
				case Stage.Tutorial_1:
					statsPanel.DisplayInstructions(currentStage, remedialTutorial);
					break;
				case Stage.Tutorial_2:
					statsPanel.DisplayInstructions(currentStage, remedialTutorial);
					break;
				case Stage.Tutorial_3:
					statsPanel.DisplayInstructions(currentStage, remedialTutorial);
					break;
				case Stage.Tutorial_4:
					statsPanel.DisplayInstructions(currentStage, remedialTutorial);
					break;
				case Stage.Tutorial_5:
					statsPanel.DisplayInstructions(currentStage, remedialTutorial);
					break;
				case Stage.Tutorial_6:
					statsPanel.DisplayInstructions(currentStage, remedialTutorial);
					break;
				case Stage.Practice:
					// Entering Practice from the tutorial always starts the first, non-remedial
					// pass.
					remedialTutorial = false;
					statsPanel.DisplayInstructions(currentStage, remedialTutorial);
					break;
				case Stage.Assessment:
					statsPanel.DisplayInstructions(currentStage, remedialTutorial);
					break;
				// Nothing is shown here because Submit already displayed the results or the end
				// screen.
				case Stage.Done:
					break;
				default:
					Debug.LogError("Unsupported Stage: " + currentStage);
					break;
			}
		}

		/// <summary>
		/// Tutorial_3 to Tutorial_6 map to the four loaded images in order; the other stages have
		/// no example image.
		/// </summary>
		public Sprite GetExampleImage(Stage stage)
		{
			switch(stage)
			{
				case Stage.Tutorial_3:
					return tutorialImages[0];
				case Stage.Tutorial_4:
					return tutorialImages[1];
				case Stage.Tutorial_5:
					return tutorialImages[2];
				case Stage.Tutorial_6:
					return tutorialImages[3];
				default:
					Debug.LogError("Unsupported Stage: " + stage);
					return null;
			}
		}

		/// <summary>
		/// Maps a practice problem index 0 to 5 to the six explanation texts; a longer practice set
		/// would get "Err" from the seventh problem on.
		/// </summary>
		private string GetExplanationText(int index)
		{
			switch(index)
			{
				case 0:
					return Configuration.ExplanationText1;
				case 1:
					return Configuration.ExplanationText2;
				case 2:
					return Configuration.ExplanationText3;
				case 3:
					return Configuration.ExplanationText4;
				case 4:
					return Configuration.ExplanationText5;
				case 5:
					return Configuration.ExplanationText6;
				default:
					Debug.LogError("Unexpected ExplanationIndex: " + index);
					return "Err";
			}
		}

		/// <summary>
		/// Returns null when the file is missing or fails to decode. LoadImage replaces the 2x2
		/// starting size with the size of the image.
		/// </summary>
		private static Texture2D LoadPNG(string filePath)
		{
			if(File.Exists(filePath))
			{
				Texture2D texture = new Texture2D(2, 2, TextureFormat.BGRA32, false);

				if(texture.LoadImage(System.IO.File.ReadAllBytes(filePath)))
					return texture;
			}
			return null;
		}

		/// <summary>
		/// Loads the assessment set as a side effect, which overwrites problemSet and the data in
		/// matrixAssets; a call made during practice would replace the practice problems.
		/// </summary>
		public int GetNumberOfTrials()
		{
			problemSet = problemSetNames[(int)formNumber];
			matrixAssets.PrepareTestData(problemSet);
			return matrixAssets.GetTrialCount();
		}

		/// <summary>
		/// Only the Previous label is set here, because DisplayIndex and Next set the Next label
		/// per problem.
		/// </summary>
		private void ApplyConfiguration()
		{
			configuration = BatteryManager.GetConfiguration<ConfigurationOptions>();

			// Primary navigation buttons
			previousButton.GetComponentInChildren<Text>().text = Configuration.PreviousButton;
		}
	}
}

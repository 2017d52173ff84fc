/*
 * Downloads the question bank, groups its questions by level, and deals them out at random without
 * repeats. LoadData shows the optional loading panel and starts a KBDataLoader on the configured
 * URL. On success it copies the stage settings from the config, parses every JSON entry into a
 * KBTrialRecord under its integer level, dismisses the panel and calls the done callback. On
 * failure the panel shows the error and stays up, and the done callback is not called. Question
 * then picks a random remaining record for the requested level and removes it from that level's
 * pool.
 */
using RALNOFEN.IO;
using RALNOFEN.Localization;
using KnowledgeBuilder;
using LightJson;
using Stimuli;
using Stimuli.KnowledgeBuilder;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace KnowledgeBuilder
{
	public class KBDataSource : KBGeneralTask.DataSource.ITaskDataSource
	{
        /// <summary>
        /// Keyed by the integer parsed from each entry's "level"; each list shrinks as Question
        /// draws from it.
        /// </summary>
        IDictionary<int, List<KBTrialRecord>> questions = new Dictionary<int, List<KBTrialRecord>>();

        private KBDataSourceConfig _config;

		private KBDataLoader _loader;

		private KBDataLoaderView _view;

		private JsonArray _dataset;

		private Action<KBDataSource> _done;

		/// <summary>
		/// Holds the size of the pool at the most recent draw.
		/// </summary>
		private int totalQuestionPerDifficultyIndex;


		public KBDataSource Configure(KBGeneralTask.DataSource.ITaskDataSourceConfig config)
		{
			_config = config as KBDataSourceConfig;
			return this;
		}

		/// <summary>
		/// The index argument is not used. A level absent from questions throws
		/// KeyNotFoundException, and callers must not ask a level for more questions than it holds.
		/// </summary>
		public KBTrialRecord Question(int difficulty, int index)
		{
            return MockQuestion(difficulty, index);
		}

		private KBTrialRecord MockQuestion(int difficulty, int index)
		{
            return RandomQuestionFromDifficulty(difficulty);
        }

        private KBTrialRecord RandomQuestionFromDifficulty(int difficulty)
        {
            totalQuestionPerDifficultyIndex = questions[difficulty].Count;
            // The integer overload excludes the upper bound, so a pool of 5 yields 0 through 4.
            int randomIndex = UnityEngine.Random.Range(0, totalQuestionPerDifficultyIndex);
            KBTrialRecord questionRecord = questions[difficulty][randomIndex];
            // Removing after reading keeps the same question from being drawn twice in one load; a
            // pool of 5 drops to 4.
            RemoveUsedQuestion(difficulty, randomIndex);

            return questionRecord;
        }
        private void RemoveUsedQuestion (int difficulty, int index)
        {
            if(questions[difficulty].Count == 0)
            {
                UnityEngine.Debug.Log("All questions from current difficulty were used!");
                return;
            }

            questions[difficulty].RemoveAt(index);
        }

        /// <summary>
        /// Configure must run first, because this reads the cache, the URL and the view elements
        /// from _config.
        /// </summary>
        public void LoadData(Action<KBDataSource> done)
		{
			Debug.Log ("load data\n");
			_done = done;

			PresentLoaderUI ();

			_loader = new KBDataLoader ();
			_loader.Load (
                _config.downloadCache,
                _config.fileURL,
                LoadDataDone
			);
		}

		void LoadDataDone(KBDataLoaderResult result)
		{
			if (result == null)
			{
				throw new Exception ("NULL result in KBDataSource.LoadDataDone");
			}

			// The error path leaves the panel up with the message and never invokes _done.
			if (result.LoadedOK == false)
			{
				ShowError (result.ErrorMessage);
				return;
			}

			// Was OK
			_dataset = result.Dataset;

			//set stage info values
			SetStageInfoValues();

			// Parsing appends to whatever questions already holds.
			ParseQuestionJson();

			// Done
			CleanupAfterLoad ();
			_done?.Invoke(this);
		}

		private void CleanupAfterLoad ()
		{
			DismissLoaderUI ();
			// With _view null, later ShowError and DismissLoaderUI calls do nothing.
			_view = null;
			_loader = null;
		}

		private void PresentLoaderUI ()
		{
			// Without viewElements there is no panel, so errors are not displayed anywhere.
			if (_config.viewElements == null)
			{
				return;
			}
			_view = new KBDataLoaderView ();
			_view.Present (_config.viewElements);
		}

		private void DismissLoaderUI ()
		{
			_view?.Dismiss ();
		}


		private void ShowError (string errorMessage)
		{
			_view?.ShowError (errorMessage);
		}


		//Stage Info from Researcher settings
		int stageInfoTrials;
		int stageInfoSets;
		double stageInfoPassThreshold;
		double stageInfoFailThreshold;

		/// <summary>
		/// These are copied only after a successful load; until then, the getters return 0.
		/// </summary>
		private void SetStageInfoValues ()
		{
			stageInfoTrials = _config.trials;
			stageInfoSets = _config.trialSets;
			stageInfoPassThreshold = _config.passThreshold;
			stageInfoFailThreshold = _config.failThreshold;
		}


		public int GetStageInfoTrial ()
		{
			return stageInfoTrials;
		}

		public int GetStageInfoSets ()
		{
			return stageInfoSets;
		}

		public double GetStageInfoPassThreshold ()
		{
			return stageInfoPassThreshold;
		}

        public double GetStageInfoFailThreshold()
        {
            return stageInfoFailThreshold;
        }

        /// <summary>
        /// "a", "b" and "c" map to 0, 1 and 2; any other value, including "d", maps to 3. The
        /// caller passes a JsonValue, which converts implicitly to string.
        /// </summary>
        private int StringToInt(string correctAnswer)
		{
			if(correctAnswer == "a")
			{
				return 0;
			}
			else if (correctAnswer == "b")
			{
				return 1;
			}
			else if (correctAnswer == "c")
			{
				return 2;
			}
			else
			{
				return 3;
			}
		}

		/// <summary>
		/// The argument is a value's JSON text, so a pair of quote characters maps to null, meaning
		/// no picture; any other text is returned as it is.
		/// </summary>
		private string CheckForJsonPicNum (string picNum)
		{
			if (picNum == "\"\"")
			{
				return null;
			}
			else
			{
				return picNum;
			}
		}

		void ParseQuestionJson()
		{
			foreach(var jsonValue in _dataset)
			{
				List<KBChoiceRecord> choices = new List<KBChoiceRecord> ();
				// Every question gets exactly four choices in order A to D, matching StringToInt;
				// "correct": "c" gives correctChoice 2, the option labelled C.
				choices.Add (new KBChoiceRecord { choiceIndexLabel = "A", choiceText = jsonValue["a"].AsString });
				choices.Add (new KBChoiceRecord { choiceIndexLabel = "B", choiceText = jsonValue["b"].AsString });
				choices.Add (new KBChoiceRecord { choiceIndexLabel = "C", choiceText = jsonValue["c"].AsString });
				choices.Add (new KBChoiceRecord { choiceIndexLabel = "D", choiceText = jsonValue["d"].AsString });

				// Entries whose "level" does not parse as an integer are skipped entirely.
				if (int.TryParse(jsonValue["level"].AsString, out int key))
				{
                    // The two branches build the same record; the else branch only creates the
                    // list for a level's first question.
                    if (questions.ContainsKey(key))
                    {
                        questions[key].Add(new KBTrialRecord
                        {
                            choices = choices,

                            prompt = new KBPromptRecord
                            {
                                promptText = jsonValue["question"].AsString,

                                promptTopicText = jsonValue["topic"].AsString,

                                imageName = CheckForJsonPicNum(jsonValue["picture number"].ToString()),

                                topicID = jsonValue["TopicID"].AsInteger
                            },

                            info = jsonValue["facts"].AsString,

                            correctChoice = StringToInt(jsonValue["correct"]),

                            questionIndex = jsonValue["per level"].AsInteger,
                        });
                    }
                    else
                    {

                        List<KBTrialRecord> KBTrialRecord = new List<KBTrialRecord>();
                        KBTrialRecord.Add(new KBTrialRecord
                        {
                            choices = choices,

                            prompt = new KBPromptRecord
                            {
                                promptText = jsonValue["question"].AsString,

                                promptTopicText = jsonValue["topic"].AsString,

                                imageName = CheckForJsonPicNum(jsonValue["picture number"].ToString()),

                                topicID = jsonValue["TopicID"].AsInteger
                            },

                            info = jsonValue["facts"].AsString,

                            correctChoice = StringToInt(jsonValue["correct"]),

                            questionIndex = jsonValue["per level"].AsInteger,
                        });
                        questions.Add(key, KBTrialRecord);
                    }

                }
            }
		}
	}
}

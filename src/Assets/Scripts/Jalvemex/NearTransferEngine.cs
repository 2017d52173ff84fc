/*
 * Runs the near-transfer n-back task on top of JalveMexBase by supplying its hooks for one of five
 * stimulus sets, chosen by the algorithm's StimulusSet: three sprite sets, one audio-tone set and
 * one audio-letter set. Any other value logs an error and falls back to set A. GetAlgorithm builds
 * the AlgorithmNearTransfer that the NTAlgorithm cast reads for the set, tutorial mode and
 * completion. InitiateGame opens trialLog, LogTrial writes one JSON record per trial and tallies
 * per-level counts, and GetSessionFinishedText closes the log. Tutorial slides and end-of-block
 * texts are built from configuration strings.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using System.Linq;
using UnityEngine.Networking;
using System;
using TMPro;
using RALNOFEN.Scripting;
using Stimuli;
using Stimuli.LetterNumber;
using LightJson;
using RALNOFEN.Users;
using RALNOFEN.Audio;
using RALNOFEN.IO;
using RALNOFEN.UI.Panels;
using RALNOFEN.Localization;

namespace Jalvemex
{
    public class NearTransferEngine : JalveMexBase
    {
        /// <summary>
        /// Format string for the n-back info line on tutorial slides three to five. It stays empty
        /// until SetTutorialStimFormat assigns the audio or visual template, and string.Format with
        /// an empty format yields an empty string.
        /// </summary>
        private string nearTransferTutorialNBackInfoFormat = "";

        [Header("Stimulus Sets")]
        [SerializeField] private SpriteStimulusSet nearTransferStimulusSetA;
        [SerializeField] private SpriteStimulusSet nearTransferStimulusSetB;
        [SerializeField] private SpriteStimulusSet nearTransferStimulusSetC;
        [SerializeField] private AudioStimulusSet nearTransferStimulusSetD;
        [SerializeField] private AudioLetterStimulusSet nearTransferStimulusSetE;

        [SerializeField] private Sprite audioSprite;
        [SerializeField] private Sprite blankStimSprite;

        [Header("Stimulus Sprites")]
        [SerializeField] private Sprite[] tutorialSpritesSetA = new Sprite[5];

        [SerializeField] private Sprite[] tutorialSpritesSetB = new Sprite[5];

        [SerializeField] private Sprite[] tutorialSpritesSetC = new Sprite[5];

        [SerializeField] private Sprite[] tutorialSpritesSetD = new Sprite[5];

        [SerializeField] private Sprite[] tutorialSpritesSetE = new Sprite[5];

        [Header("Unique Tutorial Slide Prefabs")]
        [SerializeField] protected GameObject tutorialSlideInfographic;

        /// <summary>
        /// LogTrial and GetSessionFinishedText use this without a null check, so InitiateGame must
        /// have created it first.
        /// </summary>
        public GeneralPartLog trialLog;

        //this private shows us the highest n level and collects the number of hits for each n level 
        private Dictionary<int, int> hitsForEachNLevel;

        //this private dictionary allows us to collect the number of hits and false alarms for each n level 
        private Dictionary<int, int> hitsFAMissesForEachNLevel;

        /// <summary>
        /// Largest algorithm.CurrentLevel seen by LogTrial; starts at the int default of 0.
        /// </summary>
        private int highestNLevel;

        protected override string ReturnScene => "Scenes/Assessments/AssessmentRoot";

        /// <summary>
        /// The as cast yields null when algorithm is not an AlgorithmNearTransfer, and every member
        /// read through NTAlgorithm would then throw.
        /// </summary>
        private AlgorithmNearTransfer NTAlgorithm => algorithm as AlgorithmNearTransfer;

        /// <summary>
        /// Completion is decided only by the algorithm's NearTransferDone flag.
        /// </summary>
        protected override bool CheckSessionFinished() => NTAlgorithm.NearTransferDone;

        protected override AlgorithmBase GetAlgorithm()
        {
            // We need to set the algorithmType here for all NBack Subject report sheet categories 
            algorithmType = AlgorithmType.NearTransfer;

            return new AlgorithmNearTransfer(baseStageInfo.StimSet, baseStageInfo.ThresholdToAdvance, baseStageInfo.ProgressCutoff, baseStageInfo.BlockProgressCutoff, baseStageInfo.MinNLevel, baseStageInfo.MaxNLevel, baseStageInfo.TrialPerLevelAmount, baseStageInfo.PracticeTrialBatchSize, baseStageInfo, scriptContext);
        }

        protected override void InitiateGame()
        {
            // We need to create the nBack Trial Log specifically
            trialLog = LogManager.CreateGeneralLog("NearTransfer", baseStageInfo.Serialize(), scriptContext.Serialize());
        }

        protected override void LogSummaryLineNBack(NBackStageInfo baseStageInfo, GlobalRuntimeContext scriptContext)
        {
            // Passes this instance's baseStageInfo and scriptContext fields, qualified with this,
            // rather than the parameters of the same names.
            NTAlgorithm.LogBlockSummaryNBack(this.baseStageInfo, this.scriptContext);
        }

        //this function below will logs the trial data to the log file.
        protected override void LogTrial(int blockNumber, int trialNumber, bool trialCorrect, StimulusType stimType, int stimValue, string name)
        {
            // The tallies are created on the first logged trial. Each level gets a zero entry the
            // first time it is seen, so the increments below never hit a missing key.
            if (hitsForEachNLevel == null)
            {
                hitsForEachNLevel = new Dictionary<int, int>();
            }
            if (hitsFAMissesForEachNLevel == null)
            {
                hitsFAMissesForEachNLevel = new Dictionary<int, int>();
            }

            if (!hitsForEachNLevel.ContainsKey(algorithm.CurrentLevel))
            {
                hitsForEachNLevel[algorithm.CurrentLevel] = 0;
            }

            if (!hitsFAMissesForEachNLevel.ContainsKey(algorithm.CurrentLevel))
            {
                hitsFAMissesForEachNLevel[algorithm.CurrentLevel] = 0;
            }
            highestNLevel = Mathf.Max(highestNLevel, algorithm.CurrentLevel);

            // A correct response on a target counts in both tallies, any incorrect response counts
            // only in the second, and a correct non-target counts in neither. For example, at
            // level 2 a correct target, an incorrect non-target and a correct non-target leave
            // hitsForEachNLevel[2] at 1 and hitsFAMissesForEachNLevel[2] at 2.
            if (trialCorrect && stimType == StimulusType.Target)
            {
                hitsForEachNLevel[algorithm.CurrentLevel]++;
                hitsFAMissesForEachNLevel[algorithm.CurrentLevel]++;
            }
            else if (!trialCorrect)
            {
                hitsFAMissesForEachNLevel[algorithm.CurrentLevel]++;
            }
           // The block number comes from algorithm.BlockCounter, not the blockNumber argument.
           // timed_out is true exactly when responseTime equals -1, and the image name is resolved
           // from the active set, the stimulus value cast to StimulusImage and the given name.
           trialLog.LogJsonObject(new JsonObject
            {
                { "block", algorithm.BlockCounter },
                { "trial", trialNumber },
                { "n_level", algorithm.CurrentLevel },
                { "is_correct", trialCorrect },
                { "stim_type", stimType.ToString() },
                { "image", NearTransferStimManager.GetStimulusName(NTAlgorithm.StimulusSet, (StimulusImage)stimValue, name) },
                { "timed_out", responseTime == -1d },
                { "presentation_time", revealTime },
                { "response_time", responseTime },
                { "expire_time", timeOutTime }
            });
        }

        protected override IEnumerable<nBackStimulus> GetStimuli()
        {
            // The same five-way mapping is repeated in GetNeutralStimulus and GetTutorialSlides. A
            // new NearTransferSet value needs a case in all three, or it reaches the default
            // branch, which logs an error and uses set A.
            switch (NTAlgorithm.StimulusSet)
            {
                case NearTransferSet.Animals:
                    return nearTransferStimulusSetA.stimuli;
                case NearTransferSet.FruitsAndVeggies:
                    return nearTransferStimulusSetB.stimuli;
                case NearTransferSet.Vehicles:
                    return nearTransferStimulusSetC.stimuli;
                case NearTransferSet.AudioTones:
                    return nearTransferStimulusSetD.stimuli;
                // When male letter audio is unavailable, only an error is logged and set E is
                // returned with whatever it already holds. Otherwise the letters are appended
                // before returning.
                case NearTransferSet.AudioLetters:
                    // If there are no audio letters available, do not allow the user to begin.
                    if (!LetterNumberLibrary.GetLetterNumberAudioAvailable(LetterNumberGender.Male))
                    {
                        Debug.LogError("No audio letter stimuli are available.");
                    }
                    else
                    {
                        AddAudioLetterStimuli(nearTransferStimulusSetE);
                    }
                    return nearTransferStimulusSetE.stimuli;
                // Unknown values still return a list, taken from the Animals set.
                default:
                    Debug.LogError(string.Format("Unsupported NearTransferSet: {0}", NTAlgorithm.StimulusSet));
                    return nearTransferStimulusSetA.stimuli;
            }
        }

        protected override nBackStimulus GetNeutralStimulus()
        {
            switch (NTAlgorithm.StimulusSet)
            {
                case NearTransferSet.Animals:
                    return nearTransferStimulusSetA.neutralStimulus;
                case NearTransferSet.FruitsAndVeggies:
                    return nearTransferStimulusSetB.neutralStimulus;
                case NearTransferSet.Vehicles:
                    return nearTransferStimulusSetC.neutralStimulus;
                case NearTransferSet.AudioTones:
                    return nearTransferStimulusSetD.neutralStimulus;
                case NearTransferSet.AudioLetters:
                    return nearTransferStimulusSetE.neutralStimulus;
                default:
                    Debug.LogError(string.Format("Unsupported NearTransferSet: {0}", NTAlgorithm.StimulusSet));
                    return nearTransferStimulusSetA.neutralStimulus;
            }
        }

        /// <summary>
        /// Adds audio field letters to the passed set. This method relies on the language setting being applied already,
        /// and will only load audio that is loaded as part of initial library loading.
        /// </summary>
        /// <param name="letterStimSet">The set to which the stimuli will be added.</param>
        protected void AddAudioLetterStimuli(AudioLetterStimulusSet letterStimSet)
        {
            // Use the male voice by default.
            const LetterNumberGender gender = LetterNumberGender.Male;

            // Always use untrimmed files as A, E, and M are otherwise clipped.
            const bool trimmed = false;

            // Runs 'A' through 'Z' inclusive, adding 26 stimuli per call, each with its untrimmed
            // male clip normalized to baseStageInfo.AudioSoundLevel and shown with audioSprite.
            // The list is appended to and not cleared, so each call adds another 26.
            for (char currentLetter = 'A'; currentLetter <= 'Z'; currentLetter++)
            {
                var stimulus = new AudioLetterStimulus(currentLetter.ToString(), LetterNumberLibrary.GetLetterNumberTrack(currentLetter, gender, trimmed).Normalize(baseStageInfo.AudioSoundLevel), audioSprite);
                letterStimSet.stimuli.Add(stimulus);
            }

            // Set neutral stimulus.
            letterStimSet.neutralStimulus = new AudioLetterStimulus("Neutral", null, blankStimSprite);
        }

        protected override TutorialSlideController[] GetTutorialSlides()
        {
            // Grab the stim set used to represent this trial series.
            Sprite[] sprites = null;
            // The chosen array supplies sprites[0] to sprites[3] to the slides below, so each
            // tutorial sprite array needs at least four entries.
            switch (NTAlgorithm.StimulusSet)
            {
                case NearTransferSet.Animals:
                    sprites = tutorialSpritesSetA;
                    break;
                case NearTransferSet.FruitsAndVeggies:
                    sprites = tutorialSpritesSetB;
                    break;
                case NearTransferSet.Vehicles:
                    sprites = tutorialSpritesSetC;
                    break;
                case NearTransferSet.AudioTones:
                    sprites = tutorialSpritesSetD;
                    break;
                case NearTransferSet.AudioLetters:
                    sprites = tutorialSpritesSetE;
                    break;
                default:
                    Debug.LogError(string.Format("Unsupported NearTransferSet: {0}", NTAlgorithm.StimulusSet));
                    sprites = tutorialSpritesSetA;
                    break;
            }

            // Must run before slides three to five are built, because they format
            // nearTransferTutorialNBackInfoFormat with the level number and a configuration text.
            SetTutorialStimFormat();

            // Create slide 1.
            GameObject slideOne = null;

            // Audio sets pass true to PrepareTextAndImagePanelSlide and use the audio text pair on
            // slide one. Tones and letters differ there only in the first info text, and all five
            // slots are left unhighlighted.
            bool usingAudioStimuli = UsingAudioStimuli();
            if (usingAudioStimuli)
            {
                slideOne = PrepareTextAndImagePanelSlide(sprites,
                new bool[5],
                true,
                configuration.NBackLevelOneNameText,
                configuration.NBackLevelOneTitleText,
                (NTAlgorithm.StimulusSet == NearTransferSet.AudioTones) ? configuration.NBackAudioLevelOneInfoText1 : configuration.NBackAudioLetterLevelOneInfoText1,
                configuration.NBackAudioLevelOneInfoText2);
            }
            else
            {
                slideOne = PrepareTextAndImagePanelSlide(sprites,
                new bool[5],
                false,
                configuration.NBackLevelOneNameText,
                configuration.NBackLevelOneTitleText,
                configuration.NBackVisualLevelOneInfoText1,
                configuration.NBackVisualLevelOneInfoText2);
            }

            // Create slide 2.
            GameObject slideTwo = Instantiate(tutorialSlideInfographic, transform);
            // Slide two is instantiated from the infographic prefab under this object, filled with
            // five localized configuration strings, then named from configuration.
            slideTwo.GetComponent<TutorialSlideInfoGraphicText>().InitializeLocalizedText(configuration.NBackTutorialInfographicInstructionsText,
                configuration.NBackTutorialInfographicNLevelTooltipTopText,
                configuration.NBackTutorialInfographicStatusText,
                configuration.NBackTutorialInfographicNLevelTooltipLeftText,
                configuration.NBackTutorialInfographicCurrentNBackText);
            slideTwo.name = configuration.NBackLevelOneSlideTwoText;

            // Create slide 3.
            GameObject slideThree = PrepareTextAndImagePanelSlide(new Sprite[5] { sprites[0], sprites[0], sprites[1], sprites[2], sprites[3] },
                new bool[5] { false, true, false, false, false },
                usingAudioStimuli,
                configuration.NBackLevelOneSlideThreeNameText,
                configuration.NBackLevelOneSlideThreeTitleText,
                string.Format(nearTransferTutorialNBackInfoFormat, 1, configuration.NBackLevelOneSlideThreeInfoText1),
                "");

            // Create slide 4.
            GameObject slideFour = PrepareTextAndImagePanelSlide(new Sprite[5] { sprites[0], sprites[1], sprites[0], sprites[2], sprites[3] },
                new bool[5] { false, false, true, false, false },
                usingAudioStimuli,
                configuration.NBackLevelTwoNameText,
                configuration.NBackLevelTwoTitleText,
                string.Format(nearTransferTutorialNBackInfoFormat, 2, configuration.NBackLevelTwoInfoText1),
                "");

            // Create slide 5.
            GameObject slideFive = PrepareTextAndImagePanelSlide(new Sprite[5] { sprites[0], sprites[1], sprites[2], sprites[0], sprites[3] },
                new bool[5] { false, false, false, true, false },
                usingAudioStimuli,
                configuration.NBackLevelThreeNameText,
                configuration.NBackLevelThreeTitleText,
                string.Format(nearTransferTutorialNBackInfoFormat, 3, configuration.NBackLevelThreeInfoText1),
                configuration.NBackLevelThreeInfoText2);

            // Slides three to five repeat sprites[0] at index 1, 2 and 3 and highlight only that
            // slot, for n = 1, 2 and 3. For n = 2 the row is sprites 0, 1, 0, 2, 3 with slot 2
            // marked. The first controller holds slides one to three, and slides four and five
            // each get their own controller; all three are created with a second argument of 0.
            return new TutorialSlideController[]
            {
                new TutorialSlideController(new GameObject[]
                {
                    slideOne,
                    slideTwo,
                    slideThree
                }, 0),
                new TutorialSlideController(new GameObject[]
                {
                    slideFour
                }, 0),
                new TutorialSlideController(new GameObject[]
                {
                    slideFive
                }, 0)
            };
        }

        /// <summary>
        /// Set tutorial stim format based on visual vs audio media types.
        /// </summary>
        protected void SetTutorialStimFormat()
        {
            if (UsingAudioStimuli())
            {
                nearTransferTutorialNBackInfoFormat = configuration.NBackAudioTutorialText;
            }
            else
            {
                nearTransferTutorialNBackInfoFormat = configuration.NBackVisualTutorialText;
            }
        }

        /// <summary>
        /// True only for AudioTones and AudioLetters. SetTutorialStimFormat and GetTutorialSlides
        /// both branch on it.
        /// </summary>
        protected bool UsingAudioStimuli()
        {
            return NTAlgorithm.StimulusSet == NearTransferSet.AudioTones || NTAlgorithm.StimulusSet == NearTransferSet.AudioLetters;
        }

        protected override string GetContinueText(int remainingSecs)
        {
            bool tutorialMode = NTAlgorithm.TutorialMode;
            // The four branches cover every pairing of firstRun and tutorialMode, and the final
            // else is the not-first-run tutorial case. Each text has {R} replaced by the remaining
            // seconds and {A} by the current level. For example, remainingSecs 10 at level 3 turns
            // "{R}" into "10" and "{A}" into "3".
            if (!firstRun && !tutorialMode)
            {
                return configuration.NBackFinishedText.Replace("{R}", remainingSecs.ToString()).Replace("{A}", algorithm.CurrentLevel.ToString());
            }
            else if (firstRun && !tutorialMode)
            {
                return configuration.NBackFinishedFirstRunText.Replace("{R}", remainingSecs.ToString()).Replace("{A}", algorithm.CurrentLevel.ToString());
            }
            else if (firstRun && tutorialMode)
            {
                return configuration.NBackFinishedTutorialText.Replace("{R}", remainingSecs.ToString()).Replace("{A}", algorithm.CurrentLevel.ToString());
            }
            else
            {
                return configuration.NBackFinishedDefaultText.Replace("{R}", remainingSecs.ToString()).Replace("{A}", algorithm.CurrentLevel.ToString());
            }
        }

        protected override string GetSessionFinishedText()
        {
            // Fetching this text also closes trialLog, so the call belongs after the last
            // LogTrial.
            trialLog.CloseFile(true);

            // With ShowScore the text shows the current level through {A}; otherwise the no-score
            // text is returned unchanged.
            if (baseStageInfo.ShowScore)
            {
                return configuration.NBackFinishedSessionText.Replace("{A}", algorithm.CurrentLevel.ToString());
            }
            else
            {
                return configuration.NBackFinishedSessionTextNoScore;
            }
        }
    }
}

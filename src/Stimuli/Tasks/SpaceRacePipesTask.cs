/*
 * Holds the settings of the Space Race Pipes task: a race count, on/off switches for board sets,
 * tutorial, listen button, distractors and timers, a delay in milliseconds, and a binary-outcome
 * algorithm. The engine reads them through ISpaceRacePipesTask's explicit methods. Each of those
 * methods returns one property unchanged, except the delay, which is scaled to seconds.
 * ITaskConfiguration reports the task type and the same algorithm object.
 */
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Parameters.Algorithms.AdaptiveScan;
using RALNOFEN.Parameters.Algorithms.ConstantStimulus;
using RALNOFEN.Parameters.Algorithms.FixedPresentation;
using RALNOFEN.Parameters.Algorithms.Progressive;
using RALNOFEN.Parameters.Algorithms.Scripted;
using RALNOFEN.Parameters.Algorithms.SimpleStaircase;
using RALNOFEN.Parameters.Algorithms.StagedStaircase;

namespace Stimuli.Tasks
{
    [PropertyChoiceTitle("Space Race Pipes", "SpaceRacePipes")]
    [IntFieldDisplay(nameof(NumberOfRaces), "Number of Races", 3, 1, 100, "races")]
    [BoolDisplay(nameof(ColocatedBoards), "Load Colocated Boards", true)]
    [BoolDisplay(nameof(SeparatedBoards), "Load Separated Boards", true)]
    [BoolDisplay(nameof(TutorialRace), "Tutorial Race", true)]
    [BoolDisplay(nameof(ListenButton), "Listen Button", true)]
    [BoolDisplay(nameof(Distractors), "Distractors", false)]
    [BoolDisplay(nameof(DistractionSynchronization), "Synchronize Distractions With Audio", false)]
    [BoolDisplay(nameof(AudioTimer), "Audio Timer", false)]
    [BoolDisplay(nameof(DistractionTimer), "Distraction Timer", false)]
    [DoubleFieldDisplay(nameof(AudioToDistractionDelay), "Audio to Distraction Delay", 1000.0, 0.0, 100000.0, "ms")]
    public class SpaceRacePipesTask : StimulusPropertyGroup, ITaskConfiguration, ISpaceRacePipesTask
    {
        /// <summary>
        /// Defaults here match the class attributes: 3 races, both board sets on, the tutorial and
        /// listen button on, and every distraction and timer option off.
        /// </summary>
        [DisplayInputField(nameof(NumberOfRaces))]
        public int NumberOfRaces { get; set; } = 3;

        /// <summary>
        /// Colocated and separated boards are separate flags, read by loadColocatedBoards and
        /// loadSeparatedBoards.
        /// </summary>
        [DisplayInputField(nameof(ColocatedBoards))]
        public bool ColocatedBoards { get; set; } = true;

        [DisplayInputField(nameof(SeparatedBoards))]
        public bool SeparatedBoards { get; set; } = true;

        [DisplayInputField(nameof(TutorialRace))]
        public bool TutorialRace { get; set; } = true;

        [DisplayInputField(nameof(ListenButton))]
        public bool ListenButton { get; set; } = true;

        [DisplayInputField(nameof(Distractors))]
        public bool Distractors { get; set; } = false;

        /// <summary>
        /// Stored independently of Distractors: each accessor below reports its own flag whatever
        /// Distractors holds.
        /// </summary>
        [DisplayInputField(nameof(DistractionSynchronization))]
        public bool DistractionSynchronization { get; set; } = false;

        [DisplayInputField(nameof(AudioTimer))]
        public bool AudioTimer { get; set; } = false;

        [DisplayInputField(nameof(DistractionTimer))]
        public bool DistractionTimer { get; set; } = false;

        /// <summary>
        /// Milliseconds for editing; audioToDistractionDelay multiplies by 0.001, so the default
        /// 1000 ms is handed on as 1.0 s.
        /// </summary>
        [DisplayInputField(nameof(AudioToDistractionDelay))]
        public double AudioToDistractionDelay { get; set; } = 1000.0;

        /// <summary>
        /// Null until one of the listed algorithm types is chosen; both GetAlgorithm methods return
        /// this same object.
        /// </summary>
        [AppendSelection(typeof(SimpleStaircaseAlgorithm), typeof(StagedStaircaseAlgorithm), typeof(FixedPresentationAlgorithm), typeof(ProgressiveAlgorithm), typeof(ConstantStimulusAlgorithm), typeof(AdaptiveScanAlgorithm), typeof(ScriptedAlgorithm))]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; } = default;

        TaskType ITaskConfiguration.GetTaskType()
        {
            return TaskType.SpaceRacePipes;
        }

        IAlgorithm ITaskConfiguration.GetAlgorithm()
        {
            return Algorithm;
        }

        IBinaryOutcomeAlgorithm ISpaceRacePipesTask.GetAlgorithm()
        {
            return Algorithm;
        }

        /// <summary>
        /// Plain pass-throughs: each interface method returns the matching property, with the
        /// lower-case names the interface declares.
        /// </summary>
        int ISpaceRacePipesTask.GetNumberOfRaces() => NumberOfRaces;
        bool ISpaceRacePipesTask.loadColocatedBoards() => ColocatedBoards;
        bool ISpaceRacePipesTask.loadSeparatedBoards() => SeparatedBoards;
        bool ISpaceRacePipesTask.doTutorialRace() => TutorialRace;
        bool ISpaceRacePipesTask.enableListenButton() => ListenButton;
        bool ISpaceRacePipesTask.enableDistractors() => Distractors;
        bool ISpaceRacePipesTask.enableDistractionSynchronization() => DistractionSynchronization;
        bool ISpaceRacePipesTask.enableAudioTimer() => AudioTimer;
        bool ISpaceRacePipesTask.enableDistractionTimer() => DistractionTimer;

        // The engine waits in seconds; the configuration holds milliseconds.
        double ISpaceRacePipesTask.audioToDistractionDelay() => 0.001 * AudioToDistractionDelay;
    }
}

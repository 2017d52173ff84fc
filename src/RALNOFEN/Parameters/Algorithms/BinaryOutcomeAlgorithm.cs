using LightJson;

namespace RALNOFEN.Parameters.Algorithms
{
    /// <summary>
    /// Base of the algorithms fed with correct/incorrect outcomes: counts the trials, and ignores outcomes
    /// submitted once the run is done, so that its result stays as it was.
    /// </summary>
    public abstract class BinaryOutcomeAlgorithm : ControlSourceAlgorithm, IBinaryOutcomeAlgorithm
    {
        protected double GuessRate { get; private set; }

        protected int TrialsCompleted { get; private set; }

        protected int CorrectTrials { get; private set; }

        public void Initialize(double guessRate)
        {
            GuessRate = guessRate;
            TrialsCompleted = 0;
            CorrectTrials = 0;
            ResetLinks();
            OnInitialize();
        }

        public void SubmitTrialResult(bool correct)
        {
            if (IsDone())
            {
                return;
            }

            TrialsCompleted++;
            if (correct)
            {
                CorrectTrials++;
            }

            OnTrialResult(correct);
        }

        public JsonObject GetTrialMetaData()
        {
            JsonObject metaData = new JsonObject
            {
                { "Trial", TrialsCompleted },
                { "Step", CurrentStep },
                { "CorrectTrials", CorrectTrials }
            };
            AddTrialMetaData(metaData);
            return metaData;
        }

        /// <summary>Resets the run's own state; the trial counts and links are reset already.</summary>
        protected abstract void OnInitialize();

        /// <summary>Applies one outcome; the trial counts include it already.</summary>
        protected abstract void OnTrialResult(bool correct);

        /// <summary>Adds the algorithm's own state to a trial's metadata.</summary>
        protected abstract void AddTrialMetaData(JsonObject metaData);

        /// <summary>Takes a trial back out of the counts (a trial found void afterwards).</summary>
        protected void UncountTrial(bool correct)
        {
            TrialsCompleted--;
            if (correct)
            {
                CorrectTrials--;
            }
        }
    }
}

using System;

namespace Vision
{
    /// <summary>
    /// An adaptive procedure of the vision tasks: it is told each trial's result and tells its listener the parameter's next value.
    /// </summary>
    public abstract class AlgorithmBase
    {
        private IAlgorithmListener listener;

        /// <summary>
        /// Raised with the progress towards the next step (positive: correct answers, negative: wrong answers).
        /// A delegate field rather than an event, so that the derived algorithms can raise it.
        /// </summary>
        protected Action<int> UpdateProgress;

        public abstract AlgorithmType AlgorithmType { get; }
        public abstract string TypeName { get; }

        /// <summary>
        /// Attaches the listener (and an optional progress display) and starts from the listener's parameter value.
        /// </summary>
        public virtual void Initialize(IAlgorithmListener listener, IProgressListener progressListener = null)
        {
            this.listener = listener;
            UpdateProgress = progressListener == null ? null : progressListener.SetValue;
            SetStartingParameterValue(listener.GetParameterStartValue());
        }

        public abstract void SetStartingParameterValue(float value);
        public abstract void SubmitResult(bool correct);
        public abstract bool IsDone();
        public abstract float GetThresholdEstimate();

        protected void adjustParameter(float newValue) => listener.AdjustParameter(newValue);

        protected void noAdjustment() => listener.NoAdjustment();
    }
}

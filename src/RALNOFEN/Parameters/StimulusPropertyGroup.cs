namespace RALNOFEN.Parameters
{
    /// <summary>
    /// A property group that takes part in generating stimuli. The task announces each generation phase to every
    /// stimulus group of its tree (through <c>GetAll&lt;StimulusPropertyGroup&gt;()</c>); groups that draw values
    /// override <see cref="InitiatePhase"/>.
    /// </summary>
    public abstract class StimulusPropertyGroup : CommonPropertyGroup
    {
        public virtual void InitiatePhase(GenerationPhase phase)
        {
            // A group with no drawn state has nothing to renew at any phase.
        }
    }
}

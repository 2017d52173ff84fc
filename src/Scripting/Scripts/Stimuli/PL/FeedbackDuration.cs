namespace Stimuli.PL
{
    // Parameter group that returns the feedback duration
    [RALNOFEN.Parameters.PropertyGroupTitle("Feedback Duration", "")]
    public interface IFeedbackDuration : RALNOFEN.Parameters.IPropertyGroup
    {
        // Returns the feedback tone duration
        double GetDuration();
    }
}

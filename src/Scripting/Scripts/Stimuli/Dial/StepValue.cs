namespace Stimuli.Dial
{
    // Property group that obtains a frequency step value
    [RALNOFEN.Parameters.PropertyGroupTitle("Initial Step Value", "")]
    public interface IStepValue : RALNOFEN.Parameters.IPropertyGroup
    {
        // Return the step value previously set
        int GetStepValue();
    }
}

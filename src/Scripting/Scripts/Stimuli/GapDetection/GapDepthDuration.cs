namespace Stimuli.GapDetection
{
    // Parameter group that returns the depth of the gap
    [RALNOFEN.Parameters.PropertyGroupTitle("Gap Depth", "GapDepth")]
    [RALNOFEN.Parameters.PropertyGroupInfo("The depth of the gap. A larger value depth corresponds to lower amplitude signals in the gap region.")]
    public interface IGapDepth : RALNOFEN.Parameters.IPropertyGroup
    {
        // Returns the gap depth
        double GetDepth(bool target);
    }

    // Parameter group that returns a gap
    [RALNOFEN.Parameters.PropertyGroupTitle("Gap Duration", "GapDuration")]
    public interface IGapDuration : RALNOFEN.Parameters.IPropertyGroup
    {
        // Returns the duration of the gap based on the inputs from this parameter group
        double GetDuration(bool target);
        // We need to be able to get max duration for a tone stream's envelope
        double GetMaxDuration();
    }

    // Parameter group that returns the offset of the gap
    [RALNOFEN.Parameters.PropertyGroupTitle("Gap Position", "GapPosition")]
    [RALNOFEN.Parameters.PropertyGroupInfo("The temporal offset of the middle of the gap relative to the middle of the stimulus. Positive values delay the onset of the gap, moving it later in the stimulus.")]
    public interface IGapPosition : RALNOFEN.Parameters.IPropertyGroup
    {
        // Returns the gap offset
        double GetOffset(bool target);
    }
}

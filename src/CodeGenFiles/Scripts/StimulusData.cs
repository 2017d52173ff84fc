/// <summary>
/// One trial of an n-back list: the stimulus shown and its role (target, lure, nontarget, or before the n-th trial).
/// </summary>
[System.Serializable]
public class StimulusData
{
    public nBackStimulus stimulus;
    /// <summary>
    /// Role of this trial; the first n trials have no stimulus n back to match.
    /// </summary>
    public StimulusType type;
}

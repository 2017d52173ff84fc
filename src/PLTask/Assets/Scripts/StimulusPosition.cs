namespace PL
{
    /// <summary>
    /// The side of a two-alternative response (AB task): the target's orientation side and the response button.
    /// </summary>
    public enum StimulusPosition { Left = 0, Right = 1 }
}

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// The slot of a question stage that says how its answer is checked (no check, or against a correct answer).
    /// </summary>
    [PropertyGroupTitle("Answer Check")]
    public interface IAnswerCheckType : IPropertyGroup
    {
    }
}

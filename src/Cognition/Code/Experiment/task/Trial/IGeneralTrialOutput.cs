namespace KBGeneralTask.Trial
{
    /// <summary>
    /// The data from a single run of an <see cref="IGeneralTrial"/>.
    /// </summary>
    public interface IGeneralTrialOutput
    {
    }
}

namespace KBGeneralTask.Response
{
    /// <summary>
    /// Contains the results of a response, handed to the trial that started it.
    /// </summary>
    public interface IResponseOutput
    {
    }
}

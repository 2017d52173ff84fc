namespace KBGeneralTask.Response
{
    /// <summary>
    /// Contains the results of a responder, handed to the response that started it.
    /// </summary>
    public interface IResponderOutput
    {
    }
}

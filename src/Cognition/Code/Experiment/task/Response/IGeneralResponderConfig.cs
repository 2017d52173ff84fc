namespace KBGeneralTask.Response
{
    /// <summary>
    /// Specifies options for how an <see cref="IGeneralResponder"/> operates.
    /// </summary>
    public interface IGeneralResponderConfig
    {
    }
}

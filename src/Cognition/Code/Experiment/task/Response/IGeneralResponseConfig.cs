namespace KBGeneralTask.Response
{
    /// <summary>
    /// Specifies options for how an <see cref="IGeneralResponse"/> operates.
    /// </summary>
    public interface IGeneralResponseConfig
    {
    }
}

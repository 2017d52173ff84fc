using GeneralTask.Logger;

namespace GeneralTask.Response
{
    /// <summary>
    /// Contains the results of a response.
    /// </summary>
    public interface IResponseOutput
    {
    }
}

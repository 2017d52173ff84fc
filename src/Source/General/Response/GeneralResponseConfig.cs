/*
 * Empty response config, which GeneralResponse.Configure ignores.
 */
namespace GeneralTask.Response
{
    public class GeneralResponseConfig : IGeneralResponseConfig
    {
    }
}

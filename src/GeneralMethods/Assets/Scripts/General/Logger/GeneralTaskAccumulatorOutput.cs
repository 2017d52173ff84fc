/*
 * Empty accumulator output type with no data of its own.
 */
namespace GeneralTask.Logger
{
    public class GeneralTaskAccumulatorOutput : IGeneralTaskAccumulatorOutput
    {
    }
}

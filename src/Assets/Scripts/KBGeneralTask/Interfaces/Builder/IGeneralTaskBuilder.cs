using KBGeneralTask.Task;

namespace KBGeneralTask
{
    /// <summary>
    /// Interface to define a <see cref="IGeneralTaskController"/>
    /// configuration.
    /// 
    /// Contains the configuration data to construct a new IGeneralTaskController.
    /// </summary>
    public interface IGeneralTaskBuilderConfig { }

    /// <summary>
    /// Returns the KBGeneralTask controller type, distinct from GeneralTask's despite the shared
    /// names.
    /// </summary>
    public interface IGeneralTaskBuilder
    {
        IGeneralTaskController BuildTaskWithConfig(IGeneralTaskBuilderConfig builderConfig);
    }
}

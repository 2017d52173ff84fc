namespace KBGeneralTask.DataSource
{
    /// <summary>
    /// Specifies where and how an <see cref="ITaskDataSource"/> gets its records.
    /// </summary>
    public interface ITaskDataSourceConfig
    {
    }
}

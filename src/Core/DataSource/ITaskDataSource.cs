/*
 * Empty base types used as the common type for data sources and their records.
 */
using UnityEngine;

namespace KBGeneralTask.DataSource
{
    public class ITaskDataSource
    {
    }

    public class ITaskDataSourceRecord
    {
    }

}

using System;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// Marks a group as the root of its task: <c>GetRoot</c> and <c>GetGroupPath</c> stop there.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class TaskGroupTerminatorAttribute : Attribute
    {
    }
}

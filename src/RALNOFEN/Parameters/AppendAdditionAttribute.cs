using System;
using System.Collections.Generic;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// Lists the classes whose instances may be added to a group list.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AppendAdditionAttribute : Attribute
    {
        public readonly IReadOnlyList<Type> types;

        public AppendAdditionAttribute(params Type[] types)
        {
            this.types = types;
        }
    }
}

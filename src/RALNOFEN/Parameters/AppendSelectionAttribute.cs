using System;
using System.Collections.Generic;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// Lists the classes that may fill a choice property, the first being the default.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AppendSelectionAttribute : Attribute
    {
        public readonly IReadOnlyList<Type> types;

        public AppendSelectionAttribute(params Type[] types)
        {
            this.types = types;
        }
    }
}

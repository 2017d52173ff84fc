using System;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// Moves a property in the editor's order (properties without it keep their declaration order, from 0).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OverrideDefaultOrderingAttribute : Attribute
    {
        public readonly int order;

        public OverrideDefaultOrderingAttribute(int order)
        {
            this.order = order;
        }
    }
}

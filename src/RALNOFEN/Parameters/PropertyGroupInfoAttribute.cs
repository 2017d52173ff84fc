using System;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// A description of a group slot, shown by the editor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Property | AttributeTargets.Class)]
    public class PropertyGroupInfoAttribute : Attribute
    {
        public readonly string info;

        public PropertyGroupInfoAttribute(string info)
        {
            this.info = info;
        }
    }
}

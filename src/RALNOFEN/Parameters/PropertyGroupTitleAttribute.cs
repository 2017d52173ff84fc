using System;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// Titles a slot for a group (on an interface or a property) or a group class itself.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Property, Inherited = true)]
    public class PropertyGroupTitleAttribute : PropertyLabelAttribute
    {
        public PropertyGroupTitleAttribute(string title, string serializationString = "")
            : base(title, serializationString)
        {
        }
    }
}

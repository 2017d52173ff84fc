using System;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// Marks the string property that titles an item of a group list; it is saved under the given key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyGroupItemTitleAttribute : Attribute
    {
        public readonly string fieldName;

        public PropertyGroupItemTitleAttribute(string fieldName)
        {
            this.fieldName = fieldName;
        }
    }
}

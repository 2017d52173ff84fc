using System;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// Marks a list of groups; it is saved under <see cref="fieldName"/> when it also lists its item classes with
    /// <see cref="AppendAdditionAttribute"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyGroupListAttribute : Attribute
    {
        public readonly string fieldName;
        public readonly bool requireAtLeastOne;

        public PropertyGroupListAttribute(string fieldName, bool requireAtLeastOne = false)
        {
            this.fieldName = fieldName;
            this.requireAtLeastOne = requireAtLeastOne;
        }
    }
}

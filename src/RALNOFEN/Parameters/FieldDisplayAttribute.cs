using System;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// Describes one editable field of a group class: the name its <see cref="DisplayInputFieldAttribute"/> property
    /// uses, its title, and the value it starts with.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public abstract class FieldDisplayAttribute : Attribute
    {
        public readonly string fieldName;
        public readonly string displayTitle;

        protected FieldDisplayAttribute(string fieldName, string displayTitle)
        {
            this.fieldName = fieldName;
            this.displayTitle = displayTitle;
        }

        /// <summary>The value the field takes when a group is initialized.</summary>
        public abstract object GetDefaultValue();
    }
}

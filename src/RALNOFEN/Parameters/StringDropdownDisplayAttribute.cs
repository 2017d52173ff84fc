using System;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// A string field chosen from the list of strings the named method of the group's class returns.
    /// With no <see cref="emptyFieldValue"/> the field starts at the list's first entry.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class StringDropdownDisplayAttribute : FieldDisplayAttribute
    {
        public readonly string emptyFieldValue;
        public readonly bool display;
        public readonly string modifierMethodName;
        public readonly bool refreshOnChange;

        public StringDropdownDisplayAttribute(string fieldName, string displayTitle, string emptyFieldValue = null,
            bool display = false, string modifierMethodName = null, bool refreshOnChange = false)
            : base(fieldName, displayTitle)
        {
            this.emptyFieldValue = emptyFieldValue;
            this.display = display;
            this.modifierMethodName = modifierMethodName;
            this.refreshOnChange = refreshOnChange;
        }

        public override object GetDefaultValue()
        {
            return emptyFieldValue;
        }
    }
}

/*
 * Declares a free-text string field on a group class; the attribute can be repeated and is
 * inherited, and the field starts at emptyFieldValue unless another default is passed.
 */
using System;

namespace RALNOFEN.Parameters
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class StringFieldDisplayAttribute : FieldDisplayAttribute
    {
        public readonly string emptyFieldValue;

        public StringFieldDisplayAttribute(string fieldName, string displayTitle, string emptyFieldValue = "")
            : base(fieldName, displayTitle)
        {
            this.emptyFieldValue = emptyFieldValue;
        }

        public override object GetDefaultValue()
        {
            return emptyFieldValue;
        }
    }
}

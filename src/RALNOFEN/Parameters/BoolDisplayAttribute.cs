/*
 * Declares an editable boolean field on a group class, giving its start value and whether it is
 * read-only; one class may carry several of these.
 */
using System;

namespace RALNOFEN.Parameters
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class BoolDisplayAttribute : FieldDisplayAttribute
    {
        public readonly bool emptyFieldValue;
        public readonly bool isReadOnly;

        public BoolDisplayAttribute(string fieldName, string displayTitle, bool emptyFieldValue = false, bool isReadOnly = false)
            : base(fieldName, displayTitle)
        {
            this.emptyFieldValue = emptyFieldValue;
            this.isReadOnly = isReadOnly;
        }

        /// <summary>
        /// Returned boxed, as the shared default-value method requires.
        /// </summary>
        public override object GetDefaultValue()
        {
            return emptyFieldValue;
        }
    }
}

/*
 * Describes an int field of a group for the editor, attached to the group class: the value an
 * empty field gets, a minimum and maximum, and a unit label.
 */
using System;

namespace RALNOFEN.Parameters
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class IntFieldDisplayAttribute : FieldDisplayAttribute
    {
        public readonly int emptyFieldValue;
        public readonly int min;
        public readonly int max;
        public readonly string unitText;

        public IntFieldDisplayAttribute(string fieldName, string displayTitle, int emptyFieldValue = 0,
            int min = int.MinValue, int max = int.MaxValue, string unitText = "")
            : base(fieldName, displayTitle)
        {
            this.emptyFieldValue = emptyFieldValue;
            this.min = min;
            this.max = max;
            this.unitText = unitText;
        }

        /// <summary>
        /// Returned boxed; ConvertValue then fits it to the property's type, e.g. Enum.ToObject for
        /// an enum property.
        /// </summary>
        public override object GetDefaultValue()
        {
            return emptyFieldValue;
        }
    }
}

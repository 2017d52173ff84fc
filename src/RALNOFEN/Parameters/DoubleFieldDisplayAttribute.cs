/*
 * Declares an editable double field on a group class, giving its start value, allowed range and
 * unit label; one class may carry several of these.
 */
using System;

namespace RALNOFEN.Parameters
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class DoubleFieldDisplayAttribute : FieldDisplayAttribute
    {
        public readonly double emptyFieldValue;
        public readonly double min;
        public readonly double max;
        public readonly string unitText;

        /// <summary>
        /// When min and max are left out, the range is the whole double range, so no bound applies.
        /// </summary>
        public DoubleFieldDisplayAttribute(string fieldName, string displayTitle, double emptyFieldValue = 0.0,
            double min = double.MinValue, double max = double.MaxValue, string unitText = "")
            : base(fieldName, displayTitle)
        {
            this.emptyFieldValue = emptyFieldValue;
            this.min = min;
            this.max = max;
            this.unitText = unitText;
        }

        public override object GetDefaultValue()
        {
            return emptyFieldValue;
        }
    }
}

using System;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// An int or enum field chosen from a list of <see cref="ValueNamePair"/>s, which the named method
    /// (on the group's class, or else on <see cref="GenerationParameters"/>) returns.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class EnumDropdownDisplayAttribute : FieldDisplayAttribute
    {
        public readonly int emptyFieldValue;
        public readonly string choiceListMethodName;

        public EnumDropdownDisplayAttribute(string fieldName, string displayTitle, object emptyFieldValue, string choiceListMethodName)
            : base(fieldName, displayTitle)
        {
            this.emptyFieldValue = Convert.ToInt32(emptyFieldValue);
            this.choiceListMethodName = choiceListMethodName;
        }

        public override object GetDefaultValue()
        {
            return emptyFieldValue;
        }
    }
}

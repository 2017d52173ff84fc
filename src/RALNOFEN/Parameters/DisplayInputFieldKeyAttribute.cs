using System;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// Marks a string property naming the script variable that, when set, supplies the value of the field of the same name at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayInputFieldKeyAttribute : Attribute
    {
        public readonly string fieldName;

        public DisplayInputFieldKeyAttribute(string fieldName)
        {
            this.fieldName = fieldName;
        }
    }
}

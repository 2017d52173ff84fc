using System;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// Marks a string property naming the script variable that the field of the same name is written to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayOutputFieldKeyAttribute : Attribute
    {
        public readonly string fieldName;

        public DisplayOutputFieldKeyAttribute(string fieldName)
        {
            this.fieldName = fieldName;
        }
    }
}

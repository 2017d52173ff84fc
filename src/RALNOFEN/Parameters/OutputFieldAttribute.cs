using System;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// Marks a property holding a result of the stage; it is written to the variable named by the <see cref="DisplayOutputFieldKeyAttribute"/> of the same name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OutputFieldAttribute : Attribute
    {
        public readonly string fieldName;

        public OutputFieldAttribute(string fieldName)
        {
            this.fieldName = fieldName;
        }
    }
}

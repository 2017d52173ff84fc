using System;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// Binds a property to the class's field display of the same name: the editor edits it, and it is saved under that name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayInputFieldAttribute : Attribute
    {
        public readonly string fieldName;

        public DisplayInputFieldAttribute(string fieldName)
        {
            this.fieldName = fieldName;
        }
    }
}

using System;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// A description of a choice, shown by the editor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class PropertyChoiceInfoAttribute : Attribute
    {
        public readonly string info;

        public PropertyChoiceInfoAttribute(string info)
        {
            this.info = info;
        }
    }
}

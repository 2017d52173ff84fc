using System;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// A string field that the editor shows as a multi-line text box.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class MultiLineStringFieldDisplayAttribute : StringFieldDisplayAttribute
    {
        public MultiLineStringFieldDisplayAttribute(string fieldName, string displayTitle, string emptyFieldValue = "")
            : base(fieldName, displayTitle, emptyFieldValue)
        {
        }
    }
}

using System;
using RALNOFEN.Parameters;

namespace RALNOFEN.Scripting
{
    /// <summary>A script property of a property group: a multi-line text field that starts with a default script.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class ScriptFieldDisplayAttribute : MultiLineStringFieldDisplayAttribute
    {
        public ScriptFieldDisplayAttribute(string fieldName, string displayTitle, string initialScript)
            : base(fieldName, displayTitle, initialScript)
        {
        }
    }
}

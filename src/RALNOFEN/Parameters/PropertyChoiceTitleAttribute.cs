using System;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// Titles a class that can fill a choice slot; its serialization key is saved as the slot's "Type".
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class PropertyChoiceTitleAttribute : PropertyLabelAttribute
    {
        public readonly ChoiceRenderingModifier renderingModifier;

        public PropertyChoiceTitleAttribute(string title, string serializationString = "",
            ChoiceRenderingModifier renderingModifier = ChoiceRenderingModifier.Default)
            : base(title, serializationString)
        {
            this.renderingModifier = renderingModifier;
        }
    }
}

using System;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// A title shown for a group, with the name it is saved under.
    /// </summary>
    public abstract class PropertyLabelAttribute : Attribute
    {
        public readonly string title;
        public readonly string serializationString;

        protected PropertyLabelAttribute(string title, string serializationString)
        {
            this.title = title;
            this.serializationString = serializationString;
        }

        /// <summary>The key a saved group is stored under: the serialization string, or the title when it has none.</summary>
        public string SerializationKey => string.IsNullOrEmpty(serializationString) ? title : serializationString;
    }
}

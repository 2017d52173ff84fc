using LightJson;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// The usual base of a property group: it keeps its parent and saves and loads itself through its attributes.
    /// Classes with extra state override <see cref="Serialize"/> and <see cref="Deserialize"/> and call the base.
    /// </summary>
    public abstract class CommonPropertyGroup : IPropertyGroup
    {
        private IPropertyGroup parentPropertyGroup;

        public IPropertyGroup GetParent()
        {
            return parentPropertyGroup;
        }

        public void SetParent(IPropertyGroup parent)
        {
            parentPropertyGroup = parent;
        }

        public virtual JsonObject Serialize()
        {
            return this.Internal_GetSerializedData();
        }

        public virtual void Deserialize(JsonObject data)
        {
            this.Internal_Deserialize(data);
        }
    }
}

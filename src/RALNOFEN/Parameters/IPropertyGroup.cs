namespace RALNOFEN.Parameters
{
    /// <summary>
    /// A node of a parameter tree: a stage, a task, a stimulus or one of their choices.
    /// Everything else about a group (its fields, choices and lists) is read from its attributes
    /// by the extension methods in <see cref="PropertyGroupExtensions"/>.
    /// </summary>
    public interface IPropertyGroup
    {
        IPropertyGroup GetParent();
        void SetParent(IPropertyGroup parent);
    }
}

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// A choice that yields one value of type T, fixed or drawn anew as its behavior says.
    /// </summary>
    [PropertyGroupTitle("Value Behavior")]
    public interface ISimpleValueBehavior<T> : IPropertyGroup
    {
        T GetValue();
    }
}

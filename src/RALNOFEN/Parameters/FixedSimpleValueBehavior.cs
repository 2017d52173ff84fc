namespace RALNOFEN.Parameters
{
    /// <summary>
    /// The same value every time. The field's display ("Value") is declared by the group that holds the behavior.
    /// </summary>
    [PropertyChoiceTitle("Fixed")]
    public class FixedSimpleValueBehavior<T> : SimpleValueStore<T>, ISimpleValueBehavior<T>
    {
        public T GetValue()
        {
            return Value;
        }
    }
}

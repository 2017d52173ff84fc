namespace RALNOFEN.Parameters
{
    /// <summary>
    /// A value drawn anew at the chosen generation frequency. The fields' displays are declared by the group that holds the behavior.
    /// </summary>
    [PropertyChoiceTitle("Roving")]
    public class RovingSimpleDoubleValueBehavior : RandomizingDoubleProperty, ISimpleValueBehavior<double>
    {
        public double GetValue()
        {
            return DoubleValue;
        }
    }
}

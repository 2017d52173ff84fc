namespace RALNOFEN.Parameters
{
    /// <summary>
    /// An integer drawn anew at the chosen generation frequency. The fields' displays are declared by the group that holds the behavior.
    /// </summary>
    [PropertyChoiceTitle("Roving")]
    public class RovingIntValueBehavior : RandomizingIntProperty, ISimpleValueBehavior<int>
    {
        public int GetValue()
        {
            return IntValue;
        }
    }
}

/*
 * Property group that exposes the padding duration as a double.
 */
using RALNOFEN.Parameters;


namespace Stimuli.Transforms
{
    [PropertyGroupTitle("Padding Duration", "")]
    public interface IPaddingDuration : IPropertyGroup
    {
        double GetDuration();
    }
}

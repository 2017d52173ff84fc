/*
 * Property group that returns the louder ear's level as a double.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    [PropertyGroupTitle("Louder Ear Level", "")]
    public interface ILouderEarLevel : IPropertyGroup
    {
        double GetLevel();
    }
}

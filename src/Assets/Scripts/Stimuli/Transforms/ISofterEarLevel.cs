/*
 * Softer ear level, computed from a supplied target level rather than fixed.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    [PropertyGroupTitle("Softer Ear Level", "")]
    public interface ISofterEarLevel : IPropertyGroup
    {
        double GetLevel(double targetLevel);
    }
}

/*
 * Property group that returns the filter's critical frequency as a double.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.Filters
{
    [PropertyGroupTitle("Critical Frequency", "")]
    public interface ICriticalFrequency : IPropertyGroup
    {
        double GetCriticalFrequency();
    }
}

using System.Collections.Generic;
using RALNOFEN.Parameters;

namespace Stimuli.Synthesized
{
    /// <summary>
    /// Specifies how starting phase is generated for components.
    /// </summary>
    [PropertyGroupTitle("Component Phases", "")]
    [PropertyGroupInfo("Specifies how starting phase is generated for components.")]
    public interface IPhaseComponents : IPropertyGroup
    {
        /// <summary>
        /// Frequencies are passed in so a scheme can derive each component's phase from its
        /// frequency.
        /// </summary>
        IEnumerable<double> GetPhases(IEnumerable<double> frequencies);
    }
}

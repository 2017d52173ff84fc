/*
 * Holds two testing switches, parameter display and suppression of the starting transition, and
 * exposes them through IPLTestingFeatures.
 */
using RALNOFEN.Parameters;

namespace Stimuli.PL
{
    [BoolDisplay("DisplayParams", "Display Parameters")]
    [BoolDisplay("NoTransition", "No Starting Transition")]
    public class PLTestingFeatures : StimulusPropertyGroup, IPLTestingFeatures
    {
        [DisplayInputField("DisplayParams")]
        public bool DisplayParameters { get; set; }
        [DisplayInputField("NoTransition")]
        public bool NoTransition { get; set; }

        bool IPLTestingFeatures.GetDisplayParameters() { return DisplayParameters; }
        /// <summary>
        /// The NoTransition setting is reported under the interface's hide-incoming-transition
        /// name.
        /// </summary>
        bool IPLTestingFeatures.GetHideIncomingTransition() { return NoTransition; }
    }
}

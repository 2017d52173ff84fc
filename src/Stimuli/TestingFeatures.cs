/*
 * Stores three tester-facing switches and exposes each one through an ITestingFeatures getter that
 * returns it unchanged.
 */
using RALNOFEN.Parameters;

namespace Stimuli
{
    /// <summary>The testing options of an auditory assessment: what the task shows the tester.</summary>
    [PropertyChoiceTitle("Testing Features", "TestingFeatures")]
    [BoolDisplay("DisplayParams", "Display Parameters")]
    [BoolDisplay("DisplayFeedback", "Display Feedback", true)]
    [BoolDisplay("NoTransition", "No Starting Transition")]
    public class TestingFeatures : StimulusPropertyGroup, ITestingFeatures
    {
        /// <summary>
        /// The property name differs from its field key DisplayParams; the binding follows the
        /// attribute string, not the property name.
        /// </summary>
        [DisplayInputField("DisplayParams")]
        public bool DisplayParameters { get; set; }

        [DisplayInputField("DisplayFeedback")]
        public bool DisplayFeedback { get; set; }

        [DisplayInputField("NoTransition")]
        public bool NoTransition { get; set; }

        bool ITestingFeatures.GetDisplayParameters()
        {
            return DisplayParameters;
        }

        bool ITestingFeatures.GetDisplayFeedback()
        {
            return DisplayFeedback;
        }

        /// <summary>
        /// Reports NoTransition under the interface's name for it, so true hides the starting
        /// transition.
        /// </summary>
        bool ITestingFeatures.GetHideIncomingTransition()
        {
            return NoTransition;
        }
    }
}

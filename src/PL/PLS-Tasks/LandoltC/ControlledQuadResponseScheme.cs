/*
 * Exposes a user-controlled integer as the Landolt C task's quad response; the display attributes
 * bound its fields to 0 through 3.
 */
namespace Stimuli.PL.LandoltC
{
    using RALNOFEN.Parameters;
    using RALNOFEN.Parameters.Algorithms;

    [PropertyChoiceTitle("Controlled", "", ChoiceRenderingModifier.Controlled)]
    [IntFieldDisplay("BaseValue", "Base Value", 0, 0, 3, "")]
    [IntFieldDisplay("Min", "Minimum", 0, 0, 3, "")]
    [IntFieldDisplay("Max", "Maximum", 3, 0, 3, "")]
    [IntFieldDisplay("BaseStepSize", "Step Size", 1, 0, 3, "")]
    public class ControlledQuadResponseScheme : ControlledSimpleIntProperty, IQuadResponseScheme
    {
        public int GetResponse()
        {
            // The field bounds of 0 to 3 match the range that RandomQuadResponseScheme draws from.
            return GetValue();
        }
    }
}

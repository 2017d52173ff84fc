/*
 * Binds the generic click channel to the VisualStimulus type.
 */
using RALNOFEN.MonoUtility.Interaction;

namespace GaborFunctions
{
    public class VisualStimulusClickEvent : ClickComponentChannel<VisualStimulus>
    {
    }
}

/*
 * Gives a Gabor phase drawn afresh from the group's Randomizer on every GetPhase call.
 */
using System;
using RALNOFEN.Parameters;

namespace Stimuli.PL
{
    [PropertyChoiceTitle("Random")]
    [PropertyChoiceInfo("Phases are completely randomized.")]
    public class RandomGaborPhase : RandomizingStimulusPropertyGroup, IGaborPhase
    {
        double IGaborPhase.GetPhase() { return Randomizer.NextDouble(); }
    }
}

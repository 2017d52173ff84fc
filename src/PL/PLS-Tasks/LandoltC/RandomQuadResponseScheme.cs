/*
 * Draws a new random quad response on each call.
 */
namespace Stimuli.PL.LandoltC
{
    using System;

    using RALNOFEN.Parameters;

    [PropertyChoiceTitle("Random", "", ChoiceRenderingModifier.Default)]
    public class RandomQuadResponseScheme : RandomizingStimulusPropertyGroup, IQuadResponseScheme
    {
        public int GetResponse()
        {
            // The upper bound of Next is exclusive, so results are 0, 1, 2 or 3.
            return Randomizer.Next(0, 4);
        }
    }
}

using System;
using RALNOFEN.Mathematics;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// A stimulus group that draws random values from the generator the task assigns through
    /// <c>InitializeRandomizers</c>; before that it uses a generator of its own.
    /// </summary>
    public abstract class RandomizingStimulusPropertyGroup : StimulusPropertyGroup, IRandomizer
    {
        private Func<Random> randomizerGetter;
        private Random ownRandomizer;

        protected Random Randomizer
        {
            get
            {
                if (randomizerGetter != null)
                {
                    return randomizerGetter();
                }

                if (ownRandomizer == null)
                {
                    ownRandomizer = new Random(CustomRandom.Next());
                }
                return ownRandomizer;
            }
        }

        void IRandomizer.AssignRandomizer(Func<Random> randomizerGetter)
        {
            this.randomizerGetter = randomizerGetter;
        }
    }
}

using System;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// A property group that draws random numbers. The stage hands every randomizer in its tree
    /// the getter of its shared generator (InitializeRandomizers), so that one seed drives the stage.
    /// </summary>
    public interface IRandomizer
    {
        void AssignRandomizer(Func<Random> randomizerGetter);
    }
}

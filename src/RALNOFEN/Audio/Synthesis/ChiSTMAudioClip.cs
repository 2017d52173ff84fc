namespace RALNOFEN.Audio.Synthesis
{
    /// <summary>
    /// Home of the spectro-temporal-modulation (STM) clip synthesis. The STM and REABX task files import it
    /// with `using static`; they take the carrier's <see cref="ComponentSpacing"/> from it.
    /// </summary>
    public static class ChiSTMAudioClip
    {
        /// <summary>
        /// How the carrier components of an STM stimulus are spaced across its bandwidth.
        /// </summary>
        public enum ComponentSpacing
        {
            // Integer multiples of a fundamental: equal spacing in Hz
            Harmonic = 0,
            // Equal spacing in octaves
            Log
        }
    }
}

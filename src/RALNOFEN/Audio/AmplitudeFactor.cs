namespace RALNOFEN.Audio
{
    /// <summary>
    /// The spectral slope given to a set of carrier tones, named after the noise colours: each tone's amplitude
    /// is scaled by a power of its frequency (see <see cref="AmplitudeFactorExtensions.GetFactor"/>).
    /// </summary>
    public enum AmplitudeFactor
    {
        // -6 dB/octave: amplitude ~ 1/f
        Brown = 0,
        // -3 dB/octave: amplitude ~ 1/sqrt(f)
        Pink,
        // Flat
        White,
        // +3 dB/octave: amplitude ~ sqrt(f)
        Blue,
        // +6 dB/octave: amplitude ~ f
        Violet
    }
}

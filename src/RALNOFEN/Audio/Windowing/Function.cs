namespace RALNOFEN.Audio.Windowing
{
    /// <summary>
    /// The shape of the ramps that fade a stream in and out.
    /// </summary>
    public enum Function
    {
        Hann = 0,
        Hanning,
        BlackmanHarris,
        Exponential,
        HALF_COSINE
    }
}

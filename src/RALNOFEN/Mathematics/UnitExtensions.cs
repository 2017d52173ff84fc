namespace RALNOFEN.Mathematics
{
    /// <summary>
    /// Readable unit literals: durations convert to seconds, frequencies to Hz.
    /// </summary>
    public static class UnitExtensions
    {
        public static double Milliseconds(this double value) => value / 1000.0;

        public static double kHz(this int value) => value * 1000.0;
    }
}

using RALNOFEN.Mathematics;

namespace RALNOFEN.Audio
{
    /// <summary>
    /// One sinusoidal component: its frequency in Hz and its complex amplitude (magnitude and starting phase).
    /// Sample t of the tone is amplitude.RealRotation(2π·frequency·t / samplingRate).
    /// </summary>
    public readonly struct ComplexCarrierTone
    {
        public readonly double frequency;
        public readonly Complex64 amplitude;

        public ComplexCarrierTone(double frequency, Complex64 amplitude)
        {
            this.frequency = frequency;
            this.amplitude = amplitude;
        }

        public ComplexCarrierTone(double frequency, double amplitude = 1.0)
        {
            this.frequency = frequency;
            this.amplitude = new Complex64(amplitude, 0.0);
        }
    }
}

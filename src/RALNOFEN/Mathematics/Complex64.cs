using System;

namespace RALNOFEN.Mathematics
{
    /// <summary>
    /// A complex number of two doubles, used for the amplitude and phase of synthesized carrier tones.
    /// </summary>
    public readonly struct Complex64
    {
        public readonly double Real;
        public readonly double Imaginary;

        public Complex64(double real, double imaginary)
        {
            Real = real;
            Imaginary = imaginary;
        }

        public double Magnitude => Math.Sqrt(Real * Real + Imaginary * Imaginary);

        public static Complex64 FromPolarCoordinates(double magnitude, double phase) =>
            new Complex64(magnitude * Math.Cos(phase), magnitude * Math.Sin(phase));

        /// <summary>The real part of this number rotated by angle radians: Re(z·e^(i·angle)).</summary>
        public double RealRotation(double angle) => Real * Math.Cos(angle) - Imaginary * Math.Sin(angle);
    }
}

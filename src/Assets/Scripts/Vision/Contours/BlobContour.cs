/*
 * Describes a closed loop in polar form, r(θ) = scale·(1 + Σ a_k·cos((k+2)θ + φ_k)) over three
 * harmonics, and returns points and unit tangents for a parameter t wrapped by GeneralMath.Repeat.
 * Generate draws amplitudes and phases, sets scale so the largest sampled radius is 1, picks a
 * random rotation and drops the distractor; it runs from the constructor and from Regenerate.
 * Numbered classes seed System.Random with their offset from Blob_General, so the same class gives
 * the same shape each time, while rotation always comes from UnityEngine.Random. The semicircle
 * distractor is created lazily.
 */
using System;
using RALNOFEN.Mathematics;
using UnityEngine;

namespace Vision
{
    /// <summary>
    /// A closed, smooth, irregular loop: a circle whose radius is modulated by a few low harmonics.
    /// Blob_1 to Blob_10 are fixed shapes (seeded by their number); Blob_General is a new shape each generation.
    /// </summary>
    public class BlobContour : IContour, ISubContour
    {
        private const int HarmonicCount = 3;
        private const int FirstHarmonic = 2;
        /// <summary>
        /// With harmonic orders 2 to 4 and each amplitude below 0.15, the unscaled radius stays
        /// between 0.55 and 1.45, so it never reaches zero.
        /// </summary>
        private const float MaxAmplitude = 0.15f;

        public ContourClass ContourClass { get; }

        private readonly double[] amplitudes = new double[HarmonicCount];
        private readonly double[] phases = new double[HarmonicCount];
        private double scale;
        private Quaternion rotation;
        private IContour distractor;

        public BlobContour(ContourClass contourClass)
        {
            // Only enum values from Blob_General through Blob_10 are accepted; any other class
            // throws.
            if (contourClass < ContourClass.Blob_General || contourClass > ContourClass.Blob_10)
            {
                throw new ArgumentException($"Unexpected ContourClass: {contourClass}");
            }
            ContourClass = contourClass;
            Generate();
        }

        private void Generate()
        {
            var randomizer = ContourClass == ContourClass.Blob_General
                ? new System.Random(CustomRandom.Next())
                : new System.Random(ContourClass - ContourClass.Blob_General);
            for (var k = 0; k < HarmonicCount; ++k)
            {
                amplitudes[k] = CustomRandom.NextDouble(randomizer, 0.0, MaxAmplitude);
                phases[k] = CustomRandom.NextDouble(randomizer, 0.0, 2.0 * Math.PI);
            }

            // Scale so that the farthest point lies on the unit circle, as the other contours do.
            scale = 1.0;
            // scale is held at 1 while sampling because Radius multiplies by it; taking the
            // maximum over 360 one-degree samples means a peak between samples can lie marginally
            // past 1.
            var maxRadius = 0.0;
            for (var i = 0; i < 360; ++i)
            {
                maxRadius = Math.Max(maxRadius, Radius(2.0 * Math.PI * i / 360));
            }
            scale = 1.0 / maxRadius;

            rotation = Quaternion.Euler(0.0f, 0.0f, 360.0f * UnityEngine.Random.value);
            distractor = null;
        }

        private double Radius(double angle)
        {
            var radius = 1.0;
            for (var k = 0; k < HarmonicCount; ++k)
            {
                radius += amplitudes[k] * Math.Cos((k + FirstHarmonic) * angle + phases[k]);
            }
            return scale * radius;
        }

        /// <summary>
        /// Derivative of Radius with respect to the angle, term by term: -(k+2)·a_k·sin((k+2)θ +
        /// φ_k), scaled the same way.
        /// </summary>
        private double RadiusDerivative(double angle)
        {
            var derivative = 0.0;
            for (var k = 0; k < HarmonicCount; ++k)
            {
                derivative -= (k + FirstHarmonic) * amplitudes[k] * Math.Sin((k + FirstHarmonic) * angle + phases[k]);
            }
            return scale * derivative;
        }

        Vector2 IContour.GetBaseCellExtents(int defaultGaborCount)
        {
            var gaborRadius = 1.0f;
            // Radius of a circle whose circumference holds defaultGaborCount gabors spaced 1 +
            // gaborRadius = 2 apart; for example, 20 gabors give 20·2/(2π) ≈ 6.37.
            var extents = defaultGaborCount * (1.0f + gaborRadius) / (2.0f * Mathf.PI);
            return new Vector2(extents, extents);
        }

        int IContour.TranslateRequestedCount(int gaborCount)
        {
            return gaborCount;
        }

        float IContour.GetOrientation()
        {
            return rotation.eulerAngles.z;
        }

        void IContour.SetOrientation(Quaternion orientation)
        {
            rotation = orientation;
        }

        void IContour.Reorient()
        {
            rotation = Quaternion.Euler(0.0f, 0.0f, 360.0f * UnityEngine.Random.value);
            // Only the rotation changes, so the harmonics and the shape stay the same, and an
            // existing distractor is reoriented too.
            distractor?.Reorient();
        }

        void IContour.Regenerate()
        {
            // Redraws everything and drops the distractor, so a Blob_General gets a new shape
            // while a numbered blob gets the same shape at a new rotation.
            Generate();
        }

        IContour IContour.GetDistractor()
        {
            return distractor ??= new SemiCircleContour();
        }

        System.Collections.Generic.IEnumerable<ISubContour> IContour.GetSubContours()
        {
            yield return this;
        }

        ISubContour IContour.GetSubContour(int index)
        {
            return this;
        }

        bool ISubContour.IsClosed => true;

        Vector2 ISubContour.GetPosition(float t)
        {
            var angle = 2.0 * Math.PI * GeneralMath.Repeat(t, 0, 1);
            var radius = Radius(angle);
            return rotation * new Vector2((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)));
        }

        Vector2 ISubContour.GetTangent(float t)
        {
            var angle = 2.0 * Math.PI * GeneralMath.Repeat(t, 0, 1);
            var radius = Radius(angle);
            var derivative = RadiusDerivative(angle);
            // Differentiating (r·cosθ, r·sinθ) gives (r'·cosθ − r·sinθ, r'·sinθ + r·cosθ); the
            // result is normalised, then turned with the contour. When r' is 0 it reduces to the
            // circle's (−sinθ, cosθ).
            var direction = new Vector2(
                (float)(derivative * Math.Cos(angle) - radius * Math.Sin(angle)),
                (float)(derivative * Math.Sin(angle) + radius * Math.Cos(angle)));
            return rotation * direction.normalized;
        }
    }
}

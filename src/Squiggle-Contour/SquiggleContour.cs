/*
 * Open contour shaped as one sine period. It is sampled at t in [0,1] as x = 2t-1 and y =
 * deviation·sin(πx), then rotated. A ContourClass picks a subtype whose Generate rolls deviation
 * and rotation from fixed ranges, while the second constructor takes them directly. The contour is
 * its own single subcontour, and it hands out a lazily built SpiralContour as its distractor,
 * which is dropped whenever Generate runs.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using RALNOFEN.Mathematics;

namespace Vision
{
    public class SquiggleContour : IContour, ISubContour
    {
        /// <summary>
        /// TranslateSubtype never produces MAX, and MAX falls to the throwing default branch of
        /// each switch.
        /// </summary>
        private enum SubType
        {
            General,
            V_Locked_LC,
            H_Locked_LC,
            V_Locked,
            H_Locked,
            V_Roving,
            H_Roving,
            R_Roving,

            MAX,
        }

        /// <summary>
        /// Peak height of the curve in unit space before scaling; a negative sign mirrors the curve
        /// across its axis.
        /// </summary>
        private float deviation;
        private Quaternion rotation;

        private readonly SubType subType;

        /// <summary>
        /// Cached result of GetDistractor; Generate resets it to null.
        /// </summary>
        private IContour distractor;

        public ContourClass ContourClass { get; }

        /// <summary>
        /// Classes outside the squiggle family make TranslateSubtype throw ArgumentException before
        /// any state is rolled.
        /// </summary>
        public SquiggleContour(ContourClass contourClass)
        {
            ContourClass = contourClass;
            subType = TranslateSubtype(contourClass);

            Generate();
        }

        /// <summary>
        /// Skips Generate: deviation is used as given and the angle comes from atan2. For example,
        /// direction (0,1) gives 90 degrees, and a zero direction gives 0.
        /// </summary>
        public SquiggleContour(Vector2 direction, float deviation)
        {
            ContourClass = ContourClass.Squiggle_General;
            subType = SubType.General;

            this.deviation = deviation;
            rotation = Quaternion.Euler(0f, 0f, Mathf.Rad2Deg * (float)Math.Atan2(direction.y, direction.x));
        }

        private static float RandomSign { get { return UnityEngine.Random.value < 0.5f ? -1f : 1f; } }

        private void Generate()
        {
            switch (subType)
            {
                case SubType.General:
                    // Only General keeps deviation non-negative, and it allows any angle from 0 to
                    // 180 degrees.
                    deviation = UnityEngine.Random.Range(0f, 0.5f);
                    rotation = Quaternion.Euler(0f, 0f, 180f * UnityEngine.Random.value);
                    break;

                // LC subtypes use the smaller amplitude band of 0.1 to 0.25, with a random sign
                // and a fixed axis.
                case SubType.V_Locked_LC:
                    deviation = RandomSign * UnityEngine.Random.Range(0.1f, 0.25f);
                    rotation = Quaternion.Euler(0f, 0f, 90f);
                    break;

                case SubType.H_Locked_LC:
                    deviation = RandomSign * UnityEngine.Random.Range(0.1f, 0.25f);
                    rotation = Quaternion.Euler(0f, 0f, 0f);
                    break;

                case SubType.V_Locked:
                    deviation = RandomSign * UnityEngine.Random.Range(0.25f, 0.5f);
                    rotation = Quaternion.Euler(0f, 0f, 90f);
                    break;

                case SubType.H_Locked:
                    deviation = RandomSign * UnityEngine.Random.Range(0.25f, 0.5f);
                    rotation = Quaternion.Euler(0f, 0f, 0f);
                    break;

                // Roving subtypes jitter the angle by up to 20 degrees around vertical or
                // horizontal.
                case SubType.V_Roving:
                    deviation = RandomSign * UnityEngine.Random.Range(0.25f, 0.5f);
                    rotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(70f, 110f));
                    break;

                case SubType.H_Roving:
                    deviation = RandomSign * UnityEngine.Random.Range(0.25f, 0.5f);
                    rotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-20f, 20f));
                    break;

                // Picks the vertical or horizontal roving branch with even odds on each call.
                case SubType.R_Roving:
                    if (UnityEngine.Random.value < 0.5f)
                        goto case SubType.V_Roving;
                    goto case SubType.H_Roving;

                default:
                    throw new ArgumentException(String.Format("Unexpected SubType: {0}", subType));
            }

            // Clearing the distractor makes the next GetDistractor build a new one for the new
            // shape.
            distractor = null;
        }

        private static SubType TranslateSubtype(ContourClass contourClass)
        {
            switch (contourClass)
            {
                case ContourClass.Squiggle_General:
                    return SubType.General;

                case ContourClass.Squiggle_V_Locked_LC:
                    return SubType.V_Locked_LC;

                case ContourClass.Squiggle_H_Locked_LC:
                    return SubType.H_Locked_LC;

                case ContourClass.Squiggle_V_Locked:
                    return SubType.V_Locked;

                case ContourClass.Squiggle_H_Locked:
                    return SubType.H_Locked;

                case ContourClass.Squiggle_V_Roving:
                    return SubType.V_Roving;

                case ContourClass.Squiggle_H_Roving:
                    return SubType.H_Roving;

                case ContourClass.Squiggle_R_Roving:
                    return SubType.R_Roving;
            }

            throw new ArgumentException(String.Format("Unexpected ContourClass: {0}", contourClass));
        }

        Vector2 IContour.GetBaseCellExtents(int defaultGaborCount)
        {
            const float width = 1f;
            // Radius scales linearly with gabor count: (1+1)/(5/1.5) = 0.6, so 10 gabors give
            // radius 6.
            float radius = defaultGaborCount * (1f + width) / (float)(5f / 1.5);

            // up, down and their negations are the four corners of the box with x in [-1,1] and y
            // within ±deviation. After rotation, the componentwise maxima give the half-extents;
            // for example, rotation 0 and deviation 0.3 with 10 gabors give (6, 1.8).
            Vector2 up = rotation * new Vector2(width, deviation);
            Vector2 down = rotation * new Vector2(width, -deviation);

            return radius * Vector2.Max(Vector2.Max(up, -up), Vector2.Max(down, -down));
        }

        int IContour.TranslateRequestedCount(int gaborCount)
        {
            // Every listed subtype passes the count through unchanged.
            switch (subType)
            {
                case SubType.General:
                case SubType.V_Locked_LC:
                case SubType.H_Locked_LC:
                case SubType.V_Locked:
                case SubType.H_Locked:
                case SubType.V_Roving:
                case SubType.H_Roving:
                case SubType.R_Roving:
                    return gaborCount;

                default:
                    throw new ArgumentException(String.Format("Unexpected SubType: {0}", subType));
            }
        }

        Single IContour.GetOrientation()
        {
            // Unity reports the z angle in [0,360), so an H_Roving angle of -20 reads back as 340.
            return rotation.eulerAngles.z;
        }

        void IContour.SetOrientation(Quaternion orientation)
        {
            rotation = orientation;
        }

        /// <summary>
        /// Deviation is kept. General draws a new angle in [0,90], roving subtypes redraw within
        /// their bands, and locked subtypes keep their angle and only reorient the distractor.
        /// </summary>
        void IContour.Reorient()
        {
            switch (subType)
            {
                case SubType.General:
                    rotation = Quaternion.Euler(0f, 0f, 90f * UnityEngine.Random.value);
                    distractor?.Reorient();
                    break;

                case SubType.V_Roving:
                    rotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(70f, 110f));
                    distractor?.Reorient();
                    break;

                case SubType.H_Roving:
                    rotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-20f, 20f));
                    distractor?.Reorient();
                    break;

                case SubType.R_Roving:
                    if (UnityEngine.Random.value < 0.5f)
                        goto case SubType.V_Roving;
                    goto case SubType.H_Roving;

                case SubType.V_Locked_LC:
                case SubType.H_Locked_LC:
                case SubType.V_Locked:
                case SubType.H_Locked:
                    distractor?.Reorient();
                    break;

                default:
                    throw new ArgumentException(String.Format("Unexpected SubType: {0}", subType));
            }
        }

        void IContour.Regenerate()
        {
            // Redraws both deviation and rotation and discards the cached distractor; a contour
            // built from a direction rerolls here with the General ranges.
            Generate();
        }

        IContour IContour.GetDistractor()
        {
            // Built on first request and reused until the next Generate.
            return distractor ?? (distractor = new SpiralContour());
        }

        IEnumerable<ISubContour> IContour.GetSubContours()
        {
            yield return this;
        }

        ISubContour IContour.GetSubContour(Int32 index)
        {
            // The index is ignored, since the contour's only subcontour is itself.
            return this;
        }

        Boolean ISubContour.IsClosed
        {
            get { return false; }
        }

        Vector2 ISubContour.GetPosition(Single t)
        {
            // t is clamped first. For example, t 0.25 gives x -0.5 and y -deviation, and both ends
            // give y 0.
            var x = 2d * GeneralMath.Clamp01((double)t) - 1d;
            var relative = new Vector2((float)x, deviation * (float)Math.Sin(Math.PI * x));

            return rotation * relative;
        }

        Vector2 ISubContour.GetTangent(Single t)
        {
            var x = 2d * GeneralMath.Clamp01((double)t) - 1d;
            // The direction is (1, dy/dx) with dy/dx = π·deviation·cos(πx), normalized before
            // rotation; for example, deviation 0.3 at t 0.5 gives about (0.728, 0.686).
            var relative = new Vector2(1f, (float)(Math.PI * deviation * Math.Cos(Math.PI * x))).normalized;

            return rotation * relative;
        }
    }
}

/*
 * Serves a unit circle as a contour whose single closed sub-contour maps t, wrapped by
 * GeneralMath.Repeat, to an angle and then turns it by a rotation drawn at construction. Reorient
 * and Regenerate both just draw a new rotation and pass the call on to the distractor if one
 * exists. The distractor is a semicircle made on first request and then kept.
 */
using System;
using RALNOFEN.Mathematics;
using UnityEngine;

namespace Vision
{
    public class CircleContour : IContour, ISubContour
    {
        /// <summary>
        /// Always reports Circle_General, whatever the instance.
        /// </summary>
        public ContourClass ContourClass => ContourClass.Circle_General;

        private Quaternion rotation;
        private IContour distractor;

        public CircleContour()
        {
            rotation = Quaternion.Euler(0.0f, 0.0f, 360.0f * UnityEngine.Random.value);
        }

        Vector2 IContour.GetBaseCellExtents(int defaultGaborCount)
        {
            var gaborRadius = 1.0f;
            // Uses the same spacing rule as the blob, with n gabors spaced 2 apart on a circle of
            // radius n·2/(2π); for example, 10 gabors give ≈ 3.18.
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

        // A circle looks the same at any rotation: only its starting point (where the gabors begin) turns.
        void IContour.Reorient()
        {
            rotation = Quaternion.Euler(0.0f, 0.0f, 360.0f * UnityEngine.Random.value);
            distractor?.Reorient();
        }

        void IContour.Regenerate()
        {
            // Unlike BlobContour, the distractor is kept and regenerated rather than dropped.
            rotation = Quaternion.Euler(0.0f, 0.0f, 360.0f * UnityEngine.Random.value);
            distractor?.Regenerate();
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
            return rotation * new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }

        Vector2 ISubContour.GetTangent(float t)
        {
            var angle = 2.0 * Math.PI * GeneralMath.Repeat(t, 0, 1);
            // Derivative of (cosθ, sinθ), already unit length, so no normalisation is needed
            // before rotating.
            return rotation * new Vector2((float)-Math.Sin(angle), (float)Math.Cos(angle));
        }
    }
}

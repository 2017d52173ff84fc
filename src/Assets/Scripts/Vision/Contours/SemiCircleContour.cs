/*
 * Represents a unit half circle, rotated about z, as one open sub-contour, with a circle as its
 * lazily built distractor. Reorient and Regenerate only redraw the angle and pass the request on
 * to a distractor that already exists.
 */
using System;
using RALNOFEN.Mathematics;
using UnityEngine;

namespace Vision
{
    public class SemiCircleContour : IContour, ISubContour
    {
        public ContourClass ContourClass => ContourClass.SemiCircle_General;

        private Quaternion rotation;
        private IContour distractor;

        public SemiCircleContour()
        {
            // The full 0–360 degree range is needed because a half circle does not look the same
            // after a half turn.
            rotation = Quaternion.Euler(0.0f, 0.0f, 360.0f * UnityEngine.Random.value);
        }

        Vector2 IContour.GetBaseCellExtents(int defaultGaborCount)
        {
            var gaborRadius = 1.0f;
            // Radius of a half circle with arc length defaultGaborCount · (1 + gaborRadius): 10
            // Gabors give 20 / π ≈ 6.37.
            var extents = defaultGaborCount * (1.0f + gaborRadius) / Mathf.PI;
            return new Vector2(extents, extents);
        }

        int IContour.TranslateRequestedCount(int gaborCount)
        {
            // Integer division, so 7 gives 3.
            return gaborCount / 2;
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
            distractor?.Reorient();
        }

        void IContour.Regenerate()
        {
            rotation = Quaternion.Euler(0.0f, 0.0f, 360.0f * UnityEngine.Random.value);
            distractor?.Regenerate();
        }

        IContour IContour.GetDistractor()
        {
            return distractor ?? (distractor = new CircleContour());
        }

        System.Collections.Generic.IEnumerable<ISubContour> IContour.GetSubContours()
        {
            yield return this;
        }

        ISubContour IContour.GetSubContour(int index)
        {
            return this;
        }

        bool ISubContour.IsClosed => false;
        
        Vector2 ISubContour.GetPosition(float t)
        {
            var angle = Math.PI * t.Clamp01();
            // t = 0, 0.5 and 1 give (1, 0), (0, 1) and (-1, 0) before rotation.
            var posRel = new Vector2((float) Math.Cos(angle), (float) Math.Sin(angle));
            return rotation * posRel;
        }

        Vector2 ISubContour.GetTangent(float t)
        {
            var angle = Math.PI * t.Clamp01();
            // Already unit length, so it is not normalized.
            var posRel = new Vector2((float) -Math.Sin(angle), (float) Math.Cos(angle));
            return rotation * posRel;
        }
    }
}

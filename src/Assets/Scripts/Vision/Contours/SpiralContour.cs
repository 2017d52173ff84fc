/*
 * Describes an open spiral that starts on the unit circle and winds inward toward innerRadius,
 * turning by cycleRate radians as t goes from 0 to 1, then rotated about z. Generate draws the
 * inner radius, the turn count and the winding direction from UnityEngine.Random. The two-argument
 * constructor takes them directly instead, with cycleRate given in turns. A circle serves as
 * distractor and is built on first request.
 */
using System;
using RALNOFEN.Mathematics;
using UnityEngine;

namespace Vision
{
    public class SpiralContour : IContour, ISubContour
    {
        public ContourClass ContourClass => ContourClass.Spiral_General;

        private double innerRadius;
        private double cycleRate;
        private Quaternion rotation;

        private IContour distractor;

        public SpiralContour()
        {
            Generate();
        }
        
        public SpiralContour(float innerRadius, float cycleRate)
        {
            this.innerRadius = innerRadius;
            // Stored in radians to match Generate, so 1.5 turns becomes 3π.
            this.cycleRate = 2.0 * Math.PI * cycleRate;
            rotation = Quaternion.Euler(0.0f, 0.0f, 360.0f * UnityEngine.Random.value);
        }

        private void Generate()
        {
            innerRadius = UnityEngine.Random.Range(0.0f, 0.4f);
            // The sign picks the winding direction; the magnitude is 1.25 to 2 full turns.
            cycleRate = (UnityEngine.Random.value < 0.5 ? -1.0f : 1.0f) * 2.0f * Mathf.PI * UnityEngine.Random.Range(1.25f, 2.0f);
            rotation = Quaternion.Euler(0.0f, 0.0f, 360.0f * UnityEngine.Random.value);
        }

        Vector2 IContour.GetBaseCellExtents(int defaultGaborCount)
        {
            var gaborRadius = 1.0f;
            // Sized from the unit circle the spiral starts on: 10 Gabors give about 3.18.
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
            // Only the angle changes; any distractor keeps its orientation.
            rotation = Quaternion.Euler(0.0f, 0.0f, 360.0f * UnityEngine.Random.value);
        }

        void IContour.Regenerate()
        {
            Generate();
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
            var clampedT = t.Clamp01();
            var angle = cycleRate * clampedT;
            var radius = GeneralMath.Lerp(1.0, innerRadius, clampedT);
            var posRel = new Vector2(
                (float) (radius * Math.Cos(angle)), 
                (float) (radius * Math.Sin(angle))
            );
            return rotation * posRel;
        }

        Vector2 ISubContour.GetTangent(float t)
        {
            var clampedT = t.Clamp01();
            var angle = cycleRate * clampedT;
            var radius = cycleRate * GeneralMath.Lerp(1.0, innerRadius, t);
            // x is the change of radius per unit t, innerRadius - 1, and radius holds cycleRate
            // times the current radius. Their sum is the derivative of r(t)·(cos, sin) before
            // normalizing; with innerRadius 0.2 at t = 0 and no rotation, that is (-0.8,
            // cycleRate).
            var x = innerRadius - 1.0;
            var rotationRel = new Vector2(
                (float) (x * Math.Cos(angle)), 
                (float) (x * Math.Sin(angle))
            );
            var posRel = new Vector2(
                (float) (-radius * Math.Sin(angle)), 
                (float) ( radius * Math.Cos(angle))
            );
            return rotation * (rotationRel + posRel).normalized;
        }
    }
}

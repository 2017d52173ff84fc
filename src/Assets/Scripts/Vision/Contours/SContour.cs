/*
 * Traces an S-shaped open curve whose x swings along a cosine over one and a half periods while
 * its y falls along a sine. The curve is scaled by a random width and rotated about z. Generate
 * draws the width and angle from UnityEngine.Random and drops any distractor; Reorient only
 * redraws the angle. The distractor is a semicircle kept at 90 degrees, in either direction, from
 * this curve's angle, and it is re-aimed whenever the curve is reoriented.
 */
using System;
using RALNOFEN.Mathematics;
using UnityEngine;

namespace Vision
{
    public class SContour : IContour, ISubContour
    {
        public ContourClass ContourClass => ContourClass.SCurve_General;

        private float widthFactor;
        private float lengthScalar;
        private Quaternion rotation;
        private IContour distractor;

        public SContour()
        {
            Generate();
        }

        private void Generate()
        {
            // 2^-u for u in [0, 1] keeps widthFactor between 0.5 and 1.
            widthFactor = (float) Math.Pow(2, -UnityEngine.Random.value);
            lengthScalar = (float) Math.Pow(2, -0.5);
            rotation = Quaternion.Euler(0.0f, 0.0f, 180.0f * UnityEngine.Random.value);
            distractor = null;
        }

        Vector2 IContour.GetBaseCellExtents(int defaultGaborCount)
        {
            var gaborRadius = 1.0f;
            // The factor 4/(3·widthFactor + 1) is 1 at full width and 1.6 at width 0.5. The result
            // is then multiplied by the absolute rotated corners of the widthFactor × 1 box; with
            // no rotation, width 1 and 10 Gabors, both extents are about 3.18.
            var extents = 4.0f / (3.0f * widthFactor + 1.0f) * defaultGaborCount * (1.0f + gaborRadius) / (2 * Mathf.PI);
            
            var vectorP = (Vector2) (rotation * new Vector2(widthFactor,  1.0f));
            var vectorN = (Vector2) (rotation * new Vector2(widthFactor, -1.0f));
            return extents * Vector2.Max(Vector2.Max(vectorP, -vectorP), Vector2.Max(vectorN, -vectorN));
        }

        int IContour.TranslateRequestedCount(int gaborCount)
        {
            // Integer division truncates, so 10 gives 30 / 4 = 7.
            return 3 * gaborCount / 4;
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
            rotation = Quaternion.Euler(0.0f, 0.0f, 180.0f * UnityEngine.Random.value);
            if (distractor != null)
                OrientDistractor();
        }

        private void OrientDistractor()
        {
            var distractorOffset = Quaternion.Euler(0.0f, 0.0f, 90.0f);
            if (UnityEngine.Random.value < 0.5f)
                distractorOffset = Quaternion.Inverse(distractorOffset);
            // Depends on rotation already being current, so GetDistractor and Reorient call it
            // only after rotation is set.
            distractor.SetOrientation(rotation * distractorOffset);
        }

        void IContour.Regenerate()
        {
            Generate();
        }

        IContour IContour.GetDistractor()
        {
            if (distractor != null) 
                return distractor;
            
            distractor = new SemiCircleContour();
            OrientDistractor();

            return distractor;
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
            t = t.Clamp01();
            // angle1 runs from 0 to 3π, so x reaches its maximum, minimum, maximum, minimum at t =
            // 0, 1/3, 2/3, 1. angle2 runs from π/3 to 5π/3, so with lengthScalar ≈ 0.707, y falls
            // from about 0.61 to -0.61.
            var angle1 = 3.0 * Math.PI * t;
            var angle2 = Math.PI / 3.0 * (1.0 + 4.0 * t);
            
            var vector = new Vector2(
                (float) (lengthScalar * widthFactor * Math.Cos(angle1)),
                (float) (lengthScalar * Math.Sin(angle2))
            );
            return rotation * vector;
        }

        Vector2 ISubContour.GetTangent(float t)
        {
            t = t.Clamp01();
            var angle1 = 3.0 * Math.PI * t;
            var angle2 = Math.PI / 3.0 * (1.0 + 4.0 * t);
            var vector = new Vector2(
                (float) (-3.0 * widthFactor * Math.Sin(angle1)),
                (float) (4.0 / 3.0 * Math.Cos(angle2))
            ).normalized;
            return rotation * vector;
        }
    }
}

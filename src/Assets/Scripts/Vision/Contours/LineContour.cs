/*
 * Represents a straight segment of length 2 through the local origin, rotated about z, as one open
 * sub-contour. The ContourClass, Line_General for the parameterless constructor, picks a SubType.
 * Generate and Reorient set the angle from it: randomly for General, fixed for Line_H and Line_V.
 * The random draws use UnityEngine.Random's shared state. Size and count helpers scale a requested
 * Gabor count to the segment, and a semicircle distractor is built on demand and cleared on
 * regeneration.
 */
using System;
using RALNOFEN.Mathematics;
using UnityEngine;

namespace Vision
{
    public class LineContour : IContour, ISubContour
    {
        private enum SubType
        {
            General,
            Line_H,
            Line_V,
            MAX
        }

        public ContourClass ContourClass { get; }

        private Quaternion rotation;
        private readonly SubType subType;
        private IContour distractor;

        public LineContour()
        {
            ContourClass = ContourClass.Line_General;
            subType = SubType.General;
            
            Generate();
        }
        
        public LineContour(ContourClass contourClass)
        {
            this.ContourClass = contourClass;
            subType = TranslateSubtype(contourClass);
            
            Generate();
        }

        private void Generate()
        {
            switch (subType)
            {
                case SubType.General:
                    // A segment looks the same after a half turn, so angles of 180 · Random.value,
                    // between 0 and 180 degrees, cover every direction.
                    rotation = Quaternion.Euler(0.0f, 0.0f, 180.0f * UnityEngine.Random.value);
                    break;

                case SubType.Line_H:
                    rotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
                    break;

                case SubType.Line_V:
                    rotation = Quaternion.Euler(0.0f, 0.0f, 90.0f);
                    break;

                default:
                    throw new ArgumentException(
                        $"Unexpected SubType: {subType}");
            }
            
            // Forces GetDistractor to build a new distractor after regeneration.
            distractor = null;
        }

        private static SubType TranslateSubtype(ContourClass contourClass)
        {
            switch (contourClass)
            {
                case ContourClass.Line_General: return SubType.General;
                case ContourClass.Line_H: return SubType.Line_H;
                case ContourClass.Line_V: return SubType.Line_V;
                default: throw new ArgumentException(
                    $"Unexpected ContourClass: {contourClass}");
            }
        }

        Vector2 IContour.GetBaseCellExtents(int defaultGaborCount)
        {
            var gaborRadius = 1.0f;
            // The local segment spans 2 units, so this is half of defaultGaborCount * (1 +
            // gaborRadius). For 10 Gabors it is 10.
            var length = defaultGaborCount * (1.0f + gaborRadius) / 2.0f;
            
            var vector = (Vector2) (rotation * (length * Vector2.right));
            // The componentwise max of v and -v is its absolute value. At 90 degrees and length 10
            // the extents are about (0, 10); at 45 degrees they are about (7.07, 7.07).
            return Vector2.Max(vector, -vector);
        }

        int IContour.TranslateRequestedCount(int gaborCount)
        {
            // Math.Round rounds halves to even, so 10 gives 5.5 → 6 and 20 gives 11.
            return (int) Math.Round(0.55 * gaborCount);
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
            switch (subType)
            {
                case SubType.General:
                    rotation = Quaternion.Euler(0.0f, 0.0f, 180.0f * UnityEngine.Random.value);
                    break;

                // The fixed sub-types snap back to their own angle, discarding any value set
                // through SetOrientation.
                case SubType.Line_H:
                    rotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
                    break;

                case SubType.Line_V:
                    rotation = Quaternion.Euler(0.0f, 0.0f, 90.0f);
                    break;

                default:
                    throw new ArgumentException(
                        $"Unexpected SubType: {subType}");
            }

            distractor?.Reorient();
        }

        void IContour.Regenerate()
        {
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
            // The index is ignored; the segment is its only sub-contour.
            return this;
        }

        bool ISubContour.IsClosed => false;
        
        Vector2 ISubContour.GetPosition(float t)
        {
            // Convert from t ranging over [0, 1] to s from 1 to -1
            t = 2.0f * (0.5f - t.Clamp01());
            // t = 0 lands at local (1, 0) and t = 1 at (-1, 0), before rotation.
            var baseSpace = new Vector2(t, 0.0f);
            return rotation * baseSpace;
        }

        Vector2 ISubContour.GetTangent(float t)
        {
            // The segment is straight, so the tangent is the same for every t.
            return rotation * Vector2.right;
        }
    }
}

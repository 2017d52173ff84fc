/*
 * Draws one of the letter shapes P, B, Q or D from two open sub-contours: a vertical stroke
 * (VLine) and a half-ellipse hump (Hump) attached to it. A ContourClass chooses a SubType.
 * Generate turns that SubType into a PType, drawn at random for General and Random, and rebuilds
 * both parts from it. The shape is never rotated, so the orientation members return 0 or do
 * nothing. The distractor is another PContour with the hump on the other half of the stroke, built
 * through the private SubType constructor.
 */
using System;
using RALNOFEN.Mathematics;
using UnityEngine;

namespace Vision
{
    public class PContour : IContour
    {
        /// <summary>
        /// The order P, Q, B, D matters only to the random draw in Generate, which takes the range
        /// from P to D; every other mapping switches on names.
        /// </summary>
        private enum PType
        {
            P, Q, B, D,
            MAX
        }
        
        private enum SubType
        {
            General,
            P, B, Q, D,
            Random,
            MAX
        }
        
        public ContourClass ContourClass { get; }

        private readonly SubType subType;
        private IContour distractor;
        private PType pType;
        private VLine lineSubContour;
        private Hump humpSubContour;

        public PContour(ContourClass contourClass)
        {
            this.ContourClass = contourClass;
            subType = TranslateSubtype(contourClass);
            
            Generate();
        }

        /// <summary>
        /// Called only by GetDistractor. It maps the SubType back to its ContourClass so that
        /// property matches the letter.
        /// </summary>
        private PContour(SubType subtype)
        {
            this.ContourClass = TranslateSubtype(subtype);
            subType = subtype;
            Generate();
        }

        private void Generate()
        {
            switch (subType)
            {
                case SubType.General: case SubType.Random:
                    // Random.Range with int bounds excludes the upper bound, hence D + 1, so all
                    // four letters (values 0 to 3) can be drawn.
                    pType = (PType) UnityEngine.Random.Range((int) PType.P, (int) (PType.D + 1));
                    // Only these sub-types can change letter on regeneration, so only they drop
                    // the cached distractor.
                    distractor = null;
                    break;
                
                case SubType.P: pType = PType.P; break;
                case SubType.B: pType = PType.B; break;
                case SubType.Q: pType = PType.Q; break;
                case SubType.D: pType = PType.D; break;
                
                default: throw new ArgumentException($"Unexpected Letter Subtype: {subType}");
            }

            // Both parts are rebuilt from the new pType, so the stroke side and hump placement
            // always match the letter.
            lineSubContour = new VLine(pType);
            humpSubContour = new Hump(pType);
        }
        
        private static SubType TranslateSubtype(ContourClass contourClass)
        {
            switch (contourClass)
            {
                case ContourClass.Letter_General: return SubType.General;
                case ContourClass.Letter_P: return SubType.P;
                case ContourClass.Letter_B: return SubType.B;
                case ContourClass.Letter_D: return SubType.D;
                case ContourClass.Letter_Q: return SubType.Q;
                case ContourClass.RandLetter: return SubType.Random;

                default: throw new ArgumentException($"Unexpected ContourClass: {contourClass}");
            }
        }
        
        private static ContourClass TranslateSubtype(SubType subType)
        {
            switch (subType)
            {
                case SubType.General: return ContourClass.Letter_General;
                case SubType.P: return ContourClass.Letter_P;
                case SubType.B: return ContourClass.Letter_B;
                case SubType.D: return ContourClass.Letter_D;
                case SubType.Q: return ContourClass.Letter_Q;
                case SubType.Random: return ContourClass.RandLetter;

                default: throw new ArgumentException($"Unexpected SubType: {subType}");
            }
        }

        /// <summary>
        /// Pairs each letter with the one that has its stroke on the same side but the hump on the
        /// other half: B↔P and D↔Q.
        /// </summary>
        private static SubType DistractorType(PType pType)
        {
            switch (pType)
            {
                case PType.B: return SubType.P;
                case PType.P: return SubType.B;
                case PType.D: return SubType.Q;
                case PType.Q: return SubType.D;
                    
                default: throw new ArgumentException($"Unexpected letter type: {pType}");
            }
        }

        Vector2 IContour.GetBaseCellExtents(int defaultGaborCount)
        {
            var gaborRadius = 1.0f;
            // For 10 Gabors: 2 · 10 · 2 / (3π) ≈ 4.24 on both axes.
            var extents = 2 * defaultGaborCount * (1.0f + gaborRadius) / (3.0f * Mathf.PI);
            return new Vector2(extents, extents);
        }

        int IContour.TranslateRequestedCount(int gaborCount)
        {
            return gaborCount;
        }

        float IContour.GetOrientation()
        {
            return 0.0f;
        }

        void IContour.SetOrientation(Quaternion orientation) { }

        void IContour.Reorient() { }

        void IContour.Regenerate()
        {
            Generate();
        }

        IContour IContour.GetDistractor()
        {
            // Created once and cached. The distractor has a fixed-letter SubType, so its own
            // Generate never picks a random letter.
            return distractor ??= new PContour(DistractorType(pType));
        }

        System.Collections.Generic.IEnumerable<ISubContour> IContour.GetSubContours()
        {
            yield return lineSubContour;
            yield return humpSubContour;
        }

        ISubContour IContour.GetSubContour(int index)
        {
            // Even indices give the stroke and odd ones the hump, matching GetSubContours. A
            // negative odd index gives -1 for % 2, so it also yields the hump.
            return index % 2 == 0 ? lineSubContour : humpSubContour;
        }

        private class VLine : ISubContour
        {
            private readonly float offset;
            
            bool ISubContour.IsClosed => false;
            
            /// <summary>
            /// Stroke length √15/2 ≈ 1.94, so the stroke runs from y ≈ -0.97 to 0.97. Its
            /// half-length is exactly twice Hump's height field, which lets the hump meet the
            /// stroke at its end and at its midpoint.
            /// </summary>
            private readonly float height = (float) (Math.Sqrt(15.0) / 2.0);
            
            public VLine(PType pType)
            {
                switch (pType)
                {
                    case PType.B: case PType.P:
                        offset = -0.5f;
                        break;
                    
                    case PType.D: case PType.Q:
                        offset = 0.5f;
                        break;
                    
                    default:
                        // Not reached for the four defined letters; it logs and falls back to the
                        // left side instead of throwing.
                        Debug.LogError($"Unexpected PType: {pType}");
                        offset = -0.5f;
                        break;
                }
            }

            Vector2 ISubContour.GetPosition(float t)
            {
                t = height * (t.Clamp01() - 0.5f);
                return new Vector2(offset, t);
            }

            Vector2 ISubContour.GetTangent(float t)
            {
                return Vector2.up;
            }
        }
        
        private class Hump : ISubContour
        {
            private readonly float xFactor;
            private readonly Vector2 offset;
            
            bool ISubContour.IsClosed => false;

            /// <summary>
            /// Half the vertical span of the hump, √15/8 ≈ 0.48, so the hump's two ends sit about
            /// 0.97 apart.
            /// </summary>
            private readonly float height = (float) (Math.Sqrt(15.0) / 8.0);
            
            public Hump(PType pType)
            {
                Vector2 vOffset;
                switch (pType)
                {
                    // P and Q put the hump's centre on the upper half of the stroke; B and D put
                    // it on the lower half.
                    case PType.P: case PType.Q:
                        vOffset = height * Vector2.up;
                        break;
                    
                    case PType.B: case PType.D:
                        vOffset = -1.0f * height * Vector2.up;
                        break;
                    
                    default:
                        Debug.LogError($"Unexpected PType: {pType}");
                        vOffset = height * Vector2.up;
                        break;
                }
                
                switch (pType)
                {
                    case PType.B: case PType.P:
                        // xFactor sets which way the hump bulges: to the right from a left stroke
                        // for B and P, to the left from a right stroke for D and Q. The hump's
                        // centre lies on the stroke's x.
                        xFactor = 1.0f;
                        vOffset += 0.5f * Vector2.left;
                        break;
                    
                    case PType.D: case PType.Q:
                        xFactor = -1.0f;
                        vOffset += 0.5f * Vector2.right;
                        break;
                    
                    default:
                        Debug.LogError($"Unexpected PType: {pType}");
                        xFactor = 1.0f;
                        vOffset += 0.5f * Vector2.right;
                        break;
                }

                offset = vOffset;
            }

            Vector2 ISubContour.GetPosition(float t)
            {
                // Half an ellipse from s = 0 to π. For P, with offset (-0.5, 0.48): t = 0 gives
                // (-0.5, 0.97), the stroke top; t = 0.5 gives (0.5, 0.48); t = 1 gives (-0.5, 0),
                // the stroke midpoint.
                var s = Math.PI * t.Clamp01();
                return offset + new Vector2(
                    xFactor * (float) Math.Sin(s),
                    height * (float) Math.Cos(s)
                );
            }

            Vector2 ISubContour.GetTangent(float t)
            {
                var s = Math.PI * t.Clamp01();
                // Derivative of the position with respect to s, normalized, so the π factor from t
                // drops out.
                return new Vector2(
                    xFactor * (float) Math.Cos(s),
                    -1.0f * height * (float) Math.Sin(s)
                ).normalized;
            }
        }
    }
}

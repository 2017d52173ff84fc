/*
 * Describes an ellipse with a major semi-axis of 1 along its local x axis and a minor semi-axis of
 * minorAxis, turned about z by rotation, and exposes it as a single closed sub-contour. The
 * ContourClass given at construction fixes a SubType. Generate draws or sets the axis and angle
 * from that SubType, and Regenerate repeats it, while Reorient only redraws the angle for the
 * sub-types that allow it. A semicircle distractor is made on first request, reoriented along with
 * the ellipse, and dropped whenever the shape is regenerated.
 */
using System;
using RALNOFEN.Mathematics;
using UnityEngine;

namespace Vision
{
    public class EllipseContour : IContour, ISubContour
    {
        private enum SubType
        {
            General,
            V_Fixed,
            H_Fixed,
            R_Fixed,
            MAX
        }
        
        public ContourClass ContourClass { get; }

        private readonly SubType subType;
        /// <summary>
        /// Per-instance generator seeded once from CustomRandom.Next(), so the General and R_Fixed
        /// draws come from this stream and not from UnityEngine.Random.
        /// </summary>
        private readonly System.Random randomizer;

        private double minorAxis;
        private Quaternion rotation;
        private IContour distractor;

        public EllipseContour(ContourClass contourClass)
        {
            this.ContourClass = contourClass;
            randomizer = new System.Random(CustomRandom.Next());
            // Throws ArgumentException for any non-ellipse class, so a wrong class fails before
            // Generate runs.
            subType = TranslateSubtype(contourClass);
            
            Generate();
        }

        private static SubType TranslateSubtype(ContourClass contourClass)
        {
            switch (contourClass)
            {
                case ContourClass.Ellipse_General: return SubType.General;
                case ContourClass.Ellipse_H_Fixed: return SubType.H_Fixed;
                case ContourClass.Ellipse_V_Fixed: return SubType.V_Fixed;
                case ContourClass.Ellipse_R_Fixed: return SubType.R_Fixed;
                default: throw new ArgumentException(
                    $"Unexpected ContourClass: {contourClass}");
            }
        }

        private void Generate()
        {
            switch (subType)
            {
                case SubType.General:
                    // Only General varies the shape: the minor semi-axis comes from
                    // CustomRandom.NextDouble with bounds 0.5 and 1.0, and the angle is the
                    // NextFloat value times 180 degrees. Half a turn is enough because an ellipse
                    // turned by 180 degrees maps onto itself.
                    minorAxis = CustomRandom.NextDouble(randomizer, 0.5, 1.0);
                    rotation = Quaternion.Euler(0.0f, 0.0f, 
                        180.0f * CustomRandom.NextFloat(randomizer));
                    break;

                case SubType.V_Fixed:
                    // The three fixed sub-types share a 2:3 minor-to-major ratio and differ only
                    // in angle: 90 degrees makes the major axis vertical, 0 makes it horizontal,
                    // and R_Fixed draws the angle.
                    minorAxis = 2.0 / 3.0;
                    rotation = Quaternion.Euler(0.0f, 0.0f, 90.0f);
                    break;

                case SubType.H_Fixed:
                    minorAxis = 2.0 / 3.0;
                    rotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
                    break;

                case SubType.R_Fixed:
                    minorAxis = 2.0 / 3.0;
                    rotation = Quaternion.Euler(0.0f, 0.0f, 
                        180.0f * CustomRandom.NextFloat(randomizer));
                    break;

                default:
                    throw new ArgumentException(
                        $"Unexpected Ellipse Subtype: {subType}");
            }
            
            // Clearing the cached distractor makes the next GetDistractor build a fresh one for
            // the new shape.
            distractor = null;
        }

        Vector2 IContour.GetBaseCellExtents(int defaultGaborCount)
        {
            var gaborRadius = 1.0f;
            // Radius of a circle whose circumference is defaultGaborCount * (1 + gaborRadius). For
            // 10 that is 20 / 2π ≈ 3.18 on both axes, regardless of minorAxis.
            var extents = defaultGaborCount * (1.0f + gaborRadius) / (2.0f * Mathf.PI);
            return new Vector2(extents, extents);
        }

        int IContour.TranslateRequestedCount(int gaborCount)
        {
            // Math.Round rounds halves to even: 10 gives 7.5 → 8, while 6 gives 4.5 → 4.
            return (int) Math.Round(0.75 * gaborCount);
        }

        float IContour.GetOrientation()
        {
            // Unity reports eulerAngles.z in degrees within [0, 360).
            return rotation.eulerAngles.z;
        }

        void IContour.SetOrientation(Quaternion orientation)
        {
            rotation = orientation;
        }

        IContour IContour.GetDistractor()
        {
            // Built on the first call and cached until Generate clears it.
            return distractor ??= new SemiCircleContour();
        }

        void IContour.Reorient()
        {
            switch (subType)
            {
                // V_Fixed and H_Fixed keep their current angle, including one set through
                // SetOrientation, while General and R_Fixed redraw theirs.
                case SubType.General: case SubType.R_Fixed:
                    rotation = Quaternion.Euler(0.0f, 0.0f, 
                        180.0f * CustomRandom.NextFloat(randomizer));
                    break;
                
                case SubType.V_Fixed: break; // Nothing changes
                case SubType.H_Fixed: break;
                
                default:
                    Debug.LogError(
                        $"Unexpected Ellipse Subtype: {subType}");
                    break;
            }

            // Only a distractor that already exists is reoriented; none is created here.
            distractor?.Reorient();
        }

        void IContour.Regenerate()
        {
            Generate();
        }

        System.Collections.Generic.IEnumerable<ISubContour> IContour.GetSubContours()
        {
            yield return this;
        }

        /// <summary>
        /// The index is ignored because the ellipse is its own single sub-contour.
        /// </summary>
        ISubContour IContour.GetSubContour(int index)
        {
            return this;
        }

        bool ISubContour.IsClosed => true;

        Vector2 ISubContour.GetPosition(float t)
        {
            // The wrapped t is scaled to an angle. An angle of π/2 gives (0, minorAxis) before
            // rotation, and an angle of 0 gives (1, 0).
            var angle = 2.0 * Math.PI * GeneralMath.Repeat(t, 0, 1);

            var posRel = new Vector2((float) Math.Cos(angle), (float) (minorAxis * Math.Sin(angle)));
            return rotation * posRel;
        }

        Vector2 ISubContour.GetTangent(float t)
        {
            var angle = 2.0 * Math.PI * GeneralMath.Repeat(t, 0, 1);

            // Derivative of (cos a, minorAxis · sin a) with respect to a, normalized. The 2π
            // factor from t is dropped because only the direction is kept.
            var dirRel = new Vector2(
                (float) -Math.Sin(angle),
                (float) (minorAxis * Math.Cos(angle))
            ).normalized;
            return rotation * dirRel;
        }
    }
}

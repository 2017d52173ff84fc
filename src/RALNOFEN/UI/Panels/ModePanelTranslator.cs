using System;
using RALNOFEN.MonoUtility.Interpolation;
using UnityEngine;

namespace RALNOFEN.UI.Panels
{
    /// <summary>
    /// Swipes a panel along an <see cref="Axis"/>, between its rest position (the origin) and one end of the axis,
    /// easing in and out along a logistic curve.
    /// </summary>
    public class ModePanelTranslator : ILerpAction<ModePanel>
    {
        private readonly Direction direction;
        private readonly Axis axis;
        private readonly Orientation orientation;
        private readonly float steepness;

        private ModePanel panel;
        private Vector3 endOffset;

        /// <param name="direction">Up: the panel leaves, from rest to the end; Down: it arrives, from the end to rest.</param>
        /// <param name="axis">The axis the panel moves along.</param>
        /// <param name="orientation">The end of the axis the panel leaves to or arrives from.</param>
        /// <param name="steepness">Steepness of the logistic ease; 0 or less moves at a constant speed.</param>
        public ModePanelTranslator(Direction direction, Axis axis, Orientation orientation, float steepness)
        {
            this.direction = direction;
            this.axis = axis;
            this.orientation = orientation;
            this.steepness = steepness;
        }

        public void Initialize(ModePanel target)
        {
            panel = target;
            endOffset = axis.EndOffset(orientation);
        }

        /// <summary>Places the panel at the fraction <paramref name="t"/> (0 to 1) of its swipe.</summary>
        public void CallAction(float t)
        {
            float eased = Ease(Mathf.Clamp01(t));
            float distance = direction == Direction.Up ? eased : 1f - eased;
            panel.RectTransform.localPosition = endOffset * distance;
        }

        // A logistic curve through (0, 0) and (1, 1).
        private float Ease(float t)
        {
            if (steepness <= 0f)
            {
                return t;
            }

            float start = Logistic(-0.5f * steepness);
            float end = Logistic(0.5f * steepness);
            return (Logistic(steepness * (t - 0.5f)) - start) / (end - start);
        }

        private static float Logistic(float x)
        {
            return (float)(1.0 / (1.0 + Math.Exp(-x)));
        }
    }
}

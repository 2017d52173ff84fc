/*
 * Holds the colors for interval-task buttons and maps each IntervalButtonState to one of them
 * through GetStateColor. Callers read the static fields or call the method, and nothing here
 * changes at runtime.
 */
using UnityEngine;

namespace Theme
{
    public static class IntervalTasks
    {
        /// <summary>
        /// MAX has no color of its own; passing it to GetStateColor reaches the default branch.
        /// </summary>
        public enum IntervalButtonState
        {
            Clickable,
            Pressed,
            Disabled,
            Cued,
            NonCued,
            FlashingCorrect,
            FlashingIncorrect,
            MAX
        }

        public static readonly Color NormalButtonColor = Color.white;
        public static readonly Color PressedButtonColor = new Color32(190, 190, 190, 255);
        /// <summary>
        /// White with alpha 128 of 255, so about half transparent. Both Disabled and NonCued use
        /// it.
        /// </summary>
        public static readonly Color DisabledButtonColor = new Color32(255, 255, 255, 128);

        public static readonly Color CuedButtonColor = Color.blue;

        public static readonly Color CorrectFeedbackColor = Color.green;
        public static readonly Color IncorrectFeedbackColor = Color.red;

        public static Color GetStateColor(IntervalButtonState state)
        {
            switch(state)
            {
                case IntervalButtonState.Clickable: {
                    return NormalButtonColor;
                }
                case IntervalButtonState.Pressed: {
                    return PressedButtonColor;
                }
                case IntervalButtonState.Disabled: {
                    return DisabledButtonColor;
                }
                case IntervalButtonState.NonCued: {
                    return DisabledButtonColor;
                }
                case IntervalButtonState.Cued: {
                    return CuedButtonColor;
                }
                case IntervalButtonState.FlashingCorrect: {
                    return CorrectFeedbackColor;
                }
                case IntervalButtonState.FlashingIncorrect: {
                    return IncorrectFeedbackColor;
                }
                // A value without a case, such as MAX or an out-of-range cast integer, logs an
                // error and falls back to the normal color instead of throwing.
                default: {
                    Debug.LogError(string.Format("Unsupported state: {0}", state));
                    return NormalButtonColor;
                }
            }
        }
    }
}

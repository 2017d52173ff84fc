/*
 * Gives the Landolt C task a stimulus color fixed by a single Light checkbox, which defaults to
 * light.
 */
namespace Stimuli.PL.LandoltC
{
    using RALNOFEN.Parameters;

    using UnityEngine;

    /// <summary>
    /// Fixed stimulus color choice for LandoltC task.
    /// </summary>
    [PropertyChoiceTitle("Fixed", "", ChoiceRenderingModifier.Default)]
    [BoolDisplay("IsLight", "Light", true)]
    public class FixedStimulusColor : StimulusPropertyGroup, IStimulusColor
    {
        [DisplayInputField("IsLight")]
        public bool IsLight { get; set; }

        double IStimulusColor.GetColor()
        {
            // Light maps to 1.0 and dark to -1.0, the same encoding RandomizedStimulusColor uses.
            return IsLight ? 1.0 : -1.0;
        }
    }
}

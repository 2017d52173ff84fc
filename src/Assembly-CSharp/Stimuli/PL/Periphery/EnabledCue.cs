/*
 * Models a peripheral cue whose visual and auditory types are plain enum values set through
 * dropdowns. Its visible and post-cue hidden durations are each chosen from the fixed, roving or
 * controlled ICueDuration types. ICueProperties is answered by returning the stored enums directly
 * and by calling GetDuration on the selected duration instance each time a duration is read.
 */
namespace Stimuli.PL.Periphery
{
    using RALNOFEN.Parameters;
    using System;
    using System.Collections.Generic;

    [PropertyChoiceTitle("Enabled")]
    [EnumDropdownDisplay("CueType", "Visual Cue Type", (int)VisualCueType.Congruent, nameof(VisualCueTypeChoices))]
    [EnumDropdownDisplay("AuditoryCueType", "Auditory Cue Type", (int)AuditoryCueType.None, nameof(AuditoryCueTypeChoices))]
    public class EnabledCue : StimulusPropertyGroup, ICueProperties
    {
        [DisplayInputField("CueType")]
        public VisualCueType VisualCueType { get; set; }
        [DisplayInputField(nameof(AuditoryCueType))]
        public AuditoryCueType AuditoryCueType { get; set; }

        /// <summary>
        /// The visible and hidden durations are separate instances, and each can use a different
        /// one of the three duration types.
        /// </summary>
        [AppendSelection(new Type[] { typeof(FixedCueDuration), typeof(RovingCueDuration), typeof(ControlledCueDuration) })]
        public ICueDuration CueDuration { get; set; }

        [AppendSelection(new Type[] { typeof(FixedCueDuration), typeof(RovingCueDuration), typeof(ControlledCueDuration) })]
        [PropertyGroupTitle("Cue Hidden Duration", "https://docs.example/RALNOFEN_Application/users/DeveloperInformation/Stimuli/PL/Periphery/PropertyFiles/PostCueHiddenDuration/c1_TimingPostCueHiddenDuration.pdf")]
        public ICueDuration PostCueHiddenDuration { get; set; }

        #region public methods
        VisualCueType ICueProperties.VisualCueType => VisualCueType;
        AuditoryCueType ICueProperties.AuditoryCueType => AuditoryCueType;
        /// <summary>
        /// Both duration members return seconds. They throw a NullReferenceException if no duration
        /// type has been selected for the slot.
        /// </summary>
        double ICueProperties.CueDuration => CueDuration.GetDuration();
        double ICueProperties.PostCueHiddenDuration => PostCueHiddenDuration.GetDuration();
        #endregion // public methods

        #region choice methods
        /// <summary>
        /// Includes Letters along with the other visual types, while the auditory list below has no
        /// such entry.
        /// </summary>
        public static List<ValueNamePair> VisualCueTypeChoices()
        {
            return new List<ValueNamePair>()
            {
                new ValueNamePair((int)VisualCueType.Congruent, VisualCueType.Congruent.ToString()),
                new ValueNamePair((int)VisualCueType.Incongruent, VisualCueType.Incongruent.ToString()),
                new ValueNamePair((int)VisualCueType.Neutral, VisualCueType.Neutral.ToString()),
                new ValueNamePair((int)VisualCueType.Letters, VisualCueType.Letters.ToString()),
                new ValueNamePair((int)VisualCueType.None, VisualCueType.None.ToString()),
            };
        }
        public static List<ValueNamePair> AuditoryCueTypeChoices()
        {
            return new List<ValueNamePair>()
            {
                new ValueNamePair((int)AuditoryCueType.Congruent, AuditoryCueType.Congruent.ToString()),
                new ValueNamePair((int)AuditoryCueType.Incongruent, AuditoryCueType.Incongruent.ToString()),
                new ValueNamePair((int)AuditoryCueType.Neutral, AuditoryCueType.Neutral.ToString()),
                new ValueNamePair((int)AuditoryCueType.None, AuditoryCueType.None.ToString()),
            };
        }
        #endregion // choice methods
    }
}

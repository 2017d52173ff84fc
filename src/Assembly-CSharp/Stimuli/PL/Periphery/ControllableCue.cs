/*
 * Models a peripheral cue whose visual type, auditory type, visible duration and following hidden
 * duration are each chosen from a small set of interchangeable implementations. ControllableCue
 * holds one chosen instance per slot and answers ICueProperties by asking each of them. Cue types
 * come either from a stored enum in FixedVisualCue or FixedAuditoryCue, or from the integer of
 * ControlledVisualCue or ControlledAuditoryCue cast to the enum. Durations come from an
 * ICueDuration's GetDuration. Nothing is cached, so every read of an ICueProperties member goes
 * back to the selected instance, and an unfilled slot makes that read throw a
 * NullReferenceException.
 */
namespace Stimuli.PL.Periphery
{
    using RALNOFEN.Parameters;
    using System;
    using System.Collections.Generic;

    [PropertyChoiceTitle("Controllable")]
    public class ControllableCue : StimulusPropertyGroup, ICueProperties
    {
        /// <summary>
        /// The listed types are the IVisualCue implementations this attribute names for the slot. A
        /// new visual cue class has to be added to this array to appear alongside them.
        /// </summary>
        [AppendSelection(new Type[] { typeof(FixedVisualCue), typeof(ControlledVisualCue) })]
        public IVisualCue VisualCue { get; set; }
        [AppendSelection(new Type[] { typeof(FixedAuditoryCue), typeof(ControlledAuditoryCue) })]
        public IAuditoryCue AuditoryCue { get; set; }

        /// <summary>
        /// Same three ICueDuration choices as PostCueHiddenDuration below. Each slot holds its own
        /// instance, so the visible and hidden periods are configured independently.
        /// </summary>
        [AppendSelection(new Type[] { typeof(FixedCueDuration), typeof(RovingCueDuration), typeof(ControlledCueDuration) })]
        public ICueDuration CueDuration { get; set; }

        [AppendSelection(new Type[] { typeof(FixedCueDuration), typeof(RovingCueDuration), typeof(ControlledCueDuration) })]
        [PropertyGroupTitle("Cue Hidden Duration", "https://docs.example/RALNOFEN_Application/users/DeveloperInformation/Stimuli/PL/Periphery/PropertyFiles/PostCueHiddenDuration/c1_TimingPostCueHiddenDuration.pdf")]
        public ICueDuration PostCueHiddenDuration { get; set; }

        #region public methods
        /// <summary>
        /// Explicit interface members let ICueProperties expose plain values under names that the
        /// class already uses for its selection properties. The double CueDuration and the
        /// ICueDuration CueDuration, for example, live side by side.
        /// </summary>
        VisualCueType ICueProperties.VisualCueType => VisualCue.VisualCueType;
        AuditoryCueType ICueProperties.AuditoryCueType => AuditoryCue.AuditoryCueType;
        /// <summary>
        /// GetDuration already returns seconds. A FixedCueDuration holding 48 ms gives 0.048 here.
        /// </summary>
        double ICueProperties.CueDuration => CueDuration.GetDuration();
        double ICueProperties.PostCueHiddenDuration => PostCueHiddenDuration.GetDuration();
        #endregion // public methods
    }

    [PropertyChoiceTitle("Fixed")]
    [PropertyChoiceInfo("Fixed Visual Cue")]
    [EnumDropdownDisplay(nameof(VisualCueType), "Visual Cue Type", (int)VisualCueType.Congruent, nameof(VisualCueTypeChoices))]
    public class FixedVisualCue : StimulusPropertyGroup, IVisualCue
    {
        [DisplayInputField(nameof(VisualCueType))]
        public VisualCueType VisualCueType { get; set; }

        #region public methods
        VisualCueType IVisualCue.VisualCueType => VisualCueType;
        /// <summary>
        /// Supplies the dropdown entries that the class attribute finds by nameof. Each pair holds
        /// the enum member's integer and its name, so renaming this method or an enum member
        /// changes what the dropdown finds or shows.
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
        #endregion // public methods
    }

    /// <summary>
    /// The info text and the IntFieldDisplay limits keep BaseValue, Min, Max and the step size
    /// within the integer span from VisualCueType.Congruent to VisualCueType.None. The current
    /// integer is then read back as the enum.
    /// </summary>
    [PropertyChoiceInfo("Control the display of visual cues:\n" +
                        "0) Congruent\n" +
                        "1) Incongruent\n" +
                        "2) Neutral\n" +
                        "3) None\n" +
                        " +4) Letters")]
    [IntFieldDisplay(nameof(BaseValue), "Base Value", 0, (int)VisualCueType.Congruent, (int)VisualCueType.None, "")]
    [IntFieldDisplay(nameof(Min), "Minimum", (int)VisualCueType.Congruent, (int)VisualCueType.Congruent, (int)VisualCueType.None, "")]
    [IntFieldDisplay(nameof(Max), "Maximum", (int)VisualCueType.Incongruent, (int)VisualCueType.Congruent, (int)VisualCueType.None, "")]
    [IntFieldDisplay(nameof(BaseStepSize), "Step Size", (int)VisualCueType.Incongruent, (int)VisualCueType.Congruent, (int)VisualCueType.None, "")]
    public class ControlledVisualCue : ControlledSimpleIntProperty, IVisualCue
    {
        #region public methods
        /// <summary>
        /// The cast is unchecked. An integer with no named VisualCueType member becomes an unnamed
        /// enum value rather than an error, so only the field limits keep the result meaningful.
        /// GetValue runs on every read.
        /// </summary>
        VisualCueType IVisualCue.VisualCueType => (VisualCueType)GetValue();
        #endregion // public methods
    }

    [PropertyChoiceTitle("Fixed")]
    [PropertyChoiceInfo("Fixed Auditory Cue")]
    [EnumDropdownDisplay(nameof(AuditoryCueType), "Auditory Cue Type", (int)AuditoryCueType.Congruent, nameof(AuditoryCueTypeChoices))]
    public class FixedAuditoryCue : StimulusPropertyGroup, IAuditoryCue
    {
        [DisplayInputField(nameof(AuditoryCueType))]
        public AuditoryCueType AuditoryCueType { get; set; }

        #region public methods
        AuditoryCueType IAuditoryCue.AuditoryCueType => AuditoryCueType;
        /// <summary>
        /// Same pattern as VisualCueTypeChoices but without Letters, so the auditory dropdown
        /// offers four entries.
        /// </summary>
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
        #endregion // public methods
    }

    [PropertyChoiceInfo("Control the auditory cues:\n" + "0) Congruent\n" + "1) Incongruent\n" + "2) Neutral\n" + "3) None")]
    [IntFieldDisplay(nameof(BaseValue), "Base Value", 0, (int)AuditoryCueType.Congruent, (int)AuditoryCueType.None, "")]
    [IntFieldDisplay(nameof(Min), "Minimum", (int)AuditoryCueType.Congruent, (int)AuditoryCueType.Congruent, (int)AuditoryCueType.None, "")]
    [IntFieldDisplay(nameof(Max), "Maximum", (int)AuditoryCueType.Incongruent, (int)AuditoryCueType.Congruent, (int)AuditoryCueType.None, "")]
    [IntFieldDisplay(nameof(BaseStepSize), "Step Size", (int)AuditoryCueType.Incongruent, (int)AuditoryCueType.Congruent, (int)AuditoryCueType.None, "")]
    public class ControlledAuditoryCue : ControlledSimpleIntProperty, IAuditoryCue
    {
        #region public methods
        /// <summary>
        /// As with the visual cue, GetValue's integer is cast to AuditoryCueType without a check on
        /// every read, and the field limits run from Congruent to None.
        /// </summary>
        AuditoryCueType IAuditoryCue.AuditoryCueType => (AuditoryCueType)GetValue();
        #endregion // public methods
    }
}

/*
 * Declares the Space Race Tutorial stage type, which adds to the general battery stage a list of
 * property groups holding the guide's lines, one group per line, in the order they are said.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyChoiceTitle("Space Race Tutorial", "SpaceRaceTutorial", ChoiceRenderingModifier.Default)]
    [PropertyChoiceInfo("Guided tutorial for the space race game.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Space Race Tutorial")]
    public class SpaceRaceTutorialStageInfo : GeneralBatteryStageInfo
    {
        /// <summary>
        /// The lines the tutorial's guide says, in order.
        /// </summary>
        [PropertyGroupList("DialogueTexts", true)]
        [AppendAddition(typeof(SpaceRaceDialogueStageElement))]
        public List<CommonPropertyGroup> DialogueTexts { get; set; }

        /// <summary>
        /// Text and name both show only the stage label, so two tutorial stages can be told apart
        /// on screen only by their labels.
        /// </summary>
        public override string DisplayText => StageLabel;

        public override string DisplayName => StageLabel;

        public override string DisplayStageTypeText => "Space Race Tutorial";
    }
}

/*
 * Holds one line of dialogue text, edited through a multi-line field bound to DialogueText with an
 * empty default.
 */
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyGroupTitle("Dialogue Stage Element", "")]
    [PropertyChoiceTitle("Dialogue Line", "", ChoiceRenderingModifier.Default)]
    [MultiLineStringFieldDisplay("DialogueText", "Dialogue Text", "")]
    public class SpaceRaceDialogueStageElement : CommonPropertyGroup
    {
        [DisplayInputField("DialogueText")]
        public string DialogueText { get; set; }
    }
}

/*
 * A property group holding one settable string, Word; its attributes give it titles and an input
 * field labelled "Word".
 */
using RALNOFEN.Parameters;

namespace ACT.WordList
{
    [PropertyGroupTitle("Word", "")]
    [PropertyChoiceTitle("Word", "", ChoiceRenderingModifier.Default)]
    [StringFieldDisplay("Word", "Word", "")]
    public class WordListWordElement : CommonPropertyGroup
    {
        [DisplayInputField("Word")]
        public string Word { get; set; }
    }
}

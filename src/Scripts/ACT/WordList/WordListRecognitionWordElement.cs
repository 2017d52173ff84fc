/*
 * Holds one entry of the recognition list: the word to show and whether it was on the studied
 * list, which makes yes the correct answer.
 */
using RALNOFEN.Parameters;

namespace ACT.WordList
{
    [PropertyGroupTitle("Recognition Word", "")]
    [PropertyChoiceTitle("Recognition Word", "", ChoiceRenderingModifier.Default)]
    [StringFieldDisplay("Word", "Word", "")]
    [BoolDisplay("IsCorrect", "Was Shown (Correct Answer Is Yes)", false)]
    public class WordListRecognitionWordElement : CommonPropertyGroup
    {
        [DisplayInputField("Word")]
        public string Word { get; set; }

        [DisplayInputField("IsCorrect")]
        public bool IsCorrect { get; set; }
    }
}

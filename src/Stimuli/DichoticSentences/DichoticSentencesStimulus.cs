/*
 * Holds the dichotic sentences task's settings. The chosen language decides which downloaded
 * module must be present and which recordings the renderer built here plays.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;

namespace Stimuli.DichoticSentences
{
    /// <summary>Two different recorded sentences of one language at once, one to each ear.</summary>
    [PropertyChoiceTitle("Dichotic Sentences", "DichoticSentences")]
    [EnumDropdownDisplay("Language", "Language", (int)SentenceLanguage.English, nameof(LanguageChoices))]
    public class DichoticSentencesStimulus : StimulusBase
    {
        [DisplayInputField("Language")]
        public SentenceLanguage Language { get; set; }

        /// <summary>
        /// The values must match SentenceLanguage, since the dropdown's default is the English
        /// value.
        /// </summary>
        public static List<ValueNamePair> LanguageChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)SentenceLanguage.English, "English"),
                new ValueNamePair((int)SentenceLanguage.Spanish, "Spanish"),
            };
        }

        public override SoundBase ConstructSound()
        {
            return new DichoticSentencesRenderer(this);
        }

        /// <summary>
        /// The stimulus counts as ready only once the selected language's first sentence file is on
        /// disk.
        /// </summary>
        public override bool GetHasRequiredModules()
        {
            return DichoticSentencesLibrary.GetDichoticSentencesAvailable(Language);
        }
    }
}

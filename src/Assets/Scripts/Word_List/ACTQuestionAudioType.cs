/*
 * Provides an audio choice that plays one named question from ACTLibrary. The editor dropdown is
 * filled from GetQuestionNames, which the display attribute names, and AudioStream looks up the
 * chosen name's track on every read.
 */
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace ACT.WordList
{
    [PropertyChoiceTitle("ACT Question", "ACTQuestion", ChoiceRenderingModifier.Default)]
    [PropertyChoiceInfo("Play one of the ACT module's spoken questions.")]
    [StringDropdownDisplay("Question", "Question", null, false, "GetQuestionNames")]
    public class ACTQuestionAudioType : CommonPropertyGroup, IACTAudioType
    {
        [DisplayInputField("Question")]
        public string Question { get; set; }

        public IBGCStream AudioStream => ACTLibrary.GetQuestionTrack(Question);

        public static List<string> GetQuestionNames()
        {
            return ACTLibrary.GetQuestionNames().ToList();
        }
    }
}

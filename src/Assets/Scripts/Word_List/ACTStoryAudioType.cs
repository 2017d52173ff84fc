/*
 * Provides an audio choice that plays one named story from ACTLibrary. The editor dropdown is
 * filled from GetStoryNames, which the display attribute names, and AudioStream fetches the chosen
 * story's track on every read.
 */
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace ACT.WordList
{
    [PropertyChoiceTitle("ACT Story", "ACTStory", ChoiceRenderingModifier.Default)]
    [PropertyChoiceInfo("Play one of the ACT module's spoken stories.")]
    [StringDropdownDisplay("Story", "Story", null, false, "GetStoryNames")]
    public class ACTStoryAudioType : CommonPropertyGroup, IACTAudioType
    {
        [DisplayInputField("Story")]
        public string Story { get; set; }

        public IBGCStream AudioStream => ACTLibrary.GetStoryTrack(Story);

        public static List<string> GetStoryNames()
        {
            return ACTLibrary.GetStoryNames().ToList();
        }
    }
}

/*
 * Offers three ways to choose the talker voice and its language behind ITalkerSelection: a fixed
 * talker, any talker drawn at random, or one drawn from the checked talkers. The random kinds
 * inherit their draw from DrawnSelection. GetTalker returns the current draw, and a fresh one at
 * every read when the generation frequency is Immediate. GetTalkers returns the pool a draw may
 * pick from. The Talker and Language dropdown attributes name, as strings, static methods of the
 * class that list their choices, so renaming one of those methods breaks its dropdown.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Fixed Talker")]
    [EnumDropdownDisplay("Talker", "Talker", 0, "GetTalkerChoices")]
    [EnumDropdownDisplay("TalkerLanguage", "Language", 0, "GetLanguages")]
    public class FixedTalker : StimulusPropertyGroup, ITalkerSelection
    {
        [DisplayInputField("Talker")]
        public Talker Talker { get; set; }

        [DisplayInputField("TalkerLanguage")]
        public TalkerLanguage TalkerLanguage { get; set; }

        /// <summary>
        /// Lists every Talker except the closing MAX, each paired as its integer value with its
        /// ToCleanString name.
        /// </summary>
        public static List<ValueNamePair> GetTalkerChoices() => SelectionValues.Choices<Talker>(x => x.ToCleanString());

        /// <summary>
        /// All three classes take their language list from CustomRandomSimpleTalker, so their
        /// language dropdowns match.
        /// </summary>
        public static List<ValueNamePair> GetLanguages() => CustomRandomSimpleTalker.GetLanguages();

        Talker ITalkerSelection.GetTalker() => Talker;

        /// <summary>
        /// A one-item list, so callers that go through the possible talkers see only the fixed one.
        /// </summary>
        List<Talker> ITalkerSelection.GetTalkers() => new List<Talker> { Talker };

        TalkerLanguage ITalkerSelection.GetTalkerLanguage() => TalkerLanguage;
    }

    [PropertyChoiceTitle("Random Talker")]
    [PropertyChoiceInfo("Any talker, drawn anew at the generation frequency.")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq123")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    [EnumDropdownDisplay("TalkerLanguage", "Language", 0, "GetLanguages")]
    public class RandomTalker : RandomSelection<Talker>, ITalkerSelection
    {
        [DisplayInputField("TalkerLanguage")]
        public TalkerLanguage TalkerLanguage { get; set; }

        public static List<ValueNamePair> GetLanguages() => CustomRandomSimpleTalker.GetLanguages();

        TalkerLanguage ITalkerSelection.GetTalkerLanguage() => TalkerLanguage;

        /// <summary>
        /// The first read draws if nothing has been drawn yet. After that it keeps the same talker
        /// until a phase named by the generation frequency redraws it. With Immediate, every read
        /// draws anew.
        /// </summary>
        Talker ITalkerSelection.GetTalker() => GetSelection();

        /// <summary>
        /// Every talker but MAX, because RandomSelection offers every value.
        /// </summary>
        List<Talker> ITalkerSelection.GetTalkers() => GetOptions();
    }

    [PropertyChoiceTitle("Custom Random Talker")]
    [PropertyChoiceInfo("One of the checked talkers, drawn anew at the generation frequency; optionally never the same twice in a row.")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq123")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    [BoolDisplay("Talker0", "Talker 0 (Male)", true)]
    [BoolDisplay("Talker1", "Talker 1 (Male)", true)]
    [BoolDisplay("Talker2", "Talker 2 (Male)", true)]
    [BoolDisplay("Talker3", "Talker 3 (Male)", true)]
    [BoolDisplay("Talker4", "Talker 4 (Female)", true)]
    [BoolDisplay("Talker5", "Talker 5 (Female)", true)]
    [BoolDisplay("Talker6", "Talker 6 (Female)", true)]
    [BoolDisplay("Talker7", "Talker 7 (Female)", true)]
    [EnumDropdownDisplay("TalkerLanguage", "Language", 0, "GetLanguages")]
    public class CustomRandomTalker : CustomRandomSelection<Talker>, ITalkerSelection
    {
        /// <summary>
        /// Each check box reads and writes one talker's place in the inherited included set.
        /// Setting true twice keeps a single entry. Unchecking a talker only removes it from later
        /// draws; a talker already drawn stays current until the next draw.
        /// </summary>
        [DisplayInputField("Talker0")]
        public bool Talker0
        {
            get => Includes(Talker._0);
            set => Include(Talker._0, value);
        }

        [DisplayInputField("Talker1")]
        public bool Talker1
        {
            get => Includes(Talker._1);
            set => Include(Talker._1, value);
        }

        [DisplayInputField("Talker2")]
        public bool Talker2
        {
            get => Includes(Talker._2);
            set => Include(Talker._2, value);
        }

        [DisplayInputField("Talker3")]
        public bool Talker3
        {
            get => Includes(Talker._3);
            set => Include(Talker._3, value);
        }

        [DisplayInputField("Talker4")]
        public bool Talker4
        {
            get => Includes(Talker._4);
            set => Include(Talker._4, value);
        }

        [DisplayInputField("Talker5")]
        public bool Talker5
        {
            get => Includes(Talker._5);
            set => Include(Talker._5, value);
        }

        [DisplayInputField("Talker6")]
        public bool Talker6
        {
            get => Includes(Talker._6);
            set => Include(Talker._6, value);
        }

        [DisplayInputField("Talker7")]
        public bool Talker7
        {
            get => Includes(Talker._7);
            set => Include(Talker._7, value);
        }

        [DisplayInputField("TalkerLanguage")]
        public TalkerLanguage TalkerLanguage { get; set; }

        public static List<ValueNamePair> GetLanguages() => CustomRandomSimpleTalker.GetLanguages();

        TalkerLanguage ITalkerSelection.GetTalkerLanguage() => TalkerLanguage;

        /// <summary>
        /// With no talker checked, the draw gives Talker.MAX. With one checked, Exclude Previous
        /// still returns that one, because the previous value is only removed while another option
        /// remains.
        /// </summary>
        Talker ITalkerSelection.GetTalker() => GetSelection();

        /// <summary>
        /// Only the checked talkers, in enum order; the list is empty when none is checked.
        /// </summary>
        List<Talker> ITalkerSelection.GetTalkers() => GetOptions();
    }
}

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

        Talker ITalkerSelection.GetTalker() => Talker;

        List<Talker> ITalkerSelection.GetTalkers() => new List<Talker> { Talker };

        [DisplayInputField("TalkerLanguage")]
        public TalkerLanguage TalkerLanguage { get; set; }

        TalkerLanguage ITalkerSelection.GetTalkerLanguage() => TalkerLanguage;

        public static List<ValueNamePair> GetLanguages()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)TalkerLanguage.English, TalkerLanguage.English.ToDisplayName()),
                new ValueNamePair((int)TalkerLanguage.Spanish, TalkerLanguage.Spanish.ToDisplayName()),
            };
        }

        public static List<ValueNamePair> GetTalkerChoices()
        {
            var choices = new List<ValueNamePair>();
            for (Talker item = 0; item < Talker.MAX; item++)
            {
                choices.Add(new ValueNamePair((int)item, item.ToCleanString()));
            }

            return choices;
        }
    }

    [PropertyChoiceTitle("Random Talker")]
    [PropertyChoiceInfo("Any talker, drawn anew at the generation frequency.")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq123")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    [EnumDropdownDisplay("TalkerLanguage", "Language", 0, "GetLanguages")]
    public class RandomTalker : RandomizingStimulusPropertyGroup, ITalkerSelection
    {
        private Talker current = Talker.MAX;
        private bool drawn;

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("ExcludePrevious")]
        public bool ExcludePrevious { get; set; }

        [DisplayInputField("TalkerLanguage")]
        public TalkerLanguage TalkerLanguage { get; set; }

        TalkerLanguage ITalkerSelection.GetTalkerLanguage() => TalkerLanguage;

        public static List<ValueNamePair> GetLanguages()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)TalkerLanguage.English, TalkerLanguage.English.ToDisplayName()),
                new ValueNamePair((int)TalkerLanguage.Spanish, TalkerLanguage.Spanish.ToDisplayName()),
            };
        }

        private static List<Talker> GetOptions()
        {
            var options = new List<Talker>();
            for (Talker item = 0; item < Talker.MAX; item++)
            {
                options.Add(item);
            }

            return options;
        }

        private Talker Draw()
        {
            List<Talker> options = GetOptions();
            if (ExcludePrevious && options.Count > 1)
            {
                options.Remove(current);
            }

            current = options.GetRandomElement(Randomizer);
            drawn = true;
            return current;
        }

        public override void InitiatePhase(GenerationPhase phase)
        {
            if (RovingSchedule.Redraws(GenerationFrequency, phase))
            {
                Draw();
            }
        }

        Talker ITalkerSelection.GetTalker()
        {
            return GenerationFrequency == GenerationPhase.Immediate || !drawn ? Draw() : current;
        }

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
    public class CustomRandomTalker : RandomizingStimulusPropertyGroup, ITalkerSelection
    {
        private readonly bool[] included = new bool[(int)Talker.MAX];
        private Talker current = Talker.MAX;
        private bool drawn;

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("ExcludePrevious")]
        public bool ExcludePrevious { get; set; }

        [DisplayInputField("Talker0")]
        public bool Talker0
        {
            get => included[(int)Talker._0];
            set => included[(int)Talker._0] = value;
        }

        [DisplayInputField("Talker1")]
        public bool Talker1
        {
            get => included[(int)Talker._1];
            set => included[(int)Talker._1] = value;
        }

        [DisplayInputField("Talker2")]
        public bool Talker2
        {
            get => included[(int)Talker._2];
            set => included[(int)Talker._2] = value;
        }

        [DisplayInputField("Talker3")]
        public bool Talker3
        {
            get => included[(int)Talker._3];
            set => included[(int)Talker._3] = value;
        }

        [DisplayInputField("Talker4")]
        public bool Talker4
        {
            get => included[(int)Talker._4];
            set => included[(int)Talker._4] = value;
        }

        [DisplayInputField("Talker5")]
        public bool Talker5
        {
            get => included[(int)Talker._5];
            set => included[(int)Talker._5] = value;
        }

        [DisplayInputField("Talker6")]
        public bool Talker6
        {
            get => included[(int)Talker._6];
            set => included[(int)Talker._6] = value;
        }

        [DisplayInputField("Talker7")]
        public bool Talker7
        {
            get => included[(int)Talker._7];
            set => included[(int)Talker._7] = value;
        }

        [DisplayInputField("TalkerLanguage")]
        public TalkerLanguage TalkerLanguage { get; set; }

        TalkerLanguage ITalkerSelection.GetTalkerLanguage() => TalkerLanguage;

        public static List<ValueNamePair> GetLanguages()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)TalkerLanguage.English, TalkerLanguage.English.ToDisplayName()),
                new ValueNamePair((int)TalkerLanguage.Spanish, TalkerLanguage.Spanish.ToDisplayName()),
            };
        }

        private List<Talker> GetOptions()
        {
            var options = new List<Talker>();
            for (Talker item = 0; item < Talker.MAX; item++)
            {
                if (included[(int)item])
                {
                    options.Add(item);
                }
            }

            return options;
        }

        private Talker Draw()
        {
            List<Talker> options = GetOptions();
            if (ExcludePrevious && options.Count > 1)
            {
                options.Remove(current);
            }

            current = options.GetRandomElement(Randomizer);
            drawn = true;
            return current;
        }

        public override void InitiatePhase(GenerationPhase phase)
        {
            if (RovingSchedule.Redraws(GenerationFrequency, phase))
            {
                Draw();
            }
        }

        Talker ITalkerSelection.GetTalker()
        {
            return GenerationFrequency == GenerationPhase.Immediate || !drawn ? Draw() : current;
        }

        List<Talker> ITalkerSelection.GetTalkers() => GetOptions();
    }
}

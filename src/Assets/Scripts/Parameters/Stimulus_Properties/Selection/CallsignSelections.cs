using System.Collections.Generic;
using RALNOFEN.Parameters;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Fixed Callsign")]
    [EnumDropdownDisplay("Callsign", "Callsign", 0, "GetCallsignChoices")]
    public class FixedCallsign : StimulusPropertyGroup, ICallsignSelection
    {
        [DisplayInputField("Callsign")]
        public Callsign Callsign { get; set; }

        Callsign ICallsignSelection.GetCallsign() => Callsign;

        List<Callsign> ICallsignSelection.GetCallsigns() => new List<Callsign> { Callsign };

        public static List<ValueNamePair> GetCallsignChoices()
        {
            var choices = new List<ValueNamePair>();
            for (Callsign item = 0; item < Callsign.MAX; item++)
            {
                choices.Add(new ValueNamePair((int)item, item.ToCleanString(TalkerLanguage.English)));
            }

            return choices;
        }
    }

    [PropertyChoiceTitle("Custom Random Callsign")]
    [PropertyChoiceInfo("One of the checked callsigns, drawn anew at the generation frequency; optionally never the same twice in a row.")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    [BoolDisplay("Charlie", "Charlie", true)]
    [BoolDisplay("Ringo", "Ringo", true)]
    [BoolDisplay("Laker", "Laker", true)]
    [BoolDisplay("Hopper", "Hopper", true)]
    [BoolDisplay("Arrow", "Arrow", true)]
    [BoolDisplay("Tiger", "Tiger", true)]
    [BoolDisplay("Eagle", "Eagle", true)]
    [BoolDisplay("Baron", "Baron", true)]
    public class CustomRandomCallsign : RandomizingStimulusPropertyGroup, ICallsignSelection
    {
        private readonly bool[] included = new bool[(int)Callsign.MAX];
        private Callsign current = Callsign.MAX;
        private bool drawn;

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("ExcludePrevious")]
        public bool ExcludePrevious { get; set; }

        [DisplayInputField("Charlie")]
        public bool Charlie
        {
            get => included[(int)Callsign.Charlie];
            set => included[(int)Callsign.Charlie] = value;
        }

        [DisplayInputField("Ringo")]
        public bool Ringo
        {
            get => included[(int)Callsign.Ringo];
            set => included[(int)Callsign.Ringo] = value;
        }

        [DisplayInputField("Laker")]
        public bool Laker
        {
            get => included[(int)Callsign.Laker];
            set => included[(int)Callsign.Laker] = value;
        }

        [DisplayInputField("Hopper")]
        public bool Hopper
        {
            get => included[(int)Callsign.Hopper];
            set => included[(int)Callsign.Hopper] = value;
        }

        [DisplayInputField("Arrow")]
        public bool Arrow
        {
            get => included[(int)Callsign.Arrow];
            set => included[(int)Callsign.Arrow] = value;
        }

        [DisplayInputField("Tiger")]
        public bool Tiger
        {
            get => included[(int)Callsign.Tiger];
            set => included[(int)Callsign.Tiger] = value;
        }

        [DisplayInputField("Eagle")]
        public bool Eagle
        {
            get => included[(int)Callsign.Eagle];
            set => included[(int)Callsign.Eagle] = value;
        }

        [DisplayInputField("Baron")]
        public bool Baron
        {
            get => included[(int)Callsign.Baron];
            set => included[(int)Callsign.Baron] = value;
        }

        private List<Callsign> GetOptions()
        {
            var options = new List<Callsign>();
            for (Callsign item = 0; item < Callsign.MAX; item++)
            {
                if (included[(int)item])
                {
                    options.Add(item);
                }
            }

            return options;
        }

        private Callsign Draw()
        {
            List<Callsign> options = GetOptions();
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

        Callsign ICallsignSelection.GetCallsign()
        {
            return GenerationFrequency == GenerationPhase.Immediate || !drawn ? Draw() : current;
        }

        List<Callsign> ICallsignSelection.GetCallsigns() => GetOptions();
    }

    [PropertyChoiceTitle("Random Callsign")]
    [PropertyChoiceInfo("One of the checked callsigns, drawn anew at the generation frequency.")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("Charlie", "Charlie", true)]
    [BoolDisplay("Ringo", "Ringo", true)]
    [BoolDisplay("Laker", "Laker", true)]
    [BoolDisplay("Hopper", "Hopper", true)]
    [BoolDisplay("Arrow", "Arrow", true)]
    [BoolDisplay("Tiger", "Tiger", true)]
    [BoolDisplay("Eagle", "Eagle", true)]
    [BoolDisplay("Baron", "Baron", true)]
    public class CustomRandomSimpleCallsign : RandomizingStimulusPropertyGroup, ICallsignSelection
    {
        private readonly bool[] included = new bool[(int)Callsign.MAX];
        private Callsign current = Callsign.MAX;
        private bool drawn;

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("Charlie")]
        public bool Charlie
        {
            get => included[(int)Callsign.Charlie];
            set => included[(int)Callsign.Charlie] = value;
        }

        [DisplayInputField("Ringo")]
        public bool Ringo
        {
            get => included[(int)Callsign.Ringo];
            set => included[(int)Callsign.Ringo] = value;
        }

        [DisplayInputField("Laker")]
        public bool Laker
        {
            get => included[(int)Callsign.Laker];
            set => included[(int)Callsign.Laker] = value;
        }

        [DisplayInputField("Hopper")]
        public bool Hopper
        {
            get => included[(int)Callsign.Hopper];
            set => included[(int)Callsign.Hopper] = value;
        }

        [DisplayInputField("Arrow")]
        public bool Arrow
        {
            get => included[(int)Callsign.Arrow];
            set => included[(int)Callsign.Arrow] = value;
        }

        [DisplayInputField("Tiger")]
        public bool Tiger
        {
            get => included[(int)Callsign.Tiger];
            set => included[(int)Callsign.Tiger] = value;
        }

        [DisplayInputField("Eagle")]
        public bool Eagle
        {
            get => included[(int)Callsign.Eagle];
            set => included[(int)Callsign.Eagle] = value;
        }

        [DisplayInputField("Baron")]
        public bool Baron
        {
            get => included[(int)Callsign.Baron];
            set => included[(int)Callsign.Baron] = value;
        }

        private List<Callsign> GetOptions()
        {
            var options = new List<Callsign>();
            for (Callsign item = 0; item < Callsign.MAX; item++)
            {
                if (included[(int)item])
                {
                    options.Add(item);
                }
            }

            return options;
        }

        private Callsign Draw()
        {
            List<Callsign> options = GetOptions();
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

        Callsign ICallsignSelection.GetCallsign()
        {
            return GenerationFrequency == GenerationPhase.Immediate || !drawn ? Draw() : current;
        }

        List<Callsign> ICallsignSelection.GetCallsigns() => GetOptions();
    }
}

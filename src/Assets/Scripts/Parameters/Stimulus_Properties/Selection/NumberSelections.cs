using System.Collections.Generic;
using RALNOFEN.Parameters;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Fixed Number")]
    [EnumDropdownDisplay("Number", "Number", 0, "GetNumberChoices")]
    public class FixedNumberSelection : StimulusPropertyGroup, INumberSelection
    {
        [DisplayInputField("Number")]
        public SelectionNumber Number { get; set; }

        SelectionNumber INumberSelection.GetSelectionNumber() => Number;

        List<SelectionNumber> INumberSelection.GetSelectionNumbers() => new List<SelectionNumber> { Number };

        public static List<ValueNamePair> GetNumberChoices()
        {
            var choices = new List<ValueNamePair>();
            for (SelectionNumber item = 0; item < SelectionNumber.MAX; item++)
            {
                choices.Add(new ValueNamePair((int)item, item.ToCleanString()));
            }

            return choices;
        }
    }

    [PropertyChoiceTitle("Random Number")]
    [PropertyChoiceInfo("Any number, drawn anew at the generation frequency.")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    public class RandomNumberSelection : RandomizingStimulusPropertyGroup, INumberSelection
    {
        private SelectionNumber current = SelectionNumber.MAX;
        private bool drawn;

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("ExcludePrevious")]
        public bool ExcludePrevious { get; set; }

        private static List<SelectionNumber> GetOptions()
        {
            var options = new List<SelectionNumber>();
            for (SelectionNumber item = 0; item < SelectionNumber.MAX; item++)
            {
                options.Add(item);
            }

            return options;
        }

        private SelectionNumber Draw()
        {
            List<SelectionNumber> options = GetOptions();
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

        SelectionNumber INumberSelection.GetSelectionNumber()
        {
            return GenerationFrequency == GenerationPhase.Immediate || !drawn ? Draw() : current;
        }

        List<SelectionNumber> INumberSelection.GetSelectionNumbers() => GetOptions();
    }

    [PropertyChoiceTitle("Custom Random Number")]
    [PropertyChoiceInfo("One of the checked numbers, drawn anew at the generation frequency; optionally never the same twice in a row.")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    [BoolDisplay("Number1", "1", true)]
    [BoolDisplay("Number2", "2", true)]
    [BoolDisplay("Number3", "3", true)]
    [BoolDisplay("Number4", "4", true)]
    [BoolDisplay("Number5", "5", true)]
    [BoolDisplay("Number6", "6", true)]
    [BoolDisplay("Number7", "7", true)]
    [BoolDisplay("Number8", "8", true)]
    public class CustomRandomNumberSelection : RandomizingStimulusPropertyGroup, INumberSelection
    {
        private readonly bool[] included = new bool[(int)SelectionNumber.MAX];
        private SelectionNumber current = SelectionNumber.MAX;
        private bool drawn;

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("ExcludePrevious")]
        public bool ExcludePrevious { get; set; }

        [DisplayInputField("Number1")]
        public bool Number1
        {
            get => included[(int)SelectionNumber._1];
            set => included[(int)SelectionNumber._1] = value;
        }

        [DisplayInputField("Number2")]
        public bool Number2
        {
            get => included[(int)SelectionNumber._2];
            set => included[(int)SelectionNumber._2] = value;
        }

        [DisplayInputField("Number3")]
        public bool Number3
        {
            get => included[(int)SelectionNumber._3];
            set => included[(int)SelectionNumber._3] = value;
        }

        [DisplayInputField("Number4")]
        public bool Number4
        {
            get => included[(int)SelectionNumber._4];
            set => included[(int)SelectionNumber._4] = value;
        }

        [DisplayInputField("Number5")]
        public bool Number5
        {
            get => included[(int)SelectionNumber._5];
            set => included[(int)SelectionNumber._5] = value;
        }

        [DisplayInputField("Number6")]
        public bool Number6
        {
            get => included[(int)SelectionNumber._6];
            set => included[(int)SelectionNumber._6] = value;
        }

        [DisplayInputField("Number7")]
        public bool Number7
        {
            get => included[(int)SelectionNumber._7];
            set => included[(int)SelectionNumber._7] = value;
        }

        [DisplayInputField("Number8")]
        public bool Number8
        {
            get => included[(int)SelectionNumber._8];
            set => included[(int)SelectionNumber._8] = value;
        }

        private List<SelectionNumber> GetOptions()
        {
            var options = new List<SelectionNumber>();
            for (SelectionNumber item = 0; item < SelectionNumber.MAX; item++)
            {
                if (included[(int)item])
                {
                    options.Add(item);
                }
            }

            return options;
        }

        private SelectionNumber Draw()
        {
            List<SelectionNumber> options = GetOptions();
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

        SelectionNumber INumberSelection.GetSelectionNumber()
        {
            return GenerationFrequency == GenerationPhase.Immediate || !drawn ? Draw() : current;
        }

        List<SelectionNumber> INumberSelection.GetSelectionNumbers() => GetOptions();
    }

    [PropertyChoiceTitle("Random Number")]
    [PropertyChoiceInfo("One of the checked numbers, drawn anew at the generation frequency.")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("Number1", "1", true)]
    [BoolDisplay("Number2", "2", true)]
    [BoolDisplay("Number3", "3", true)]
    [BoolDisplay("Number4", "4", true)]
    [BoolDisplay("Number5", "5", true)]
    [BoolDisplay("Number6", "6", true)]
    [BoolDisplay("Number7", "7", true)]
    [BoolDisplay("Number8", "8", true)]
    public class CustomRandomSimpleNumberSelection : RandomizingStimulusPropertyGroup, INumberSelection
    {
        private readonly bool[] included = new bool[(int)SelectionNumber.MAX];
        private SelectionNumber current = SelectionNumber.MAX;
        private bool drawn;

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("Number1")]
        public bool Number1
        {
            get => included[(int)SelectionNumber._1];
            set => included[(int)SelectionNumber._1] = value;
        }

        [DisplayInputField("Number2")]
        public bool Number2
        {
            get => included[(int)SelectionNumber._2];
            set => included[(int)SelectionNumber._2] = value;
        }

        [DisplayInputField("Number3")]
        public bool Number3
        {
            get => included[(int)SelectionNumber._3];
            set => included[(int)SelectionNumber._3] = value;
        }

        [DisplayInputField("Number4")]
        public bool Number4
        {
            get => included[(int)SelectionNumber._4];
            set => included[(int)SelectionNumber._4] = value;
        }

        [DisplayInputField("Number5")]
        public bool Number5
        {
            get => included[(int)SelectionNumber._5];
            set => included[(int)SelectionNumber._5] = value;
        }

        [DisplayInputField("Number6")]
        public bool Number6
        {
            get => included[(int)SelectionNumber._6];
            set => included[(int)SelectionNumber._6] = value;
        }

        [DisplayInputField("Number7")]
        public bool Number7
        {
            get => included[(int)SelectionNumber._7];
            set => included[(int)SelectionNumber._7] = value;
        }

        [DisplayInputField("Number8")]
        public bool Number8
        {
            get => included[(int)SelectionNumber._8];
            set => included[(int)SelectionNumber._8] = value;
        }

        private List<SelectionNumber> GetOptions()
        {
            var options = new List<SelectionNumber>();
            for (SelectionNumber item = 0; item < SelectionNumber.MAX; item++)
            {
                if (included[(int)item])
                {
                    options.Add(item);
                }
            }

            return options;
        }

        private SelectionNumber Draw()
        {
            List<SelectionNumber> options = GetOptions();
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

        SelectionNumber INumberSelection.GetSelectionNumber()
        {
            return GenerationFrequency == GenerationPhase.Immediate || !drawn ? Draw() : current;
        }

        List<SelectionNumber> INumberSelection.GetSelectionNumbers() => GetOptions();
    }
}

using System.Collections.Generic;
using RALNOFEN.Parameters;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Fixed Color")]
    [EnumDropdownDisplay("Color", "Color", 0, "GetColorChoices")]
    public class FixedColorSelection : StimulusPropertyGroup, IColorSelection
    {
        [DisplayInputField("Color")]
        public SelectionColor Color { get; set; }

        SelectionColor IColorSelection.GetSelectionColor() => Color;

        List<SelectionColor> IColorSelection.GetSelectionColors() => new List<SelectionColor> { Color };

        public static List<ValueNamePair> GetColorChoices()
        {
            var choices = new List<ValueNamePair>();
            for (SelectionColor item = 0; item < SelectionColor.MAX; item++)
            {
                choices.Add(new ValueNamePair((int)item, item.ToCleanString()));
            }

            return choices;
        }
    }

    [PropertyChoiceTitle("Random Color")]
    [PropertyChoiceInfo("Any color, drawn anew at the generation frequency.")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    public class RandomColorSelection : RandomizingStimulusPropertyGroup, IColorSelection
    {
        private SelectionColor current = SelectionColor.MAX;
        private bool drawn;

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("ExcludePrevious")]
        public bool ExcludePrevious { get; set; }

        private static List<SelectionColor> GetOptions()
        {
            var options = new List<SelectionColor>();
            for (SelectionColor item = 0; item < SelectionColor.MAX; item++)
            {
                options.Add(item);
            }

            return options;
        }

        private SelectionColor Draw()
        {
            List<SelectionColor> options = GetOptions();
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

        SelectionColor IColorSelection.GetSelectionColor()
        {
            return GenerationFrequency == GenerationPhase.Immediate || !drawn ? Draw() : current;
        }

        List<SelectionColor> IColorSelection.GetSelectionColors() => GetOptions();
    }

    [PropertyChoiceTitle("Custom Random Color")]
    [PropertyChoiceInfo("One of the checked colors, drawn anew at the generation frequency; optionally never the same twice in a row.")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    [BoolDisplay("Blue", "Blue", true)]
    [BoolDisplay("Red", "Red", true)]
    [BoolDisplay("White", "White", true)]
    [BoolDisplay("Green", "Green", true)]
    public class CustomRandomColorSelection : RandomizingStimulusPropertyGroup, IColorSelection
    {
        private readonly bool[] included = new bool[(int)SelectionColor.MAX];
        private SelectionColor current = SelectionColor.MAX;
        private bool drawn;

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("ExcludePrevious")]
        public bool ExcludePrevious { get; set; }

        [DisplayInputField("Blue")]
        public bool Blue
        {
            get => included[(int)SelectionColor.Blue];
            set => included[(int)SelectionColor.Blue] = value;
        }

        [DisplayInputField("Red")]
        public bool Red
        {
            get => included[(int)SelectionColor.Red];
            set => included[(int)SelectionColor.Red] = value;
        }

        [DisplayInputField("White")]
        public bool White
        {
            get => included[(int)SelectionColor.White];
            set => included[(int)SelectionColor.White] = value;
        }

        [DisplayInputField("Green")]
        public bool Green
        {
            get => included[(int)SelectionColor.Green];
            set => included[(int)SelectionColor.Green] = value;
        }

        private List<SelectionColor> GetOptions()
        {
            var options = new List<SelectionColor>();
            for (SelectionColor item = 0; item < SelectionColor.MAX; item++)
            {
                if (included[(int)item])
                {
                    options.Add(item);
                }
            }

            return options;
        }

        private SelectionColor Draw()
        {
            List<SelectionColor> options = GetOptions();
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

        SelectionColor IColorSelection.GetSelectionColor()
        {
            return GenerationFrequency == GenerationPhase.Immediate || !drawn ? Draw() : current;
        }

        List<SelectionColor> IColorSelection.GetSelectionColors() => GetOptions();
    }

    [PropertyChoiceTitle("Random Color")]
    [PropertyChoiceInfo("One of the checked colors, drawn anew at the generation frequency.")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("Blue", "Blue", true)]
    [BoolDisplay("Red", "Red", true)]
    [BoolDisplay("White", "White", true)]
    [BoolDisplay("Green", "Green", true)]
    public class CustomRandomSimpleColorSelection : RandomizingStimulusPropertyGroup, IColorSelection
    {
        private readonly bool[] included = new bool[(int)SelectionColor.MAX];
        private SelectionColor current = SelectionColor.MAX;
        private bool drawn;

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("Blue")]
        public bool Blue
        {
            get => included[(int)SelectionColor.Blue];
            set => included[(int)SelectionColor.Blue] = value;
        }

        [DisplayInputField("Red")]
        public bool Red
        {
            get => included[(int)SelectionColor.Red];
            set => included[(int)SelectionColor.Red] = value;
        }

        [DisplayInputField("White")]
        public bool White
        {
            get => included[(int)SelectionColor.White];
            set => included[(int)SelectionColor.White] = value;
        }

        [DisplayInputField("Green")]
        public bool Green
        {
            get => included[(int)SelectionColor.Green];
            set => included[(int)SelectionColor.Green] = value;
        }

        private List<SelectionColor> GetOptions()
        {
            var options = new List<SelectionColor>();
            for (SelectionColor item = 0; item < SelectionColor.MAX; item++)
            {
                if (included[(int)item])
                {
                    options.Add(item);
                }
            }

            return options;
        }

        private SelectionColor Draw()
        {
            List<SelectionColor> options = GetOptions();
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

        SelectionColor IColorSelection.GetSelectionColor()
        {
            return GenerationFrequency == GenerationPhase.Immediate || !drawn ? Draw() : current;
        }

        List<SelectionColor> IColorSelection.GetSelectionColors() => GetOptions();
    }
}

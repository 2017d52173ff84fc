/*
 * Gives a stimulus its selection colour through IColorSelection in four ways: a fixed colour, a
 * random draw described as open to any colour, and random draws limited to the checked colours,
 * with and without the ExcludePrevious option. The fixed value sits in a property. The random
 * kinds keep no fields of their own and pass through to their generic base, whose GetSelection and
 * GetOptions answer the interface.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;

namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// The dropdown's entries come from GetColorChoices, the method named in the attribute.
    /// </summary>
    [PropertyChoiceTitle("Fixed Color")]
    [EnumDropdownDisplay("Color", "Color", 0, "GetColorChoices")]
    public class FixedColorSelection : StimulusPropertyGroup, IColorSelection
    {
        [DisplayInputField("Color")]
        public SelectionColor Color { get; set; }

        /// <summary>
        /// Builds the entries from the SelectionColor enum, labelled by ToCleanString.
        /// </summary>
        public static List<ValueNamePair> GetColorChoices() => SelectionValues.Choices<SelectionColor>(x => x.ToCleanString());

        SelectionColor IColorSelection.GetSelectionColor() => Color;

        /// <summary>
        /// A new one-element list, holding the fixed colour, is built on each call.
        /// </summary>
        List<SelectionColor> IColorSelection.GetSelectionColors() => new List<SelectionColor> { Color };
    }

    /// <summary>
    /// Only the frequency and ExcludePrevious are set here; there are no checkboxes to narrow the
    /// colours.
    /// </summary>
    [PropertyChoiceTitle("Random Color")]
    [PropertyChoiceInfo("Any color, drawn anew at the generation frequency.")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    public class RandomColorSelection : RandomSelection<SelectionColor>, IColorSelection
    {
        SelectionColor IColorSelection.GetSelectionColor() => GetSelection();

        List<SelectionColor> IColorSelection.GetSelectionColors() => GetOptions();
    }

    /// <summary>
    /// Four checkboxes, one for each property below; each property passes through to Includes and
    /// Include on its SelectionColor value.
    /// </summary>
    [PropertyChoiceTitle("Custom Random Color")]
    [PropertyChoiceInfo("One of the checked colors, drawn anew at the generation frequency; optionally never the same twice in a row.")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    [BoolDisplay("Blue", "Blue", true)]
    [BoolDisplay("Red", "Red", true)]
    [BoolDisplay("White", "White", true)]
    [BoolDisplay("Green", "Green", true)]
    public class CustomRandomColorSelection : CustomRandomSelection<SelectionColor>, IColorSelection
    {
        /// <summary>
        /// Reading asks Includes(SelectionColor.Blue); writing hands the checkbox's state to
        /// Include.
        /// </summary>
        [DisplayInputField("Blue")]
        public bool Blue
        {
            get => Includes(SelectionColor.Blue);
            set => Include(SelectionColor.Blue, value);
        }

        [DisplayInputField("Red")]
        public bool Red
        {
            get => Includes(SelectionColor.Red);
            set => Include(SelectionColor.Red, value);
        }

        [DisplayInputField("White")]
        public bool White
        {
            get => Includes(SelectionColor.White);
            set => Include(SelectionColor.White, value);
        }

        [DisplayInputField("Green")]
        public bool Green
        {
            get => Includes(SelectionColor.Green);
            set => Include(SelectionColor.Green, value);
        }

        /// <summary>
        /// Explicit implementations, so these are called only through an IColorSelection reference.
        /// </summary>
        SelectionColor IColorSelection.GetSelectionColor() => GetSelection();

        List<SelectionColor> IColorSelection.GetSelectionColors() => GetOptions();
    }

    /// <summary>
    /// Like CustomRandomColorSelection, but built on CustomRandomSimpleSelection and with no
    /// ExcludePrevious checkbox.
    /// </summary>
    [PropertyChoiceTitle("Random Color")]
    [PropertyChoiceInfo("One of the checked colors, drawn anew at the generation frequency.")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("Blue", "Blue", true)]
    [BoolDisplay("Red", "Red", true)]
    [BoolDisplay("White", "White", true)]
    [BoolDisplay("Green", "Green", true)]
    public class CustomRandomSimpleColorSelection : CustomRandomSimpleSelection<SelectionColor>, IColorSelection
    {
        /// <summary>
        /// Follows the same pattern as above for the four colours, against the simple base class.
        /// </summary>
        [DisplayInputField("Blue")]
        public bool Blue
        {
            get => Includes(SelectionColor.Blue);
            set => Include(SelectionColor.Blue, value);
        }

        [DisplayInputField("Red")]
        public bool Red
        {
            get => Includes(SelectionColor.Red);
            set => Include(SelectionColor.Red, value);
        }

        [DisplayInputField("White")]
        public bool White
        {
            get => Includes(SelectionColor.White);
            set => Include(SelectionColor.White, value);
        }

        [DisplayInputField("Green")]
        public bool Green
        {
            get => Includes(SelectionColor.Green);
            set => Include(SelectionColor.Green, value);
        }

        /// <summary>
        /// The draw comes from GetSelection and the list from GetOptions, both in the base class.
        /// </summary>
        SelectionColor IColorSelection.GetSelectionColor() => GetSelection();

        List<SelectionColor> IColorSelection.GetSelectionColors() => GetOptions();
    }
}

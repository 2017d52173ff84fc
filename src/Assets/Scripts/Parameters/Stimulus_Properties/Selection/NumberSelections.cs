/*
 * Lets a stimulus take its selection number through INumberSelection from one of four settings: a
 * fixed number, a random draw described as open to any number, and random draws over the checked
 * numbers 1 to 8, with and without ExcludePrevious. Each checkbox property maps a panel label from
 * "1" to "8" onto SelectionNumber._1 to _8 and stores nothing itself. Reads and writes go to
 * Includes and Include of the generic base, which also supplies GetSelection and GetOptions for
 * the interface.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;

namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// A fixed choice from a dropdown filled by GetNumberChoices, the method the attribute names.
    /// </summary>
    [PropertyChoiceTitle("Fixed Number")]
    [EnumDropdownDisplay("Number", "Number", 0, "GetNumberChoices")]
    public class FixedNumberSelection : StimulusPropertyGroup, INumberSelection
    {
        /// <summary>
        /// The value chosen in the dropdown; GetSelectionNumber returns it unchanged.
        /// </summary>
        [DisplayInputField("Number")]
        public SelectionNumber Number { get; set; }

        /// <summary>
        /// Builds the entries from the SelectionNumber enum, with ToCleanString giving each its
        /// label.
        /// </summary>
        public static List<ValueNamePair> GetNumberChoices() => SelectionValues.Choices<SelectionNumber>(x => x.ToCleanString());

        SelectionNumber INumberSelection.GetSelectionNumber() => Number;

        /// <summary>
        /// Returns a fresh list holding only the fixed number, so the caller owns it.
        /// </summary>
        List<SelectionNumber> INumberSelection.GetSelectionNumbers() => new List<SelectionNumber> { Number };
    }

    /// <summary>
    /// There are no number checkboxes here; the description says any number may be drawn.
    /// </summary>
    [PropertyChoiceTitle("Random Number")]
    [PropertyChoiceInfo("Any number, drawn anew at the generation frequency.")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    public class RandomNumberSelection : RandomSelection<SelectionNumber>, INumberSelection
    {
        /// <summary>
        /// GetSelection performs the draw; GetOptions supplies the list that the interface asks
        /// for.
        /// </summary>
        SelectionNumber INumberSelection.GetSelectionNumber() => GetSelection();

        List<SelectionNumber> INumberSelection.GetSelectionNumbers() => GetOptions();
    }

    /// <summary>
    /// The BoolDisplay names Number1 to Number8 match the properties below, while their panel
    /// labels are the digits alone.
    /// </summary>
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
    public class CustomRandomNumberSelection : CustomRandomSelection<SelectionNumber>, INumberSelection
    {
        /// <summary>
        /// Number1 pairs with SelectionNumber._1; a C# name cannot start with a digit, so the plain
        /// "1" appears only as the panel label.
        /// </summary>
        [DisplayInputField("Number1")]
        public bool Number1
        {
            // Checked when Includes(SelectionNumber._1) holds; each of the eight properties
            // follows this pattern with its own value.
            get => Includes(SelectionNumber._1);
            set => Include(SelectionNumber._1, value);
        }

        [DisplayInputField("Number2")]
        public bool Number2
        {
            get => Includes(SelectionNumber._2);
            set => Include(SelectionNumber._2, value);
        }

        [DisplayInputField("Number3")]
        public bool Number3
        {
            get => Includes(SelectionNumber._3);
            set => Include(SelectionNumber._3, value);
        }

        [DisplayInputField("Number4")]
        public bool Number4
        {
            get => Includes(SelectionNumber._4);
            set => Include(SelectionNumber._4, value);
        }

        [DisplayInputField("Number5")]
        public bool Number5
        {
            get => Includes(SelectionNumber._5);
            set => Include(SelectionNumber._5, value);
        }

        [DisplayInputField("Number6")]
        public bool Number6
        {
            get => Includes(SelectionNumber._6);
            set => Include(SelectionNumber._6, value);
        }

        [DisplayInputField("Number7")]
        public bool Number7
        {
            get => Includes(SelectionNumber._7);
            set => Include(SelectionNumber._7, value);
        }

        [DisplayInputField("Number8")]
        public bool Number8
        {
            get => Includes(SelectionNumber._8);
            set => Include(SelectionNumber._8, value);
        }

        /// <summary>
        /// Explicit interface members, so they are reached only through an INumberSelection
        /// reference.
        /// </summary>
        SelectionNumber INumberSelection.GetSelectionNumber() => GetSelection();

        List<SelectionNumber> INumberSelection.GetSelectionNumbers() => GetOptions();
    }

    /// <summary>
    /// Has the same eight checkboxes as CustomRandomNumberSelection, but is built on
    /// CustomRandomSimpleSelection and has no ExcludePrevious.
    /// </summary>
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
    public class CustomRandomSimpleNumberSelection : CustomRandomSimpleSelection<SelectionNumber>, INumberSelection
    {
        /// <summary>
        /// Number1 to Number8 here map to _1 to _8 exactly as in the class above.
        /// </summary>
        [DisplayInputField("Number1")]
        public bool Number1
        {
            get => Includes(SelectionNumber._1);
            set => Include(SelectionNumber._1, value);
        }

        [DisplayInputField("Number2")]
        public bool Number2
        {
            get => Includes(SelectionNumber._2);
            set => Include(SelectionNumber._2, value);
        }

        [DisplayInputField("Number3")]
        public bool Number3
        {
            get => Includes(SelectionNumber._3);
            set => Include(SelectionNumber._3, value);
        }

        [DisplayInputField("Number4")]
        public bool Number4
        {
            get => Includes(SelectionNumber._4);
            set => Include(SelectionNumber._4, value);
        }

        [DisplayInputField("Number5")]
        public bool Number5
        {
            get => Includes(SelectionNumber._5);
            set => Include(SelectionNumber._5, value);
        }

        [DisplayInputField("Number6")]
        public bool Number6
        {
            get => Includes(SelectionNumber._6);
            set => Include(SelectionNumber._6, value);
        }

        [DisplayInputField("Number7")]
        public bool Number7
        {
            get => Includes(SelectionNumber._7);
            set => Include(SelectionNumber._7, value);
        }

        [DisplayInputField("Number8")]
        public bool Number8
        {
            get => Includes(SelectionNumber._8);
            set => Include(SelectionNumber._8, value);
        }

        /// <summary>
        /// GetSelection is the draw and GetOptions is the option list, both from the simple base
        /// class.
        /// </summary>
        SelectionNumber INumberSelection.GetSelectionNumber() => GetSelection();

        List<SelectionNumber> INumberSelection.GetSelectionNumbers() => GetOptions();
    }
}

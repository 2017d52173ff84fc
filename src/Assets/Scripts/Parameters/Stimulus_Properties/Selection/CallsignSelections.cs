/*
 * Defines three ways a stimulus can pick its callsign, each answering through ICallsignSelection:
 * one fixed value, or a random draw from the checked callsigns, with or without the
 * ExcludePrevious option. The attributes describe the settings panel; each checkbox attribute
 * except ExcludePrevious names a property of the same name in its class. The random variants keep
 * no fields of their own: each checkbox property reads and writes through the base class's
 * Includes and Include, and the interface methods hand off to GetSelection and GetOptions.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;

namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// Always yields the one callsign set in the panel; the dropdown's entries come from
    /// GetCallsignChoices, the method named in the attribute.
    /// </summary>
    [PropertyChoiceTitle("Fixed Callsign")]
    [EnumDropdownDisplay("Callsign", "Callsign", 0, "GetCallsignChoices")]
    public class FixedCallsign : StimulusPropertyGroup, ICallsignSelection
    {
        [DisplayInputField("Callsign")]
        public Callsign Callsign { get; set; }

        /// <summary>
        /// Builds the dropdown entries from the Callsign enum, labelled with the English text from
        /// ToCleanString.
        /// </summary>
        public static List<ValueNamePair> GetCallsignChoices() => SelectionValues.Choices<Callsign>(x => x.ToCleanString(TalkerLanguage.English));

        Callsign ICallsignSelection.GetCallsign() => Callsign;

        /// <summary>
        /// A new one-element list is built on each call, so a caller may change it without touching
        /// this setting.
        /// </summary>
        List<Callsign> ICallsignSelection.GetCallsigns() => new List<Callsign> { Callsign };
    }

    /// <summary>
    /// Differs from CustomRandomSimpleCallsign by the ExcludePrevious checkbox, which its
    /// description says keeps the same callsign from coming twice in a row.
    /// </summary>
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
    public class CustomRandomCallsign : CustomRandomSelection<Callsign>, ICallsignSelection
    {
        /// <summary>
        /// Checked means Includes(Callsign.Charlie) is true; setting passes the new state to
        /// Include. The seven properties below follow the same pattern, each with its own callsign.
        /// </summary>
        [DisplayInputField("Charlie")]
        public bool Charlie
        {
            get => Includes(Callsign.Charlie);
            set => Include(Callsign.Charlie, value);
        }

        [DisplayInputField("Ringo")]
        public bool Ringo
        {
            get => Includes(Callsign.Ringo);
            set => Include(Callsign.Ringo, value);
        }

        [DisplayInputField("Laker")]
        public bool Laker
        {
            get => Includes(Callsign.Laker);
            set => Include(Callsign.Laker, value);
        }

        [DisplayInputField("Hopper")]
        public bool Hopper
        {
            get => Includes(Callsign.Hopper);
            set => Include(Callsign.Hopper, value);
        }

        [DisplayInputField("Arrow")]
        public bool Arrow
        {
            get => Includes(Callsign.Arrow);
            set => Include(Callsign.Arrow, value);
        }

        [DisplayInputField("Tiger")]
        public bool Tiger
        {
            get => Includes(Callsign.Tiger);
            set => Include(Callsign.Tiger, value);
        }

        [DisplayInputField("Eagle")]
        public bool Eagle
        {
            get => Includes(Callsign.Eagle);
            set => Include(Callsign.Eagle, value);
        }

        [DisplayInputField("Baron")]
        public bool Baron
        {
            get => Includes(Callsign.Baron);
            set => Include(Callsign.Baron, value);
        }

        /// <summary>
        /// Explicit interface members, reachable only through an ICallsignSelection reference; the
        /// draw and the option list both come from the base class.
        /// </summary>
        Callsign ICallsignSelection.GetCallsign() => GetSelection();

        List<Callsign> ICallsignSelection.GetCallsigns() => GetOptions();
    }

    /// <summary>
    /// Has the same eight checkboxes as CustomRandomCallsign, but is built on
    /// CustomRandomSimpleSelection and has no ExcludePrevious option.
    /// </summary>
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
    public class CustomRandomSimpleCallsign : CustomRandomSimpleSelection<Callsign>, ICallsignSelection
    {
        /// <summary>
        /// Uses the same Includes and Include pattern as CustomRandomCallsign, here against the
        /// simple base class.
        /// </summary>
        [DisplayInputField("Charlie")]
        public bool Charlie
        {
            get => Includes(Callsign.Charlie);
            set => Include(Callsign.Charlie, value);
        }

        [DisplayInputField("Ringo")]
        public bool Ringo
        {
            get => Includes(Callsign.Ringo);
            set => Include(Callsign.Ringo, value);
        }

        [DisplayInputField("Laker")]
        public bool Laker
        {
            get => Includes(Callsign.Laker);
            set => Include(Callsign.Laker, value);
        }

        [DisplayInputField("Hopper")]
        public bool Hopper
        {
            get => Includes(Callsign.Hopper);
            set => Include(Callsign.Hopper, value);
        }

        [DisplayInputField("Arrow")]
        public bool Arrow
        {
            get => Includes(Callsign.Arrow);
            set => Include(Callsign.Arrow, value);
        }

        [DisplayInputField("Tiger")]
        public bool Tiger
        {
            get => Includes(Callsign.Tiger);
            set => Include(Callsign.Tiger, value);
        }

        [DisplayInputField("Eagle")]
        public bool Eagle
        {
            get => Includes(Callsign.Eagle);
            set => Include(Callsign.Eagle, value);
        }

        [DisplayInputField("Baron")]
        public bool Baron
        {
            get => Includes(Callsign.Baron);
            set => Include(Callsign.Baron, value);
        }

        /// <summary>
        /// GetCallsign draws through GetSelection; GetCallsigns returns whatever GetOptions gives.
        /// </summary>
        Callsign ICallsignSelection.GetCallsign() => GetSelection();

        List<Callsign> ICallsignSelection.GetCallsigns() => GetOptions();
    }
}

/*
 * Holds a fixed masker decoherence setting: a decoherence pattern plus a temporal amount counted
 * in chords and a spectral amount counted in tones. Explicit implementations hand the three values
 * to callers through IMaskerDecoherence unchanged, and a static method supplies the editor's
 * dropdown of pattern choices.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    [PropertyChoiceTitle("Fixed")]
    [EnumDropdownDisplay("DecoherencePattern", "Decoherence Pattern", 0, "GetDecoherencePatternChoices")]
    [IntFieldDisplay("TemporalDecoherence", "Temporal Decoherence", 0, 0, 10000, "chords")]
    [IntFieldDisplay("SpectralDecoherence", "Spectral Decoherence", 0, 0, 10000, "tones")]
    public class FixedMaskerProtectiveDecoherence : StimulusPropertyGroup, IMaskerDecoherence
    {
        [DisplayInputField("DecoherencePattern")]
        public DecoherencePattern DecoherencePattern { get; set; }

        [DisplayInputField("TemporalDecoherence")]
        public int TemporalDecoherence { get; set; }

        [DisplayInputField("SpectralDecoherence")]
        public int SpectralDecoherence { get; set; }

        /// <summary>
        /// Offers only Rectangular and Diminishing, each paired with its enum integer value and
        /// labelled with its display name.
        /// </summary>
        public static List<ValueNamePair> GetDecoherencePatternChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)DecoherencePattern.Rectangular, DecoherencePattern.Rectangular.ToDisplayName()),
                new ValueNamePair((int)DecoherencePattern.Diminishing, DecoherencePattern.Diminishing.ToDisplayName())
            };
        }

        DecoherencePattern IMaskerDecoherence.GetDecoherencePattern()
        {
            return DecoherencePattern;
        }

        int IMaskerDecoherence.GetTemporalDecoherence()
        {
            return TemporalDecoherence;
        }

        int IMaskerDecoherence.GetSpectralDecoherence()
        {
            return SpectralDecoherence;
        }
    }
}

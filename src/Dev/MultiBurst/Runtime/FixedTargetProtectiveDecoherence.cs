/*
 * Holds fixed settings for the protected zone around each target tone: a pattern, a temporal reach
 * in chords and a spectral reach in tones, each returned unchanged through
 * ITargetProtectiveDecoherence. The target generators pass these three values to
 * MultiBurstRenderer.MarkTone, which turns free cells inside that zone into blocked cells, so
 * maskers cannot be drawn there.
 */
using System.Collections.Generic;

using UnityEngine;

using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    [PropertyChoiceTitle ("", "Fixed")]
    [EnumDropdownDisplay ("DecoherencePattern", "Decoherence Pattern", 0, "GetDecoherencePatternChoices")]
    [IntFieldDisplay ("TemporalDecoherence", "Temporal Decoherence", 8, 0, 10000, "chords")]
    [IntFieldDisplay ("SpectralDecoherence", "Spectral Decoherence", 3, 0, 10000, "tones")]
    public class FixedTargetProtectiveDecoherence : StimulusPropertyGroup, ITargetProtectiveDecoherence
    {
        [DisplayInputField ("DecoherencePattern")]
        public DecoherencePattern DecoherencePattern { get; set; }

        [DisplayInputField ("TemporalDecoherence")]
        public int TemporalDecoherence { get; set; }

        [DisplayInputField ("SpectralDecoherence")]
        public int SpectralDecoherence { get; set; }

        /// <summary>
        /// Builds the dropdown entries named in the DecoherencePattern attribute. Only Rectangular
        /// and Diminishing are offered, the two patterns MarkTone handles without logging an error.
        /// </summary>
        public static List<ValueNamePair> GetDecoherencePatternChoices ()
        {
            return new List<ValueNamePair> ()
            {
                new ValueNamePair ((int)DecoherencePattern.Rectangular, DecoherencePattern.Rectangular.ToDisplayName ()),
                new ValueNamePair ((int)DecoherencePattern.Diminishing, DecoherencePattern.Diminishing.ToDisplayName ())
            };
        }

        DecoherencePattern ITargetProtectiveDecoherence.GetDecoherencePattern ()
        {
            return this.DecoherencePattern;
        }

        int ITargetProtectiveDecoherence.GetTemporalDecoherence ()
        {
            return TemporalDecoherence;
        }

        int ITargetProtectiveDecoherence.GetSpectralDecoherence ()
        {
            return SpectralDecoherence;
        }
    }
}

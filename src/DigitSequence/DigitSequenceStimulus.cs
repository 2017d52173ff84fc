/*
 * Holds the settings for a digit-sequence stimulus: how many digits, the gap between them, and
 * whether repeats are kept down. ConstructSound returns a DigitSequenceRenderer that reads these
 * settings on every build. GetHasRequiredModules reports true when the English or the Spanish
 * recordings are on disk.
 */
using AVDAT;
using RALNOFEN.Parameters;
using UnityEngine;

namespace Stimuli.DigitSequence
{
    [PropertyChoiceTitle("Digit Sequence", "")]
    [BoolDisplay(nameof(MinimizeDuplication), "Minimize Duplication", true)]
    public class DigitSequenceStimulus : StimulusBase
    {
        [AppendSelection(typeof(FixedDigitCount), typeof(RovingDigitCount), typeof(ControlledDigitCount))]
        public IDigitCount DigitCount { get; set; } = default;

        [AppendSelection(typeof(FixedInterDigitInterval), typeof(RovingInterDigitInterval))]
        public IInterDigitInterval InterDigitInterval { get; set; } = default;

        [DisplayInputField(nameof(MinimizeDuplication))]
        public bool MinimizeDuplication { get; set; } = false;

        public override SoundBase ConstructSound()
        {
            return new DigitSequenceRenderer(this);
        }

        public override bool GetHasRequiredModules()
        {
            return DigitSequenceLibrary.GetDigitsAvailable(AVDATLanguage.English) || DigitSequenceLibrary.GetDigitsAvailable(AVDATLanguage.Spanish);
        }
    }
}

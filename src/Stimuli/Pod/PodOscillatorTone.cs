/*
 * Describes a pure-tone stimulus as an editable property choice: the attributes give each field
 * its label, default and range, and the three input properties hold frequency, duration and
 * channel. The level is not stored here; it comes from the controlled value that the stage's
 * algorithm sets, read through GetValue. Through the Pod interface it reports that level and the
 * duration, and when asked to play it packs frequency, duration, channel and level into one
 * oscillator presentation for the clip player. GetChannels supplies the channel dropdown's
 * choices.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Pod
{
    /// <summary>
    /// A steady pure tone from the Pod's oscillator whose hearing level (dB HL) the stage's algorithm controls.
    /// </summary>
    [PropertyChoiceTitle("Oscillator Tone", "OscillatorTone")]
    [PropertyChoiceInfo("A pure tone from the Pod's oscillator at a controlled hearing level.")]
    [DoubleFieldDisplay("Frequency", "Frequency", 1000.0, 125.0, 8000.0, "Hz")]
    [DoubleFieldDisplay("Duration", "Duration", 1000.0, 10.0, 30000.0, "ms")]
    [EnumDropdownDisplay("Channel", "Channel", (int)AudioChannel.Both, nameof(GetChannels))]
    [DoubleFieldDisplay("BaseValue", "Base Level", 40.0, -10.0, 120.0, "dB HL")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Level", -10.0, -10.0, 120.0, "dB HL")]
    [DoubleFieldDisplay("Min", "Minimum Level", -10.0, -10.0, 120.0, "dB HL")]
    [DoubleFieldDisplay("Max", "Maximum Level", 100.0, -10.0, 120.0, "dB HL")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 1.0, 1.0, 200.0)]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 1.0, 1.0, 200.0)]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 5.0, 0.0, 100.0, "dB")]
    public class PodOscillatorTone : ControlledSimpleDoubleProperty, IPodOscillatorPresentationType
    {
        [DisplayInputField("Frequency")]
        public double Frequency { get; set; }

        [DisplayInputField("Duration")]
        public double Duration { get; set; }

        [DisplayInputField("Channel")]
        public AudioChannel Channel { get; set; }

        /// <summary>
        /// This is read anew on each access, so it follows whatever level the algorithm has set for
        /// the current trial.
        /// </summary>
        double IPodOscillatorPresentationType.PresentationLevel => GetValue();

        double IPodOscillatorPresentationType.DurationMS => Duration;

        Task IPodOscillatorPresentationType.PlayStimulusAsync(PodAwareClipPlayer clipPlayer)
        {
            // The level is read at play time, so a level changed between trials reaches the Pod
            // without rebuilding anything. The level travels with the chosen channel.
            OscillatorPresentation presentation = new OscillatorPresentation.Builder(Frequency)
                .DurationMS(Duration)
                .LevelHL(Channel, GetValue())
                .Build();

            return clipPlayer.PlayOscillatorStimulusAsync(presentation);
        }

        /// <summary>
        /// The Channel dropdown attribute names this method. Each pair's number is the enum value
        /// cast to int, which matches the (int)AudioChannel.Both default given there.
        /// </summary>
        public static List<ValueNamePair> GetChannels()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)AudioChannel.Left, AudioChannel.Left.ToPresentationName()),
                new ValueNamePair((int)AudioChannel.Right, AudioChannel.Right.ToPresentationName()),
                new ValueNamePair((int)AudioChannel.Both, AudioChannel.Both.ToPresentationName())
            };
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Extensions;

namespace Stimuli.DichoticSentences
{
    /// <summary>
    /// Renders a dichotic trial: two different sentences of the stimulus's language, drawn at random, the first to the
    /// left ear and the second to the right; the listener names both.
    /// </summary>
    public class DichoticSentencesRenderer : SoundBase
    {
        public enum SentencesLanguage
        {
            En = 0,
            Sp
        }

        private DichoticSentencesStimulus Stimulus => stimBase as DichoticSentencesStimulus;
        private readonly List<int> targets = new List<int>();

        public DichoticSentencesRenderer(DichoticSentencesStimulus stimulus) : base(stimulus)
        {
        }

        public SentencesLanguage GetSelectedLanguage() =>
            Stimulus.Language == SentenceLanguage.Spanish ? SentencesLanguage.Sp : SentencesLanguage.En;

        /// <summary>The sentence numbers played, left ear first.</summary>
        public IEnumerable<int> GetTargets() => targets;

        /// <summary>Whether the responses name both sentences played, in either order.</summary>
        public bool VerifyTargets(IEnumerable<int> responses) =>
            responses.OrderBy(x => x).SequenceEqual(targets.OrderBy(x => x));

        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            List<int> sentences = Enumerable.Range(0, DichoticSentencesLibrary.SentenceCount).ToList();
            sentences.Shuffle(Randomizer);
            targets.Clear();
            targets.AddRange(sentences.Take(2));
            return new StreamAdder(new[]
            {
                DichoticSentencesLibrary.GetSentenceClip(Stimulus.Language, targets[0]).SelectiveUpChannel(AudioChannel.Left),
                DichoticSentencesLibrary.GetSentenceClip(Stimulus.Language, targets[1]).SelectiveUpChannel(AudioChannel.Right),
            });
        }
    }
}

/*
 * Defines two spatial-release stimuli built from CRM sentence clips: a babble masker that sums
 * several randomly chosen sentences, and a single-sentence stimulus. Each stimulus holds talker,
 * callsign, number and color selections. ConstructSound passes the stimulus to a renderer, which
 * reads those selections when it builds its buffer. Both stimuli check CRM availability only for
 * the language that their talker selection reports.
 */
using RALNOFEN.Audio;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;
using System;
using System.Collections.Generic;
using RALNOFEN.DataStructures.Generic;
using Windowing = RALNOFEN.Audio.Windowing;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("CRM Babble")]
    [PropertyChoiceInfo("Babble generated from multiple CRM Sentences")]
    [IntFieldDisplay("TalkerCount", "Talker Count", 6, 1, 100)]
    public class CRMBabble : StimulusBase, ISpatialReleaseLanguageUser
    {
        [DisplayInputField("TalkerCount")]
        public int TalkerCount { get; set; }
        [AppendSelection(typeof(CustomRandomSimpleTalker), typeof(FixedTalker))]
        public ITalkerSelection TalkerSelection { get; set; }

        [AppendSelection(typeof(CustomRandomSimpleCallsign), typeof(FixedCallsign))]
        public ICallsignSelection CallsignSelection { get; set; }

        [AppendSelection(typeof(CustomRandomSimpleNumberSelection), typeof(FixedNumberSelection))]
        public INumberSelection NumberSelection { get; set; }

        [AppendSelection(typeof(CustomRandomSimpleColorSelection), typeof(FixedColorSelection))]
        public IColorSelection ColorSelection { get; set; }
        public override SoundBase ConstructSound()
        {
            return new CRMBabbleRenderer(this);
        }

        /// <summary>
        /// Walks every language below MAX but tests only the one the talker selection reports, so
        /// at most one language is looked up. A null talker selection matches no language, and the
        /// method then returns true.
        /// </summary>
        public override bool GetHasRequiredModules()
        {
            for (var language = TalkerLanguage.English; language < TalkerLanguage.MAX; language++)
            {
                if (!GetUsesLanguage(language))
                {
                    continue;
                }
                if (!SpatialReleaseLibrary.GetCRMAvailable(language))
                {
                    return false;
                }
            }
            return true;
        }

        public bool GetUsesLanguage(TalkerLanguage language)
        {
            return TalkerSelection != null && TalkerSelection.GetTalkerLanguage() == language;
        }
    }

    public class CRMBabbleRenderer : SoundBase
    {
        /// <summary>
        /// Casts the stimulus held by the base class; the result is null if that stimulus is not a
        /// CRMBabble.
        /// </summary>
        private CRMBabble Stimulus => stimBase as CRMBabble;

        public CRMBabbleRenderer(CRMBabble stimulus) : base(stimulus)
        {
        }
        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            // One generator, seeded once from CustomRandom, feeds all four bags and the rotation
            // offsets, so one seed reproduces the whole mixture.
            var randomizer = new Random(CustomRandom.Next());

            // Each bag is filled from the matching selection and drawn from with PopNext, once per
            // talker in the loop below.
            var talkerBag = new DepletableBag<Talker>(Stimulus.TalkerSelection.GetTalkers(), true, randomizer);
            var colorBag = new DepletableBag<SelectionColor>(Stimulus.ColorSelection.GetSelectionColors(), true, randomizer);
            var callsignBag = new DepletableBag<Callsign>(Stimulus.CallsignSelection.GetCallsigns(), true, randomizer);
            var numberBag = new DepletableBag<SelectionNumber>(Stimulus.NumberSelection.GetSelectionNumbers(), true, randomizer);

            // Every babble talker shares the single language reported by the talker selection.
            var language = Stimulus.TalkerSelection.GetTalkerLanguage();
            
            var streams = new List<IBGCStream>();
            // Builds one clip per talker; a TalkerCount of 3 draws three talker, color, callsign
            // and number combinations and yields three streams.
            for (var i = 0; i < Stimulus.TalkerCount; i++)
            {
                var assets = new SpatialReleaseTrackInfo()
                {
                    enabled = true,
                    talker = talkerBag.PopNext(),
                    language = language,
                    color = colorBag.PopNext(),
                    callsign = callsignBag.PopNext(),
                    number = numberBag.PopNext()
                };
                // Each clip gets a half-cosine window and is then cyclically rotated by a random
                // ratio in [0, 1), so the sentences start at different points and their onsets do
                // not line up in the sum.
                streams.Add(SpatialReleaseLibrary.GetSRClip(assets).Window(Windowing.Function.HALF_COSINE, 2000).CyclicalRotateRatio(randomizer.NextDouble()));
            }
            // Mixes the clips by adding the streams together into one stream.
            return new RALNOFEN.Audio.Filters.StreamAdder(streams);
        }
    }

    [PropertyChoiceTitle("CRM Sentence")]
    [PropertyChoiceInfo("A simple CRM sentence.")]
    public class CRMSentenceStimulus : StimulusBase, ISpatialReleaseLanguageUser
    {
        [AppendSelection(typeof(CustomRandomSimpleTalker), typeof(FixedTalker))]
        public ITalkerSelection TalkerSelection { get; set; }

        [AppendSelection(typeof(CustomRandomSimpleCallsign), typeof(FixedCallsign))]
        public ICallsignSelection CallsignSelection { get; set; }

        [AppendSelection(typeof(CustomRandomSimpleNumberSelection), typeof(FixedNumberSelection))]
        public INumberSelection NumberSelection { get; set; }

        [AppendSelection(typeof(CustomRandomSimpleColorSelection), typeof(FixedColorSelection))]
        public IColorSelection ColorSelection { get; set; }
        public override SoundBase ConstructSound()
        {
            return new RandomCRMRenderer(this);
        }

        /// <summary>
        /// Same check as CRMBabble: only the language of the talker selection is tested, and a
        /// missing selection passes.
        /// </summary>
        public override bool GetHasRequiredModules()
        {
            for (var language = TalkerLanguage.English; language < TalkerLanguage.MAX; language++)
            {
                if (!GetUsesLanguage(language))
                {
                    continue;
                }
                if (!SpatialReleaseLibrary.GetCRMAvailable(language))
                {
                    return false;
                }
            }
            return true;
        }

        public bool GetUsesLanguage(TalkerLanguage language)
        {
            return TalkerSelection != null && TalkerSelection.GetTalkerLanguage() == language;
        }
    }
}

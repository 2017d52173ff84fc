using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Parameters;
using Stimuli.DigitSequence;
using Stimuli.FM;
using Stimuli.SpatialRelease;
using Stimuli.Transforms;

namespace RALNOFEN.Artemis.Stimuli
{
    /// <summary>
    /// The sounds of an auditory assessment: the stimuli played together in each interval, and the transforms
    /// applied to their mix.
    /// </summary>
    [PropertyGroupTitle("Stimuli", "StimulusCollection")]
    [PropertyChoiceTitle("Stimulus Collection", "StimulusCollection")]
    public class StimulusCollection : StimulusPropertyGroup
    {
        [PropertyGroupList("Stimuli", true)]
        [AppendAddition(typeof(FrequencyModulationStimulus), typeof(DigitSequenceStimulus), typeof(SpatialReleasePipesStimulus),
            typeof(global::Stimuli.DichoticSentences.DichoticSentencesStimulus))]
        public List<StimulusBase> Stimuli { get; set; }

        /// <summary>Transforms applied to the mix of the stimuli of each interval.</summary>
        [AppendSelection(typeof(TransformCollection))]
        [OverrideDefaultOrdering(1000)]
        public TransformCollection TransformCollection { get; set; }

        /// <summary>
        /// A renderer for the collection. <paramref name="rendererSets"/> is how many renderers each stimulus gets:
        /// interval i of a set is built by renderer i modulo that count, so with 1 every interval is built by the
        /// same renderer (whose trial state the task can read); 0 gives each interval a renderer of its own.
        /// </summary>
        public StimulusCollectionRenderer ConstructSound(int rendererSets = 0)
        {
            return new StimulusCollectionRenderer(this, rendererSets);
        }

        /// <summary>
        /// True when the collection's level is set by the calibration: by a level regulator on the mix, or by one in
        /// every stimulus.
        /// </summary>
        public bool HasLevelRegulation()
        {
            if (TransformCollection != null && TransformCollection.HasLevelRegulation())
            {
                return true;
            }

            return Stimuli != null && Stimuli.Count > 0 && Stimuli.All(x => x.HasLevelRegulation());
        }

        /// <summary>Whether every stimulus has the downloaded modules it plays from.</summary>
        public bool GetHasRequiredModules()
        {
            return Stimuli == null || Stimuli.All(x => x.GetHasRequiredModules());
        }
    }
}

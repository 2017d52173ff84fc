using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Artemis.Stimuli;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using Stimuli.DigitSequence;
using Stimuli.SpatialRelease;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// Renders the intervals of a trial from an assessment's <see cref="StimulusCollection"/>: each interval is the mix
    /// of every stimulus's stream (the target version in target intervals, for stimuli applied to them), passed through
    /// the collection's transforms and rendered into a clip. The task asks for a set of intervals
    /// (<see cref="BuildSet"/>), waits until they are ready and then plays them; an exception raised while building is
    /// kept in <see cref="cachedExceptions"/> and reported once in <see cref="errorReport"/>.
    /// </summary>
    public class StimulusCollectionRenderer
    {
        private readonly StimulusCollection collection;
        private readonly List<StimulusBase> stimuli;
        private readonly int fixedSetCount;
        private readonly List<SoundBase[]> rendererSets = new List<SoundBase[]>();
        private readonly List<IBGCStream> clips = new List<IBGCStream>();
        private readonly List<bool> finished = new List<bool>();
        private bool setRequested;

        /// <summary>The exceptions raised while building the current set.</summary>
        public readonly List<Exception> cachedExceptions = new List<Exception>();

        /// <summary>A message for the user about the last failed build; the task clears it once shown.</summary>
        public string errorReport;

        public StimulusCollectionRenderer(StimulusCollection collection, int rendererSets)
        {
            this.collection = collection;
            stimuli = collection.Stimuli != null ? collection.Stimuli.ToList() : new List<StimulusBase>();
            fixedSetCount = Math.Max(0, rendererSets);
            for (int i = 0; i < Math.Max(1, fixedSetCount); i++)
            {
                AddRendererSet();
            }
        }

        /// <summary>True once every interval of the requested set has been built (or has failed).</summary>
        public bool AllSoundsReady => setRequested && finished.All(x => x);

        /// <summary>True once the interval has been built (or has failed).</summary>
        public bool SoundReady(int index)
        {
            return index >= 0 && index < finished.Count && finished[index];
        }

        /// <summary>
        /// Starts a new trial and builds one interval for each entry of the set: a target interval where the entry is
        /// true, a standard one where it is false.
        /// </summary>
        public void BuildSet(bool[] targetSet)
        {
            cachedExceptions.Clear();
            errorReport = null;
            clips.Clear();
            finished.Clear();
            setRequested = true;

            foreach (StimulusPropertyGroup group in collection.GetRoot().GetAll<StimulusPropertyGroup>())
            {
                group.InitiatePhase(GenerationPhase.Trial);
            }

            for (int i = 0; i < targetSet.Length; i++)
            {
                clips.Add(null);
                finished.Add(false);
            }

            for (int i = 0; i < targetSet.Length; i++)
            {
                Build(i, targetSet[i]);
            }
        }

        /// <summary>Builds the interval at the index anew (adding it after the last one if needed), within the same trial.</summary>
        public void RebuildStimulus(bool target, int index = 0)
        {
            setRequested = true;
            while (clips.Count <= index)
            {
                clips.Add(null);
                finished.Add(true);
            }

            finished[index] = false;
            Build(index, target);
        }

        /// <summary>The interval's clip, from its start.</summary>
        public IBGCStream GetClip(int index)
        {
            IBGCStream clip = clips[index];
            clip?.Reset();
            return clip;
        }

        /// <summary>
        /// The plot of an interval's clip on one channel (both: their mean): its waveform, at most 1000 points, the
        /// amplitude from -1 at the bottom to 1 at the top.
        /// </summary>
        public StimulusGraphic GenerateGraphic(int index, PlotType plotType, AudioChannel channel)
        {
            IBGCStream clip = GetClip(index);
            var samples = new float[clip.TotalSamples];
            int read = clip.Read(samples, 0, samples.Length);
            clip.Reset();
            int frames = read / clip.Channels;
            int step = System.Math.Max(1, frames / 1000);
            var points = new List<UnityEngine.Vector2>();
            for (int frame = 0; frame < frames; frame += step)
            {
                float value = 0f;
                int count = 0;
                for (int c = 0; c < clip.Channels; c++)
                {
                    if (channel == AudioChannel.Both || (int)channel == c || clip.Channels == 1)
                    {
                        value += samples[frame * clip.Channels + c];
                        count++;
                    }
                }
                points.Add(new UnityEngine.Vector2((float)frame / System.Math.Max(1, frames - 1), 0.5f + 0.5f * value / System.Math.Max(1, count)));
            }
            return new StimulusGraphic(points.ToArray());
        }

        /// <summary>The clips of every interval, in order.</summary>
        public IEnumerable<IBGCStream> GetClips()
        {
            return Enumerable.Range(0, clips.Count).Select(GetClip).ToList();
        }

        /// <summary>Writes the interval's clip to a WAV file; false when there is no clip or it could not be written.</summary>
        public bool Save(int index, string filePath)
        {
            IBGCStream clip = index >= 0 && index < clips.Count ? clips[index] : null;
            if (clip == null)
            {
                return false;
            }

            clip.Reset();
            bool saved = WaveEncoding.SaveStream(filePath, clip);
            clip.Reset();
            return saved;
        }

        public DigitSequenceRenderer GetDigitSequenceRenderer()
        {
            return GetRenderer<DigitSequenceRenderer>();
        }

        public Stimuli.DichoticSentences.DichoticSentencesRenderer GetDSIRenderer()
        {
            return GetRenderer<Stimuli.DichoticSentences.DichoticSentencesRenderer>();
        }

        public SpatialReleasePipesRenderer GetSRPipesRenderer()
        {
            return GetRenderer<SpatialReleasePipesRenderer>();
        }

        /// <summary>The first renderer of the type in the first renderer set (the one that builds the first interval).</summary>
        private T GetRenderer<T>() where T : SoundBase
        {
            return rendererSets[0].OfType<T>().FirstOrDefault();
        }

        private void AddRendererSet()
        {
            rendererSets.Add(stimuli.Select(x => x.ConstructSound()).ToArray());
        }

        private SoundBase[] GetRendererSet(int index)
        {
            if (fixedSetCount > 0)
            {
                return rendererSets[index % fixedSetCount];
            }

            while (rendererSets.Count <= index)
            {
                AddRendererSet();
            }
            return rendererSets[index];
        }

        private void Build(int index, bool target)
        {
            try
            {
                clips[index] = Render(Mix(GetRendererSet(index), target));
            }
            catch (Exception e)
            {
                clips[index] = null;
                cachedExceptions.Add(e);
                errorReport = "Failed to build the " + (target ? "target" : "standard") + " stimulus of interval "
                    + (index + 1) + ": " + e.Message;
                UnityEngine.Debug.LogError("Stimulus build failed: " + e);
            }

            finished[index] = true;
        }

        private IBGCStream Mix(SoundBase[] renderers, bool target)
        {
            if (renderers.Length == 0)
            {
                throw new InvalidOperationException("The assessment has no stimuli.");
            }

            var streams = new List<IBGCStream>();
            for (int i = 0; i < renderers.Length; i++)
            {
                IBGCStream stream = renderers[i].BuildStream(target && stimuli[i].ApplyToTargetInterval);
                if (stream != null)
                {
                    streams.Add(stream);
                }
            }

            if (streams.Count == 0)
            {
                throw new InvalidOperationException("No stimulus produced a sound.");
            }

            IBGCStream mix = streams.Count == 1 ? streams[0] : new StreamAdder(streams);
            if (collection.TransformCollection != null)
            {
                mix = collection.TransformCollection.ApplyTransforms(mix, target);
            }
            return mix;
        }

        /// <summary>Reads a finite stream into a clip (so it replays the same and fails here, not in playback).</summary>
        private static IBGCStream Render(IBGCStream stream)
        {
            if (stream.ChannelSamples == RALNOFENStream.Infinite)
            {
                return stream;
            }

            return new RenderedClip(RALNOFENStream.ReadAll(stream), stream.Channels, stream.SamplingRate,
                stream.GetPresentationConstraints().ToArray());
        }

        /// <summary>A rendered interval, keeping what its source asked of the presentation hardware.</summary>
        private sealed class RenderedClip : SimpleAudioClip
        {
            private readonly PresentationConstraints[] constraints;

            public RenderedClip(float[] samples, int channels, float samplingRate, PresentationConstraints[] constraints)
                : base(samples, channels, samplingRate)
            {
                this.constraints = constraints;
            }

            public override IEnumerable<PresentationConstraints> GetPresentationConstraints() => constraints;
        }
    }
}

using System;
using RALNOFEN.Audio;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;

/// <summary>
/// The base of the stimulus renderers: builds the stream of one interval from its stimulus's parameters, then
/// passes it through the stimulus's transforms. Each renderer draws from a generator of its own.
/// </summary>
public abstract class SoundBase
{
    protected readonly StimulusBase stimBase;

    protected Random Randomizer { get; }

    protected SoundBase(StimulusBase stimBase)
    {
        this.stimBase = stimBase;
        Randomizer = new Random(CustomRandom.Next());
    }

    /// <summary>Called before the target interval of a trial is built, to forget what the last trial shared.</summary>
    public virtual void PrepareForBuilding()
    {
    }

    /// <summary>The stream of a target interval (index 0) or of a non-target one (index 1).</summary>
    public IBGCStream BuildStream(bool target = true)
    {
        if (target)
        {
            PrepareForBuilding();
        }

        IBGCStream stream = BuildBuffer(target, target ? 0 : 1);
        if (stream != null && stimBase.TransformCollection != null)
        {
            stream = stimBase.TransformCollection.ApplyTransforms(stream, target);
        }
        return stream;
    }

    protected abstract IBGCStream BuildBuffer(bool target, int index);
}

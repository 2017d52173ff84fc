using System;
using LightJson;
using RALNOFEN.Utility;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A stimulus patch on screen (a Gabor or a distractor) drawn by an Image, described by its features: contrast,
/// dither (the share of its pixels drawn), orientation (in units of π), offset (phase, in cycles) and spatial
/// frequency (cycles across the patch). Each stimulus gets the next id of <see cref="StaticIdManager"/>.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public abstract class VisualStimulus : MonoBehaviour
{
    /// <summary>The names of the features on the stimulus material.</summary>
    public static class MaterialKeys
    {
        public const string SpatialFrequency = "_SpatialFrequency";
        public const string Dither = "_Dither";
        public const string DitherSeed = "_DitherSeed";
        public const string Contrast = "_Contrast";
        public const string Orientation = "_Orientation";
        public const string Offset = "_Offset";
    }

    private int id;
    private Image image;
    private VisualStimulusLerpedActionChannel lerpHandler;

    public int Id
    {
        get
        {
            // 0 counts as unassigned, so the first read draws the next id and every later read
            // returns the same one.
            if (id == 0)
            {
                id = StaticIdManager.NextId();
            }
            return id;
        }
    }

    public virtual Image Image
    {
        // Cached after the first lookup; a subclass may override this to supply another Image.
        get { return image ?? (image = GetComponent<Image>()); }
    }

    public RectTransform RectTransform
    {
        // The cast holds because RequireComponent keeps a RectTransform on this object.
        get { return (RectTransform)transform; }
    }

    /// <summary>
    /// A stimulus counts as a target unless a subclass overrides this.
    /// </summary>
    public virtual ObjectType ObjectType
    {
        get { return ObjectType.Target; }
    }

    /// <summary>Runs timed changes (such as a contrast fade) on this stimulus.</summary>
    public VisualStimulusLerpedActionChannel LerpHandler
    {
        get
        {
            // Reuses a channel already on the object before adding one, so repeated reads never
            // stack several channels.
            if (lerpHandler == null)
            {
                lerpHandler = GetComponent<VisualStimulusLerpedActionChannel>();
                if (lerpHandler == null)
                {
                    lerpHandler = gameObject.AddComponent<VisualStimulusLerpedActionChannel>();
                }
            }
            return lerpHandler;
        }
    }

    /// <summary>What the task does when the stimulus is tapped.</summary>
    public Action TapFeedback { get; set; }

    /// <summary>What the task does when the stimulus is missed.</summary>
    public Action MissFeedback { get; set; }

    public abstract float Contrast { get; set; }

    public abstract float Dither { get; set; }

    public abstract float Orientation { get; set; }

    public abstract float Offset { get; set; }

    public abstract float SpatialFrequency { get; set; }

    /// <summary>
    /// Features are set in this fixed order, from dither to spatial frequency.
    /// </summary>
    public virtual void SetFeatures(float dither, float contrast, float orientation, float offset, float spatialFrequency)
    {
        Dither = dither;
        Contrast = contrast;
        Orientation = orientation;
        Offset = offset;
        SpatialFrequency = spatialFrequency;
    }

    /// <summary>Writes the stimulus as it appeared (id, place, features) to the log.</summary>
    public virtual void LogSpawn(GeneralPartLog log, int block, int trial)
    {
        // x and y are the world-space position, not the anchored position; spawn_time is taken
        // when this object is built.
        log.LogJsonObject(new JsonObject
        {
            { "stimulus_type", GetType().Name },
            { "id", Id },
            { "block", block },
            { "trial", trial },
            { "type", ObjectType.ToString() },
            { "x", RectTransform.position.x },
            { "y", RectTransform.position.y },
            { "spawn_time", Epoch.Time },
            { "spatial_frequency", SpatialFrequency },
            { "contrast", Contrast },
            { "orientation", Orientation },
            { "offset", Offset }
        });
    }

    /// <summary>
    /// A subclass that overrides Awake must call base.Awake, or its id is drawn on first use
    /// instead of at creation.
    /// </summary>
    protected virtual void Awake()
    {
        // The id counts creation order, not the first time someone asks for it.
        _ = Id;
    }
}

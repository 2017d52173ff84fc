/*
 * Base class for distractor stimuli, plus the factory that creates them. SpawnDistractor picks a
 * prefab from Resources by DistractorType, resolves mixed types to one concrete type at random,
 * then initializes the new instance once with that resolved type. Subclasses receive the type in
 * _Initialize and get their visual parameters through SetFeatures. The Image is looked up lazily
 * and cached for the subclasses' material work.
 */
using System;

using RALNOFEN.MonoUtility;

using UnityEngine;
using UnityEngine.UI;

using LightJson;

using UObject = UnityEngine.Object;

namespace Vision
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Distractor : VisualStimulus
    {
        /// <summary>
        /// Cache filled on the first access to Image.
        /// </summary>
        private Image _image;
        /// <summary>
        /// Set after the first Initialize, so _Initialize runs at most once per instance.
        /// </summary>
        private Boolean initialized;

        public abstract DistractorType DistractorType { get; }

        protected abstract void _Initialize(DistractorType subtype);

        protected abstract void _SetFeatures(float dither, float contrast, float orientation, float offset, float spatialFrequency);

        public override ObjectType ObjectType { get { return ObjectType.Distractor; } }

        /// <summary>
        /// Overridable lookup used only while the cache is empty; by default it takes the Image on
        /// this same GameObject.
        /// </summary>
        protected virtual Image GetImage()
        {
            return GetComponent<Image>();
        }

        public override Image Image { get { return _image ?? (_image = GetImage()); } }

        /// <summary>
        /// Later calls are ignored, so a subclass keeps the subtype passed on the first call.
        /// </summary>
        private void Initialize(DistractorType subtype)
        {
            if (!initialized)
            {
                _Initialize(subtype);
                initialized = true;
            }
        }

        /// <summary>
        /// An uninitialized instance is logged but still forwarded to the subclass.
        /// </summary>
        public override void SetFeatures(float dither, float contrast, float orientation, float offset, float spatialFrequency)
        {
            if (!initialized)
                Debug.LogError("Not Initialized - Unexpected!");

            _SetFeatures(dither, contrast, orientation, offset, spatialFrequency);
        }

        /// <summary>
        /// Returns null for None and for unlisted types, so callers must check the result before
        /// using it.
        /// </summary>
        public static Distractor SpawnDistractor(DistractorType type, Transform parent)
        {
            Distractor instance;

            switch (type)
            {
                case DistractorType.None:
                    return null;

                case DistractorType.Shape_All:
                case DistractorType.Shape_A:
                case DistractorType.Shape_B:
                    // Passing false keeps the prefab's local layout under the parent rather than
                    // its world position; the three shape types share one prefab.
                    instance = UObject.Instantiate(Resources.Load<GameObject>("Prefabs/ShapeDistractor"), parent, false).GetComponent<Distractor>();
                    break;

                case DistractorType.Gaussian:
                    instance = UObject.Instantiate(Resources.Load<GameObject>("Prefabs/Gaussian"), parent, false).GetComponent<Distractor>();
                    break;

                case DistractorType.ScratchyNoise:
                case DistractorType.ScratchyNoise_Matched:
                    instance = UObject.Instantiate(Resources.Load<GameObject>("Prefabs/ScratchyNoise"), parent, false).GetComponent<Distractor>();
                    break;

                // Noise and TunedNoise share one prefab; the subclass tells them apart through the
                // type given to Initialize.
                case DistractorType.Noise:
                case DistractorType.TunedNoise:
                    instance = UObject.Instantiate(Resources.Load<GameObject>("Prefabs/TunedMaskedNoise"), parent, false).GetComponent<Distractor>();
                    break;

                case DistractorType.Gabor:
                    instance = UObject.Instantiate(Resources.Load<GameObject>("Prefabs/GaborDistractor"), parent, false).GetComponent<Distractor>();
                    break;

				case DistractorType.BroadGabor:
					instance = UObject.Instantiate(Resources.Load<GameObject>("Prefabs/BroadGaborDistractor"), parent, false).GetComponent<Distractor>();
					break;

                // Mixed types pick one concrete type with even odds and overwrite type before
                // jumping, so Initialize receives the concrete type, not the mixed one.
                case DistractorType.Gaussian_AND_Shape:
                    if (UnityEngine.Random.value < 0.5f)
                    {
                        type = DistractorType.Gaussian;
                        goto case DistractorType.Gaussian;
                    }
                    type = DistractorType.Shape_All;
                    goto case DistractorType.Shape_All;

                case DistractorType.Noise_AND_Shape:
                    if (UnityEngine.Random.value < 0.5f)
                    {
                        type = DistractorType.Noise;
                        goto case DistractorType.Noise;
                    }
                    type = DistractorType.Shape_All;
                    goto case DistractorType.Shape_All;

                // Jumps to the Noise label to load the shared prefab, while type stays TunedNoise.
                case DistractorType.TunedNoise_AND_Gaussian:
                    if (UnityEngine.Random.value < 0.5f)
                    {
                        type = DistractorType.TunedNoise;
                        goto case DistractorType.Noise;
                    }
                    type = DistractorType.Gaussian;
                    goto case DistractorType.Gaussian;

                case DistractorType.TunedNoise_AND_ScratchyNoise_Matched:
                    if (UnityEngine.Random.value < 0.5f)
                    {
                        type = DistractorType.TunedNoise;
                        goto case DistractorType.Noise;
                    }
                    type = DistractorType.ScratchyNoise_Matched;
                    goto case DistractorType.ScratchyNoise;

                // Four equal bands of a quarter each. For example, rand 0.6 falls in the third
                // band and yields ScratchyNoise_Matched, and anything from 0.75 up yields
                // TunedNoise.
                case DistractorType.Random:
                    float rand = UnityEngine.Random.value;
                    if (rand < 0.25f)
                    {
                        type = DistractorType.Shape_All;
                        goto case DistractorType.Shape_All;
                    }
                    if (rand < 0.5f)
                    {
                        type = DistractorType.Gaussian;
                        goto case DistractorType.Gaussian;
                    }
                    if (rand < 0.75f)
                    {
                        type = DistractorType.ScratchyNoise_Matched;
                        goto case DistractorType.ScratchyNoise;
                    }
                    type = DistractorType.TunedNoise;
                    goto case DistractorType.Noise;

                default:
                    Debug.LogError($"Unexpected DistractorType: {type}");
                    return null;
            }

            // Every case that leaves the switch with break has just assigned instance, so here it
            // is initialized with the resolved type before being returned.
            instance.Initialize(type);

            return instance;
        }
    }
}

/*
 * Shows a generated scratchy Perlin-noise sprite on a child Image as a UI distractor, rotating a
 * child transform and setting contrast on a per-instance material. _Initialize has to run first:
 * it clones the material and records whether the subtype is ScratchyNoise or ScratchyNoiseMasked.
 * _SetFeatures then branches on that recorded type to use either a random orientation or the
 * supplied one. Dither, offset and spatial frequency do not apply here, so their getters return
 * NaN and their setters do nothing. LogSpawn writes the current contrast and orientation together
 * with the spawn position and time.
 */
using UnityEngine;
using UnityEngine.UI;
using RALNOFEN.Utility;
using LightJson;

namespace Vision
{
    public class PerlinNoiseScratchyDistractor : Distractor
    {
        /// <summary>
        /// Stays MAX until _Initialize accepts a subtype, so before that the ScratchyNoise branch
        /// in _SetFeatures never matches and the supplied orientation is used.
        /// </summary>
        private DistractorType _type = DistractorType.MAX;
        public override DistractorType DistractorType
        {
            get { return _type; }
        }
        [SerializeField] private Image childImage;
        [SerializeField] private RectTransform childTransform;
        private float _orientation;

        /// <summary>
        /// Only the two scratchy subtypes are accepted; any other value throws ArgumentException,
        /// after the material has already been cloned.
        /// </summary>
        protected override void _Initialize(DistractorType subtype)
        {
            //Clone material so changes do not affect other distractors
            Image.material = Instantiate(Image.material);
            switch (subtype)
            {
                case DistractorType.ScratchyNoise:
                    _type = subtype;
                    break;
                case DistractorType.ScratchyNoiseMasked:
                    _type = subtype;
                    break;
                default:
                    throw new System.ArgumentException(string.Format("Unexpected DistractorType: {0}", subtype));
            }
        }
        /// <summary>
        /// Supplies the serialized childImage as this distractor's image.
        /// </summary>
        protected override Image GetImage()
        {
            return childImage;
        }

        protected override void _SetFeatures(float dither, float contrast, float orientation, float offset, float spatialFrequency)
        {
            Contrast = contrast;
            // Each call builds a fresh 100 by 100 scratchy sprite with fixed generator settings,
            // so the pattern differs per spawn and the spatialFrequency argument has no effect.
            Image.sprite = PerlinNoiseCreator.GetNewScratchySprite(100, 100, 3.00f, 0.25f, 4.00f);
            // The unmasked subtype ignores the orientation argument and draws one from
            // Random.value in [0, 1]; the masked subtype keeps the caller's value.
            if(DistractorType == DistractorType.ScratchyNoise)
                Orientation = UnityEngine.Random.value;
            else
                Orientation = orientation;
        }

        public override float SpatialFrequency
        {
            get
            {
                return float.NaN;
            }
            set
            {
                //Ignore
            }
        }

        public override float Dither
        {
            get
            {
                return float.NaN;
            }
            set
            {
                //Ignore
            }
        }
        public override float Contrast
        {
            get
            {
                // Reads back from the cloned material, so the value is whatever was last written
                // to the _Contrast key.
                return Image.material.GetFloat(MaterialKeys.Contrast);
            }
            set
            {
                Image.material.SetFloat(MaterialKeys.Contrast, value);
            }
        }
        public override float Orientation
        {
            get
            {
                return _orientation;
            }
            set
            {
                _orientation = value;
                // Maps a normalized orientation onto a half turn that starts at 90 degrees: 0
                // gives 90, 0.5 gives 180 and 1 gives 270.
                childTransform.localRotation = Quaternion.Euler(0, 0, 90 + 180 * _orientation);
            }
        }
        public override float Offset
        {
            get
            {
                return float.NaN;
            }
            set
            {
                //Ignore
            }
        }

        public static class MaterialKeys
        {
            public const string Contrast = "_Contrast";
        }

        public override void LogSpawn(GeneralPartLog log, int block, int trial)
        {
            // x and y are the world-space position of this distractor's RectTransform, and
            // spawn_time is read when the log entry is built.
            log.LogJsonObject(new JsonObject
            {
                {"stimulus_type", "ScratchyNoise"},
                {"id", Id},
                {"block", block},
                {"trial", trial},
                {"type", ObjectType.Distractor.ToString()},
                {"x", RectTransform.position.x},
                {"y", RectTransform.position.y},
                {"spawn_time", Epoch.Time},
                {"contrast", Contrast},
                {"orientation", Orientation},
            });
        }
    }
}

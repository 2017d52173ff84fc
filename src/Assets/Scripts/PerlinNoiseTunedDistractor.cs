/*
 * Shows a Perlin-noise sprite as a UI distractor whose only tunable feature is spatial frequency,
 * with contrast stored on a per-instance material. _Initialize clones the material and records the
 * subtype, Noise or NoiseCircle. _SetFeatures later uses that subtype to decide whether the
 * frequency is fixed or taken from the caller. The frequency is held in a field, and each change
 * to it rebuilds the sprite through RegenerateImage. Dither, orientation and offset read as NaN,
 * and writes to them are dropped.
 */
using UnityEngine;
using UnityEngine.UI;
using RALNOFEN.Utility;
using LightJson;

namespace Vision
{
    public class PerlinNoiseTunedDistractor : Distractor
    {
        /// <summary>
        /// MAX until _Initialize runs; with that value _SetFeatures takes the else branch and uses
        /// the supplied frequency, as NoiseCircle does.
        /// </summary>
        private DistractorType _type = DistractorType.MAX;
        public override DistractorType DistractorType
        {
            get { return _type; }
        }
        /// <summary>
        /// Backing value for SpatialFrequency; RegenerateImage reads it through that property.
        /// </summary>
        float _spatialFrequency;

        protected override void _Initialize(DistractorType subtype)
        {
            //Clone material so changes do not affect other distractors
            Image.material = Instantiate(Image.material);
            switch (subtype)
            {
                case DistractorType.Noise:
                    _type = subtype;
                    break;
                case DistractorType.NoiseCircle:
                    _type = subtype;
                    break;
                default: 
                    throw new System.ArgumentException(string.Format("Unexpected subtype: {0}", subtype));
            }
        }
        protected override void _SetFeatures(float dither, float contrast, float orientation, float offset, float spatialFrequency)
        {
            Contrast = contrast;
            // Noise pins the frequency at 3 whatever the argument is; NoiseCircle takes the
            // caller's spatialFrequency.
            if( DistractorType == DistractorType.Noise)
            {
                this._spatialFrequency = 3;
            }
            else
            {
               this._spatialFrequency = spatialFrequency;
            }
            
            // The field is written directly instead of through the setter, so the sprite is
            // rebuilt here even when the new frequency equals the old one.
            RegenerateImage();
        }

        public override float Contrast
        {
            get
            {
                return Image.material.GetFloat(MaterialKeys.Contrast);
            }
            set
            {
                Image.material.SetFloat(MaterialKeys.Contrast, value);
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

        public override float Orientation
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
        public override float SpatialFrequency
        {
            get
            {
                return _spatialFrequency;
            }
            set
            {
                // Exact float comparison skips regeneration when the value is unchanged; NaN never
                // compares equal, so assigning NaN always rebuilds.
                if (_spatialFrequency != value)
                {
                    _spatialFrequency = value;
                    RegenerateImage();
                }
            }
        }

        private void RegenerateImage()
        {
            // Generates a new 100 by 100 sprite on every call, replacing the one previously
            // assigned.
            Image.sprite = PerlinNoiseCreator.GetNewSprite(100,100, SpatialFrequency);
        }

        public static class MaterialKeys
        {
            public const string Contrast = "_Contrast";
        }

        public override void LogSpawn(GeneralPartLog log, int block, int trial)
        {
            // Logs frequency and contrast but no orientation, because this distractor's
            // orientation is always NaN.
            log.LogJsonObject(new JsonObject
            {
                {"stimulus_type", "Noise"},
                {"id", Id},
                {"block", block},
                {"trial", trial},
                {"type", ObjectType.Distractor.ToString()},
                {"x", RectTransform.position.x},
                {"y", RectTransform.position.y},
                {"spawn_time", Epoch.Time},
                {"spatial_frequency", SpatialFrequency},
                {"contrast", Contrast},
            });
        }
    }
}

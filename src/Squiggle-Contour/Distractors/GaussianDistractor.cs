/*
 * Gaussian blob distractor drawn with the same shader properties as the Gabor distractor. Only
 * dither and contrast are real features. SetFeatures pins spatial frequency and orientation to
 * zero and sets offset to 0.25 or 0.75, based on a polarity chosen once at initialization. The
 * Gabor-only properties read as NaN and ignore writes.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using LightJson;

using RALNOFEN.Utility;

namespace Vision
{
    public class GaussianDistractor : Distractor
    {
        private static new class MaterialKeys
        {
            public const string SpatialFrequency = "_SpatialFrequency";
            public const string Dither = "_Dither";
            public const string DitherSeed = "_DitherSeed";
            public const string Contrast = "_Contrast";
            public const string Orientation = "_Orientation";
            public const string Offset = "_Offset";
        }

        /// <summary>
        /// Reports Gaussian whatever type the factory passed, and _Initialize ignores its argument.
        /// </summary>
        public override DistractorType DistractorType { get { return DistractorType.Gaussian; } }

        private Boolean _positivePolarity = true;

        protected override void _Initialize(DistractorType type)
        {
            Image.material = UnityEngine.Object.Instantiate(Image.material);
            // Polarity is drawn once, with even odds, and kept for the instance's lifetime, since
            // Initialize runs only once.
            _positivePolarity = UnityEngine.Random.value > 0.5f;
        }

        protected override void _SetFeatures(float dither, float contrast, float orientation, float offset, float spatialFrequency)
        {
            Image.material.SetFloat(MaterialKeys.DitherSeed, UnityEngine.Random.value);

            Dither = dither;
            Contrast = contrast;

            Image.material.SetFloat(MaterialKeys.SpatialFrequency, 0f);  // Remnants of Gabor
            Image.material.SetFloat(MaterialKeys.Orientation, 0f);

            // Polarity alone decides the offset; the offset argument passed in is not used.
            if (_positivePolarity)
                Image.material.SetFloat(MaterialKeys.Offset, 0.25f);   // Remnants of gabor for compatibility
            else
                Image.material.SetFloat(MaterialKeys.Offset, 0.75f);   // Remnants of gabor for compatibility
        }

        public override Single Dither { get { return Image.material.GetFloat(MaterialKeys.Dither); } set { Image.material.SetFloat(MaterialKeys.Dither, value); } }

        public override Single Contrast { get { return Image.material.GetFloat(MaterialKeys.Contrast); } set { Image.material.SetFloat(MaterialKeys.Contrast, value); } }

        /// <summary>
        /// NaN marks features this stimulus does not have. The setters discard the value, so the
        /// zeros written in _SetFeatures can be reached only through the material.
        /// </summary>
        public override Single Orientation { get { return Single.NaN; } set { } }

        public override Single Offset { get { return Single.NaN; } set { } }

        public override Single SpatialFrequency { get { return Single.NaN; } set { } }

        /// <summary>
        /// Logs positive_polarity in place of the orientation, offset and spatial frequency fields
        /// that the Gabor log has.
        /// </summary>
        public override void LogSpawn(GeneralPartLog log, Int32 block, Int32 trial)
        {
            log.LogJsonObject(new JsonObject
            {
                { "stimulus_type", "Gaussian" },
                { "id", Id },
                { "block", block },
                { "trial", trial },
                { "type", ObjectType.Distractor.ToString() },
                { "x", RectTransform.position.x },
                { "y", RectTransform.position.y },
                { "spawn_time", Epoch.Time },
                { "contrast", Contrast },
                { "positive_polarity", _positivePolarity },
            });
        }
    }
}

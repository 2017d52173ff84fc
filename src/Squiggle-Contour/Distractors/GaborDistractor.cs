/*
 * Gabor-patch distractor whose features are stored as float properties on its own copy of the
 * Image material. Each property getter reads back from that material, so the values LogSpawn
 * records are the ones last sent to the shader. It accepts the Gabor and BroadGabor subtypes from
 * the Distractor factory.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using LightJson;

using RALNOFEN.Utility;

namespace Vision
{
    public class GaborDistractor : Distractor
    {
        /// <summary>
        /// Shader property names read and written through the material below.
        /// </summary>
        public static new class MaterialKeys
        {
            public const string SpatialFrequency = "_SpatialFrequency";
            public const string Dither = "_Dither";
            public const string DitherSeed = "_DitherSeed";
            public const string Contrast = "_Contrast";
            public const string Orientation = "_Orientation";
            public const string Offset = "_Offset";
        }

        private DistractorType distractorType;

        public override DistractorType DistractorType { get { return distractorType; } }

        /// <summary>
        /// Any other subtype is logged and leaves distractorType at its default value, but the
        /// material is still cloned.
        /// </summary>
        protected override void _Initialize(DistractorType type)
        {
            switch(type)
            {
                case DistractorType.Gabor:
                case DistractorType.BroadGabor:
                    distractorType = type;
                    break;

                default:
                    Debug.LogError($"Unexpected DistractorType: {type}");
                    break;
            }

            // Cloning gives this instance its own material, so setting floats here does not change
            // other Images that shared the prefab's material.
            Image.material = UnityEngine.Object.Instantiate(Image.material);
        }

        protected override void _SetFeatures(float dither, float contrast, float orientation, float offset, float spatialFrequency)
        {
            // A fresh dither seed is drawn on every call, even when the other features are
            // unchanged.
            Image.material.SetFloat(MaterialKeys.DitherSeed, UnityEngine.Random.value);

            Dither = dither;
            Contrast = contrast;
            Orientation = orientation;
            Offset = offset;
            SpatialFrequency = spatialFrequency;
        }

        /// <summary>
        /// The getters and setters go straight to the material, with no field behind them.
        /// </summary>
        public override Single Dither { get { return Image.material.GetFloat(MaterialKeys.Dither); } set { Image.material.SetFloat(MaterialKeys.Dither, value); } }

        public override Single SpatialFrequency { get { return Image.material.GetFloat(MaterialKeys.SpatialFrequency); } set { Image.material.SetFloat(MaterialKeys.SpatialFrequency, value); } }

        public override Single Contrast { get { return Image.material.GetFloat(MaterialKeys.Contrast); } set { Image.material.SetFloat(MaterialKeys.Contrast, value); } }

        public override Single Orientation { get { return Image.material.GetFloat(MaterialKeys.Orientation); } set { Image.material.SetFloat(MaterialKeys.Orientation, value); } }

        public override Single Offset { get { return Image.material.GetFloat(MaterialKeys.Offset); } set { Image.material.SetFloat(MaterialKeys.Offset, value); } }

        /// <summary>
        /// Records one JSON object per spawn. The x and y values are the world position of the
        /// RectTransform, and spawn_time comes from Epoch.Time.
        /// </summary>
        public override void LogSpawn(GeneralPartLog log, Int32 block, Int32 trial)
        {
            log.LogJsonObject(new JsonObject
            {
                { "stimulus_type", "Gabor" },
                { "id", Id },
                { "block", block },
                { "trial", trial },
                { "type", this.ObjectType.ToString() },
                { "x", RectTransform.position.x },
                { "y", RectTransform.position.y },
                { "spawn_time", Epoch.Time },
                { "spatial_frequency", SpatialFrequency },
                { "contrast", Contrast },
                { "orientation", Orientation },
                { "offset", Offset }
            });
        }
    }
}

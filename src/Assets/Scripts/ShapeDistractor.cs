/*
 * Shows one preloaded shape sprite on a child Image as a UI distractor, with a random polarity, a
 * random rotation and contrast stored on a per-instance material. _Initialize picks a shape id
 * from ShapeAssetManager according to the subtype, so LoadShapes has to have run before any
 * instance is initialized. _Initialize also fixes the polarity, which the Contrast property later
 * folds into the material value. _SetFeatures applies the requested contrast and always randomizes
 * orientation, while dither, offset and spatial frequency read as NaN and ignore writes. LogSpawn
 * records the shape number and polarity along with the usual spawn fields.
 */
using UnityEngine;
using UnityEngine.UI;
using RALNOFEN.Utility;
using LightJson;

namespace Vision
{
    public class ShapeDistractor : Distractor
    {
        /// <summary>
        /// MAX until _Initialize accepts one of the Shape subtypes.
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
        /// Chosen once in _Initialize; Contrast depends on it staying fixed, because a flip would
        /// change the sign of the value read back.
        /// </summary>
        private bool _positivePolarity = true;
        /// <summary>
        /// Index into ShapeAssetManager's sprite array, also logged as shape_number.
        /// </summary>
        int _shapeNum;

        public static class MaterialKeys
        {
            public const string Contrast = "_Contrast";
        }

        protected override void _Initialize(DistractorType subtype)
        {                                               
            // Shape_All draws from every loaded sprite, while Shape_A and Shape_B draw only from
            // their own block; any other subtype throws before the sprite or material is touched.
            switch (subtype)
            {
                case DistractorType.Shape_All:
                    _shapeNum = ShapeAssetManager.GetRandomSpriteId();
                    _type = subtype;
                    break;
                case DistractorType.Shape_A:
                    _shapeNum = ShapeAssetManager.GetRandomSpriteAId();
                    _type = subtype;
                    break;
                case DistractorType.Shape_B:
                    _shapeNum = ShapeAssetManager.GetRandomSpriteBId();
                    _type = subtype;
                    break;
                default:
                    throw new System.ArgumentException(string.Format("Unexpected subtype: {0}", subtype));
            }

            Image.sprite = ShapeAssetManager.GetSprite(_shapeNum);
            //Clone material so changes do not affect other distractors
            Image.material = Instantiate(Image.material);
            // Random.value > 0.5 gives roughly even odds of either polarity.
            _positivePolarity = UnityEngine.Random.value > 0.5f;
        }

        protected override Image GetImage()
        {
            return childImage;
        }

        protected override void _SetFeatures(float dither, float contrast, float orientation, float offset, float spatialFrequency)
        {
            Contrast = contrast;
            // The orientation argument is ignored; each call picks a new random angle.
            Orientation = UnityEngine.Random.value;
        }

        private float PolarityMultiplier
        {
            get
            {
                return _positivePolarity ? 1f : -1f;
            }
        }

        /// <summary>
        /// The sign is folded into the material. Setting 0.3 with negative polarity stores -0.3,
        /// and the getter multiplies by -1 again to return 0.3. The logged contrast is therefore
        /// the requested value, and polarity is logged on its own.
        /// </summary>
        public override float Contrast
        {
            get
            {
                return PolarityMultiplier * Image.material.GetFloat(MaterialKeys.Contrast);
            }
            set
            {
                Image.material.SetFloat(MaterialKeys.Contrast, PolarityMultiplier * value);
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
                // Maps the normalized value onto a full turn: 0.25 gives 90 degrees, and both 0
                // and 1 give the same upright pose.
                childTransform.localRotation = Quaternion.Euler(0, 0, 360 * _orientation);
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
                return float.NaN;
            }
            set
            {
                //Ignore
            }
        }

        public override void LogSpawn(GeneralPartLog log, int block, int trial)
        {
            // positive_polarity records the sign that the Contrast getter removes, so the stored
            // material value can be reconstructed from the log.
            log.LogJsonObject(new JsonObject
            {
                {"stimulus_type", "Shape"},
                {"id", Id},
                {"block", block},
                {"trial", trial},
                {"type", ObjectType.Distractor.ToString()},
                {"x", RectTransform.position.x},
                {"y", RectTransform.position.y},
                {"spawn_time", Epoch.Time},
                {"contrast", Contrast},
                {"orientation", Orientation},
                {"positive_polarity", _positivePolarity},
                {"shape_number", _shapeNum}
            });
        }
    }
}

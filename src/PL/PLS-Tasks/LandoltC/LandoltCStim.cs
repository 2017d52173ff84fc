/*
 * Drives one UI image that draws a Landolt C through its material, whose shader properties for
 * colour, orientation and size are read and written by key. On the first SetFeatures call the
 * material is copied so that later writes affect only this image. UpdateColor, Size and
 * Orientation then change single properties on that copy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Stimuli.PL.LandoltC
{
    [RequireComponent(typeof(Image))]
    [RequireComponent(typeof(RectTransform))]
    public class LandoltCStim : MonoBehaviour
    {
        private RectTransform rt;
        public RectTransform RectTransform
        {
            get
            {
                // This is Unity's overloaded null check, so a destroyed RectTransform also counts
                // as missing and is looked up again.
                if (rt == null)
                {
                    rt = GetComponent<RectTransform>();
                }
                return rt;
            }
        }
        
        private Image _image;
        public Image Image => _image ??= GetComponent<Image>();

        private bool initialized = false;
        
        /// <summary>
        /// Runs its body once per instance. Swapping in a copy of the material keeps property
        /// writes off the material that other images may share.
        /// </summary>
        private void Initialize()
        {
            if (!initialized)
            {
                // Copy the material for this instance.
                Material m = Instantiate(Image.material);
                Image.material = m;
                    
                initialized = true;
            }
        }

        /// <summary>
        /// Call this before UpdateColor, Size or Orientation, because only this method makes the
        /// per-instance copy. Otherwise those members write to whatever material the Image had.
        /// </summary>
        public void SetFeatures(float contrast, float color, float orientation, float size)
        {
            Initialize();
            
            // Set the color on the material instance.
            float c = 0.5f + 0.5f * contrast * color;
            Image.material.SetColor(MaterialKeys.Color, new Color(c, c, c, 1));
            Image.material.SetFloat(MaterialKeys.Orientation, orientation);
            Image.material.SetFloat(MaterialKeys.Size, size);
        }
        
        /// <summary>
        /// Uses the same grey mapping as SetFeatures but calls no Initialize, so it depends on
        /// SetFeatures having run first.
        /// </summary>
        public void UpdateColor(float contrast, float color)
        {
            float c = 0.5f + 0.5f * contrast * color;
            Image.material.SetColor(MaterialKeys.Color, new Color(c, c, c, 1));
        }

        public float Size
        {
            get => Image.material.GetFloat(MaterialKeys.Size);
            set => Image.material.SetFloat(MaterialKeys.Size, value);
        }
        
        public float Orientation
        {
            get => Image.material.GetFloat(MaterialKeys.Orientation);
            set => Image.material.SetFloat(MaterialKeys.Orientation, value);
        }
        
        /// <summary>
        /// Shader property names. These strings must match the property names the material's shader
        /// declares.
        /// </summary>
        private static class MaterialKeys
        {
            public const string Size        = "_Size";
            public const string Color       = "_Color";
            public const string Orientation = "_Orientation";
        }
    }
}

/*
 * Base for Gabor tasks: it holds shared inspector references and fills unspecified stimulus
 * parameters with defaults before a Gabor is set up.
 */
using RALNOFEN.Audio;
using PL;
using UnityEngine;

namespace Vision
{
    public abstract class GaborTask: LinearModePanel
    {
        [Header("Interface References")]
        [SerializeField] protected Transform feedbackContainer;

        [Header("Audio References")]
        [SerializeField] protected RALNOFENClipPlayer clipPlayer;
        [SerializeField] protected RALNOFENClipPlayer feedbackPlayer;

        [Header("Base Prefabs")]
        [SerializeField] protected GameObject gaborTemplate;
        [SerializeField] protected GameObject goldCoin;
        [SerializeField] protected GameObject silverCoin;
        [SerializeField] protected GameObject bronzeCoin;
        [SerializeField] protected GameObject xMark;

        protected virtual float DefaultContrast { get { return 1; } }
        /// <summary>
        /// Every read draws a new random value, so each Gabor gets its own offset, orientation and
        /// frequency.
        /// </summary>
        protected virtual float DefaultOffset { get { return UnityEngine.Random.Range(0f, 1f); } }
        protected virtual float DefaultOrientation { get { return UnityEngine.Random.Range(0f, 2f); } }
        protected virtual float DefaultSpatialFrequency { get { return UnityEngine.Random.Range(1.2f, 8f); } }


        protected virtual Gabor SpawnGabor(Transform parent)
        {
            // Passing false keeps the template's local transform under the new parent; scale is
            // then reset to 1.
            Gabor gab = Instantiate(gaborTemplate, parent, false).GetComponent<Gabor>();

            gab.transform.localScale = Vector3.one;

            return gab;
        }

        /// <summary>
        /// NaN marks a parameter as unspecified; any other value, including 0, is kept as given.
        /// </summary>
        protected virtual void PopulateArguments(ref float contrast, ref float orientation, ref float offset, ref float spatialFrequency)
        {
            if(float.IsNaN(contrast))           contrast = DefaultContrast;
            if(float.IsNaN(offset))             offset = DefaultOffset;
            if(float.IsNaN(orientation))        orientation = DefaultOrientation;
            if(float.IsNaN(spatialFrequency))   spatialFrequency = DefaultSpatialFrequency;
        }
    }
}

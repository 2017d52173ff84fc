using UnityEngine;

namespace PL.Periphery
{
    /// <summary>
    /// One stimulus location of the periphery tasks: an outline circle, a cue dot, a noise patch and the zone that
    /// holds the stimulus, each shown or hidden on its own.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class PeripheryCircle : MonoBehaviour
    {
        [SerializeField] private GameObject circle = null;
        [SerializeField] private GameObject dot = null;
        [SerializeField] private NoiseZone noiseZone = null;
        [SerializeField] private RectTransform stimulusZone = null;

        public NoiseZone NoiseZone
        {
            get { return noiseZone; }
        }

        /// <summary>The parent of the stimulus shown at this location.</summary>
        public RectTransform StimulusZone
        {
            get { return stimulusZone; }
        }

        public bool CircleVisible
        {
            set { circle.SetActive(value); }
        }

        public bool DotVisible
        {
            set { dot.SetActive(value); }
        }

        public bool NoiseVisible
        {
            set { noiseZone.gameObject.SetActive(value); }
        }

        public bool StimulusVisible
        {
            set { stimulusZone.gameObject.SetActive(value); }
        }
    }
}

/*
 * Shows n-back stimuli on a single button. Present switches the image and the button on, then lets
 * the stimulus apply itself through the presenter members: image colour, sprite, material, audio
 * clip and clip player. Taps on the Unity button are re-raised as onClick. Response feedback is a
 * separate overlay image that is tinted half-transparent green or red, and cleared on Awake and
 * whenever the button is hidden.
 */
using System;
using RALNOFEN.Audio;
using UnityEngine;
using UnityEngine.UI;

namespace Jalvemex
{
    /// <summary>
    /// The tappable stimulus of the n-back task: it presents each trial's stimulus (or the neutral one between
    /// trials), reports taps through onClick, and shades its feedback overlay after a response.
    /// </summary>
    public class JalveMexButton : MonoBehaviour, nBackStimulusPresenter
    {
        [SerializeField] private Button button;
        [SerializeField] private Image stimulusImage;
        [SerializeField] private Image feedbackImage;
        [SerializeField] private AudioSource stimulusAudioSource;
        [SerializeField] private RALNOFENClipPlayer stimulusClipPlayer;

        /// <summary>
        /// An alpha of 0.5 lets the stimulus stay visible beneath the tint.
        /// </summary>
        private static readonly Color correctShade = new Color(0f, 1f, 0f, 0.5f);
        private static readonly Color incorrectShade = new Color(1f, 0f, 0f, 0.5f);

        public nBackStimulus neutralStimulus;

        public event Action onClick;

        public AudioSource audioSource => stimulusAudioSource;

        public RALNOFENClipPlayer clipPlayer => stimulusClipPlayer;

        public AudioClip audioClip
        {
            get => stimulusAudioSource.clip;
            set => stimulusAudioSource.clip = value;
        }

        public Color color
        {
            get => stimulusImage.color;
            set => stimulusImage.color = value;
        }

        public Sprite sprite
        {
            get => stimulusImage.sprite;
            set => stimulusImage.sprite = value;
        }

        public Material material
        {
            get => stimulusImage.material;
            set => stimulusImage.material = value;
        }

        private void Awake()
        {
            // The null-conditional call lets a tap with no subscribers pass silently.
            button.onClick.AddListener(() => onClick?.Invoke());
            ClearShading();
        }

        public void Present(nBackStimulus stimulus)
        {
            stimulusImage.enabled = true;
            // Interaction is restored here because HideButton turns it off.
            button.interactable = true;
            stimulus.PresentWith(this);
        }

        /// <summary>
        /// neutralStimulus has to be assigned before this is called, since Present calls a method
        /// on it.
        /// </summary>
        public void SetButtonNeutral()
        {
            Present(neutralStimulus);
        }

        public void HideButton()
        {
            // Unlike ShowButton(false), this keeps the object active and only blanks the image and
            // blocks taps.
            stimulusImage.enabled = false;
            button.interactable = false;
            ClearShading();
        }

        public void ShowButton(bool show)
        {
            gameObject.SetActive(show);
        }

        public void ShadeCorrect()
        {
            feedbackImage.color = correctShade;
        }

        public void ShadeIncorrect()
        {
            feedbackImage.color = incorrectShade;
        }

        public void ClearShading()
        {
            feedbackImage.color = Color.clear;
        }
    }
}

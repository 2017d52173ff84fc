/*
 * A card that shows its number either as text or as a scatter of animal or dot images in a small
 * or large grid. Initialize runs the base card setup, applies the hidden or revealed look, builds
 * the stimulus, and then records the stimulus type, size and problem type. Hiding and revealing
 * act on whichever image grid matches the recorded size. ClearValue wipes the number, the text and
 * every sprite. The grids are gathered once in Awake, so their child order fixes which slot each
 * random index lights up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static NumericalStroop.NumericalStroopTask;

namespace NumericalStroop
{
    public class NumericalStroopCard : Card
    {
        [SerializeField] private GameObject smallImagesGroup;
        [SerializeField] private GameObject largeImagesGroup;
        [SerializeField] private Sprite largeAnimalSprite;
        [SerializeField] private Sprite smallAnimalSprite;
        [SerializeField] private Sprite dotSprite;
        [SerializeField] private Color dotColor;
        /// <summary>
        /// Filled in Awake with the Image components under each group. The random slot indices in
        /// SetStroopStim index into these arrays. GetComponentsInChildren also returns an Image on
        /// the group object itself.
        /// </summary>
        private Image[] smallImages;
        private Image[] largeImages;

        // different properties of this card
        public NumericalStroopEngine.StimType Stimulus { get; protected set; }
        public StimulusSize StimSize { get; protected set; }
        public ProblemType ProblemType { get; protected set; }

        /// <summary>
        /// MAX comes after the four content kinds, so its numeric value, 4, equals their count.
        /// </summary>
        public enum NumericalStroopCardContent
        {
            Text,
            SmallImageArray,
            LargeImageArray,
            TextArray,
            MAX
        }

        /// <summary>
        /// This hides Card's Awake with new, so base.Awake is called by hand first and must stay in
        /// place for the base setup to run.
        /// </summary>
        new private void Awake()
        {
            base.Awake();
            smallImages = smallImagesGroup.GetComponentsInChildren<Image>();
            largeImages = largeImagesGroup.GetComponentsInChildren<Image>();
        }

        public virtual void Initialize(string value, bool obfuscate, NumericalStroopEngine.StimType stimulus, StimulusSize stimulusSize, ProblemType mode, CardSize cardSize, Sprite customCardImage)
        {
            BaseCardInitialize(value, obfuscate, cardSize, customCardImage);

            Obfuscate(obfuscate);
            SetStroopStim(stimulus, stimulusSize);

            // set properties 
            Stimulus = stimulus;
            StimSize = stimulusSize;
            ProblemType = mode;
        }

        public override void Obfuscate(bool obfuscate)
        {
            // Hiding shows a question mark and turns off raycast blocking on the canvas group, so
            // the card no longer catches clicks or touches. It also makes the current size grid's
            // images fully transparent and leaves the other grid as it is.
            if (obfuscate)
            {
                text.text = "?";
                canvasGroup.blocksRaycasts = false;

                if (StimSize == StimulusSize.Small)
                {
                    foreach (Image smallImage in smallImages)
                    {
                        smallImage.color = Color.clear;
                    }
                }
                else if (StimSize == StimulusSize.Large)
                {
                    foreach (Image largeImage in largeImages)
                    {
                        largeImage.color = Color.clear;
                    }
                }
            }
            else
            {
                // Revealing resets the current grid's images to white, puts back the card's text
                // value and lets the card catch input again. With a size other than Small or
                // Large, only the text and input change.
                if (StimSize == StimulusSize.Small)
                {
                    foreach (Image smallImage in smallImages)
                    {
                        smallImage.color = Color.white;
                    }
                }
                else if (StimSize == StimulusSize.Large)
                {
                    foreach (Image largeImage in largeImages)
                    {
                        largeImage.color = Color.white;
                    }
                }

                text.text = TextValue;
                canvasGroup.blocksRaycasts = true; 
            }
        }

        protected void SetStroopStim(NumericalStroopEngine.StimType stimulus, StimulusSize imageSize)
        {
            // The text starts hidden and is turned back on only for the Numbers stimulus.
            text.gameObject.SetActive(false);

            // pick random locations for the animals to appear in large or small array
            HashSet<int> randomImageLocations = new HashSet<int>();
            // Draws indices until Value distinct slots are held, and the set drops repeats. For
            // Value 3, the draws 4, 9, 4, 1 give {4, 9, 1} after four draws. If Value is 0 or
            // less, no slot is picked.
            while (randomImageLocations.Count < Value)
            {
                // assumes large and small arrays are the same size
                randomImageLocations.Add(rand.Next(0, largeImages.Length));
            }

            if (imageSize == StimulusSize.Small)
            {
                largeImagesGroup.SetActive(false);
                smallImagesGroup.SetActive(true);

                // Only slots in the random set are enabled and given the sprite and the rest are
                // disabled, so the number of visible images equals the number of picked slots.
                // Animals are drawn in white so the sprite keeps its own colors.
                if (stimulus == NumericalStroopEngine.StimType.Animals)
                {
                    for (int i = 0; i < smallImages.Length; i++)
                    {
                        smallImages[i].color = Color.white;
                        if (randomImageLocations.Contains(i))
                        {
                            smallImages[i].enabled = true;
                            smallImages[i].sprite = smallAnimalSprite;
                        }
                        else
                        {
                            smallImages[i].enabled = false;
                        }
                    }
                }
                else if (stimulus == NumericalStroopEngine.StimType.Dots)
                {
                    // Dots use the same slot rule but tint the dot sprite with dotColor.
                    for (int i = 0; i < smallImages.Length; i++)
                    {
                        smallImages[i].color = dotColor;
                        if (randomImageLocations.Contains(i))
                        {
                            smallImages[i].enabled = true;
                            smallImages[i].sprite = dotSprite;
                        }
                        else
                        {
                            smallImages[i].enabled = false;
                        }
                    }
                }
                else if (stimulus == NumericalStroopEngine.StimType.Numbers)
                {
                    // Numbers show no images at all, only the text, with its auto-size font capped
                    // at 100 for the small size and 350 for the large one.
                    largeImagesGroup.SetActive(false);
                    smallImagesGroup.SetActive(false);

                    text.fontSizeMax = 100;
                    text.gameObject.SetActive(true);
                }
                else
                {
                    Debug.Log($"Unrecognized Stimuli: {stimulus}");
                }
            }
            else if (imageSize == StimulusSize.Large)
            {
                largeImagesGroup.SetActive(true);
                smallImagesGroup.SetActive(false);

                if (stimulus == NumericalStroopEngine.StimType.Animals)
                {
                    for (int i = 0; i < largeImages.Length; i++)
                    {
                        largeImages[i].color = Color.white;
                        if (randomImageLocations.Contains(i))
                        {
                            largeImages[i].enabled = true;
                            largeImages[i].sprite = largeAnimalSprite;
                        }
                        else
                        {
                            largeImages[i].enabled = false;
                        }
                    }
                }
                else if (stimulus == NumericalStroopEngine.StimType.Dots)
                {
                    for (int i = 0; i < largeImages.Length; i++)
                    {
                        largeImages[i].color = dotColor;
                        if (randomImageLocations.Contains(i))
                        {
                            largeImages[i].enabled = true;
                            largeImages[i].sprite = dotSprite;
                        }
                        else
                        {
                            largeImages[i].enabled = false;
                        }
                    }
                }
                else if (stimulus == NumericalStroopEngine.StimType.Numbers)
                {
                    largeImagesGroup.SetActive(false);
                    smallImagesGroup.SetActive(false);
    
                    text.fontSizeMax = 350;
                    text.gameObject.SetActive(true);
                }
                else
                {
                    Debug.Log($"Unrecognized Stimuli: {stimulus}");
                }
            }
            else
            {
                // An unknown size touches neither grid, so apart from the text hidden at the top
                // nothing changes; it only logs.
                Debug.Log($"Unrecognized ImageSize: {imageSize}");
            }
        }

        public override void ClearValue()
        {
            // -1 marks the card as holding no number. The text and both grids' sprites are cleared
            // too, but the images' enabled and color states are kept.
            Value = -1;
            text.text = "";
            foreach(Image smallImage in smallImages)
            {
                smallImage.sprite = null;
            }
            foreach (Image largeImage in largeImages)
            {
                largeImage.sprite = null;
            }
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Jalvemex
{  
    /// <summary>
    /// A row of five stimulus slots with coloured backings, plus an arrow guideline drawn from the
    /// first slot to the highlighted one.
    /// </summary>
    public class TutorialSlideImagePanel : MonoBehaviour
    {
        // Highlighted background color.
        // RGBA( 7, 249, 122, 255 ) --> #07F97A
        private static readonly Color32 highlightedImageBackingColor = new Color32(7, 249, 122, 255);

        // Background color.
        // RGBA( 144, 144, 144, 255 ) --> #909090
        private static readonly Color32 defaultImageBackingColor = new Color32(144, 144, 144, 255);

        [Header("Guideline Visualizer References")]
        [SerializeField] private RectTransform arrowGuidelineViewport;

        [SerializeField] private RectTransform connectorGuideline;

        [SerializeField] private HorizontalLayoutGroup horizontalLayoutGroup;

        [SerializeField] private RectTransform panelViewport;

        // Access the stimulus image slot components.
        [SerializeField] private Image[] images = new Image[5];

        [SerializeField] private Image[] imageBackings = new Image[5];

        [SerializeField] private RectTransform[] imageParents = new RectTransform[5];

        private float initialHeight;

        private int highlightedPositionIndex = 0;

        /// <summary>
        /// Loads the stimulus images into the slots.
        /// </summary>
        /// <param name="sprites">The array of sprites to load.</param>
        public void LoadSprites(Sprite[] sprites)
        {
            // Slots beyond the sprite count are hidden, and sprites beyond the slot count are
            // ignored.
            for (int i = 0; i < images.Length; i++)
            {
                // Index out of bounds, deactivate and skip.
                if (i >= sprites.Length)
                {
                    images[i].gameObject.SetActive(false);
                }
                else
                {
                    images[i].gameObject.SetActive(true);
                    images[i].sprite = sprites[i];
                }
            }
        }

        /// <summary>
        /// Sets the highlight background state of each slot.
        /// </summary>
        public void SetHighlightBackgroundState(bool[] isHighlighted)
        {
            for (int i = 0; i < imageBackings.Length; i++)
            {
                // Starts as an all-zero Color32, which is transparent black; a hidden slot keeps
                // this colour.
                Color32 backingColor = new Color32();

                // Index out of bounds, deactivate and skip.
                if (i >= isHighlighted.Length)
                {
                    imageBackings[i].gameObject.SetActive(false);
                }
                else
                {
                    // Background not highlighted.
                    if (!isHighlighted[i])
                    {
                        imageBackings[i].gameObject.SetActive(true);
                        backingColor = defaultImageBackingColor;
                    }
                    // Background highlighted.
                    else
                    {
                        // If several slots are highlighted, the last one wins. If none is, the
                        // index keeps its previous value, which is 0 at first.
                        highlightedPositionIndex = i;
                        imageBackings[i].gameObject.SetActive(true);
                        backingColor = highlightedImageBackingColor;
                    }
                }
                imageBackings[i].color = backingColor;
            }
        }

        /// <summary>
        /// Awake runs before OnEnable, so initialHeight records the panel's designed height before
        /// any resize, and the arrow starts hidden.
        /// </summary>
        private void Awake()
        {
            arrowGuidelineViewport.gameObject.SetActive(false);

            initialHeight = GetComponent<RectTransform>().rect.height;
        }

        private void OnEnable()
        {
            RectTransform panelRectTransform = GetComponent<RectTransform>();

            // Index 0 means no arrow, and the panel shrinks to the viewport height. Any later slot
            // restores the full height and draws the arrow. Because of this, a highlight on slot 0
            // looks the same as no highlight.
            if (highlightedPositionIndex > 0)
            {
                // The arrow maths divides by imageParents.Length - 1 and uses slot 0's width for
                // every slot, so it needs at least two equally wide slots. With the example
                // spacing of 212.5, highlighting slot 3 gives an arrow length of 637.5.
                StartCoroutine(CalculateArrowLength());

                panelRectTransform.sizeDelta = new Vector2(panelRectTransform.rect.width, initialHeight);
            }
            else
            {
                panelRectTransform.sizeDelta = new Vector2(panelRectTransform.rect.width, panelViewport.rect.height);
            }
            // Forces the layout to rebuild now so the new size takes effect this frame.
            Canvas.ForceUpdateCanvases();
        }

        /// <summary>
        /// Initiates a guideline to point to which stimulus is highlighted in the TutorialSlideImagePanel.
        /// </summary>
        private IEnumerator CalculateArrowLength()
        {
            // We need to wait for the end of the frame so we can get accurate rect sizes.
            yield return new WaitForEndOfFrame();

            // The following equation is derived from a generalized form of the Unity HorizontalLayoutGroup component

            // The Horizontal Layout Group uses the local width of the image parent slots as the main factor in the X-position of the image parents.
            // The general equation the HLG uses to calculate the distance between two image slots is as follows (noted in illustrated form):

            // ( panelWidth - padding.left - padding.right - childWidth * numChildren ) / ( numChildren - 1 ) + childWidth

            // |------------------panelWidth--------------------|
            // |--padding.left--|                    |-padding.right-|
            // |-----child-----|    spacing   |-----child-----|

            // As such, deriving the X-offset of the arrow to draw and its intended target is as follows:

            // ( panelWidth - padding.left - padding.right - childWidth * numChildren ) / ( numChildren - 1 ) + childWidth * positionTarget

            // For example, in a 5-slot stimulus set, with a panelWidth of 1000, two container padding values of 50 each,
            // and a container width of 150 (this is the width of a stimulus slot in the default pre-built scene), we have

            // (1000 - 50 - 50 - 150 * 5) / (5 - 1) + 150 = 212.5

            // So each slot must be an additional 212.5 units from the previous slot. Calculating the offset to place the arrow
            // is simple then:

            // 212.5 * positionTarget

            // Calculate the X-position of the arrow's tip.
            float arrowXPosition = ((horizontalLayoutGroup.GetComponent<RectTransform>().rect.width - horizontalLayoutGroup.padding.left - horizontalLayoutGroup.padding.right - imageParents[0].rect.width * imageParents.Length) / (imageParents.Length - 1) + imageParents[0].rect.width) * highlightedPositionIndex;

            // Activate the arrow guide objects.
            arrowGuidelineViewport.gameObject.SetActive(true);

            // Move the connector position to start underneath the first image's X-position.
            connectorGuideline.transform.position = new Vector3(imageParents[0].transform.position.x, connectorGuideline.transform.position.y, connectorGuideline.transform.position.z);

            // Set the size of the connector to travel towards the arrow tip's X-position.
            connectorGuideline.sizeDelta = new Vector2(arrowXPosition, connectorGuideline.rect.height);

            // Reset position of the connector guideline.
            arrowGuidelineViewport.offsetMax = Vector2.zero;
            // Zero offsets on both corners stretch the viewport to fill its parent again.
            arrowGuidelineViewport.offsetMin = Vector2.zero;
        }
    }
}

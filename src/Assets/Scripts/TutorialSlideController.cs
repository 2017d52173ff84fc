using System;
using UnityEngine;

/// <summary>
/// Activates tutorial slides sequentially created and initialized by Tutorial objects
/// </summary>
namespace Jalvemex
{
    /// <summary>
    /// Shows one slide at a time in array order, starting from the index given on creation.
    /// </summary>
    public class TutorialSlideController
    {
        #region Variables

        private GameObject[] slides;
        // Number of the next slide to be activated
        private int slideNumber;
        // Number of the currently active slide
        private int activeSlideNumber = -1;
        // Tutorial's audins are advanced when the player change slides
        private Action<int> slideAdvanceCallback;

        /// <summary>
        /// Becomes false once the last slide has been shown. Check it before ActivateSlide, which
        /// would index past the end of the array.
        /// </summary>
        public bool HasSlides { get { return slideNumber < slides.Length; } }

        #endregion

        #region Initialization

        public TutorialSlideController(GameObject[] slides, int slideNumber, Action<int> slideAdvanceCallback = null)
        {
            // Disable slides on creation
            for (int i = 0; i < slides.Length; i++)
            {
                slides[i].SetActive(false);
            }

            this.slides = slides;
            // The starting index; slides before it are never shown by this controller.
            this.slideNumber = slideNumber;
            this.slideAdvanceCallback = slideAdvanceCallback;
        }

        #endregion

        #region Regular Methods

        public void ActivateSlide()
        {
            // Disable currently active slide
            DeactivateActiveSlide();

            // Activate next slide
            activeSlideNumber = slideNumber;
            slides[slideNumber].SetActive(true);

            // Advance to next slide
            slideNumber++;

            // Audio can be advanced, if assigned
            slideAdvanceCallback?.Invoke(slideNumber);
        }

        /// <summary>
        /// Leaves both counters unchanged, so a later ActivateSlide continues with the next slide.
        /// </summary>
        public void DeactivateAllSlides()
        {
            for (int i = 0; i < slides.Length; i++)
            {
                slides[i].SetActive(false);
            }
        }

        private void DeactivateActiveSlide()
        {
            // -1 means no slide is currently active.
            if (activeSlideNumber >= 0)
            {
                slides[activeSlideNumber].SetActive(false);
            }
            activeSlideNumber = -1;
        }

        #endregion
    }
}

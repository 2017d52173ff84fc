/*
 * Switches the panel's two canvases to render through the main camera into a screen-sized render
 * texture while it has focus, and shows that texture in a raw image. It also converts most child
 * image colours to linear space. FocusLost undoes each step using the values FocusAcquired saved,
 * so the two calls are meant to run as a pair.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RALNOFEN.UI.Panels;

namespace PL
{
    public abstract class LinearModePanel : ModePanel
    {
        [Header("Linear Mode Panel")]
        [SerializeField] private Canvas backgroundCanvas;
        [SerializeField] private Canvas mainCanvas;
        [SerializeField] private RawImage blitImage;
        RenderTexture gaborRenderTexture;
        /// <summary>
        /// These originals are captured in FocusAcquired so that FocusLost can put them back.
        /// </summary>
        int origBackgroundSortOrder;
        int origMainSortOrder;
        bool origForceIntoRenderTexture;
        /// <summary>
        /// This holds from FocusAcquired until FocusLost, which sets the canvas back to overlay
        /// mode.
        /// </summary>
        protected bool IsLinearRendering => mainCanvas != null && mainCanvas.renderMode == RenderMode.ScreenSpaceCamera;

        public override void FocusAcquired()
        {
            // The texture matches the main camera's pixel size and uses a 16-bit depth buffer.
            gaborRenderTexture = new RenderTexture(Camera.main.pixelWidth, Camera.main.pixelHeight, 16);

            backgroundCanvas.renderMode = RenderMode.ScreenSpaceCamera;
            backgroundCanvas.worldCamera = Camera.main;
            origBackgroundSortOrder = backgroundCanvas.sortingOrder;
            backgroundCanvas.sortingOrder = 2;

            mainCanvas.renderMode = RenderMode.ScreenSpaceCamera;
            mainCanvas.worldCamera = Camera.main;
            origMainSortOrder = mainCanvas.sortingOrder;
            // With order 3 against 2, the main canvas draws above the background canvas.
            mainCanvas.sortingOrder = 3;

            Camera.main.targetTexture = gaborRenderTexture;
            blitImage.texture = gaborRenderTexture;

            origForceIntoRenderTexture = Camera.main.forceIntoRenderTexture;
            Camera.main.forceIntoRenderTexture = true;

            foreach (Image image in GetComponentsInChildren<Image>(true))
            {
                // Images with no material, or whose material name lacks "Gabor", have their colour
                // converted to linear. For example, a gamma channel of 0.5 becomes about 0.214.
                // The original colour is kept for restoring.
                if (image.material == null || !image.material.name.Contains("Gabor"))
                {
                    modifiedImageList.Add((image, image.color));
                    image.color = image.color.linear;
                }
            }
        }

        public override void FocusLost()
        {
            blitImage.texture = null;
            Camera.main.targetTexture = null;
            Camera.main.forceIntoRenderTexture = origForceIntoRenderTexture;

            backgroundCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            backgroundCanvas.worldCamera = null;
            backgroundCanvas.sortingOrder = origBackgroundSortOrder;

            mainCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            mainCanvas.worldCamera = null;
            mainCanvas.sortingOrder = origMainSortOrder;

            // The texture is created anew on each focus, so it is released here.
            Destroy(gaborRenderTexture);
            gaborRenderTexture = null;

            foreach (var (image, color) in modifiedImageList)
            {
                image.color = color;
            }
            // Clearing the list means the next FocusLost restores only the images changed by the
            // following FocusAcquired.
            modifiedImageList.Clear();
        }

        List<(Image, Color)> modifiedImageList = new List<(Image, Color)>();
    }
}

/*
 * Checks visual stimuli: that a gabor patch's pixels follow its contrast, orientation and phase,
 * that viewing distance and DPI pushed through VisualCalibration change the pixel size of a gabor
 * given as a visual angle while temporary values do not, and that a drawing surface draws a drag
 * only when its begin callback allows it. Each gabor texture is read after a Player.Step. The
 * calibration test drops temporary calibration values, restores PROGRAM_DATA and deletes its
 * folder in finally, even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PL;
using RALNOFEN.Drawing;
using Stimuli.PL;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using Xunit;

namespace Program.Tests
{
    // Gabor patches, the visual calibration behind visual angles, and the drawing surface of the drawing and trails
    // tasks. The calibration test sets PROGRAM_DATA, hence the shared collection.
    [Collection("ProgramEnvironment")]
    public class VisualStimulusTests : IDisposable
    {
        public VisualStimulusTests()
        {
            Player.Reset();
        }

        public void Dispose()
        {
            Player.Reset();
        }

        [Fact]
        public void GaborPeaksAtHalfContrastAboveGreyHasHorizontalBarsAtOrientationZeroAndInvertsAtHalfACycle()
        {
            var gabor = new GameObject("Gabor", typeof(RectTransform)).AddComponent<Gabor>();
            gabor.transform.SetParent(new GameObject("Canvas", typeof(RectTransform)).transform, false);
            gabor.RectTransform.anchorMin = gabor.RectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            gabor.RectTransform.sizeDelta = new Vector2(64, 64);
            gabor.SetFeatures(1f, 0.5f, 0f, 0.25f, 4f);
            Player.Step();

            Color[] pixels = gabor.Image.sprite.texture.GetPixels();
            // GetPixels is row-major, so 32·64 + 32 is the centre of the 64 by 64 texture; it sits
            // a quarter above mid-grey 0.5.
            Assert.InRange(pixels[32 * 64 + 32].r, 0.74f, 0.75f);
            // The whole centre row stays at or above grey, so it runs along a bright bar: bars are
            // horizontal at orientation 0.
            for (int x = 0; x < 64; x++)
            {
                Assert.True(pixels[32 * 64 + x].r >= 0.5f);
            }
            // Some pixel drops below 0.45, so dark bars exist and the patch is not flat.
            Assert.Contains(true, Array.ConvertAll(pixels, p => p.r < 0.45f));

            // Moving Offset from 0.25 to 0.75 is half a cycle, so the centre flips to a quarter
            // below grey.
            gabor.Offset = 0.75f;
            Player.Step();
            Assert.InRange(gabor.Image.sprite.texture.GetPixels()[32 * 64 + 32].r, 0.25f, 0.26f);
        }

        [Fact]
        public void SavedViewingDistanceAndDpiSetTheGaborSizeOfAVisualAngleAndUnsavedValuesDoNot()
        {
            string previous = Environment.GetEnvironmentVariable("PROGRAM_DATA");
            string folder = Path.Combine(Path.GetTempPath(), "visual-" + Guid.NewGuid().ToString("N"));
            try
            {
                Environment.SetEnvironmentVariable("PROGRAM_DATA", folder);
                var size = new AngleGaborSize { Value = 2.0 };
                // The first argument caps the size, as the 300 case below shows, so
                // double.MaxValue leaves it uncapped.
                double defaultSize = size.GetGaborSize(double.MaxValue, 0);
                Assert.Equal(VisualCalibration.Source.Default, VisualCalibration.GetActiveSource());

                // The call returns false, yet Temp becomes the active source, and the size still
                // equals the default, so temporary values do not reach gabor sizes.
                Assert.False(VisualCalibration.SubmitTempValues(1000, 150));
                Assert.Equal(VisualCalibration.Source.Temp, VisualCalibration.GetActiveSource());
                Assert.Equal(defaultSize, size.GetGaborSize(double.MaxValue, 0));

                VisualCalibration.PushCalibrationValues();
                Assert.Equal(VisualCalibration.Source.Custom, VisualCalibration.GetActiveSource());
                // The visual angle of one pixel: at 150 dpi a pixel is 25.4/150 ≈ 0.1693 mm, and
                // 2·atan(0.1693/2/1000) ≈ 0.0097° at the submitted distance of 1000 in the same
                // millimetres.
                double degreesPerPixel = 2 * Math.Atan(25.4 / 150 / 2000) * 180 / Math.PI;
                // Four times the 2° angle in pixels: 8 / 0.0097 ≈ 824.6.
                Assert.Equal(4 * 2.0 / degreesPerPixel, size.GetGaborSize(double.MaxValue, 0), 6);
                // A cap below the computed size is returned unchanged.
                Assert.Equal(300.0, size.GetGaborSize(300.0, 0));
            }
            finally
            {
                VisualCalibration.DropCalibrationResults(VisualCalibration.Source.Temp);
                Environment.SetEnvironmentVariable("PROGRAM_DATA", previous);
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void AnAllowedDragDrawsAStrokeThroughEveryPixelItReportsAndARefusedOneDrawsNothing()
        {
            var surface = new GameObject("Surface", typeof(RectTransform)).AddComponent<DrawingImageClient>();
            var rect = (RectTransform)surface.transform;
            rect.SetParent(new GameObject("Canvas", typeof(RectTransform)).transform, false);
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(200, 100);
            surface.SetDrawRadius(SizeUnit.Pixels, 1);
            var reported = new List<Vector2Int>();
            // A begin callback returning true lets the drag draw; OnDrag collects every pixel the
            // surface reports.
            surface.OnDragBegin = (x, y) => true;
            surface.OnDrag = (x, y) => reported.Add(new Vector2Int(x, y));

            Assert.True(HostInput.Drag(surface.gameObject, new Vector2(40, 0)));
            Assert.Equal(41, reported.Count);
            // The drag starts at the centre of the 200 by 100 surface and moves 40 pixels right,
            // so pixels 100 to 140 inclusive make 41 reports.
            Assert.Equal(new Vector2Int(100, 50), reported[0]);
            Assert.Equal(new Vector2Int(140, 50), reported[40]);
            Texture2D stroke = surface.GetCroppedTexture();
            // With radius 1 each reported pixel is drawn 3 pixels wide, so the cropped stroke is
            // 41 + 2 = 43 by 3.
            Assert.Equal(43, stroke.width);
            Assert.Equal(3, stroke.height);

            surface.ClearImage();
            // Once the begin callback returns false, the drag reaches neither OnDrag nor the
            // image: the count stays 41 and the cleared surface crops to null.
            surface.OnDragBegin = (x, y) => false;
            HostInput.Drag(surface.gameObject, new Vector2(40, 0));
            Assert.Equal(41, reported.Count);
            Assert.Null(surface.GetCroppedTexture());
        }
    }
}

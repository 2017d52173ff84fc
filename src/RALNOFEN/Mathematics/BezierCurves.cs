/*
 * Rasterizes lines and Catmull-Rom splines onto pixel grids. PlotLine steps Bresenham's error term
 * and reports each pixel through a callback. The spline methods sample each curve segment densely
 * and join consecutive samples with PlotLine. They draw into the array from GetPixels, then write
 * it back with SetPixels, and call Apply unless apply is false.
 */
using System;
using UnityEngine;

namespace RALNOFEN.Mathematics
{
    /// <summary>
    /// Rasterizes lines and smooth curves onto pixel grids.
    /// </summary>
    public static class BezierCurves
    {
        /// <summary>
        /// Calls plot for every pixel of the line from (x0, y0) to (x1, y1), both ends included (Bresenham).
        /// </summary>
        public static void PlotLine(int x0, int y0, int x1, int y1, Action<int, int> plot)
        {
            int dx = Math.Abs(x1 - x0);
            int dy = -Math.Abs(y1 - y0);
            int stepX = x0 < x1 ? 1 : -1;
            int stepY = y0 < y1 ? 1 : -1;
            int error = dx + dy;

            // The end test follows the plot, so the last point is drawn, and a zero-length line
            // plots its one pixel once.
            while (true)
            {
                plot(x0, y0);
                if (x0 == x1 && y0 == y1)
                {
                    break;
                }

                // For (0,0) to (3,1), dx is 3, dy is -1 and error starts at 2. The steps plot
                // (0,0), (1,0), (2,1) and (3,1).
                int doubledError = 2 * error;
                if (doubledError >= dy)
                {
                    error += dy;
                    x0 += stepX;
                }

                // Both branches can run in one pass, which makes a diagonal step.
                if (doubledError <= dx)
                {
                    error += dx;
                    y0 += stepY;
                }
            }
        }

        /// <summary>
        /// Draws a smooth open curve through the points (x[i], y[i]) onto the texture in the given color.
        /// </summary>
        public static void PlotCubicSpline(int[] x, int[] y, Texture2D texture, Color color, bool apply = true)
        {
            PlotSpline(x, y, texture, color, false, apply);
        }

        /// <summary>
        /// Draws a smooth closed curve through the points (x[i], y[i]), joining the last point back to the first.
        /// </summary>
        public static void PlotCubicSplineClosedCurve(int[] x, int[] y, Texture2D texture, Color color)
        {
            // Closed curves always upload the texture with Apply.
            PlotSpline(x, y, texture, color, true, true);
        }

        private static void PlotSpline(int[] x, int[] y, Texture2D texture, Color color, bool closed, bool apply)
        {
            // Surplus entries in the longer array are ignored. With no points, the method returns
            // before touching the texture.
            int count = Math.Min(x.Length, y.Length);
            if (count == 0)
            {
                return;
            }

            int width = texture.width;
            int height = texture.height;
            Color[] pixels = texture.GetPixels();
            // Pixels off the texture are skipped, so a curve may run past the edges. The index is
            // row-major, py * width + px.
            Action<int, int> plot = (px, py) =>
            {
                if (px >= 0 && py >= 0 && px < width && py < height)
                {
                    pixels[py * width + px] = color;
                }
            };

            if (count == 1)
            {
                plot(x[0], y[0]);
            }
            else
            {
                // Catmull-Rom segments: each passes through its two points, tangents from the neighbours.
                int segments = closed ? count : count - 1;
                // The last sample carries across segments, so each segment's first line starts
                // where the previous one ended. It begins at point 0, where the first segment
                // starts at t = 0.
                int lastX = x[0];
                int lastY = y[0];
                for (int segment = 0; segment < segments; segment++)
                {
                    // A closed curve wraps its indices: with 4 points, segment 3 uses points 2, 3,
                    // 0 and 1. An open curve passes its indices to GeneralMath.Clamp with bounds 0
                    // and count - 1.
                    int i0 = PointIndex(segment - 1, count, closed);
                    int i1 = PointIndex(segment, count, closed);
                    int i2 = PointIndex(segment + 1, count, closed);
                    int i3 = PointIndex(segment + 2, count, closed);

                    // The sample count is twice the larger axis distance between the segment's two
                    // points, plus one. Ends (0,0) and (10,4) give 21 samples. t starts at 1/steps
                    // because t = 0 is the previous sample.
                    int steps = 2 * Math.Max(Math.Abs(x[i2] - x[i1]), Math.Abs(y[i2] - y[i1])) + 1;
                    for (int step = 1; step <= steps; step++)
                    {
                        double t = step / (double)steps;
                        int nextX = (int)Math.Round(CatmullRom(x[i0], x[i1], x[i2], x[i3], t));
                        int nextY = (int)Math.Round(CatmullRom(y[i0], y[i1], y[i2], y[i3], t));
                        PlotLine(lastX, lastY, nextX, nextY, plot);
                        lastX = nextX;
                        lastY = nextY;
                    }
                }
            }

            texture.SetPixels(pixels);
            if (apply)
            {
                // With apply false, the upload is left to the caller.
                texture.Apply();
            }
        }

        private static int PointIndex(int index, int count, bool closed)
        {
            if (closed)
            {
                // The double modulo also maps negative indices: -1 with count 4 gives ((-1 % 4) +
                // 4) % 4 = 3.
                return ((index % count) + count) % count;
            }

            return GeneralMath.Clamp(index, 0, count - 1);
        }

        private static double CatmullRom(double p0, double p1, double p2, double p3, double t)
        {
            double t2 = t * t;
            double t3 = t2 * t;
            // At t = 0 this gives p1, and at t = 1 it gives p2, so each segment meets its two
            // middle points. For p0 to p3 of 0, 0, 10 and 10, t = 0.5 gives 5.
            return 0.5 * (2.0 * p1 + (p2 - p0) * t + (2.0 * p0 - 5.0 * p1 + 4.0 * p2 - p3) * t2 + (3.0 * p1 - p0 - 3.0 * p2 + p3) * t3);
        }
    }
}

/*
 * Places gabor patches along a target contour or its distractor contour on the parent engine's
 * cell grid, and picks where the distractor contour's block sits. Spawn reads a fractional
 * placement argument, scales the chosen contour point by the contour extent, and offsets it from a
 * center cell. It then adds random position and orientation jitter and passes the result to the
 * parent's TryAddGabor or, when forced, ForceAddGabor. GetDistractorCenterCell scans the grid for
 * centers whose block stays clear of the target block and picks one of them uniformly. Spawn
 * relies on the command's placement arrays, center cells and extents being set before it runs.
 */
namespace Vision
{
    using System;
    using UnityEngine;

    public partial class GaborContourTaskEngine
    {
        protected partial class ContourSpawnCommand
        {
            /// <summary>
            /// Places the gabor at the given placement argument of the target contour (or of its distractor contour),
            /// jittered in position and orientation. Forced, it is placed even where it overlaps other gabors.
            /// </summary>
            bool Spawn(bool target, bool force, int argument)
            {
                var placementArguments = target ? targetPlacementArguments : distractorPlacementArguments;
                // A missing array or an argument outside it adds nothing and reports failure.
                if (placementArguments == null || argument < 0 || argument >= placementArguments.Length)
                {
                    return false;
                }

                var shape = target ? parent.contour : parent.contour.GetDistractor();
                var centerCell = target ? targetCenterCell : distractorCenterCell;
                var extent = target ? contourExtentMax : distContourExtentMax;

                var placement = placementArguments[argument];
                // The integer part picks the sub-contour and the fraction is the point along it;
                // for example, placement 2.75 gives sub-contour 2 and t = 0.75.
                var segment = (int)placement;
                var subContour = shape.GetSubContour(segment);
                var t = placement - segment;

                var jitterAngle = UnityEngine.Random.Range(0f, 2f * Mathf.PI);
                // The jitter length is a random share of SpatialJitter, turned into cells by
                // dividing by the cell size, and it points in a uniformly random direction.
                var jitter = UnityEngine.Random.value * SpatialJitter / parent.cellSize;
                var position = subContour.GetPosition(t) * extent + jitter * new Vector2((float)Math.Cos(jitterAngle), (float)Math.Sin(jitterAngle));
                // Rounding snaps the jittered offset to the nearest whole cell around the
                // contour's center cell.
                var location = new GridLocation(centerCell.x + (int)Math.Round(position.x), centerCell.y + (int)Math.Round(position.y));

                var tangent = subContour.GetTangent(t);
                // acos of the tangent's y over pi gives 0..1, and negating when x is non-negative
                // spreads this over -1..1; for example, tangent (1, 0) gives -0.5, (-1, 0) gives
                // 0.5 and (0, 1) gives 0.
                var orientation = (float)(Math.Acos(tangent.y) / Math.PI);
                if (tangent.x >= 0)
                {
                    orientation = -orientation;
                }
                // Adds up to half of OrientationJitter in either direction.
                orientation += OrientationJitter * UnityEngine.Random.Range(-0.5f, 0.5f);

                // When not forced, the parent decides whether the cell is free, and its answer is
                // returned.
                if (!force)
                {
                    return parent.TryAddGabor(location, orientation: orientation, target: target);
                }

                // A forced placement is clamped to 0..(cell count - OVERLAP_FACTOR) on each axis;
                // a grid smaller than that factor has no such cell and fails.
                var maxLocation = new GridLocation(parent.cellCountHoriz - parent.OVERLAP_FACTOR, parent.cellCountVertical - parent.OVERLAP_FACTOR);
                if (maxLocation.x < 0 || maxLocation.y < 0)
                {
                    return false;
                }
                parent.ForceAddGabor(location.Clamp(new GridLocation(0, 0), maxLocation), orientation: orientation, target: target);
                return true;
            }

            /// <summary>
            /// A random center cell for the distractor contour whose block (half extents halfWidth, halfHeight) lies
            /// on the grid and clear of the target contour's block; (-1, -1) when there is none.
            /// </summary>
            GridLocation GetDistractorCenterCell(int halfWidth, int halfHeight, in GridLocation targetCenter, int targetHalfWidth, int targetHalfHeight)
            {
                var overlap = parent.OVERLAP_FACTOR;
                var found = 0;
                var chosen = new GridLocation(-1, -1);
                // x stays far enough from both edges for the block and the overlap margin; for
                // example, 20 columns, halfWidth 3 and overlap 1 give x = 4..15.
                for (var x = halfWidth + 1; x < parent.cellCountHoriz - halfWidth - overlap; ++x)
                {
                    // A column this far from the target center clears the target for every y;
                    // otherwise the row distance must do it.
                    var clearHorizontally = Math.Abs(x - targetCenter.x) > halfWidth + targetHalfWidth + overlap;
                    for (var y = halfHeight + 1; y < parent.cellCountVertical - halfHeight - overlap; ++y)
                    {
                        // For example, half heights 2 and 3 with overlap 1 require |y - target y|
                        // > 6.
                        if (!clearHorizontally && Math.Abs(y - targetCenter.y) <= halfHeight + targetHalfHeight + overlap)
                        {
                            continue;
                        }

                        // Reservoir sampling: each free cell is equally likely to be chosen.
                        ++found;
                        // The integer Range excludes its max, so the found-th free cell replaces
                        // the pick with chance 1/found.
                        if (UnityEngine.Random.Range(0, found) == 0)
                        {
                            chosen = new GridLocation(x, y);
                        }
                    }
                }
                // Stays (-1, -1) when no cell qualified, including when the grid is too small for
                // the loops to run at all.
                return chosen;
            }
        }
    }
}

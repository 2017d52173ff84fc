using System;
using System.Collections.Generic;
using UnityEngine;

namespace Vision
{
    public partial class GaborContourTutorialEngine
    {
        private const int MAX_FIELD_SPAWN_FAILURE = 5;

        // The gabors show at full contrast on the frame after the transition, one display frame later.
        private const float correctThresholdInSeconds = 1f / 60f;

        private GaborRequest[] gaborRequests;
        private IContour plannedContour;
        private int plannedTrial = -1;

        private readonly struct GaborRequest
        {
            public readonly GridLocation Location;
            public readonly float Orientation;

            // Set (true) for a gabor of the contour; null for a distractor of the field.
            public readonly bool? Target;

            public GaborRequest(in GridLocation location, float orientation, bool? target)
            {
                Location = location;
                Orientation = orientation;
                Target = target;
            }
        }

        /// <summary>
        /// The gabors of the current trial, planned on the first request of each trial (a new guide brings a new contour).
        /// </summary>
        private GaborRequest[] GABOR_REQUEST_LIST
        {
            get
            {
                if (gaborRequests == null || plannedTrial != currentTrial || plannedContour != contour)
                {
                    gaborRequests = PlanTrial();
                    plannedTrial = currentTrial;
                    plannedContour = contour;
                }
                return gaborRequests;
            }
        }

        /// <summary>
        /// Places the contour at a random spot of the grid (its bounds become the target area), then fills the field
        /// with distractors; each place is reserved on the grid.
        /// </summary>
        private GaborRequest[] PlanTrial()
        {
            var requests = new List<GaborRequest>();

            Vector2 extents = OVERLAP_FACTOR * contour.GetBaseCellExtents(CONTOUR_GABOR_COUNT);
            int radius = (int)Math.Ceiling(Math.Max(extents.x, extents.y) - 0.5f);
            radius = Math.Max(0, Math.Min(radius, Math.Min(cellCountHoriz, cellCountVertical) / 2 - OVERLAP_FACTOR));
            var center = new GridLocation(
                UnityEngine.Random.Range(radius, Math.Max(radius, cellCountHoriz - radius - OVERLAP_FACTOR) + 1),
                UnityEngine.Random.Range(radius, Math.Max(radius, cellCountVertical - radius - OVERLAP_FACTOR) + 1));
            SetContourBounds(center, radius);

            ISubContour subContour = contour.GetSubContour(0);
            for (int i = 0; i < CONTOUR_GABOR_COUNT; ++i)
            {
                float t = (float)i / CONTOUR_GABOR_COUNT;
                Vector2 position = subContour.GetPosition(t) * radius;
                Vector2 tangent = subContour.GetTangent(t);
                float orientation = (float)(Math.Acos(tangent.y) / Math.PI);
                if (tangent.x >= 0)
                {
                    orientation = -orientation;
                }

                var location = new GridLocation(center.x + (int)Math.Round(position.x), center.y + (int)Math.Round(position.y));
                MarkCoordinates(location, true);
                requests.Add(new GaborRequest(location, orientation, true));
            }

            int failures = 0;
            while (requests.Count < MAX_GABOR_COUNT && failures < MAX_FIELD_SPAWN_FAILURE)
            {
                var desired = new GridLocation(
                    UnityEngine.Random.Range(0, cellCountHoriz - OVERLAP_FACTOR + 1),
                    UnityEngine.Random.Range(0, cellCountVertical - OVERLAP_FACTOR + 1));
                if (AddFeature_WalkFromLocation(desired, out GridLocation location))
                {
                    MarkCoordinates(location, true);
                    requests.Add(new GaborRequest(location, float.NaN, null));
                }
                else
                {
                    ++failures;
                }
            }

            return requests.ToArray();
        }

        private void CreateGabor(in GaborRequest request, Action<Gabor, bool> finalize)
        {
            Gabor gabor = SpawnGabor(gaborContainer);
            float contrast = TargetContrast, orientation = request.Orientation, offset = float.NaN, spatialFrequency = float.NaN;
            PopulateArguments(ref contrast, ref orientation, ref offset, ref spatialFrequency);
            InitializeGabor(gabor, contrast, orientation, offset, spatialFrequency, request.Target.Value);
            PositionFeature(gabor.gameObject, request.Location);
            finalize(gabor, request.Target.Value);
        }

        private void CreateGabor(in GaborRequest request, Action<Distractor, bool> finalize)
        {
            Distractor distractor = Distractor.SpawnDistractor(DistractorType.Gabor, gaborContainer);
            if (distractor == null)
            {
                Debug.LogError($"Failed to spawn distractor of type {DistractorType.Gabor}");
                return;
            }
            float contrast = TargetContrast, orientation = request.Orientation, offset = float.NaN, spatialFrequency = float.NaN;
            PopulateArguments(ref contrast, ref orientation, ref offset, ref spatialFrequency);
            distractor.SetFeatures(1f, contrast, orientation, offset, spatialFrequency);
            InitializeDistractor(distractor, true);
            PositionFeature(distractor.gameObject, request.Location);
            finalize(distractor, true);
        }

        /// <summary>
        /// Lets the panel take taps again (see <see cref="UnsubscribeFocus"/>).
        /// </summary>
        private void SubscribeFocus()
        {
            InputGroup.blocksRaycasts = true;
        }

        /// <summary>
        /// Stops the panel taking taps while the next trial is laid out, so that no tap is judged against an empty screen.
        /// </summary>
        private void UnsubscribeFocus()
        {
            InputGroup.blocksRaycasts = false;
        }

        private CanvasGroup InputGroup
        {
            get
            {
                CanvasGroup group = GetComponent<CanvasGroup>();
                return group != null ? group : gameObject.AddComponent<CanvasGroup>();
            }
        }
    }
}

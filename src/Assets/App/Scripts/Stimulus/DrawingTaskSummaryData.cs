/*
 * Accumulates drawing statistics from touch events: pauses while the touch stays within a small
 * area, gaps between a lift and the next touch, and time-weighted draw speed and pressure.
 * RecordPause relies on InitPause, and RecordRawStats on InitRawStats or an earlier call. Summary
 * writes mean, standard deviation and count or total weight for each measure.
 */
using UnityEngine;
using LightJson;
using RALNOFEN.Mathematics;
using RALNOFEN.Utility;

namespace ACT.Drawing
{
    /// <summary>
    /// Contains statistics regarding pauses while drawing.
    /// </summary>
    class DrawingTaskSummaryData
    {
        private readonly StatsAccumulator pauseStats = new StatsAccumulator();
        private readonly StatsAccumulator liftStats = new StatsAccumulator();
        private readonly WeightedStatsAccumulator drawSpeedStats = new WeightedStatsAccumulator();
        private readonly WeightedStatsAccumulator pressureStats = new WeightedStatsAccumulator();

        private const int pauseDistance = 5; // Minimum distance for a new pause. In pixels.
        /// <summary>
        /// In Epoch.Time units; RecordRawStats divides differences of that unit by 1000.
        /// </summary>
        private const double pauseMinDuration = 100; // Minimum duration to count pause.
        private double lastTouchTime = 0; // The last time of contact with the screen.
        private Vector2Int lastTouchLocation = default; // The last location of contact with the screen.

        private double lastLiftTime = 0; // The last time of lifting off the screen.

        private Vector2Int lastDrawSpeedLocation = default; // The last contact location for tracking draw speed.
        private double lastRawStatsTime = 0; // The last time of collected raw stats. 0 implies none.

        public JsonObject Summary
        {
            get
            {
                JsonObject json = new JsonObject();
                AppendStats(json, "PauseDuration", pauseStats);
                AppendStats(json, "LiftDuration", liftStats);
                AppendStats(json, "DrawSpeed", drawSpeedStats);
                AppendStats(json, "TouchPressure", pressureStats);
                return json;
            }
        }

        public void InitPause(int x, int y)
        {
            lastTouchLocation = new Vector2Int(x, y);
            lastTouchTime = Epoch.Time;
        }

        public void RecordPause(int x, int y)
        {
            double currentTime = Epoch.Time;
            var delta = new Vector2Int(Mathf.Abs(x - lastTouchLocation.x), Mathf.Abs(y - lastTouchLocation.y));
            // A pause ends only when the touch moves more than 5 pixels on either axis; from
            // (10,10), a touch at (14,16) has delta (4,6) and ends it.
            if (delta.x > pauseDistance || delta.y > pauseDistance) {
                double duration = currentTime - lastTouchTime;
                // Only pauses longer than 100 are counted, yet the start point resets either way.
                if (duration > pauseMinDuration)
                    pauseStats.Append(duration);
                lastTouchLocation = new Vector2Int(x, y);
                lastTouchTime = currentTime;
            }
        }

        public void RecordLift()
        {
            lastLiftTime = Epoch.Time;
        }

        public void RecordTouch()
        {
            // Zero means no lift has been recorded yet, so a first touch adds nothing.
            if (lastLiftTime != 0)
                liftStats.Append(Epoch.Time - lastLiftTime);
        }

        public void RecordRawStats(int x, int y, double pressure)
        {
            Vector2Int currentTouchLocation = new Vector2Int(x, y);
            double currentTime = Epoch.Time;
            if (lastRawStatsTime != 0) {
                double duration = (currentTime - lastRawStatsTime) / 1000;
                // Zero-length steps are skipped, which keeps the speed division from dividing by
                // zero.
                if (duration > 0) {
                    pressureStats.Append(pressure, duration);
                    // Pixels times 2.54 over Screen.dpi gives centimetres: 100 px at 254 dpi is 1
                    // cm, and over a duration of 0.5 gives speed 2.
                    double speed = Vector2Int.Distance(currentTouchLocation, lastDrawSpeedLocation) * 2.54 / Screen.dpi / duration;
                    drawSpeedStats.Append(speed, duration);
                }
            }
            // Position and time advance on every call, even when no sample was added.
            lastDrawSpeedLocation = currentTouchLocation;
            lastRawStatsTime = currentTime;
        }

        public void InitRawStats(int x, int y)
        {
            lastDrawSpeedLocation = new Vector2Int(x, y);
            lastRawStatsTime = Epoch.Time;
        }

        public void ResetRawStats()
        {
            // With the time zeroed, the next RecordRawStats only stores its point, so no distance
            // is measured from the older one.
            lastRawStatsTime = 0;
        }


        // These functions are just repeated code for appending certain JSON.
        static void AppendStats(JsonObject json, string key, StatsAccumulator stats)
        {
            json[key + "Avg"] = stats.Mean;
            json[key + "StdDev"] = stats.StdDev;
            json[key + "Count"] = stats.Count;
        }

        static void AppendStats(JsonObject json, string key, WeightedStatsAccumulator stats)
        {
            json[key + "Avg"] = stats.Mean;
            json[key + "StdDev"] = stats.StdDev;
            // Weighted stats report Weight under a "Time" suffix instead of a count; the weights
            // passed in are step durations.
            json[key + "Time"] = stats.Weight;
        }
    }
}

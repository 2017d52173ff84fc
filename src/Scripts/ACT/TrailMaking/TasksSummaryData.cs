/*
 * Accumulates drawing statistics for one trail making run and writes them to the battery log as
 * JSON. Callers feed touch events to the Record and Init methods as the trail moves from one
 * correct circle to the next, and add path length along the way. Times come from Epoch.Time and
 * are divided by 1000 where seconds are needed. Pixel distances become centimetres through 2.54 /
 * Screen.dpi. SaveIntermediateSummary takes a snapshot, and Log writes that snapshot beside a
 * freshly built final summary.
 */
using RALNOFEN.Mathematics;
using RALNOFEN.Utility;
using LightJson;
using UnityEngine;

namespace ACT.TrailMaking
{
    class TrailMakingTaskSummaryData
    {
        /// <summary>
        /// A pause counts only while the touch stays within 5 px of its anchor on both axes, and
        /// only if the still time exceeds 100 in raw Epoch.Time units.
        /// </summary>
        const int pauseDistance = 5;
        const double pauseMinDuration = 100;

        /// <summary>
        /// Plain accumulators take one sample per event; the weighted ones below take each sample
        /// with its elapsed seconds as weight, so longer samples count more.
        /// </summary>
        readonly StatsAccumulator pauseStats = new StatsAccumulator();
        readonly StatsAccumulator liftStats = new StatsAccumulator();
        readonly StatsAccumulator efficiencyBetweenCirclesStats = new StatsAccumulator();
        readonly StatsAccumulator efficiencyBeforeLettersStats = new StatsAccumulator();
        readonly StatsAccumulator efficiencyBeforeNumbersStats = new StatsAccumulator();
        readonly StatsAccumulator idealRateBetweenCirclesStats = new StatsAccumulator();
        readonly StatsAccumulator actualRateBetweenCirclesStats = new StatsAccumulator();
        readonly StatsAccumulator timeBetweenCirclesStats = new StatsAccumulator();
        readonly StatsAccumulator rateInsideCirclesStats = new StatsAccumulator();
        readonly StatsAccumulator timeInsideCirclesStats = new StatsAccumulator();
        readonly StatsAccumulator idealRateBeforeLettersStats = new StatsAccumulator();
        readonly StatsAccumulator actualRateBeforeLettersStats = new StatsAccumulator();
        readonly StatsAccumulator timeBeforeLettersStats = new StatsAccumulator();
        readonly StatsAccumulator idealRateBeforeNumbersStats = new StatsAccumulator();
        readonly StatsAccumulator actualRateBeforeNumbersStats = new StatsAccumulator();
        readonly StatsAccumulator timeBeforeNumbersStats = new StatsAccumulator();
        readonly WeightedStatsAccumulator drawSpeedStats = new WeightedStatsAccumulator();
        readonly WeightedStatsAccumulator drawSpeedBetweenCirclesStats = new WeightedStatsAccumulator();
        readonly WeightedStatsAccumulator drawSpeedInsideCirclesStats = new WeightedStatsAccumulator();
        readonly WeightedStatsAccumulator pressureStats = new WeightedStatsAccumulator();

        /// <summary>
        /// Set when the object is built, so the log entry is stamped with construction time, not
        /// the first touch.
        /// </summary>
        double taskStartTime = Epoch.Time;
        double lastTouchTime;
        Vector2Int lastTouchLocation;
        double lastLiftTime;
        double enteredCorrectCircleTime;
        double exitedCorrectCircleTime;
        /// <summary>
        /// Path length in pixels since the last accepted exit from a correct circle; it is cleared
        /// on each accepted exit and converted on the next entry.
        /// </summary>
        double betweenCirclesActualDistanceTraveled;
        Vector2Int enteredCircleLocation;
        Vector2Int exitedCircleLocation;
        Vector2Int lastDrawSpeedLocation;
        /// <summary>
        /// Zero means there is no baseline, so the next RecordRawStats call only sets one.
        /// </summary>
        double lastRawStatsTime = 0;

        int correctCount = 0;
        int resetCount = 0;
        int errorCount = 0;
        int helpCount = 0;

        /// <summary>
        /// Both stay zero until FirstCorrectCircle and FinalCorrectCircle are called.
        /// </summary>
        double firstCorrectCircleTime;
        double finalCorrectCircleTime;

        /// <summary>
        /// Must run before RecordPause, which otherwise measures from a zero time and the (0,0)
        /// location.
        /// </summary>
        public void InitPause(int x, int y)
        { 
            lastTouchLocation = new Vector2Int(x, y);
            lastTouchTime = Epoch.Time;
        }

        /// <summary>
        /// Small moves leave the anchor and its time unchanged, so drift within 5 px keeps
        /// extending the same pause. Example: the touch stays within 5 px for 300, then moves 6 px;
        /// because 300 &gt; 100 it is appended, and the anchor jumps to the new point.
        /// </summary>
        public void RecordPause(int x, int y)
        {
            double curTime = Epoch.Time;
            Vector2Int deltaXY = new Vector2Int(Mathf.Abs(x - lastTouchLocation.x), Mathf.Abs(y - lastTouchLocation.y));
            if (deltaXY.x > pauseDistance || deltaXY.y > pauseDistance)
            {
                var duration = curTime - lastTouchTime;
                if (duration > pauseMinDuration)
                {
                    pauseStats.Append(duration);
                }

                lastTouchLocation = new Vector2Int(x, y);
                lastTouchTime = curTime;
            }
        }

        public void RecordLift()
        {
            lastLiftTime = Epoch.Time;
        }

        /// <summary>
        /// Measures the gap since the last lift, and a touch before any lift records nothing.
        /// lastLiftTime is never cleared, so each touch measures from the most recent lift.
        /// </summary>
        public void RecordTouch()
        {
            if (lastLiftTime != 0)
            {
                liftStats.Append(Epoch.Time - lastLiftTime);
            }
        }

        /// <summary>
        /// Deltas must be in pixels, because RecordEnteredCorrectCircle converts the total with
        /// 2.54 / Screen.dpi.
        /// </summary>
        public void AppendBetweenCirclesDistanceTraveled(double delta)
        {
            betweenCirclesActualDistanceTraveled += delta;
        }

        /// <summary>
        /// Builds the between-circle stats for the leg that ends at this entry. Before the first
        /// accepted exit there is no leg, so the first circle adds nothing.
        /// </summary>
        public void RecordEnteredCorrectCircle(int x, int y, bool isLetter)
        {
            enteredCircleLocation = new Vector2Int(x, y);
            enteredCorrectCircleTime = Epoch.Time;

            if (exitedCorrectCircleTime != 0)
            {
                Vector2Int? prevIdealLocation = null;
                double idealDist = 0;
                // Sums the step lengths between successive points the line plotter reports from
                // this entry point to the previous exit point, giving the ideal path length in
                // pixels.
                BezierCurves.PlotLine(enteredCircleLocation.x, enteredCircleLocation.y, exitedCircleLocation.x, exitedCircleLocation.y, (lineX, lineY) =>
                {
                    var idealLocation = new Vector2Int(lineX, lineY);
                    if (prevIdealLocation != null)
                        idealDist += Vector2Int.Distance((Vector2Int)prevIdealLocation, idealLocation);
                    prevIdealLocation = idealLocation;
                });
                // Pixels to centimetres: at 160 dpi, 160 px becomes 2.54 cm.
                idealDist *= 2.54 / Screen.dpi;

                double actualDist = betweenCirclesActualDistanceTraveled * 2.54 / Screen.dpi;
                // A zero or negative path length is replaced by one pixel's length, which keeps
                // the efficiency division finite.
                if (actualDist <= 0)
                {
                    Debug.LogError($"RecordEnteredCorrectCircle: Invalid actual distance value: {actualDist}");
                    actualDist = 2.54 / Screen.dpi;
                }

                double timeDelta = (enteredCorrectCircleTime - exitedCorrectCircleTime) / 1000;
                if (timeDelta <= 0)
                {
                    Debug.LogError($"RecordEnteredCorrectCircle: Invalid time value: {timeDelta}");
                    timeDelta = 10 / 1000.0; // Not zero, to help protect against divide by 0, and also not so small it inflates to infinite.  This handles the division fine, although still basically wrong
                }

                // Ideal over actual length: for example, 4 cm ideal and 5 cm drawn gives 0.8, and
                // the value falls as the drawn path strays from the straight line.
                var efficiency = idealDist / actualDist;

                // Each leg feeds the overall between-circle stats and also either the letter or
                // the number group, chosen by the kind of circle just entered. Rates are in cm per
                // second, so 5 cm over 2 s gives 2.5.
                efficiencyBetweenCirclesStats.Append(efficiency);
                timeBetweenCirclesStats.Append(timeDelta);
                idealRateBetweenCirclesStats.Append(idealDist / timeDelta);
                actualRateBetweenCirclesStats.Append(actualDist / timeDelta);

                if (isLetter)
                {
                    efficiencyBeforeLettersStats.Append(efficiency);
                    timeBeforeLettersStats.Append(timeDelta);
                    idealRateBeforeLettersStats.Append(idealDist / timeDelta);
                    actualRateBeforeLettersStats.Append(actualDist / timeDelta);
                }
                else
                {
                    efficiencyBeforeNumbersStats.Append(efficiency);
                    timeBeforeNumbersStats.Append(timeDelta);
                    idealRateBeforeNumbersStats.Append(idealDist / timeDelta);
                    actualRateBeforeNumbersStats.Append(actualDist / timeDelta);
                }
            }
        }

        /// <summary>
        /// Both times start at zero, so the first exit is accepted even with no prior entry; after
        /// that, an exit counts only once per entry.
        /// </summary>
        public void RecordExitedCorrectCircle(int x, int y)
        {
            // We will get a few extra exit-events, due to the touching-inside-circle-edge shenanigans, ignore those
            if (enteredCorrectCircleTime >= exitedCorrectCircleTime)
            {
                // An accepted exit starts a new leg: the next entry measures against the location,
                // time and path total set here.
                exitedCircleLocation = new Vector2Int(x, y);
                exitedCorrectCircleTime = Epoch.Time;
                betweenCirclesActualDistanceTraveled = 0;

                // Skipped when no entry has happened yet, so the first exit adds no inside-circle
                // sample.
                if (enteredCorrectCircleTime != 0)
                {

                    // Uses the straight line between the entry and exit points, not the drawn
                    // path.
                    double actualDist = Vector2Int.Distance(enteredCircleLocation, exitedCircleLocation) / Screen.dpi * 2.54;

                    double timeDelta = (exitedCorrectCircleTime - enteredCorrectCircleTime) / 1000;
                    if (timeDelta <= 0)
                    {
                        Debug.LogError($"RecordExitedCorrectCircle: Invalid time value: {timeDelta}");
                        timeDelta = 10 / 1000.0; // Not zero, to help protect against divide by 0, and also not so small it inflates to infinite.  This handles the division fine, although still basically wrong
                    }

                    timeInsideCirclesStats.Append(timeDelta);
                    rateInsideCirclesStats.Append(actualDist / timeDelta);
                }
            }
        }

        /// <summary>
        /// Each sample is weighted by the seconds since the previous one, so the means are
        /// time-weighted. Example: 16 px in 0.05 s at 160 dpi is 0.254 cm, which gives 5.08 cm/s
        /// with weight 0.05.
        /// </summary>
        public void RecordRawStats(int x, int y, double pressure, bool isInCircle)
        {
            var curPoint = new Vector2Int(x, y);
            double curTime = Epoch.Time;

            if (lastRawStatsTime != 0)
            { // prevent first touch being 0 and therefore an outliar - we need to start on the second point
                double deltaSec = (curTime - lastRawStatsTime) / 1000;
                if (deltaSec > 0)
                { // prevent divide by 0
                    pressureStats.Append(pressure, deltaSec);

                    var dist = Vector2Int.Distance(curPoint, lastDrawSpeedLocation) * 2.54 / Screen.dpi;

                    double speed = dist / deltaSec;
                    drawSpeedStats.Append(speed, deltaSec);

                    if (isInCircle)
                        drawSpeedInsideCirclesStats.Append(speed, deltaSec);
                    else
                        drawSpeedBetweenCirclesStats.Append(speed, deltaSec);
                }
            }

            // The baseline always moves, even when a zero time gap skipped the sample.
            lastDrawSpeedLocation = curPoint;
            lastRawStatsTime = curTime;
        }

        public void InitRawStats(int x, int y)
        {
            lastDrawSpeedLocation = new Vector2Int(x, y);
            lastRawStatsTime = Epoch.Time;
        }

        /// <summary>
        /// Only the time is cleared; the next call also sets a new position, so a jump across a
        /// lift is never counted as speed.
        /// </summary>
        public void ResetRawStats()
        {
            lastRawStatsTime = 0; // tell the next call to not add any speed data.
        }

        public void IncrementCorrect() => ++correctCount;
        public void IncrementError() => ++errorCount;
        public void IncrementReset() => ++resetCount;
        public void IncrementHelp() => ++helpCount;

        public int GetCorrectCount() => correctCount;
        public int GetErrorCount() => errorCount;
        public int GetResetCount() => resetCount;
        public int GetHelpCount() => helpCount;

        public void FirstCorrectCircle()
        {
            firstCorrectCircleTime = Epoch.Time;
        }

        public void FinalCorrectCircle()
        {
            finalCorrectCircleTime = Epoch.Time;
        }

        /// <summary>
        /// Both return 0 until their reference time is set. The second measures from the latest
        /// accepted exit, not from the entry.
        /// </summary>
        public double TimeSinceFirstCorrectCircle => (firstCorrectCircleTime <= 0) ? 0 : (Epoch.Time - firstCorrectCircleTime);
        public double TimeSinceLatestCorrectCircle => (exitedCorrectCircleTime <= 0) ? 0 : (Epoch.Time - exitedCorrectCircleTime);
        /// <summary>
        /// Needs at least two legs; with zero or one it reports 0 instead of the single value.
        /// </summary>
        public double AverageTimeBetweenCorrectCircles => (timeBetweenCirclesStats.Count <= 1) ? 0 : timeBetweenCirclesStats.Mean;

        /// <summary>
        /// A raw Epoch.Time difference, not divided by 1000.
        /// </summary>
        public double TotalDrawTime => finalCorrectCircleTime - firstCorrectCircleTime;

        // === LOGGING ===
        LightJson.JsonObject intermediateSummaryData = new LightJson.JsonObject();

        /// <summary>
        /// Builds the final summary now and logs it beside the last saved snapshot, which is an
        /// empty object if SaveIntermediateSummary was never called.
        /// </summary>
        public void Log(JsonObject parameters)
        {
            var summaryData = MakeSummaryData();

            var log = LogManager.GetBatteryLog();
            log.LogJsonObject("TrailMakingTask", taskStartTime,
                new LightJson.JsonObject()
                {
                    ["StartDrawTime"] = firstCorrectCircleTime,
                    ["EndDrawTime"] = finalCorrectCircleTime,
                    ["Parameters"] = parameters,
                    ["Summary"] = intermediateSummaryData,
                    ["FinalSummary"] = summaryData,
                });
        }

        /// <summary>
        /// Replaces any earlier snapshot. The accumulators keep growing, so the final summary also
        /// covers data recorded after this point.
        /// </summary>
        public void SaveIntermediateSummary()
        {
            intermediateSummaryData = MakeSummaryData();
        }

        /// <summary>
        /// The counters come first. Then each accumulator adds three keys built from its prefix,
        /// for example PauseDurationAvg, PauseDurationStdDev and PauseDurationCount.
        /// </summary>
        LightJson.JsonObject MakeSummaryData()
        {
            var json = new LightJson.JsonObject()
            {
                ["CorrectCount"] = correctCount,
                ["ResetCount"] = resetCount,
                ["ErrorCount"] = errorCount,
                ["HelpCount"] = helpCount
            };

            AppendStats(json, "PauseDuration", pauseStats);
            AppendStats(json, "LiftDuration", liftStats);
            AppendStats(json, "EfficiencyBetweenCircles", efficiencyBetweenCirclesStats);
            AppendStats(json, "IdealRateBetweenCircles", idealRateBetweenCirclesStats);
            AppendStats(json, "ActualRateBetweenCircles", actualRateBetweenCirclesStats);
            AppendStats(json, "TimeBetweenCircles", timeBetweenCirclesStats);
            AppendStats(json, "RateInsideCircles", rateInsideCirclesStats);
            AppendStats(json, "TimeInsideCircles", timeInsideCirclesStats);
            AppendStats(json, "EfficiencyBeforeLetters", efficiencyBeforeLettersStats);
            AppendStats(json, "IdealRateBeforeLetters", idealRateBeforeLettersStats);
            AppendStats(json, "ActualRateBeforeLetters", actualRateBeforeLettersStats);
            AppendStats(json, "TimeBeforeLetters", timeBeforeLettersStats);
            AppendStats(json, "EfficiencyBeforeNumbers", efficiencyBeforeNumbersStats);
            AppendStats(json, "IdealRateBeforeNumbers", idealRateBeforeNumbersStats);
            AppendStats(json, "ActualRateBeforeNumbers", actualRateBeforeNumbersStats);
            AppendStats(json, "TimeBeforeNumbers", timeBeforeNumbersStats);
            AppendStats(json, "DrawSpeed", drawSpeedStats);
            AppendStats(json, "DrawSpeedBetweenCircles", drawSpeedBetweenCirclesStats);
            AppendStats(json, "DrawSpeedInsideCircles", drawSpeedInsideCirclesStats);
            AppendStats(json, "TouchPressure", pressureStats);

            return json;
        }

        static void AppendStats(JsonObject json, string key, StatsAccumulator stats)
        {
            json[key + "Avg"] = stats.Mean;
            json[key + "StdDev"] = stats.StdDev;
            json[key + "Count"] = stats.Count;
        }

        /// <summary>
        /// The weighted form reports its total weight, the seconds sampled, under a Time suffix
        /// instead of Count.
        /// </summary>
        static void AppendStats(JsonObject json, string key, WeightedStatsAccumulator stats)
        {
            json[key + "Avg"] = stats.Mean;
            json[key + "StdDev"] = stats.StdDev;
            json[key + "Time"] = stats.Weight;
        }

        // === END LOGGING ===
    }
}

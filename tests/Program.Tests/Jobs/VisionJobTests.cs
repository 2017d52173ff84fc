/*
 * Runs each perceptual-learning task, and the Gabor contour task and tutorial, inside a battery on
 * a HostSession. Each test answers by clicking named screen objects, then checks the per-trial log
 * lines and the battery log's summary. PLStage builds a two-trial fixed-presentation stage whose
 * response scheme is replaced by a controlled one, and RunPL drives that stage through one right
 * and one wrong answer. The contour tests configure their own stage infos and poll the screen or
 * the program host for the object to tap. Every test ends by checking that the battery editor's
 * run button is on screen again.
 */
using System;
using System.Linq;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms.FixedPresentation;
using Stimuli.PL;
using Xunit;

namespace Program.Tests.Jobs
{
    // The perceptual-learning tasks and the Gabor contour task and tutorial, run from a battery.
    [Collection("ProgramEnvironment")]
    public class VisionJobTests
    {
        /// <summary>Runs frames until a line of the screen starts with the given text.</summary>
        private static void WaitFor(HostSession host, string start, float seconds = 10)
        {
            // Counts simulated time, not real time: each pass runs one "wait 0.1", so the default
            // limit of 10 allows about a hundred steps.
            for (float waited = 0; !host.Shows(start); waited += 0.1f)
            {
                // Checked before stepping, so a screen that never shows the text fails with that
                // text in the message rather than looping forever.
                Assert.True(waited < seconds, "never shown: " + start);
                host.Do("wait 0.1");
            }
        }

        /// <summary>
        /// A PL stage of the given task, two trials long, whose target is the response scheme's base value (the
        /// controlled scheme, not stepped by the fixed presentation).
        /// </summary>
        private static LocalPLAssessmentStageInfo PLStage<T>(string name, Func<T, IPropertyGroup> controlledScheme)
            where T : IPLTaskConfiguration, IPropertyGroup, new()
        {
            // The stage and its assessment info both carry the name, and RunPL uses
            // PLAssessmentInfo.Name for the battery name, the task log filter and the battery
            // log's Task field.
            var stage = new LocalPLAssessmentStageInfo(name);
            stage.PLAssessmentInfo.Name = name;
            var task = new T();
            task.InitializeProperties();
            stage.PLAssessmentInfo.PLTaskConfiguration = task;
            ((FixedPresentationAlgorithm)task.GetAlgorithm()).TrialCount = 2;
            // The caller's lambda installs the controlled scheme and returns it, so its properties
            // are initialized only after it has replaced the default.
            controlledScheme(task).InitializeProperties();
            // Runs after every setting above, so the group is built from the configured task.
            stage.BuildPartialPropertyGroup();
            return stage;
        }

        /// <summary>
        /// Runs a PL stage in a battery, answers its first trial right and its second wrong with the given buttons, and
        /// checks each trial's line in the task's log and the task's outputs in the battery log.
        /// </summary>
        private static void RunPL(LocalPLAssessmentStageInfo stage, string scene, string right, string wrong,
            string rightTrial, string wrongTrial)
        {
            using (var host = new HostSession())
            {
                // The battery is named "PL" plus the task name and holds only this stage.
                host.RunBattery("PL" + stage.PLAssessmentInfo.Name, stage);
                // Each click first waits for its button to be listed, because a trial's buttons
                // are not on screen until it reaches its response step.
                WaitFor(host, $"[Button] {scene}/{right}");
                host.Do("click " + right);
                WaitFor(host, $"[Button] {scene}/{wrong}");
                // The 3 s let the second trial end and the battery write its entry before the logs
                // are read.
                host.Do("click " + wrong, "wait 3");
                // Trial lines come from the log whose name holds the task name between
                // underscores; Single below fails if a trial is logged twice or not at all.
                string[] trials = host.Log("_" + stage.PLAssessmentInfo.Name + "_");
                Assert.Contains(rightTrial, trials.Single(line => line.StartsWith("{\"Trial\":0,")));
                Assert.Contains(wrongTrial, trials.Single(line => line.StartsWith("{\"Trial\":1,")));
                // Exactly one battery-log entry may name this task, and it must also give the
                // stage's TaskType.
                string done = host.Log("_Battery_").Single(line => line.Contains("\"Task\":\"" + stage.PLAssessmentInfo.Name + "\""));
                Assert.Contains("\"TaskType\":\"" + stage.PLAssessmentInfo.TaskType + "\"", done);
                Assert.Contains("[Button] BatteryEditorScene/runButton \"\"", host.Screen);
            }
        }

        [Fact]
        public void ABTaskAnswersLeftOrRightGabor()
        {
            // The expected lines give a target of 0, so the left Gabor is the right answer
            // (response 0) and the right Gabor the wrong one (response 1).
            RunPL(PLStage<Stimuli.PL.ABTask.ABTask>("AB", t => t.ResponseScheme = new ControlledResponseScheme()),
                "PLABTaskScene", "leftGaborButton", "rightGaborButton",
                "\"Target\":0,\"Response\":0,\"Correct\":true", "\"Target\":0,\"Response\":1,\"Correct\":false");
        }

        [Fact]
        public void YesNoTaskAnswersWhetherTheTargetShowed()
        {
            // The target is shown (true), so Yes is right and No is wrong.
            RunPL(PLStage<Stimuli.PL.YesNoTask.YesNoTask>("YesNo", t => t.ResponseScheme = new ControlledResponseScheme()),
                "PLYesNoTaskScene", "yesButton", "noButton",
                "\"Target\":true,\"Response\":true,\"Correct\":true", "\"Target\":true,\"Response\":false,\"Correct\":false");
        }

        [Fact]
        public void PeripheryTaskAnswersThePeripheralGaborsTilt()
        {
            RunPL(PLStage<Stimuli.PL.Periphery.PeripheryTask>("Periphery", t => t.ResponseScheme = new ControlledResponseScheme()),
                "PLPeripheryTaskScene", "leftGaborButton", "rightGaborButton",
                "\"TargetOrientation\":0,\"ResponseOrientation\":0,\"Correct\":true",
                "\"TargetOrientation\":0,\"ResponseOrientation\":1,\"Correct\":false");
        }

        [Fact]
        public void TLTaskAnswersTOrL()
        {
            RunPL(PLStage<Stimuli.PL.TL.TLTask>("TL", t => t.ResponseScheme = new ControlledResponseScheme()),
                "PLTLTaskScene", "leftStimButton", "rightStimButton",
                "\"TargetResponse\":0,\"Response\":0,\"Correct\":true", "\"TargetResponse\":0,\"Response\":1,\"Correct\":false");
        }

        [Fact]
        public void LandoltCTaskAnswersTheGapsDirection()
        {
            // LandoltC replaces QuadResponseScheme instead of ResponseScheme; the right-stimulus
            // button answers 0, matching the target, and the up button answers 1.
            RunPL(PLStage<Stimuli.PL.LandoltC.LandoltCTask>("LandoltC",
                t => t.QuadResponseScheme = new Stimuli.PL.LandoltC.ControlledQuadResponseScheme()),
                "PLLandoltCTaskScene", "rightStimulusButton", "upStimulusButton",
                "\"Target\":0,\"Response\":0,\"Correct\":true", "\"Target\":0,\"Response\":1,\"Correct\":false");
        }

        [Fact]
        public void GaborContourTaskCountsAMissedAndAFoundContour()
        {
            var stage = new Stimuli.GaborContourTaskStageInfo();
            stage.InitializeProperties();
            stage.StageLabel = "Contour";
            stage.MaxTrials = 2;
            // With all three limits at 0.5, the contour tapped in trial 1 is expected to earn
            // Gold.
            stage.GoldTime = stage.SilverTime = stage.MissTime = 0.5;
            using (var host = new HostSession())
            {
                // The guide's contour is at the screen's centre; the first trial times out, the second's contour is tapped.
                host.RunBattery("PLContour", stage);
                // The 3.5 s let trial 0 time out before trial 1's contour is clicked; the final 2
                // s give the battery time to write its summary.
                host.Do("click VisionContourTaskScene", "wait 3.5", "click gaborTemplate(Clone)", "wait 2");

                string[] trials = host.Log("_ContourLog_");
                Assert.Contains("\"interaction\":\"TimedOut\"", trials.Single(line => line.StartsWith("{\"trial\":0,")));
                string found = trials.Single(line => line.StartsWith("{\"trial\":1,"));
                Assert.Contains("\"interaction\":\"Target\"", found);
                Assert.Contains("\"medal\":\"Gold\"", found);
                string done = host.Log("_Battery_").Single(line => line.Contains("\"Task\":\"GaborContour\""));
                // One miss from trial 0 and one gold from trial 1, with no bronze or silver.
                Assert.Contains("\"Miss\":1,\"Bronze\":0,\"Silver\":0,\"Gold\":1", done);
                Assert.Contains("[Button] BatteryEditorScene/runButton \"\"", host.Screen);
            }
        }

        [Fact]
        public void GaborContourTutorialEndsAfterSevenFoundContours()
        {
            var stage = new Stimuli.GaborContourTutorialStageInfo();
            stage.InitializeProperties();
            stage.StageLabel = "Tutorial";
            using (var host = new HostSession())
            {
                // The first trial's response window (20 s) passes; each later trial's contour is tapped once it shows.
                host.RunBattery("PLTutorial", stage);
                // 22 s is just past the first trial's window, so trial 0 is logged as timed out
                // before any tap.
                host.Do("click VisionContourTutorialScene", "wait 22");
                for (int found = 0; found < 7; found++)
                {
                    // Looks the contour up through the program host instead of the screen text,
                    // allowing up to 10 s of frames per trial.
                    for (float waited = 0; Host.ProgramHost.Find("gaborTemplate(Clone)") == null; waited += 0.1f)
                    {
                        Assert.True(waited < 10, "no contour in trial " + (found + 1));
                        host.Do("wait 0.1");
                    }
                    // The 1.5 s after each tap let the next trial lay out its field before the
                    // search resumes.
                    host.Do("click gaborTemplate(Clone)", "wait 1.5");
                }
                host.Do("wait 3");

                string[] trials = host.Log("_ContourLog_");
                Assert.Contains("\"interaction\":\"TimedOut\"", trials.Single(line => line.StartsWith("{\"trial\":0,")));
                // Exactly seven gold finds are expected, one per tapped trial after the timed-out
                // first one.
                Assert.Equal(7, trials.Count(line => line.Contains("\"interaction\":\"Target\",") && line.Contains("\"medal\":\"Gold\"")));
                // Every cell of the field, contour and distractors alike, lies on the screen.
                Assert.All(trials.Skip(1).SelectMany(line => System.Text.RegularExpressions.Regex.Matches(line, "\"x\":(-?[0-9]+),\"y\":(-?[0-9]+)")),
                    m => Assert.True(int.Parse(m.Groups[1].Value) is >= 0 and <= 1920 && int.Parse(m.Groups[2].Value) is >= 0 and <= 1080, m.Value));
                Assert.Contains("[Button] BatteryEditorScene/runButton \"\"", host.Screen);
            }
        }
    }
}

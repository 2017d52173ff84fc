using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ACT.Drawing;
using ACT.Question;
using ACT.TrailMaking;
using RALNOFEN.Parameters;
using Stimuli;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

namespace Program.Tests.Jobs
{
    // The ACT tasks and the other stages of their group, each run in a battery from the battery editor.
    [Collection("ProgramEnvironment")]
    public class ActJobTests
    {
        private readonly ITestOutputHelper output;

        public ActJobTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        [Fact]
        public void QuestionStagesWriteTheirAnswersAndQuestionsToTheScriptContext()
        {
            using (var host = new HostSession())
            {
                var single = Stage<QuestionSingleStageInfo>(s =>
                {
                    s.QuestionText = "How many legs has a cat?";
                    s.AnswerVariableKey = "answer";
                    s.QuestionVariableKey = "question";
                    s.Answers.Add(new AnswerStageElement { AnswerTitle = "A", AnswerText = "Four" });
                    s.Answers.Add(new AnswerStageElement { AnswerTitle = "B", AnswerText = "Three" });
                    s.AnswerCheckType = new CorrectAnswerCheckType { CorrectAnswerTitle = "A" };
                });
                var multi = Stage<QuestionMultiStageInfo>(s =>
                {
                    s.AnswersVariableKey = "answers";
                    s.QuestionsVariableKey = "questions";
                    s.QuestionsAndAnswers.Add(new MultiQuestionStageElement { QuestionText = "Slept well?" });
                    s.QuestionsAndAnswers.Add(new MultiQuestionStageElement { QuestionText = "Ate well?" });
                    s.QuestionsAndAnswers.Add(new MultiAnswerStageElement { AnswerTitle = "Y", AnswerText = "Yes" });
                    s.QuestionsAndAnswers.Add(new MultiAnswerStageElement { AnswerTitle = "N", AnswerText = "No" });
                });
                host.RunBattery("Questions", single, multi, Stage<ScriptStageInfo>(s => { }));

                host.Do("click Three", "click continueButton", "click Yes", "click continueButton", "click No", "click continueButton", "wait 0.5");
                string[] log = host.Log("_Battery_");
                Assert.Contains(log, line => line.Contains("\"Answer\":\"Three\",") && line.Contains("\"IsCorrect\":false"));
                string context = log.Last(line => line.Contains("\"Task\":\"Script\""));
                Assert.Contains("\"answer\":\"Three\",\"question\":\"How many legs has a cat?\"", context);
                Assert.Contains("\"questions\":[\"Slept well?\",\"Ate well?\"],\"answers\":[\"Yes\",\"No\"]", context);
            }
        }

        [Fact]
        public void TrailMakingCountsAWrongCircleAndWritesTheTimeAndErrors()
        {
            using (var host = new HostSession())
            {
                var stage = Stage<TrailMakingTaskStageInfo>(s =>
                {
                    s.GridType = "Part A - SAMPLE";
                    s.TimeCompletedKey = "time";
                    s.NumberOfErrorsKey = "errors";
                    s.HasCompletedKey = "completed";
                });
                host.RunBattery("Trail", stage, Stage<ScriptStageInfo>(s => { }));

                // 1 to 2, then 4 instead of 3 (an error), back from 2 on to the end.
                Trace(host, "1", "2", "4");
                Trace(host, "2", "3", "4", "5", "6", "7", "8");
                host.Do("click continueButton", "wait 1");

                Assert.Contains(host.Log("TrailMakingTaskEvents"), line => line.Contains("\"label\":\"4\"") && line.Contains("\"correct\":false"));
                string[] log = host.Log("_Battery_");
                Assert.Contains(log, line => line.Contains("\"Task\":\"TrailMakingTask\"") && line.Contains("\"CorrectCount\":8,\"ResetCount\":0,\"ErrorCount\":1"));
                string context = log.Last(line => line.Contains("\"Task\":\"Script\""));
                Assert.Matches("\"time\":[0-9.E-]+,\"errors\":1,\"completed\":true", context);
            }
        }

        [Fact]
        public void FreehandDrawingLogsEachSubmittedDrawingAsAPngButNotAnEmptyOne()
        {
            using (var host = new HostSession())
            {
                host.RunBattery("Drawing", Stage<DrawingFreehandStageInfo>(s => s.ContinueButtonDelay = 0));

                host.Do("click submitButton", "drag drawingImageClient 100 50", "click submitButton",
                    "drag drawingImageClient -80 40", "click submitButton", "click continueButton", "wait 1");

                string drawing = host.Log("_Battery_").Single(line => line.Contains("\"Task\":\"DrawingTask\""));
                Assert.Equal(2, drawing.Split("\"Type\":\"Submit\"").Length - 1);
                string[] pngs = Directory.GetFiles(host.DataFolder, "*_SubmittedDrawing_*.png", SearchOption.AllDirectories);
                Assert.Equal(2, pngs.Length);
                Assert.All(pngs, png => Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(png).Take(4)));
                Assert.All(pngs, png => Assert.Contains(Path.GetFileName(png), drawing));
            }
        }

        /// <summary>Draws from circle to circle of the trail, one stroke a pair, each from the centre of the first.</summary>
        private static void Trace(HostSession host, params string[] labels)
        {
            for (int i = 0; i + 1 < labels.Length; i++)
            {
                GameObject from = Circle(labels[i]);
                Assert.True(HostInput.Drag(from, Centre(Circle(labels[i + 1])) - Centre(from)));
                host.Do("wait 0.1");
            }
        }

        private static GameObject Circle(string label) => Player.Roots
            .SelectMany(root => root.GetComponentsInChildren<Text>())
            .Single(text => text.text == label && text.transform.parent.name == "drawingImageClient").gameObject;

        private static Vector2 Centre(GameObject go)
        {
            var corners = new Vector3[4];
            ((RectTransform)go.transform).GetWorldCorners(corners);
            return (Vector2)(corners[0] + corners[2]) / 2f;
        }

        /// <summary>A stage with the defaults the editor gives a new one, then the given values.</summary>
        private static T Stage<T>(Action<T> set) where T : BatteryStageInfo, new()
        {
            var stage = new T();
            stage.InitializeProperties();
            set(stage);
            return stage;
        }
    }
}

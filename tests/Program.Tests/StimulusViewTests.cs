/*
 * Checks that the stimulus parameter view builds a widget for each field a stage type declares for
 * display, and that typing into one of them writes the parsed value back to the stage. StageView
 * draws a whole property group into a given transform by passing SpawnPropertyWidgets to
 * VisualizePropertyGroup as its callback; the stimulus choice tests reuse it. Player is reset
 * before and after each test.
 */
using System;
using System.Linq;
using ACT.TrailMaking;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.View;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests
{
    // The view's widgets are stand-in UI objects driven through the host's input, on the shared frame loop.
    [Collection("ProgramEnvironment")]
    public class StimulusViewTests : IDisposable
    {
        /// <summary>The battery editor's use of the view: the whole stage, drawn into a widget area.</summary>
        internal sealed class StageView : StimulusView
        {
            protected override Type FallbackSetupMethodsClass { get; } = typeof(SetupMethods);

            public void VisualizeStage(IPropertyGroup stage, Transform widgetArea)
            {
                VisualizePropertyGroup(stage, widgetArea, () => SpawnPropertyWidgets(stage, widgetArea));
            }
        }

        public StimulusViewTests()
        {
            Player.Reset();
        }

        public void Dispose()
        {
            Player.Reset();
        }

        [Fact]
        public void EachDisplayedFieldGetsAWidgetAndTypingIntoAnIntFieldSetsIt()
        {
            var stage = new TrailMakingTaskStageInfo();
            stage.InitializeProperties();
            var widgetArea = new GameObject("Widget Area", typeof(RectTransform));
            new GameObject("View").AddComponent<StageView>().VisualizeStage(stage, widgetArea.transform);

            var controls = widgetArea.GetComponentsInChildren<Selectable>().Select(x => x.name).ToList();
            // Titles come from FieldDisplayAttribute on the stage class, inherited ones included
            // because of the true argument, and duplicates are removed before each is looked up
            // among the controls' names.
            var titles = typeof(TrailMakingTaskStageInfo).GetCustomAttributes(typeof(FieldDisplayAttribute), true)
                .Cast<FieldDisplayAttribute>().Select(x => x.displayTitle).Distinct().ToList();
            Assert.NotEmpty(titles);
            Assert.All(titles, title => Assert.Contains(title, controls));

            InputField threshold = widgetArea.GetComponentsInChildren<InputField>().Single(x => x.name == "Help On Error Threshold");
            // The field shows the stage's default of 1; typing 4 must leave HelpOnErrorThreshold
            // at the int 4, so parsing and write-back are both covered.
            Assert.Equal("1", threshold.text);
            Assert.True(HostInput.Type(threshold.gameObject, "4"));
            Assert.Equal(4, stage.HelpOnErrorThreshold);
        }
    }
}

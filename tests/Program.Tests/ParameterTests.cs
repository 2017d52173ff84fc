/*
 * Tests the property-group parameter system: defaults taken from attributes, saving to and loading
 * from LightJson, script-variable keys checked through an InputRectificationContainer, and the
 * search for nested groups. Most tests build a group through Initialized, so defaults are in place
 * before any field is read. The loading tests serialize one instance and deserialize it into a
 * fresh, uninitialized one, so every value they check must come from the saved JSON. The
 * script-variable tests pass groups through a shared rectifier or a GlobalRuntimeContext to check
 * type conflicts, unmet inputs and written outputs.
 */
using System.Linq;
using LightJson;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Exceptions;
using RALNOFEN.Scripting;
using ACT.TrailMaking;
using Stimuli;
using Stimuli.DigitSequence;
using Xunit;

namespace Program.Tests
{
    public class ParameterTests
    {
        /// <summary>
        /// Builds a group and runs InitializeProperties on it. The new() constraint lets any
        /// property group with a parameterless constructor be made this way.
        /// </summary>
        private static T Initialized<T>() where T : IPropertyGroup, new()
        {
            var group = new T();
            group.InitializeProperties();
            return group;
        }

        // Initialization from the attributes

        [Fact]
        public void FieldsStartAtTheirDisplayDefaults()
        {
            var stage = Initialized<TrailMakingTaskStageInfo>();

            Assert.Equal("Trail Making Task", stage.StageLabel);
            Assert.True(stage.ShowCompletionTime);
            Assert.Equal(1, stage.HelpOnErrorThreshold);
            Assert.Equal(30, stage.SoftContinueTime);
            Assert.Equal("", stage.SoftContinueTimeKey);
        }

        [Fact]
        public void ChoiceStartsAsFirstSelectionInitialized()
        {
            var stage = Initialized<TrailMakingTaskStageInfo>();

            Assert.IsType<TrailMakingErrorBehaviorIgnore>(stage.TrailMakingErrorBehavior);
            Assert.IsType<NoStagePrecursor>(stage.StagePrecursor);
            // The default precursor records the stage that owns it as its parent, and the test
            // checks this by reference.
            Assert.Same(stage, stage.StagePrecursor.GetParent());
        }

        [Fact]
        public void OutputKeyStartsAtItsOwnDisplayDefault()
        {
            var options = Initialized<ProgressConfigurationOptions>();

            Assert.Equal("progress", options.CurProgressKey);
            Assert.True(options.ShowProgressText);
        }

        [Fact]
        public void PartialBuildKeepsValuesSetAndFillsTheRest()
        {
            // The two-argument constructor sets the header and body. It also fills the fields it
            // is not given (label, precursor, element list) with defaults, without a separate
            // InitializeProperties call.
            var stage = new InputStageInfo("Header", "Body");

            Assert.Equal("Header", stage.HeaderText);
            Assert.Equal("Input", stage.StageLabel);
            Assert.IsType<NoStagePrecursor>(stage.StagePrecursor);
            Assert.NotNull(stage.Elements);
        }

        // Saving and loading

        [Fact]
        public void NestedChoiceSurvivesSerializeAndLoad()
        {
            var stage = Initialized<IncrementProgressStageInfo>();
            stage.IncrementBy = 2.5;
            // Replaces the default precursor with another choice whose fields are set directly,
            // including ValueAKey, so the key survives the round trip too.
            stage.StagePrecursor = new StringComparisonStagePrecursor { ValueA = "a", ValueB = "b", RunOnEquality = false, ValueAKey = "left" };

            // Goes through text (Serialize, ToString, then JsonValue.Parse), so the JSON text form
            // is covered and not only the in-memory object.
            string saved = stage.Serialize().ToString();
            var loaded = new IncrementProgressStageInfo();
            loaded.Deserialize(JsonValue.Parse(saved).AsJsonObject);

            Assert.Equal(2.5, loaded.IncrementBy);
            var precursor = Assert.IsType<StringComparisonStagePrecursor>(loaded.StagePrecursor);
            Assert.Equal("a", precursor.ValueA);
            Assert.Equal("left", precursor.ValueAKey);
            Assert.False(precursor.RunOnEquality);
            // After loading, the parent link points at the new stage, not at the one that was
            // saved.
            Assert.Same(loaded, precursor.GetParent());
        }

        [Fact]
        public void ChoiceOfAnUntitledClassLoadsAsThatClass()
        {
            var stimulus = Initialized<DigitSequenceStimulus>();
            // Replaces the default digit-count choice with a separately initialized
            // ControlledDigitCount.
            stimulus.DigitCount = Initialized<ControlledDigitCount>();

            var loaded = new DigitSequenceStimulus();
            loaded.Deserialize(JsonValue.Parse(stimulus.Serialize().ToString()).AsJsonObject);

            // The loaded choice must come back as the class that was saved, not as the default
            // choice.
            Assert.IsType<ControlledDigitCount>(loaded.DigitCount);
        }

        [Fact]
        public void ListItemsSurviveSerializeAndLoad()
        {
            var stage = new InputStageInfo("Header", "Body");
            stage.AddElement(new InputStageElement("Age", typeof(int), "age"));

            var loaded = new InputStageInfo();
            // Passes the JsonObject straight through, with no text step.
            loaded.Deserialize(stage.Serialize());

            // Assert.Single fails unless exactly one element loaded, so an item that was lost or
            // duplicated shows up here.
            var element = Assert.Single(loaded.Elements);
            Assert.Equal("Age", element.LabelText);
            Assert.Equal("age", element.Key);
            Assert.Equal("Body", loaded.BodyText);
        }

        [Fact]
        public void ChoiceIsSavedWithItsType()
        {
            var stage = Initialized<IncrementProgressStageInfo>();

            JsonObject saved = stage.Serialize();

            // The saved object carries a "Type" entry at the top ("IncrementProgress"). The nested
            // choice saved under its display name "Stage Precursor" carries its own entry ("None"
            // for the default precursor).
            Assert.Equal("IncrementProgress", saved["Type"].AsString);
            Assert.Equal("None", saved["Stage Precursor"]["Type"].AsString);
        }

        // Script variables

        [Fact]
        public void BlankNonOptionalKeyRaisesKeyEmpty()
        {
            var element = new InputStageElement("Age", typeof(int), "");

            var ex = Assert.Throws<KeyEmptyException>(() => element.ExtractVariables(new InputRectificationContainer()));
            // keyPath names the field with the blank key, "Key".
            Assert.Equal("Key", ex.keyPath);
        }

        [Fact]
        public void KeyUsedWithTwoTypesRaisesKeyMismatch()
        {
            var stage = Initialized<IncrementProgressStageInfo>();
            stage.IncrementByKey = "n";
            stage.StagePrecursor = new BooleanConditionalStagePrecursor { RunStageKey = "n" };
            // Runs after the new precursor is assigned and before the rectifier pass.
            stage.BuildPartialPropertyGroup();

            var ex = Assert.Throws<KeyMismatchException>(() => stage.UpdateStateVarRectifier(new InputRectificationContainer()));
            Assert.Equal("n", ex.keyName);
            // The path joins the nested group's display name and the field name with a dot, and it
            // points at the precursor's field rather than at IncrementBy.
            Assert.Equal("Stage Precursor.RunStage", ex.keyPath);
        }

        [Fact]
        public void InputKeyIsUnsatisfiedUntilAnEarlierOutputWritesIt()
        {
            var rectifier = new InputRectificationContainer();
            var reader = Initialized<IncrementProgressStageInfo>();
            reader.IncrementByKey = "step";
            var writer = Initialized<ProgressConfigurationOptions>();
            writer.CurProgressKey = "step";

            // The reader alone registers "step" as an input that nothing has written yet.
            reader.UpdateStateVarRectifier(rectifier);
            Assert.Contains("step", rectifier.unsatisfiedVariables);

            // The writer's output on the same key satisfies that input and records its type as
            // double.
            writer.ExtractVariables(rectifier);
            Assert.Empty(rectifier.unsatisfiedVariables);
            Assert.Equal(typeof(double), rectifier.typeMapping["step"].valueType);
        }

        [Fact]
        public void KeyedFieldReadsItsVariable()
        {
            var precursor = Initialized<BooleanConditionalStagePrecursor>();
            precursor.RunStageKey = "run";
            var context = new GlobalRuntimeContext();
            // Declares "run" as bool false, so the result follows the variable's value.
            context.DeclareVariable("run", typeof(bool), false);

            Assert.False(((IStagePrecursor)precursor).GetShouldRun(context));
        }

        [Fact]
        public void OutputIsWrittenToItsKey()
        {
            var options = Initialized<ProgressConfigurationOptions>();
            options.CurProgress = 3;
            var context = new GlobalRuntimeContext();

            options.PopulateScriptContextOutputs(context);

            Assert.Equal(3.0, context.GetExistingValue<double>("progress"));
        }

        // Tree

        [Fact]
        public void GetAllFindsNestedGroups()
        {
            var stage = Initialized<TrailMakingTaskStageInfo>();

            // Exactly one IStagePrecursor is reachable from the stage. The search over all
            // property groups also returns the error-behaviour choice.
            Assert.Single(stage.GetAll<IStagePrecursor>());
            Assert.Contains(stage.TrailMakingErrorBehavior, stage.GetAll<IPropertyGroup>().ToList());
        }
    }
}

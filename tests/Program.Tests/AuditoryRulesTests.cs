/*
 * Tests pipe-board completion and rotation, the space-race pipes scorer, and every type in
 * Configurations. For each type it checks that the algorithm handed over can be stepped, and that
 * an assessment using it serializes and parses back unchanged. PipesScorer is used through static
 * members, so the scorer test sets its moves, grid and score itself before it scores anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Parameters.Algorithms.FixedCollection;
using Stimuli;
using Stimuli.Pipes;
using Stimuli.SpatialRelease;
using Stimuli.Tasks;
using Xunit;

namespace Program.Tests
{
    // The auditory tasks' rules: the pipe boards, the space-race scorer and the task configurations.
    public partial class AuditoryRulesTests
    {
        /// <summary>
        /// Both loop tests go through these ten types; each must have a parameterless constructor
        /// and give either a binary-outcome or a fixed-collection algorithm.
        /// </summary>
        private static readonly Type[] Configurations =
        {
            typeof(QAAQTask), typeof(CRMGridTask), typeof(CRMPipesTask), typeof(SpaceRacePipesTask),
            typeof(Stimuli.REABXTask.REABXTask), typeof(DichoticSentencesTask), typeof(DialTask), typeof(YesNoTask),
            typeof(OpenIntervalTask), typeof(CustomSelectionTask)
        };

        [Fact]
        public void PipeGrid_CompletesWhenThePathIsTurnedRight()
        {
            // 8 columns by 4 rows, so cells 0–31 are stored row by row.
            var grid = new PipeGrid(8, 4);
            Assert.True(grid.CorrectPathLength >= 8);
            // An incomplete board returns false and leaves the flow list null.
            Assert.False(grid.IsGridComplete(out List<int> none));
            Assert.Null(none);

            // The indices of the cells that lie on the correct path.
            int[] path = Enumerable.Range(0, 32).Where(i => grid.CellCorrect[i]).ToArray();
            foreach (int i in path)
            {
                grid.CellState[i] = PipeState.Rotated90;
                // The state and the current pipe are changed together so they stay consistent;
                // turning every path cell by 90° breaks the flow.
                grid.CurrentGrid[i] = PipeGrid.RotatePipe(grid.CorrectGrid[i], PipeState.Rotated90);
            }
            Assert.False(grid.IsGridComplete(out _));

            foreach (int i in path)
            {
                grid.CellState[i] = PipeState.Correct;
                grid.CurrentGrid[i] = PipeGrid.RotatePipe(grid.CorrectGrid[i], PipeState.Correct);
            }
            // Once every path cell is set to Correct, the flow list holds exactly the path cells,
            // compared here after sorting.
            Assert.True(grid.IsGridComplete(out List<int> flow));
            Assert.Equal(path, flow.OrderBy(x => x));
            // With a width of 8, index 11 is column 11 % 8 = 3 and row 11 / 8 = 1.
            Assert.Equal((3, 1), grid.SeparateIndex(11));
            Assert.Equal(PipeType.LB, PipeGrid.RotatePipe(PipeType.LT, PipeState.Rotated90));
            Assert.Equal(PipeType.TB, PipeGrid.RotatePipe(PipeType.LR, PipeState.Rotated270));
        }

        [Fact]
        public void PipesScorer_ScoresOnlyTheTrialsCorrectCellAndSharesTheTrack()
        {
            // A straight path along the second row of a 4 x 2 board.
            var grid = new SpaceRacePipeGrid(4, 2, "[false,false,false,false,true,true,true,true]",
                "[0,1,2,3,4,4,4,4]", "[0,1,2,3,5,4,5,4]");
            // The static scorer is reset first, because its move values, grid and score carry over
            // between calls.
            PipesScorer.CalcMove(500f, 100f);
            PipesScorer.pipeGrid = grid;
            PipesScorer.score = 0;
            // The path covers four cells (indices 4–7, the second row of a width-4 board), so four
            // moves are expected.
            Assert.Equal(4, PipesScorer.ExpectedMovesNeeded());

            PipesScorer.TakeInputs(grid, SelectionNumber._2, SelectionColor.Red, SelectionNumber._1,
                SelectionColor.Blue, SelectionNumber._3, SelectionColor.Blue);
            int correct = grid.IndexOf((int)SelectionNumber._2, (int)SelectionColor.Red);
            // Cell 5 is the board cell that holds number 2 with color Red.
            Assert.Equal(5, correct);
            // Scoring cell 6, which is not this trial's correct cell, leaves the score at 0.
            PipesScorer.Score(correct + 1);
            Assert.Equal(0, PipesScorer.score);
            PipesScorer.Score(correct);
            Assert.Equal(1, PipesScorer.score);
            // One point out of four expected moves gives 0.25.
            Assert.Equal(0.25f, PipesScorer.ProggressTotal());
            // These three CalcMove calls depend on state the scorer keeps, so their results hold
            // only in this order.
            Assert.Equal(100f, PipesScorer.CalcMove());
            Assert.Equal(0f, PipesScorer.CalcMove());
            Assert.Equal(50f, PipesScorer.CalcMove(PipesScorer.DistractorChange()));
        }

        [Fact]
        public void TaskConfigurations_HandTheirAlgorithmToTheEngineAndStepIt()
        {
            foreach (Type type in Configurations)
            {
                var configuration = (ITaskConfiguration)Activator.CreateInstance(type);
                configuration.InitializeProperties();
                IAlgorithm algorithm = configuration.GetAlgorithm();
                Assert.NotNull(algorithm);
                switch (algorithm)
                {
                    // After level 0 and one correct result, the algorithm must not be finished yet
                    // and must still give trial metadata.
                    case IBinaryOutcomeAlgorithm binary:
                        binary.Initialize(0.0);
                        binary.SubmitTrialResult(true);
                        Assert.False(binary.IsDone());
                        Assert.NotNull(binary.GetTrialMetaData());
                        break;
                    // The algorithm finishes after exactly ResponseCount results. Submitting
                    // 0..n−1 gives (n−1)/2, the mean of those values; for example, 5 responses
                    // give 2.
                    case FixedCollectionAlgorithm collection:
                        collection.Initialize();
                        for (int i = 0; i < collection.ResponseCount; i++)
                        {
                            Assert.False(collection.IsDone());
                            collection.SubmitTrialResult(i);
                        }
                        Assert.True(collection.IsDone());
                        Assert.Equal((collection.ResponseCount - 1) / 2.0, collection.GetOutputStepValue());
                        break;
                    default:
                        // Any other algorithm type fails the test and names the configuration.
                        Assert.Fail(type.Name + " starts on " + algorithm.GetType().Name);
                        break;
                }
            }

            var dial = new DialTask();
            dial.InitializeProperties();
            ((IDialTaskParameters)dial).GetAlgorithm().Initialize();
            // StepRange + 1 lies outside the range, but −StepRange lies inside it, so the range
            // includes its negative end.
            Assert.Equal(StepStatus.OutOfBounds, ((IDialTaskParameters)dial).SetStepValue(dial.StepRange + 1));
            Assert.Equal(StepStatus.Success, ((IDialTaskParameters)dial).SetStepValue(-dial.StepRange));
            var reabx = new Stimuli.REABXTask.REABXTask();
            reabx.InitializeProperties();
            Assert.Equal(SwipeTargetDirection.Left, ((IREABXTask)reabx).SwipeTargetDirection.Invert());
            Assert.Equal(0.5, ((IREABXTask)reabx).InterStimulusInterval);
        }

        [Fact]
        public void AssessmentOfEachTaskType_IsChosenSavedAndLoadedBack()
        {
            foreach (Type type in Configurations)
            {
                var assessment = new AssessmentInfo();
                assessment.InitializeProperties();
                assessment.Name = type.Name;
                var configuration = (ITaskConfiguration)Activator.CreateInstance(type);
                configuration.InitializeProperties();
                assessment.TaskConfiguration = configuration;
                assessment.BuildPartialPropertyGroup();
                string saved = assessment.Serialize().ToString(false);

                var loaded = new AssessmentInfo(LightJson.JsonValue.Parse(saved).AsJsonObject, false);

                Assert.IsType(type, loaded.TaskConfiguration);
                Assert.Equal(configuration.GetTaskType(), loaded.TaskType);
                // The parsed assessment must write back exactly the saved text.
                Assert.Equal(saved, loaded.Serialize().ToString(false));
            }
        }
    }
}

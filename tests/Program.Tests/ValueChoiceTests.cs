/*
 * Checks parameters whose values change during a run: roving fixation durations drawn at random
 * within bounds and renewed only at their chosen generation phase, and controlled fixation
 * durations moved in steps by a template that refuses any step past a convergence value.
 * Initialized builds each group with one seeded generator, seed 7 by default, so draws repeat.
 * Durations are set in milliseconds while GetDuration returns seconds, so 850 ms is checked as
 * 0.850.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Parameters;
using Stimuli.PL;
using Xunit;

namespace Program.Tests
{
    public class ValueChoiceTests
    {
        /// <summary>
        /// A subclass that adds nothing, so the tests can drive a controlled parameter through
        /// ControlledParameterTemplate's steps.
        /// </summary>
        private sealed class LinkTemplate : ControlledParameterTemplate
        {
            public LinkTemplate(IControlled controlledParameter)
                : base(controlledParameter)
            {
            }
        }

        private static T Initialized<T>(int seed = 7) where T : IPropertyGroup, new()
        {
            var group = new T();
            group.InitializeProperties();
            var randomizer = new Random(seed);
            group.InitializeRandomizers(() => randomizer);
            return group;
        }

        // Roving values

        [Fact]
        public void RovingValue_StaysWithinItsBoundsAndVariesFromTrialToTrial()
        {
            // RovingFixationDuration's defaults: 850 to 1150 ms, drawn every trial
            var roving = Initialized<RovingFixationDuration>();
            var durations = new List<double>();
            roving.InitiatePhase(GenerationPhase.Initialization);
            for (int trial = 0; trial < 40; trial++)
            {
                roving.InitiatePhase(GenerationPhase.Trial);
                durations.Add(((IFixationDuration)roving).GetDuration());
            }

            Assert.All(durations, d => Assert.InRange(d, 0.850, 1.150));
            // More than 20 distinct values in 40 draws shows the value changes between trials
            // instead of sticking.
            Assert.True(durations.Distinct().Count() > 20);
        }

        [Fact]
        public void RovingValue_IsDrawnAnewOnlyAtItsGenerationFrequency()
        {
            var roving = Initialized<RovingFixationDuration>();
            // With Block frequency the value drawn at Initialization survives every Trial phase
            // and changes only when a Block phase begins.
            roving.GenerationFrequency = GenerationPhase.Block;
            roving.InitiatePhase(GenerationPhase.Initialization);
            double first = ((IFixationDuration)roving).GetDuration();
            for (int trial = 0; trial < 5; trial++)
            {
                roving.InitiatePhase(GenerationPhase.Trial);
                Assert.Equal(first, ((IFixationDuration)roving).GetDuration());
            }

            roving.InitiatePhase(GenerationPhase.Block);
            Assert.NotEqual(first, ((IFixationDuration)roving).GetDuration());
        }

        [Fact]
        public void RovingValue_ByRadialFactor_StaysWithinCentralValueTimesOrOverTheFactor()
        {
            // Central value 1000 ms, radial factor 2: 500 to 2000 ms
            var roving = Initialized<RovingFixationDuration>();
            roving.RovingMethod = RovingMethod.RadialFactor;
            var durations = new List<double>();
            for (int trial = 0; trial < 40; trial++)
            {
                roving.InitiatePhase(GenerationPhase.Trial);
                durations.Add(((IFixationDuration)roving).GetDuration());
            }

            Assert.All(durations, d => Assert.InRange(d, 0.5, 2.0));
            // At least one draw outside 850 to 1150 ms shows the wider radial range is in use, not
            // the default bounds.
            Assert.Contains(durations, d => d < 0.85 || d > 1.15);
        }

        // Controlled values

        [Fact]
        public void ControlledValue_FollowsTheStepsItsControlSourceSets()
        {
            // ControlledFixationDuration's defaults: base 500 ms towards 0, first step 50 ms, steps halve every 10 steps
            var controlled = Initialized<ControlledFixationDuration>();
            var template = new LinkTemplate(controlled);
            template.Initialize();
            // After Initialize the template is at step 0 and the duration is the base 500 ms.
            Assert.Equal(0.5, ((IFixationDuration)controlled).GetDuration(), 9);

            Assert.True(template.StepTo(1));
            // Step 1 moves the first 50 ms towards 0: 450 ms.
            Assert.Equal(0.45, ((IFixationDuration)controlled).GetDuration(), 9);

            Assert.True(template.StepTo(2));
            // Halving every 10 steps shrinks each step by 2^(-0.1) ≈ 0.933, so step 2 is about
            // 46.65 ms: 450 − 46.65 ≈ 403.35 ms.
            Assert.Equal(0.001 * (450.0 - 50.0 * Math.Pow(2.0, -0.1)), ((IFixationDuration)controlled).GetDuration(), 9);
        }

        [Fact]
        public void ControlledValue_RefusesAStepPastItsConvergenceValue()
        {
            // the 16th step would take the duration below the convergence value, 0 ms
            var controlled = Initialized<ControlledFixationDuration>();
            var template = new LinkTemplate(controlled);
            template.Initialize();
            // The first 15 steps add up to 50·(1 − 2^(-1.5))/(1 − 2^(-0.1)) ≈ 482.66 ms, leaving
            // about 17.34 ms.
            Assert.True(template.StepTo(15));
            double atStep15 = ((IFixationDuration)controlled).GetDuration();

            // Step 16 would be 50·2^(-1.5) ≈ 17.68 ms, more than the 17.34 ms left above 0;
            // CouldStepTo reports this without moving.
            Assert.False(template.CouldStepTo(16));
            Assert.False(template.StepTo(16));
            // The refused step leaves both the duration and CurrentStep at step 15.
            Assert.Equal(atStep15, ((IFixationDuration)controlled).GetDuration());
            Assert.Equal(15, template.CurrentStep);
        }
    }
}

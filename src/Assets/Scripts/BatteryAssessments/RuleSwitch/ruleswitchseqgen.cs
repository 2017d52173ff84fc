/*
 * Generates shuffled rule-switch trial lists from per-type counts, using the
 * ElementTypeSequenceGenerator base class. The generator works on indices into a fixed table of
 * eight trial types, and GenerateStimList maps the indices back to trials. TestElement vets each
 * candidate and rejects any that would extend a run of matching rule, shape or color too far.
 */
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Mathematics;
using static RuleSwitchEngine;

public partial class RuleSwitchEngine
{

    private class RuleSwitchSequenceGenerator : ElementTypeSequenceGenerator
    {
        /// <summary>
        /// The eight trial types, indexed 0 to 7. The constructors pass one count per type to the
        /// base class in this order.
        /// </summary>
        private static readonly Trial[] trialTypes = { new Trial(ProblemType.Color, StimShape.Square, StimColor.Blue),
                                                       new Trial(ProblemType.Color, StimShape.Square, StimColor.Red),
                                                       new Trial(ProblemType.Color, StimShape.Circle, StimColor.Blue),
                                                       new Trial(ProblemType.Color, StimShape.Circle, StimColor.Red),
                                                       new Trial(ProblemType.Shape, StimShape.Square, StimColor.Blue),
                                                       new Trial(ProblemType.Shape, StimShape.Square, StimColor.Red),
                                                       new Trial(ProblemType.Shape, StimShape.Circle, StimColor.Blue),
                                                       new Trial(ProblemType.Shape, StimShape.Circle, StimColor.Red) };
        private bool generateOnlyShapeOrOnlyColor;

        /// <summary>
        /// Gives every type the same count; mixed assessment sets of 5 pass 5 for each of the eight
        /// types.
        /// </summary>
        public RuleSwitchSequenceGenerator(int mixedSet) : this(mixedSet, mixedSet, mixedSet, mixedSet, mixedSet, mixedSet, mixedSet, mixedSet)
        {
        }

        /// <summary>
        /// A candidate is rejected when the last 4 trials all share one of its features, so runs
        /// never exceed 4.
        /// </summary>
        private int maxSuccessiveExactType = 4;

        public RuleSwitchSequenceGenerator(int colorSquareBlue, int colorSquareRed, int colorCircleBlue, int colorCircleRed, int shapeSquareBlue, int shapeSquareRed, int shapeCircleBlue, int shapeCircleRed) : base(colorSquareBlue, colorSquareRed, colorCircleBlue, colorCircleRed, shapeSquareBlue, shapeSquareRed, shapeCircleBlue, shapeCircleRed)
        {
        }

        public RuleSwitchSequenceGenerator(int colorProblems, int shapeProblems) : this(colorProblems, colorProblems, colorProblems, colorProblems, shapeProblems, shapeProblems, shapeProblems, shapeProblems)
        {
        }

        /// <summary>
        /// isOneOnly switches off the problem-type check in TestElement.
        /// </summary>
        public RuleSwitchSequenceGenerator(int colorProblems, int shapeProblems, bool isOneOnly) : this(colorProblems, colorProblems, colorProblems, colorProblems, shapeProblems, shapeProblems, shapeProblems, shapeProblems)
        {
            generateOnlyShapeOrOnlyColor = isOneOnly;
        }

        /// <summary>
        /// Maps generated indices to trials, and returns an empty list when the base class returns
        /// null.
        /// </summary>
        public List<Trial> GenerateStimList() => GenerateFullList()?.Select(i => trialTypes[i]).ToList() ?? new List<Trial>();

        /// <summary>
        /// Accepts every candidate until 4 trials exist. After that it rejects one whose problem
        /// type (unless generateOnlyShapeOrOnlyColor is set), shape or color matches each of the
        /// last four. For example, after four red trials a red candidate fails.
        /// </summary>
        protected override bool TestElement(int elementType)
        {
            var testElement = trialTypes[elementType];
            var idx = CurrentSequence.Count;

            if (idx >= maxSuccessiveExactType)
            {
                int successiveColor = 0, successiveProblemType= 0, successiveShape = 0;

                for (int i = 1; i <= maxSuccessiveExactType; i++)
                {
                    if (trialTypes[CurrentSequence[idx - i]].problemType == testElement.problemType && !generateOnlyShapeOrOnlyColor)
                    {
                        successiveProblemType++;
                        if (successiveProblemType == maxSuccessiveExactType)
                        {
                            return false;
                        }
                    }
                    if (trialTypes[CurrentSequence[idx - i]].stimShape == testElement.stimShape)
                    {
                        successiveShape++;
                        if (successiveShape == maxSuccessiveExactType)
                        {
                            return false;
                        }
                    }
                    if (trialTypes[CurrentSequence[idx - i]].stimColor == testElement.stimColor)
                    {
                        successiveColor++;
                        if (successiveColor == maxSuccessiveExactType)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
    }

}

/*
 * Provides three interchangeable offset settings. Each returns its value through
 * ITOffset.GetOffset, offers inputs within 0 to 1, and carries a RandomizedBias flag alongside the
 * value. They differ only in the source of the number: a stored value, the value of the
 * randomizing base class, or the value of the controlled base class.
 */
using RALNOFEN.Parameters;

namespace Stimuli.PL.TL
{
    /// <summary>
    /// The default offset is 0.75, and GetOffset returns the stored Value as is.
    /// </summary>
    [DoubleFieldDisplay("Value", "Offset", 0.75, 0.0, 1.0)]
    [BoolDisplay("RandomizedBias", "Randomized Bais", false)]
    public class FixedTOffset: SimpleValueStore<double>, ITOffset
    {
        [DisplayInputField("RandomizedBias")]
        public bool RandomizedBias
        {
            get;
            set;
        }

        double ITOffset.GetOffset()
        {
            return this.Value;
        }
        
        /// <summary>
        /// The interface flag simply mirrors the editable property, and the same is true in the
        /// other two classes.
        /// </summary>
        bool ITOffset.RandomizedBias => RandomizedBias;
    }

    /// <summary>
    /// The defaults give bounds of 0.25 to 0.75 around a central value of 0.5. GetOffset returns
    /// DoubleValue from the randomizing base class, so the number comes from whatever that class
    /// does with these settings.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 0, "GenFreq023")]
    [DoubleFieldDisplay("LowerBound", "Offset Lower Bound", 0.25, 0.0, 1.0)]
    [DoubleFieldDisplay("UpperBound", "Offset Upper Bound", 0.75, 0.0, 1.0)]
    [DoubleFieldDisplay("CentralValue", "Offset Central Value", 0.5, 0.0, 1.0)]
    [DoubleFieldDisplay("RovingRadius", "Offset Roving Radius", 0.5, 0.0, 1.0)]
    [DoubleFieldDisplay("RovingRadialFactor", "Offset Roving Radial Factor", 2.0, 1.0, 100000.0)]
    [BoolDisplay("RandomizedBias", "Randomized Bais", false)]
    public class RovingTOffset : RandomizingDoubleProperty, ITOffset
    {
        [DisplayInputField("RandomizedBias")]
        public bool RandomizedBias
        {
            get;
            set;
        }

        double ITOffset.GetOffset()
        {
            return this.DoubleValue;
        }
        
        bool ITOffset.RandomizedBias => RandomizedBias;
    }
    
    /// <summary>
    /// The defaults start at 1 with a convergence value of 0 and a base step of 0.05, limited to 0
    /// through 1. GetOffset returns GetValue from the controlled base class.
    /// </summary>
    [DoubleFieldDisplay("BaseValue", "Base Offset", 1, 0.0, 1.0)]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Offset", 0, 0.0, 1.0)]
    [DoubleFieldDisplay("Min", "Minimum Offset", 0, 0.0, 1.0)]
    [DoubleFieldDisplay("Max", "Maximum Offset", 1, 0.0, 1.0)]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100000.0)]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 10000.0)]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.05, 0.0, 1.0)]
    [BoolDisplay("RandomizedBias", "Randomized Bais", false)]
    public class ControlledTOffset : ControlledSimpleDoubleProperty, ITOffset
    {
        [DisplayInputField("RandomizedBias")]
        public bool RandomizedBias
        {
            get;
            set;
        }

        double ITOffset.GetOffset()
        {
            return GetValue();
        }
        
        bool ITOffset.RandomizedBias => RandomizedBias;
    }
}

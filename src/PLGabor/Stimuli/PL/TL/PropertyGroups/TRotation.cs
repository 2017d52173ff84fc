/*
 * Two rotation settings that share the ITRotation contract. Each carries a DistractorsFlipped flag
 * that defaults to true and answers GetRotation for either a target or a distractor.
 */
namespace Stimuli.PL.TL
{
    using RALNOFEN.Parameters;

    [PropertyChoiceTitle("No Rotation", "")]
    [BoolDisplay("DistractorsFlipped", "Distractors Flipped", true)]
    public class NoRotation: StimulusPropertyGroup, ITRotation
    {
        [DisplayInputField("DistractorsFlipped")]
        public bool DistractorsFlipped
        {
            get;
            set;
        }
        
        bool ITRotation.DistractorsFlipped => DistractorsFlipped;

        /// <summary>
        /// Returns 0 whether target is true or false, because the argument is not read.
        /// </summary>
        double ITRotation.GetRotation(bool target)
        {
            return 0;
        }
    }

    [PropertyChoiceTitle("Fixed Rotation Extent", "")]
    [BoolDisplay("DistractorsFlipped", "Distractors Flipped", true)]
    [DoubleFieldDisplay("Value", "Rotation Extent", 180.0, 0.0, 180.0, "Degrees")]
    [DoubleFieldDisplay("StandardValue", "Standard Rotation Extent", 180.0, 0.0, 180.0, "Degrees")]
    public class FixedRotationExtent: SimpleDoubleValueStore, ITRotation
    {
        [DisplayInputField("DistractorsFlipped")]
        public bool DistractorsFlipped
        {
            get;
            set;
        }
        
        bool ITRotation.DistractorsFlipped => DistractorsFlipped;
        
        /// <summary>
        /// Returns the single stored extent, which defaults to 180 degrees, for both target and
        /// distractor.
        /// </summary>
        double ITRotation.GetRotation(bool target)
        {
            return Value;
        }
    }
}

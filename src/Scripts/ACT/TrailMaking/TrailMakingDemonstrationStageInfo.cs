/*
 * Configures a demonstration stage that plays a sample trail using the inherited grid settings.
 * The editor fields set the delay between nodes in milliseconds (500 to start) and how many nodes
 * to show (3 to start, at least 1). They also set whether to demonstrate an error and whether to
 * loop; both of these are false by default.
 */
using RALNOFEN.Parameters;

namespace ACT.TrailMaking
{
    [PropertyChoiceTitle("ACT: Trail Making Demo", "TrailMakingDemonstration")]
    [PropertyChoiceInfo("Demonstrate a trail making sample.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Trail Making Demonstration")]
    [IntFieldDisplay("TimeBetweenNodes", "Time Between Nodes", 500, 0, int.MaxValue, "ms")]
    [IntFieldDisplay("DemoNodeCount", "Demo Node Count", 3, 1, int.MaxValue, "nodes")]
    [BoolDisplay("DemonstrateError", "Demo Error")]
    [BoolDisplay("Loop", "Loop")]
    public class TrailMakingDemonstrationStageInfo : TrailMakingGridStageInfo
    {
        [DisplayInputField("TimeBetweenNodes")]
        public int TimeBetweenNodes { get; set; }

        [DisplayInputField("DemoNodeCount")]
        public int DemoNodeCount { get; set; }

        [DisplayInputField("DemonstrateError")]
        public bool DemonstrateError { get; set; } = false;

        [DisplayInputField("Loop")]
        public bool Loop { get; set; } = false;

        public override string DisplayStageTypeText => "Trail Making Demo";
    }
}

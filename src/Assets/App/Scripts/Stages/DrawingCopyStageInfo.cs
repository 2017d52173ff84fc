/*
 * Describes a drawing-copy stage: which example image to show, picked from a fixed list or given
 * as a custom URL, the mirroring and rotation to apply, and a time limit. When "Custom URL" is
 * picked and a URL is filled in, that URL takes the place of the base class's download list.
 */
using System.Collections.Generic;
using RALNOFEN.Extensions.Linq;
using RALNOFEN.Parameters;

namespace ACT.Drawing
{
    [PropertyChoiceTitle("ACT: Drawing Copy", "DrawingCopy", ChoiceRenderingModifier.Default)]
    [PropertyChoiceInfo("Displays an image and allows the user to draw a copy of it.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Drawing Copy Task")]
    [StringDropdownDisplay("ExampleDrawing", "Example Drawing", null, false, nameof(GetExampleDrawings))]
    [StringFieldDisplay("CustomURL", "Custom URL", "")]
    [BoolDisplay("MirrorHorizontal", "Mirror Horizontally", false)]
    [BoolDisplay("MirrorVertical", "Mirror Vertical", false)]
    [DoubleFieldDisplay("RotationAngle", "Rotation Angle", 0, 0, 360, "degrees")]
    [IntFieldDisplay("TimeLimit", "Time Limit", 120, 0, int.MaxValue, "s")]
    public class DrawingCopyStageInfo : DrawingBaseStageInfo
    {
        public override string DisplayStageTypeText => "Drawing Copy";

        [DisplayInputField("ExampleDrawing")]
        public string ExampleDrawing { get; set; }
        [DisplayInputField("CustomURL")]
        public string CustomURL { get; set; }
        [DisplayInputField("MirrorHorizontal")]
        public bool MirrorHorizontal { get; set; }
        [DisplayInputField("MirrorVertical")]
        public bool MirrorVertical { get; set; }
        [DisplayInputField("RotationAngle")]
        public double RotationAngle { get; set; }
        [DisplayInputField("TimeLimit")]
        public int TimeLimit { get; set; }

        /// <summary>
        /// The last entry, "Custom URL", must equal the literal that IsCustomURL checks for.
        /// </summary>
        private static readonly List<string> exampleDrawings =
            new List<string> { "Circle", "Diamond", "Rectangles", "Cube", "Pentagons", "Custom URL" };
        public static List<string> GetExampleDrawings() => exampleDrawings;

        /// <summary>
        /// True only when the dropdown holds "Custom URL" and CustomURL has non-blank text; "Custom
        /// URL" with an empty or whitespace URL gives false.
        /// </summary>
        public bool IsCustomURL =>
            ExampleDrawing == "Custom URL" &&
            !string.IsNullOrWhiteSpace(CustomURL);

        /// <summary>
        /// Example: ExampleDrawing "Custom URL" with a filled CustomURL yields a one-item sequence
        /// of that URL; every other case falls back to base.DirectDownloadURLs().
        /// </summary>
        public override IEnumerable<string> DirectDownloadURLs()
        {
            if (!IsCustomURL)
                return base.DirectDownloadURLs();
            return CustomURL.ToSingleItemEnumberable();
        }
    }
}

/*
 * Abstract base holding the grid settings shared by the demonstration and timed trail making
 * stages. These cover the grid choice, horizontal and vertical mirroring, start/end markers, audio
 * feedback and the instruction text.
 */
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Parameters;

namespace ACT.TrailMaking
{
    [StringDropdownDisplay("GridType", "Grid Type", null, false, "GetGridTypeLabels")]
    [BoolDisplay("MirrorHorizontal", "Mirror Horizontally")]
    [BoolDisplay("MirrorVertical", "Mirror Vertical")]
    [BoolDisplay("ShowStartEnd", "Show Start/End Markers", true)]
    [BoolDisplay("PlaySound", "Play Audio Feedback")]
    [MultiLineStringFieldDisplay("Instructions", "Instructions", "")]  
    public abstract class TrailMakingGridStageInfo : TrailMakingBaseStageInfo
    {
        [DisplayInputField("GridType")]
        public string GridType { get; set; }

        [DisplayInputField("MirrorHorizontal")]
        public bool MirrorHorizontal { get; set; }

        [DisplayInputField("MirrorVertical")]
        public bool MirrorVertical { get; set; }

        [DisplayInputField("ShowStartEnd")]
        public bool ShowStartEnd { get; set; }
        
        [DisplayInputField("PlaySound")]
        public bool PlaySound { get; set; }

        [DisplayInputField("Instructions")]
        public string Instructions { get; set; }

        /// <summary>
        /// Supplies the Grid Type dropdown choices as a new list built from CircleGrid's labels.
        /// The class attribute names this method by the string GetGridTypeLabels, so the two must
        /// stay matched.
        /// </summary>
        public static List<string> GetGridTypeLabels() => CircleGrid.GetGridLabels().ToList();
    }
}

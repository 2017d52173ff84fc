/*
 * Abstract base for the word-list stages: it adds a Show Continue Arrow option, off by default,
 * and reports StageLabel as both the display text and the display name.
 */
using RALNOFEN.Extensions.Linq;
using RALNOFEN.Parameters;
using Newtonsoft.Json;
using Stimuli;

namespace ACT.WordList
{
    [BoolDisplay("ShowContinueArrow","Show Continue Arrow",false)]
    public abstract class WordListBaseStageInfo : GeneralBatteryStageInfo
    {
        [OverrideDefaultOrdering(1000)]
        [DisplayInputField("ShowContinueArrow")]
        public bool ShowContinueArrow { get; set; }

        public override string DisplayText => StageLabel;
        public override string DisplayName => StageLabel;
    }
}

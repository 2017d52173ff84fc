/*
 * Defines an ACT stage that shows Boston naming images and records spoken responses. The
 * class-level attributes declare each editable field with its label and default value. Each
 * property is tied to one of those fields by the matching key in its DisplayInputField attribute.
 */
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Parameters;

namespace ACT.WordList
{
    [PropertyChoiceTitle("ACT: Boston Naming", "ACTBostonNaming")]
    [PropertyChoiceInfo("Show images from the Boston Naming test and record responses.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Boston Images")]
    [StringFieldDisplay("TitleText", "Title Text", "Image Naming")]
    [StringFieldDisplay("ImageCaption", "Image Caption", "Can you name this?")]
    [StringFieldDisplay("NextButtonText", "Next Button Text", "Next Image")]
    [StringDropdownDisplay("ImageSet", "Image Set", null, false, "GetImageSetNames")]
    [BoolDisplay("UseNewImages", "Use New Images", false)]
    [IntFieldDisplay("RecordTime", "Maximum Record Time", 10, 0, int.MaxValue, "s")]
    public class WordListBostonImagesStageInfo : WordListBaseStageInfo
    {
        [DisplayInputField("TitleText")]
        public string TitleText { get; set; }
        
        [DisplayInputField("ImageCaption")]
        public string ImageCaption { get; set; }
        
        [DisplayInputField("NextButtonText")]
        public string NextButtonText { get; set; }
        
        /// <summary>
        /// Holds one of the names from ACTLibrary's Boston set table; the dropdown attribute refers
        /// to GetImageSetNames by its method name to list the choices.
        /// </summary>
        [DisplayInputField("ImageSet")]
        public string ImageSet { get; set; }

        [DisplayInputField("UseNewImages")]
        public bool UseNewImages { get; set; }

        /// <summary>
        /// Maximum recording time in seconds, default 10, limited by the field attribute to zero or
        /// more.
        /// </summary>
        [DisplayInputField("RecordTime")]
        public int RecordTime { get; set; }
        public override string DisplayStageTypeText => "ACT Boston Naming";

        public override void PopulateModuleTypes(ICollection<ModuleType> moduleTypes)
        {
            // Tags the stage as belonging to the ACT module.
            moduleTypes.Add(ModuleType.ACT);
        }

        public static List<string> GetImageSetNames()
        {
            return ACTLibrary.GetBostonSetNames().ToList();
        }
    }
}

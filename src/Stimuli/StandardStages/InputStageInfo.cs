/*
 * Defines a stage that asks the user for values; each InputStageElement pairs a label with an
 * output key and a value type. During rectification the elements mark their keys as satisfied and
 * adopt any types already recorded for them. HandleUnsatisfiedVariables can then add one element
 * for each key that is still unsatisfied. Validation requires every element to have a key and a
 * label before deferring to the base class.
 */
using RALNOFEN.Parameters;
using RALNOFEN.UI.Panels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Stimuli
{
    [PropertyChoiceTitle("Input")]
    [PropertyChoiceInfo("Request some input values from the user.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Input")]
    [StringFieldDisplay("Header", "Header", "Input")]
    [MultiLineStringFieldDisplay("Body", "Body", "")]
    public class InputStageInfo : GeneralBatteryStageInfo
    {
        [DisplayInputField("Header")]
        public string HeaderText { get; set; }

        [DisplayInputField("Body")]
        public string BodyText { get; set; }

        [PropertyGroupList("Elements", true)]
        [AppendAddition(typeof(InputStageElement))]
        public List<InputStageElement> Elements { get; set; }

        public override string DisplayStageTypeText
        {
            get
            {
                return "Input";
            }
        }

        public override string DisplayText => StageLabel;

        public override string DisplayName => StageLabel;


        /// <summary>
        /// Appends the element and links this stage as its parent, so the element belongs to this
        /// stage's property tree.
        /// </summary>
        public void AddElement(InputStageElement element)
        {
            Elements.Add(element);
            ((IPropertyGroup)element).SetParent(this);
        }
        
        public InputStageInfo()
        {

        }

        public InputStageInfo(string header, string body)
        {
            HeaderText = header;
            BodyText = body;

            this.BuildPartialPropertyGroup();
        }

        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
            // Each element's key counts as supplied by this stage, so it leaves the unsatisfied
            // list.
            foreach (InputStageElement element in Elements)
            {
                if (rectifier.unsatisfiedVariables.Contains(element.Key))
                {
                    rectifier.unsatisfiedVariables.Remove(element.Key);
                }

                // An element adopts the type already mapped for its key; keys absent from the map
                // keep their current type and are not added to the map.
                if (rectifier.typeMapping.ContainsKey(element.Key))
                {
                    element.type = rectifier.typeMapping[element.Key].valueType;
                }
            }

            // The precursor runs after the element loop, so anything it adds to the unsatisfied
            // list is not cleared by this stage's elements.
            StagePrecursor.UpdateStateVarRectifier(rectifier);
        }

        public void HandleUnsatisfiedVariables(InputRectificationContainer rectifier)
        {
            // Adds an element for every unsatisfied key, using the key as both label and key. For
            // example, an unsatisfied "age" mapped to int becomes an int element labelled "age".
            // Unmapped keys default to string, and the list itself is left unchanged.
            for (int i = 0; i < rectifier.unsatisfiedVariables.Count; ++i)
            {
                string key = rectifier.unsatisfiedVariables[i];
                AddElement(new InputStageElement(key, rectifier.typeMapping.ContainsKey(key) ? rectifier.typeMapping[key].valueType : typeof(string), key));
            }
        }

        public override bool CurrentValuesValid()
        {
            foreach (InputStageElement element in Elements)
            {
                // A single element with an empty key or label makes the whole stage invalid; with
                // no elements the base check decides.
                if (string.IsNullOrEmpty(element.Key))
                {
                    return false;
                }

                if (string.IsNullOrEmpty(element.LabelText))
                {
                    return false;
                }
            }

            return base.CurrentValuesValid();
        }
    }

    [PropertyGroupTitle("Input Stage Element", "")]
    [PropertyChoiceTitle("Input Value", "")]
    [StringFieldDisplay("Key", "Key", "variable")]
    public class InputStageElement : CommonPropertyGroup
    {
        [PropertyGroupItemTitle("ItemTitle")]
        public string LabelText { get; set; }

        [DisplayOutputFieldKey("Key")]
        public string Key { get; set; }

        /// <summary>
        /// Value type of the input; it starts as string and is replaced by the rectifier's mapped
        /// type when one exists.
        /// </summary>
        public Type type = typeof(string);

        public InputStageElement()
        {

        }

        public InputStageElement(string labelText, Type type, string key)
        {
            LabelText = labelText;
            this.type = type;
            Key = key;

            this.BuildPartialPropertyGroup();
        }
    }
}

/*
 * Defines a stage that names a saved battery and carries a script whose RunBattery function
 * decides whether that battery runs, with an option to loop it. UpdateStateVarRectifier parses the
 * script into scriptObject and records the script's variables and their types in the shared
 * rectifier. PrepareScriptContext and ShouldRunBattery then use that parsed script, so they need
 * UpdateStateVarRectifier to have run first. CurrentValuesValid parses the script again on its own
 * to report errors in the editor.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

using UnityEngine;
using UnityEngine.UI;
using Convert = System.Convert;

using RALNOFEN.Scripting;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Exceptions;
using RALNOFEN.Utility;

using LightJson;
using LightJson.Serialization;
using System.Linq;

namespace Stimuli
{
    [PropertyChoiceTitle("Conditional SubBattery", "ConditionalSubBattery")]
    [PropertyChoiceInfo("Conditionally run a SubBattery, determined by a script.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Conditional SubBattery")]
    [StringDropdownDisplay("BatteryName", "Battery", null, display: false, modifierMethodName: "GetBatteriesList")]
    [BoolDisplay("LoopBattery", "Loop Battery Until Test Fails", false)]
    [ScriptFieldDisplay("Script", "Script", DEFAULT_SCRIPT)]
    public class ConditionalSubBatteryStageInfo : BatteryStageInfo
    {

        // Editable inputs
        [DisplayInputField("StageLabel")]
        public string StageLabel { get; set; }

        [DisplayInputField("BatteryName")]
        public string BatteryName { get; set; }

        [DisplayInputField("LoopBattery")]
        public bool LoopBattery { get; set; }

        [DisplayInputField("Script")]
        public string ScriptText { get; set; }

        /// <summary>
        /// This field is assigned here only in UpdateStateVarRectifier, and it is null until that
        /// method runs.
        /// </summary>
        public Script scriptObject;
        /// <summary>
        /// The default script returns true, so a newly added stage runs its battery
        /// unconditionally.
        /// </summary>
        private const string DEFAULT_SCRIPT =
          "//Should the associated battery run?\n" +
          "bool RunBattery()\n" +
          "{\n" +
          "    return true;\n" +
          "}";

        public override string DisplayStageTypeText
        {
            get
            {
                return "Conditional SubBattery";
            }
        }

        public override string DisplayText
        {
            get
            {
                return $"{this.StageLabel} ({this.BatteryName})";
            }
        }

        public override string DisplayName
        {
            get
            {
                return $"{this.StageLabel} ({this.BatteryName})";
            }
        }


        public override bool IsTestable
        {
            get
            {
                return true;
            }
        }

        public override bool IsVisualizable
        {
            get
            {
                return false;
            }
        }

        public override bool UsesStandardEditor
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Always returns true; whether the sub-battery runs is decided by the script through
        /// ShouldRunBattery.
        /// </summary>
        public override bool GetShouldRun(GlobalRuntimeContext globalContext)
        {
            return true;
        }

        // Look up the associated battery
        public BatteryInfo GetBattery()
        {
            // Returns the saved battery whose name matches BatteryName, or null when none matches;
            // CurrentValuesValid checks for that null.
            return Serialization.BatterySerialization.GetBattery(this.BatteryName);
        }


        public static List<string> GetBatteriesList()
        {
            return Serialization.BatterySerialization.GetBatteryNames().ToList();
        }

        // Prepare and check if battery should be run, based on a script
        public ScriptRuntimeContext PrepareScriptContext(GlobalRuntimeContext context)
        {
            return this.scriptObject.PrepareScript(context);
        }

        public bool ShouldRunBattery(ScriptRuntimeContext scriptContext) 
        {  
            // Calls the script's RunBattery function in a context already prepared by
            // PrepareScriptContext and returns its boolean result.
            return this.scriptObject.ExecuteFunction<bool>("RunBattery", scriptContext);
        }

        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
            // Parsing requires a RunBattery function that returns bool, and the parsed result
            // replaces any earlier scriptObject.
            this.scriptObject = ScriptParser.LexAndParseScript(ScriptText, new FunctionSignature[] {
                    new FunctionSignature("RunBattery", typeof(bool))
                });

            // Variables the script declares are removed from the unsatisfied set, because the
            // script itself supplies them.
            foreach (KeyInfo k in this.scriptObject.GetDeclarations())
            {
                if (rectifier.unsatisfiedVariables.Contains(k.key))
                {
                    rectifier.unsatisfiedVariables.Remove(k.key);
                }

                if (rectifier.typeMapping.ContainsKey(k.key))
                {
                    // The first stage to register a key fixes its type. For example, if score is
                    // already mapped as int and this script declares it as double, a
                    // KeyMismatchException is thrown.
                    if (k.valueType != rectifier.typeMapping[k.key].valueType)
                        throw new KeyMismatchException(k.key, "Script", k.valueType, rectifier.typeMapping[k.key].valueType,
                            $"Variable {k.key} of type {k.valueType.Name} mismatched existing variable of type {rectifier.typeMapping[k.key].valueType.Name}");
                }
                else
                {
                    rectifier.typeMapping.Add(k.key, k);
                }
            }

            // Variables the script reads are added to the unsatisfied set once and checked
            // against, or added to, the same type mapping.
            foreach (KeyInfo k in this.scriptObject.GetDependencies())
            {

                if (!rectifier.unsatisfiedVariables.Contains(k.key))
                {
                    rectifier.unsatisfiedVariables.Add(k.key);
                }

                if (rectifier.typeMapping.ContainsKey(k.key))
                {
                    if (k.valueType != rectifier.typeMapping[k.key].valueType)
                        throw new KeyMismatchException(k.key, "Script", k.valueType, rectifier.typeMapping[k.key].valueType, 
                            $"Variable {k.key} of type {k.valueType.Name} mismatched existing variable of type {rectifier.typeMapping[k.key].valueType.Name}");
                }
                else
                {
                    rectifier.typeMapping.Add(k.key, k);
                }
            }
        }

        public override bool CurrentValuesValid()
        {
            // A null or empty script is rejected before any parsing is attempted.
            if (string.IsNullOrEmpty(this.ScriptText))
            {
                return false;
            }

            if (this.GetBattery() is null)
            {
                return false;
            }

            try
            {
                // The parse is run only to detect errors, and its result is discarded.
                ScriptParser.LexAndParseScript(this.ScriptText, new FunctionSignature[] {
                    new FunctionSignature("RunBattery", typeof(bool))});
            }
            catch (ScriptParsingException e)
            {
                // The modal reports the line and column from the parsing exception, and the method
                // then returns false.
                RALNOFEN.UI.Dialogs.ModalDialog.ShowSimpleModal(RALNOFEN.UI.Dialogs.ModalDialog.Mode.WARNING, "Parsing Error",
                    $"A parsing error occurred on Line {e.line}, Column {e.column}:\n{e.Message}");
                return false;
            }

            return true;
        }
    }
}

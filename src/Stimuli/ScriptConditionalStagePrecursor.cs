/*
 * Gates a battery stage on a user-written script that must define a bool RunStage() function.
 * CurrentValuesValid only checks that the script text parses, and shows a popup on a parse error.
 * UpdateStateVarRectifier parses the text again and stores the result in scriptObject. It also
 * merges the script's declared and depended-on variables into the shared rectifier's unsatisfied
 * list and type map. GetShouldRun runs the stored script, so UpdateStateVarRectifier must have
 * been called first.
 */
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Stimuli
{
    [PropertyChoiceTitle("Script Conditional")]
    [BoolDisplay("RunStage", "Run Stage", true)]
    [ScriptFieldDisplay("Script", "Script", DEFAULT_SCRIPT)]
    public class ScriptConditionalStagePrecursor : CommonPropertyGroup, IStagePrecursor
    {
        /// <summary>
        /// Parsed script; it is assigned only in UpdateStateVarRectifier and is what GetShouldRun
        /// executes.
        /// </summary>
        public Script scriptObject;
        /// <summary>
        /// Default editor text: RunStage returns true, so an unedited precursor lets its stage run.
        /// </summary>
        private const string DEFAULT_SCRIPT = "//Should the associated battery stage run?\nbool RunStage()\n{\n    return true;\n}";

        [DisplayInputField("Script")]
        public string ScriptText { get; set; }

        bool IStagePrecursor.GetShouldRun(GlobalRuntimeContext globalContext)
        {
            // Builds a script runtime context from the global context, then calls RunStage in it
            // and returns its bool as the run decision.
            ScriptRuntimeContext context = scriptObject.PrepareScript(globalContext);
            return scriptObject.ExecuteFunction<bool>("RunStage", context);
        }

        bool IStagePrecursor.CurrentValuesValid()
        {
            // Null or empty text is rejected before any parse is attempted.
            if (string.IsNullOrEmpty(ScriptText))
            {
                return false;
            }

            try
            {
                // The parse result is discarded; this only checks that the text parses against the
                // required RunStage signature returning bool.
                ScriptParser.LexAndParseScript(ScriptText, new FunctionSignature[] {
                    new FunctionSignature("RunStage", typeof(bool))
                });
            }
            catch (ScriptParsingException e)
            {
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.Popup, "Parsing Error", 
                    string.Format("A parsing error occurred on Line {0}, Column {1}:\n{2}", e.line, e.column, e.Message));
                return false;
            }

            return true;
        }

        void IStagePrecursor.UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
            // Parses the text anew instead of reusing validation, and keeps the result for
            // GetShouldRun.
            scriptObject = ScriptParser.LexAndParseScript(ScriptText, new FunctionSignature[] {
                    new FunctionSignature("RunStage", typeof(bool))
                });

            // Variables the script declares count as supplied, so they are removed from the
            // unsatisfied list.
            foreach (KeyInfo key in scriptObject.GetDeclarations())
            {
                if (rectifier.unsatisfiedVariables.Contains(key.key))
                {
                    rectifier.unsatisfiedVariables.Remove(key.key);
                }

                // A key already mapped to a different type throws KeyMismatchException; a key seen
                // for the first time registers its type.
                if (rectifier.typeMapping.ContainsKey(key.key))
                {
                    if (key.valueType != rectifier.typeMapping[key.key].valueType)
                    {
                        throw new RALNOFEN.Parameters.Exceptions.KeyMismatchException(key.key, "Script", key.valueType, rectifier.typeMapping[key.key].valueType,
                            $"Variable {key.key} of type {key.valueType.Name} mismatched existing variable of type {rectifier.typeMapping[key.key].valueType.Name}");
                    }
                }
                else
                {
                    rectifier.typeMapping.Add(key.key, key);
                }
            }

            // Variables the script depends on are added to the unsatisfied list; the Contains
            // check keeps each key in the list at most once.
            foreach (KeyInfo key in scriptObject.GetDependencies())
            {
                if (!rectifier.unsatisfiedVariables.Contains(key.key))
                {
                    rectifier.unsatisfiedVariables.Add(key.key);
                }

                // Same type rule as for declarations: a conflicting type throws, and an unmapped
                // key is registered.
                if (rectifier.typeMapping.ContainsKey(key.key))
                {
                    if (key.valueType != rectifier.typeMapping[key.key].valueType)
                    {
                        throw new RALNOFEN.Parameters.Exceptions.KeyMismatchException(key.key, "Script", key.valueType, rectifier.typeMapping[key.key].valueType,
                            $"Variable {key.key} of type {key.valueType.Name} mismatched existing variable of type {rectifier.typeMapping[key.key].valueType.Name}");
                    }
                }
                else
                {
                    rectifier.typeMapping.Add(key.key, key);
                }
            }
        }
    }
}

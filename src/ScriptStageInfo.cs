/*
 * Runs a user-written script that must define a void Run() function. Rectification parses the
 * editor text, stores the parsed Script in scriptObject, and records the script's declared and
 * depended-on variables with their types in the rectifier. Execute later prepares that object
 * against the runtime context and calls Run. Validation parses the text separately, only to report
 * syntax errors.
 */
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Stimuli
{
    [PropertyChoiceTitle("Script", "", ChoiceRenderingModifier.Default)]
    [PropertyChoiceInfo("Execute a script.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Script")]
    [ScriptFieldDisplay("Script", "Script", DEFAULT_SCRIPT)]
    public class ScriptStageInfo : BatteryStageInfo
    {
        [DisplayInputField("StageLabel")]
        public string StageLabel { get; set; }

        [DisplayInputField("Script")]
        public string ScriptText { get; set; }

        /// <summary>
        /// Set only by UpdateStateVarRectifier, so that method must run before Execute.
        /// </summary>
        public Script scriptObject;

        /// <summary>
        /// Used as the editor default: a Run function with an empty body.
        /// </summary>
        private const string DEFAULT_SCRIPT = "void Run()\n{\n    //Custom Script\n}";

        public override string DisplayStageTypeText => "Script";
        public override string DisplayText => StageLabel;
        public override string DisplayName => StageLabel;
        public override bool IsTestable => false;
        public override bool IsVisualizable => false;
        public override bool UsesStandardEditor => true;


        /// <summary>
        /// Prepares the stored script against the given context first, then calls Run with the
        /// prepared result.
        /// </summary>
        public void Execute(GlobalRuntimeContext context)
        {
            var prepared = scriptObject.PrepareScript(context);
            scriptObject.ExecuteFunction("Run", prepared);
        }

        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
            // Parse our script
            scriptObject = ScriptParser.LexAndParseScript(ScriptText, new FunctionSignature[]
            {
                new FunctionSignature("Run", typeof(void))
            });
            

            // Now that we've parsed it, add the declarations to the rectifier as satisfied variables, and the dependencies as unsatisfiedVariables
            // First, the declarations
            foreach(var variable in scriptObject.GetDeclarations())
			{
                // Declared variables are satisfied
                if (rectifier.unsatisfiedVariables.Contains(variable.key))
                    rectifier.unsatisfiedVariables.Remove(variable.key);

                // A key already in typeMapping must keep its type. For example, declaring an int
                // where an earlier entry registered a string throws KeyMismatchException instead
                // of overwriting the entry.
                if(rectifier.typeMapping.ContainsKey(variable.key))
				{
                    if (variable.valueType != rectifier.typeMapping[variable.key].valueType)
                        throw new RALNOFEN.Parameters.Exceptions.KeyMismatchException(variable.key, "Script", variable.valueType, rectifier.typeMapping[variable.key].valueType, $"Variable {variable.key} of type {variable.valueType.Name} mismatched existing variable of type {rectifier.typeMapping[variable.key].valueType.Name}");
				}
                else
				{
                    rectifier.typeMapping.Add(variable.key, variable);
				}
			}

			// Each dependency is listed as unsatisfied once and goes through the same type check
			// as the declarations.
			foreach (var variable in scriptObject.GetDependencies())
			{
				// Only add it if it's not already listed
				if (!rectifier.unsatisfiedVariables.Contains(variable.key))
					rectifier.unsatisfiedVariables.Add(variable.key);

				if (rectifier.typeMapping.ContainsKey(variable.key))
				{
                    if (variable.valueType != rectifier.typeMapping[variable.key].valueType)
                        throw new RALNOFEN.Parameters.Exceptions.KeyMismatchException(variable.key, "Script", variable.valueType, rectifier.typeMapping[variable.key].valueType, $"Variable {variable.key} of type {variable.valueType.Name} mismatched existing variable of type {rectifier.typeMapping[variable.key].valueType.Name}");
				}
				else
				{
					rectifier.typeMapping.Add(variable.key, variable);
				}
			}
		}

		public override bool CurrentValuesValid()
        {
            if (string.IsNullOrEmpty(ScriptText)) return false;

            try
            {
                // Parses only to catch errors. The result is discarded, so scriptObject stays as
                // the last rectification left it.
                ScriptParser.LexAndParseScript(ScriptText, new FunctionSignature[]
                {
                new FunctionSignature("Run", typeof(void))
                });
            }
            catch (ScriptParsingException e)
            {
                // Only ScriptParsingException is caught: it is shown in a modal with its line and
                // column and turns into false, while other exceptions reach the caller.
                RALNOFEN.UI.Dialogs.ModalDialog.ShowSimpleModal(RALNOFEN.UI.Dialogs.ModalDialog.Mode.Ok, "Parsing Error", $"A parsing error occurred on Line {e.line}, Column {e.column}:\n{e.Message}");
                return false;
            }
            return true;
            
        }

        /// <summary>
        /// Runs regardless of the context.
        /// </summary>
        public override bool GetShouldRun(RALNOFEN.Scripting.GlobalRuntimeContext globalContext)
        {
            return true;
        }
    }

}

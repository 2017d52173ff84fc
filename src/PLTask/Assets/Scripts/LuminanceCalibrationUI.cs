/*
 * Builds a table of luminances from typed settings and steps a tester object through it, one entry
 * per Next press. In linear mode each entry subtracts a fixed step from the start. In the other
 * mode the value divides by the major factor once every given number of entries. A testIndex of -1
 * means the panel is in setup mode. Once the last entry has been shown, the next press hides the
 * tester and returns to setup.
 */
using System;
using System.Collections.Generic;
using RALNOFEN.UI.Panels;
using RALNOFEN.Mathematics;
using UnityEngine;
using UnityEngine.UI;

namespace PL
{
	/// <summary>
	/// the UI for displaying and collecting user controlled visual calibration information
	/// </summary>
	public class LuminanceCalibrationUI : ModePanel
	{
		#region Public Methods

		public void Initialize(MenuManager menuManager)
		{
			this.menuManager = menuManager;
		}

		#endregion


		#region Mono Behaviors

		private void Awake()
		{
			// wire up UI elements
			nextButton.onClick.AddListener(NextButtonPressed);
			backButton.onClick.AddListener(BackButtonPressed);
			stepTypeDropDown.onValueChanged.AddListener(x => UpdateInputLabels());
		}

		#endregion


		#region UI Handling
		
		/// <summary>
		/// called when user confirms calibration UI values
		/// </summary>
		private void NextButtonPressed()
		{
			// In setup mode this press parses the fields and rebuilds the table; int.Parse and
			// double.Parse throw on text that is not a number.
			if (testIndex == -1)
			{
				var start = double.Parse(startingLuminanceInputField.text);
				var count = int.Parse(stepCountInputField.text);

				// generate luminance tables according to the step type
				luminances.Clear();
				if (stepTypeDropDown.value == 0)
				{
					var size = double.Parse(stepSizeInputField.text);
					for (int i = 0; i < count; i++)
					{
						// Linear step, e.g. start 1, size 0.1, count 3 gives 1, 0.9, 0.8.
						luminances.Add(start - i * size);
					}
				}
				else
				{
					var size = double.Parse(stepSizeInputField.text);
					var factor = double.Parse(stepFactorInputField.text);
					for (int i = 0; i < count; i++)
					{
						// factor is a double, so -i / factor is not truncated: start 1, size 2,
						// factor 10 gives 1 at i = 0 and 0.5 at i = 10.
						luminances.Add(start * Math.Pow(size, -i / factor));
					}
				}
				// A count of zero or less leaves the table empty, so the panel stays in setup
				// mode.
				if (luminances.Count == 0) return;
				testIndex = 0;
				luminanceTester.gameObject.SetActive(true);
			}
			else
			{
				testIndex++;
				// Past the last entry the run ends, and the next press rebuilds the table from the
				// fields.
				if (testIndex == luminances.Count)
				{
					testIndex = -1;
					luminanceTester.gameObject.SetActive(false);
					luminanceLabel.text = "";
				}
			}
			if (testIndex > -1)
			{
				luminanceTester.Luminance = (float)luminances[testIndex];
				luminanceLabel.text = luminances[testIndex].ToString();
			}
		}

		/// <summary>
		/// update the input field labels and content to present default, mode-sensitive values
		/// </summary>
		private void UpdateInputLabels()
		{
			switch (stepTypeDropDown.value)
			{
				case 0:
					stepSizeInputFieldLabel.text = "Step Size:";
					stepSizeInputField.text = "0.1";
					stepFactorContainer.SetActive(false);
					break;
				default:
				// Any dropdown value other than 0 falls into this case. Each switch overwrites
				// what the user typed with the defaults.
				case 1:
					stepSizeInputFieldLabel.text = "Major Factor:";
					stepSizeInputField.text = "2.0";
					stepFactorInputFieldLabel.text = "Steps to Major Factor:";
					stepFactorInputField.text = "10.0";
					stepFactorContainer.SetActive(true);
					break;
			}
		}

		/// <summary>
		/// used to return control to MenuManager when user returns to main menu
		/// </summary>
		private void BackButtonPressed()
		{
			menuManager.PopWindowState();
		}

		#endregion


		#region SubFrame Members

		public override void FocusAcquired()
		{
			UpdateInputLabels();
			luminanceTester.gameObject.SetActive(false);
			luminanceLabel.text = "";
		}

		public override void FocusLost()
		{
		}

		#endregion


		#region Non-Public Fields

		[Header("Visual Calibration Panel UI"), SerializeField]
		InputField startingLuminanceInputField = default;
		[SerializeField]
		Dropdown stepTypeDropDown = default;
		[SerializeField]
		InputField stepCountInputField = default;
		[SerializeField]
		InputField stepSizeInputField = default;
		[SerializeField]
		InputField stepFactorInputField = default;
		[SerializeField]
		Text stepSizeInputFieldLabel = default;
		[SerializeField]
		Text stepFactorInputFieldLabel = default;
		[SerializeField]
		GameObject stepFactorContainer = default;

		[SerializeField]
		Button nextButton = default;
		[SerializeField]
		Button backButton = default;

		[SerializeField]
		Text luminanceLabel = default;
		[SerializeField]
		LuminanceTester luminanceTester = default;

		// main menu manager
		MenuManager menuManager;

		/// <summary>
		/// -1 marks setup mode; otherwise it indexes the luminance currently shown.
		/// </summary>
		int testIndex = -1;
		readonly List<double> luminances = new List<double>();

		#endregion
	}
}

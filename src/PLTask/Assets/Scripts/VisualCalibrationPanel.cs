using System.Linq;
using RALNOFEN.UI.Panels;
using RALNOFEN.Mathematics;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace PL
{
	/// <summary>
	/// the ingestion and presentation panel for visual calibration purposes
	/// </summary>
	public class VisualCalibrationPanel : SubFrame
	{
		#region Public Methods

		/// <summary>
		/// linking to the main menu for window control
		/// </summary>
		/// <param name="menuManager">the menu manager for the current scence</param>
		public void Initialize(MenuManager menuManager)
		{
			// This must be called before the luminance button is used, because menuManager is
			// otherwise null.
			this.menuManager = menuManager;
		}
		
		#endregion


		#region Private Implementation

		/// <summary>
		/// invoked when the first enables False->True
		/// </summary>
		private void Awake()
		{
			// bind UI actions
			resetValuesButton.onClick.AddListener(ResetButtonPressed);
			saveValuesButton.onClick.AddListener(SaveButtonPressed);
			luminanceButton.onClick.AddListener(LuminanceButtonPressed);
			distanceInputField.onEndEdit.AddListener(InputValueChanged);
			dpiInputField.onEndEdit.AddListener(InputValueChanged);
			// Cycles per degree only drives the gabor preview and is never submitted as a
			// calibration value.
			cyclesPerDegreeInputField.onEndEdit.AddListener(x=>UpdateGabors());
		}

		/// <summary>
		/// updates the UI with calibration labels and color tags indicating source values
		/// as well as reactively updating button states for active actions
		/// </summary>
		private void UpdateCalibrationSource()
		{
			switch (VisualCalibration.GetActiveSource())
			{
				case VisualCalibration.Source.Default:
					calibrationSourceText.text = "Default Values";
					calibrationSourceText.color = Theme.Interface.InternalTextNormal;
					resetValuesButton.GetComponentInChildren<Text>().text = "Reset";
					resetValuesButton.interactable = false;
					saveValuesButton.GetComponent<Image>().color = Color.white;
					saveValuesButton.interactable = false;
					break;
				case VisualCalibration.Source.Custom:
					calibrationSourceText.text = "Custom Values";
					calibrationSourceText.color = Theme.Interface.InternalTextNormal;
					resetValuesButton.GetComponentInChildren<Text>().text = "Reset";
					resetValuesButton.interactable = true;
					saveValuesButton.GetComponent<Image>().color = Color.white;
					saveValuesButton.interactable = false;
					break;
				case VisualCalibration.Source.Temp:
					calibrationSourceText.text = "Unsaved Values";
					calibrationSourceText.color = Theme.Interface.InternalTextHighlight;
					resetValuesButton.GetComponentInChildren<Text>().text = "Clear";
					resetValuesButton.interactable = true;
					saveValuesButton.GetComponent<Image>().color = Color.green;
					saveValuesButton.interactable = true;
					break;
				default:
					Debug.LogError($"Unexpected {nameof(VisualCalibration)}.{nameof(VisualCalibration.Source)}: " +
						$"{VisualCalibration.GetActiveSource()}");
					break;
			}
		}

		/// <summary>
		/// updates the display and parameters of the calibration gabors
		/// </summary>
		private void UpdateGabors()
		{
			// get the number of cycles per degree from the input field (or generate a default)
			double cpd;
			if (double.TryParse(cyclesPerDegreeInputField.text, out cpd))
			{
				if(cpd < .1 || cpd > 600)
				{
					// Out-of-range input is clamped to [0.1, 600] and written back, so the field
					// shows the value the gabors actually use.
					cpd = cpd.Clamp(.1, 600);
					cyclesPerDegreeInputField.text = cpd.ToString();
				}
			}
			else
			{
				// Unparseable or empty text falls back to DEFAULT_CPD, which is also written back
				// to the field.
				cpd = DEFAULT_CPD;
				cyclesPerDegreeInputField.text = cpd.ToString();
			}

			// calculate the spatial frequency of the gabor cycles
			float spatialFrequency = (float)(gabors[0].RectTransform.rect.width * cpd * VisualCalibration.GetDegreesPerPixel(VisualCalibration.Source.Temp));

			// update the gabors
			foreach (var gabor in gabors)
				gabor.SpatialFrequency = spatialFrequency;
		}

		/// <summary>
		/// clear the currently displayed calibration values
		/// </summary>
		private void ResetButtonPressed()
		{
			switch (VisualCalibration.GetActiveSource())
			{
				case VisualCalibration.Source.Custom:
					// Deleting a saved profile needs confirmation, while Temp values below are
					// dropped at once.
					ModalDialog.ShowSimpleModal(
						ModalDialog.Mode.YesNo, $"Delete Visual Calibration",
						$"Are you sure you want to delete your current Visual Calibration Profile?  This cannot be undone.",
						response =>
						{
							switch (response)
							{
								case ModalDialog.Response.Yes:
				  					VisualCalibration.DropCalibrationResults(VisualCalibration.Source.Custom);
									UpdateCalibrationSource();
									UpdateCalibrationDisplay();
									UpdateGabors();
									break;
								case ModalDialog.Response.No:
									break;
								default:
									Debug.LogError($"Unexpected {nameof(ModalDialog)}.{nameof(ModalDialog.Response)}: {response}");
									break;
							}
						});
					break;
				case VisualCalibration.Source.Temp:
					VisualCalibration.DropCalibrationResults(VisualCalibration.Source.Temp);
					UpdateCalibrationSource();
					UpdateCalibrationDisplay();
					UpdateGabors();
					break;
				// Reset is non-interactable while the source is Default, so reaching this branch
				// is unexpected.
				case VisualCalibration.Source.Default:
				default:
					Debug.LogError($"Unexpected {nameof(VisualCalibration)}.{nameof(VisualCalibration.Source)}: " +
						$"{VisualCalibration.GetActiveSource()}");
					break;
			}
		}

		/// <summary>
		/// save the currently displayed calibration values to be persisted between sessions
		/// </summary>
		private void SaveButtonPressed()
		{
			VisualCalibration.PushCalibrationValues();
			// Once values are pushed, the source changes, so the Save and Reset states must be
			// refreshed.
			UpdateCalibrationSource();
			UpdateGabors();
		}

		private void LuminanceButtonPressed()
		{
			menuManager.PushWindowState(MenuManager.WindowState.PL_Luminance);
		}

		/// <summary>
		/// refresh the input fields
		/// </summary>
		private void UpdateCalibrationDisplay()
		{
			var (distance, dpi) = VisualCalibration.GetActiveValues();
			distanceInputField.text = distance.ToString();
			dpiInputField.text = dpi.ToString();
		}

		/// <summary>
		/// capture UI values and pass to the calibration class for processing, then update stateful UI components
		/// </summary>
		private void InputValueChanged(string _)
		{
			// Active values are read before parsing so that an unparseable field can fall back to
			// the value currently in effect and show it again.
			var values = VisualCalibration.GetActiveValues();
			
			// dpi
			double dpi;
			if (!double.TryParse(dpiInputField.text, out dpi))
			{
				dpi = values.dpi;
				dpiInputField.text = dpi.ToString();
			}
			
			// distance
			double distance;
			if (!double.TryParse(distanceInputField.text, out distance))
			{
				distance = values.distanceToScreenMm;
				distanceInputField.text = distance.ToString();
			}

			// update temp calibration values
			if (VisualCalibration.SubmitTempValues(distance, dpi))
				UpdateCalibrationDisplay();

			// This runs whether or not the submit succeeded, because a submit can change the
			// active source to Temp and change degrees per pixel.
			UpdateCalibrationSource();
			UpdateGabors();
		}

		#endregion


		#region SubFrame Members

		public override void FocusAcquired()
		{
			// reset cpd value, generate new spatial frequency
			cyclesPerDegreeInputField.text = DEFAULT_CPD.ToString();
			// Cycles across the gabor width are its pixel width times degrees per pixel times
			// cycles per degree. For example, 256 px at 0.02 degrees per pixel spans 5.12 degrees,
			// and at 12 cpd that gives 61.44 cycles. Temp-source values are used, so unsaved edits
			// show up at once.
			float spatialFrequency = (float)(gabors[0].RectTransform.rect.width * DEFAULT_CPD * VisualCalibration.GetDegreesPerPixel(VisualCalibration.Source.Temp));

			// set initial gabor features, update calibration display and interaction indicator lights
			gabors[0].SetFeatures(1, 1, 0, 0, spatialFrequency);
			gabors[1].SetFeatures(1, .1f, 0, 0, spatialFrequency);
			gabors[2].SetFeatures(1, .01f, 0, 0, spatialFrequency);
			gabors[3].SetFeatures(1, .001f, 0, 0, spatialFrequency);
			UpdateCalibrationDisplay();
			UpdateCalibrationSource();
		}

		public override void FocusLost()
		{
			// always clear temp values upon losing focus
			VisualCalibration.DropCalibrationResults(VisualCalibration.Source.Temp);
		}

		#endregion


		#region Non-Public Fields

		[Header("Visual Calibration Panel UI"), SerializeField]
		InputField distanceInputField = default;
		[SerializeField]
		InputField dpiInputField = default;
		[SerializeField]
		Text calibrationSourceText = default;
		[SerializeField] 
		InputField cyclesPerDegreeInputField = default;
		[SerializeField]
		Button saveValuesButton = default;
		[SerializeField]
		Button resetValuesButton = default;
		[SerializeField]
		Button luminanceButton = default;

		[SerializeField]
		Gabor[] gabors = default;

		const double DEFAULT_CPD = 12;
		MenuManager menuManager;

		#endregion
	}
}

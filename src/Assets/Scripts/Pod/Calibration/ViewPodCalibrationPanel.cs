/*
 * Fills a calibration view panel from one of three sources: a single calibration profile, two
 * profiles compared, or validation results. Each source is wrapped in an IViewPodCalibration, and
 * a no-calibration view stands in whenever an input is null. Show swaps the view in and then runs
 * a chain. ShowFrequencies rebuilds the frequency list for the source chosen in the type dropdown.
 * ShowLevels then rebuilds the table rows and the largest error for the chosen frequency. The two
 * dropdown listeners rerun this chain from the matching step. The frequencies list is the shared
 * state that turns the frequency dropdown's index into a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio.Audiometry;
using UnityEngine;
using UnityEngine.UI;

namespace Pod
{
    /// <summary>
    /// Shows a pod calibration, two calibrations compared, or a validation: the date, the frequencies of the chosen
    /// source, one row a level at the chosen frequency, and the largest error.
    /// </summary>
    public class ViewPodCalibrationPanel : RALNOFEN.UI.Panels.ModePanel
    {
        [SerializeField]
        private ViewPodCalibrationObjects objects;

        private MenuManager menuManager;
        /// <summary>
        /// Starts as the empty view so the dropdown listeners have something to query before any
        /// View... call.
        /// </summary>
        private IViewPodCalibration calibration = new ViewNoPodCalibration();
        private readonly List<double> frequencies = new List<double>();

        /// <summary>
        /// The dropdown index is cast straight to the enum. Awake fills the options from
        /// Enum.GetNames, so index and value agree only while the enum's values run 0, 1, 2 and so
        /// on in order.
        /// </summary>
        private FrequencySource Source => (FrequencySource)objects.typeDropdown.value;

        public void Initialize(MenuManager menuManager)
        {
            this.menuManager = menuManager;
        }

        // The calibration to show comes with the window state (the View... methods); focus changes nothing.
        public override void FocusAcquired()
        {
        }

        public override void FocusLost()
        {
        }

        public void ViewSingleCalibration(CalibrationProfile profile)
        {
            Show(profile == null ? new ViewNoPodCalibration() : new ViewPodSingleCalibration(profile));
        }

        public void ViewCompareCalibration(CalibrationProfile profile, CalibrationProfile compareProfile)
        {
            Show(profile == null || compareProfile == null
                ? new ViewNoPodCalibration()
                : new ViewPodCompareCalibration(profile, compareProfile));
        }

        public void ViewValidation(ValidationResults results)
        {
            Show(results == null ? new ViewNoPodCalibration() : new ViewPodValidation(results));
        }

        private void Awake()
        {
            // The lambda reads menuManager when clicked, so Initialize must have run before the
            // back button is used.
            objects.backButton.onClick.AddListener(() => menuManager.PopWindowState());
            objects.typeDropdown.ClearOptions();
            objects.typeDropdown.AddOptions(Enum.GetNames(typeof(FrequencySource)).ToList());
            objects.typeDropdown.onValueChanged.AddListener(_ => ShowFrequencies());
            objects.frequencyDropdown.onValueChanged.AddListener(_ => ShowLevels());
        }

        private void Show(IViewPodCalibration view)
        {
            calibration = view;
            objects.calibrationDateText.text = view.GetCalibrationDate();
            ShowFrequencies();
        }

        private void ShowFrequencies()
        {
            frequencies.Clear();
            frequencies.AddRange(calibration.GetFrequencies(Source));
            objects.frequencyDropdown.ClearOptions();
            objects.frequencyDropdown.AddOptions(frequencies.Select(frequency => $"{frequency} Hz").ToList());
            ShowLevels();
        }

        private void ShowLevels()
        {
            // With no frequencies, the dropdown has no option to index, so 0.0 is passed to the
            // view instead.
            double frequency = frequencies.Count > 0 ? frequencies[objects.frequencyDropdown.value] : 0.0;

            foreach (Transform row in objects.tableContent)
            {
                Destroy(row.gameObject);
            }
            foreach ((string levelText, string dataText1, string dataText2) in calibration.GetLevels(Source, frequency))
            {
                GameObject row = Instantiate(objects.freqRowPrefab, objects.tableContent);
                row.GetComponentInChildren<Text>().text = $"{levelText}    {dataText1}    {dataText2}";
            }
            // F1 keeps one decimal; for example, 2.04 is shown as "2.0 dB".
            objects.largestErrorText.text = $"Largest error: {calibration.GetLargestError(Source, frequency):F1} dB";
        }
    }
}

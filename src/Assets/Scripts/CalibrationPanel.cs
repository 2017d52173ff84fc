/*
 * Drives a two-step calibration of the left and right audio channels. A single calibration
 * stimulus and its sound are built once in Awake; PlayTone copies the panel's current type,
 * channel, frequency and reference RMS onto the stimulus before streaming it. FocusAcquired resets
 * the panel, the Next button advances a None, Left, Right sequence, and the final press passes
 * both entered levels to Calibration.FinishCalibration. Playback end is reported through a
 * callback that only sets a flag, and Update then resets the Play button.
 */
using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Audiometry;
using Stimuli;
using Stimuli.CustomCalibration;
using Stimuli.Transforms;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using CalibrationSet = RALNOFEN.Audio.Audiometry.AudiometricCalibration.CalibrationSet;
using Tone = RALNOFEN.Audio.Calibration.Tone;

// Runs a calibration of the left and right output channels against measured levels.
public class CalibrationPanel : SubFrame {

    /// <summary>
    /// Progress through the run; MAX is a sentinel that is never displayed.
    /// </summary>
    private enum CalibrationState {
        None,
        Left,
        Right,
        MAX
    }

    /// <summary>
    /// Ending is set by the player's end notification and turned back into None in Update on the
    /// next frame.
    /// </summary>
    private enum PlaybackStatus {
        None,
        Playing,
        Ending,
        MAX
    }
    
    [Header("Engine References")] 
    [SerializeField] private RALNOFENClipPlayer clipPlayer;
    [SerializeField] private SettingsInnerPanel innerPanelManager;

    [Header("Calibration Panel UI")] 
    [SerializeField] private Text calibrationChannelText;
    [SerializeField] private Dropdown stimTypeDropdown;
    [SerializeField] private Dropdown stimFrequencyDropdown;
    [SerializeField] private InputField measuredLevelInputField;
    [SerializeField] private Button playToneButton;
    [SerializeField] private Button nextToneButton;
    [SerializeField] private Text nextToneText;
    [SerializeField] private Button cancelCalibrationButton;

    private CalibrationStimulus calibrationStim;
    private SoundBase calibrationSound;
    private CalibrationSet currentStimulusType = CalibrationSet.PuretoneLevel;
    private Tone currentCalibrationFrequency = Tone.T1000;
    private AudioChannel currentCalibrationChannel;
    private PlaybackStatus status;
    private CalibrationState state;

    /// <summary>
    /// Per-channel measured levels; InitiateCalibration overwrites them before the Left step, and
    /// they prefill the input field for each channel.
    /// </summary>
    private double levelLeft = 91;
    private double levelRight = 91;
    private void Awake() {
        // Built once and reused; later plays only change its properties and build a new stream
        // from calibrationSound.
        calibrationStim = new CalibrationStimulus {
            ApplyToTargetInterval = true,
            TransformCollection = new TransformCollection{ Transforms = new List<TransformBase>()}
        };
        calibrationSound = calibrationStim.ConstructSound();
        
        // Listeners
        playToneButton.onClick.AddListener(PlayToneButtonPressed);
        nextToneButton.onClick.AddListener(NextToneButtonPressed);
        cancelCalibrationButton.onClick.AddListener(CancelCalibrationButtonPressed);

        // Setup the stimulus type dropdown
        List<string> options = new List<string>();
        // Options are added in enum order starting at 0, so a dropdown index equals the
        // CalibrationSet value; the casts in OnStimTypeChanged depend on this.
        for (CalibrationSet set = 0; set < CalibrationSet.MAX; set++) {
            options.Add(Calibration.GetStimulusTypeName(set));
        }
        stimTypeDropdown.ClearOptions();
        stimTypeDropdown.AddOptions(options);
        stimTypeDropdown.value = (int) currentStimulusType;
        stimTypeDropdown.RefreshShownValue();
        stimTypeDropdown.onValueChanged.AddListener(OnStimTypeChanged);
        
        // Setup the stimulus freq dropdown
        List<string> freqOptions = new List<string>();
        // Same index-to-enum mapping for Tone, relied on by OnStimFrequencyChanged.
        for (Tone tone = 0; tone < Tone.MAX; tone++) {
            freqOptions.Add(Calibration.GetToneName(tone));
        }
        stimFrequencyDropdown.ClearOptions();
        stimFrequencyDropdown.AddOptions(freqOptions);
        stimFrequencyDropdown.value = (int) currentCalibrationFrequency;
        stimFrequencyDropdown.RefreshShownValue();
        stimFrequencyDropdown.onValueChanged.AddListener(OnStimFrequencyChanged);
        
        measuredLevelInputField.onEndEdit.AddListener(MeasuredLevelInputFinished);
    }

    public override void FocusAcquired() {
        // The field is set before the dropdown value because changing the dropdown value raises
        // onValueChanged; the handler then sees matching values and only refreshes the frequency
        // dropdown's interactable flag.
        currentStimulusType = CalibrationSet.PuretoneLevel;
        stimTypeDropdown.value = (int) currentStimulusType;
        stimTypeDropdown.RefreshShownValue();
        
        currentCalibrationFrequency = Tone.T1000;
        stimFrequencyDropdown.interactable = true;
        stimFrequencyDropdown.value = (int) currentCalibrationFrequency;
        stimFrequencyDropdown.RefreshShownValue();

        status = PlaybackStatus.None;
        playToneButton.GetComponentInChildren<Text>().text = "Play";
        // Routes the player's end-of-playback notice to PlaybackEnded for as long as the panel is
        // shown.
        clipPlayer.playbackEndedNotifier += PlaybackEnded;
        
        measuredLevelInputField.text = "";
        // Playing and entering levels stay disabled until Begin moves the run into the Left state.
        measuredLevelInputField.interactable = false;
        playToneButton.interactable = false;
        
        nextToneText.text = "Begin";
        nextToneButton.interactable = true;

        levelLeft = 89;
        levelRight = 89;

        state = CalibrationState.None;
    }

    public override void FocusLost() {
        StopTone();
        clipPlayer.Clear();
    }

    /// <summary>
    /// Switches to a channel step: it selects the output channel, prefills that channel's stored
    /// level, relabels the Next button, enables the controls and starts the tone.
    /// </summary>
    private void DisplayState(CalibrationState state) {
        this.state = state;
        
        switch (state) {
            case CalibrationState.Left: {
                currentCalibrationChannel = AudioChannel.Left;
                measuredLevelInputField.text = levelLeft.ToString();
                nextToneText.text = "Next";
                break;
            }
            case CalibrationState.Right: {
                currentCalibrationChannel = AudioChannel.Right;
                measuredLevelInputField.text = levelRight.ToString();
                nextToneText.text = "Finish";
                break;
            }
            default: {
                Debug.LogError($"Unexpected CalibrationState: {state}");
                // Returns before enabling any control or playing, so an unexpected state leaves
                // the panel unchanged.
                return;
            }
        }
        
        playToneButton.interactable = true;
        measuredLevelInputField.interactable = true;
        nextToneButton.interactable = true;
        
        calibrationChannelText.text = currentCalibrationChannel.ToString();
        
        PlayTone();
    }

    /// <summary>
    /// Toggles playback; when the status is None or Ending, pressing the button starts a new tone.
    /// </summary>
    private void PlayToneButtonPressed() {
        switch (status) {
            case PlaybackStatus.Playing: {
                StopTone();
                break;
            }
            default: {
                PlayTone();
                break;
            }
        }
    }

    private void StopTone() {
        clipPlayer.Stop();
        status = PlaybackStatus.None;
        playToneButton.GetComponentInChildren<Text>().text = "Play";
    }

    private void PlayTone() {
        calibrationStim.StimulusType = currentStimulusType;
        calibrationStim.PresentationChannel = currentCalibrationChannel;
        calibrationStim.StimulusFrequency = currentCalibrationFrequency;
        // Every play uses the same reference RMS, so the level entered by the user is the level
        // measured for this fixed output.
        calibrationStim.StimulusRMS = Calibration.ReferenceRMS;
        
        clipPlayer.PlayStream(calibrationSound.BuildStream());
        status = PlaybackStatus.Playing;
        playToneButton.GetComponentInChildren<Text>().text = "Stop";
    }

    // Per-Frame Update
    private void Update() {
        // Only the Ending to None change does any work here; the sentinel MAX falls to the error
        // branch.
        switch (status) {

            // Playback has ended, reset the play button.
            case PlaybackStatus.Ending: {
                status = PlaybackStatus.None;
                playToneButton.GetComponentInChildren<Text>().text = "Play";
                break;
            }
            default: {
                Debug.LogError($"Unexpected PlaybackStatus: {status}");
                break;
            }
            case PlaybackStatus.None:
            case PlaybackStatus.Playing:
                break;
        }
    }

    /// <summary>
    /// Begin fetches starting levels and enters Left. Next stores the Left value and enters Right.
    /// Finish stores the Right value, commits both and notifies the parent panel.
    /// </summary>
    private void NextToneButtonPressed() {
        switch (state) {
            case CalibrationState.None: {
                (double, double) newLevels = Calibration.InitiateCalibration();
                levelLeft = newLevels.Item1;
                levelRight = newLevels.Item2;
                DisplayState(CalibrationState.Left);
                break;
            }
            default: {
                StopTone();
                // The input has already been checked by MeasuredLevelInputFinished, which disables
                // this button for text that does not parse. For example, "88.5" keeps the button
                // enabled, while "abc" disables it before this line can run.
                double result = double.Parse(measuredLevelInputField.text);

                switch (state) {
                    case CalibrationState.Left: {
                        levelLeft = result;
                        DisplayState(CalibrationState.Right);
                        break;
                    }
                    case CalibrationState.Right: {
                        levelRight = result;
                        // Both channels are committed together only after the Right step; moving
                        // past Left stores the value but commits nothing.
                        Calibration.FinishCalibration(levelLeft, levelRight);
                        innerPanelManager.CalibrationRunFinished();
                        break;
                    }
                }
                break;
            }
        }
    }

    private void CancelCalibrationButtonPressed() {
        // Leaves without calling FinishCalibration, so the levels collected so far are not
        // applied.
        innerPanelManager.CalibrationRunFinished();
    }

    private void PlaybackEnded() {
        // Only sets a flag; the button label is reset later in Update.
        status = PlaybackStatus.Ending;
    }

    private void OnStimTypeChanged(int value) {
        // A callback that re-selects the current value does not restart playback.
        if ((int) currentStimulusType != value) {
            currentStimulusType = (CalibrationSet) value;
            if (status == PlaybackStatus.Playing) {
                clipPlayer.Stop();
                // Only the changed property is updated before rebuilding; channel, frequency and
                // RMS keep the values PlayTone last set.
                calibrationStim.StimulusType = currentStimulusType;
                clipPlayer.PlayStream(calibrationSound.BuildStream());
                status = PlaybackStatus.Playing;
            }
        }

        // Wideband has no single frequency, so the frequency choice is locked while that type is
        // selected.
        stimFrequencyDropdown.interactable = !(currentStimulusType == CalibrationSet.Wideband);
    }
    
    private void OnStimFrequencyChanged(int value) {
        if ((int) currentCalibrationFrequency != value) {
            currentCalibrationFrequency = (Tone) value;
            if (status == PlaybackStatus.Playing) {
                clipPlayer.Stop();
                calibrationStim.StimulusFrequency = currentCalibrationFrequency;
                clipPlayer.PlayStream(calibrationSound.BuildStream());
                status = PlaybackStatus.Playing;
            }
        }
    }

    private void MeasuredLevelInputFinished(string input) {
        // Gates the Next button on a parseable number, which protects the double.Parse call in
        // NextToneButtonPressed.
        nextToneButton.interactable = double.TryParse(input, out _);
    }
}

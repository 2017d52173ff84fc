/*
 * Runs a Unity panel that walks the user through calibrating, validating or mic-calibrating
 * headphone output using a Pod and a networked sound level meter. Buttons, modal callbacks and
 * async measurement methods never change the active state directly. Each writes a requested phase
 * into newPhase. Update applies that request through HandleNewPhase at the start of the next
 * frame, then polls the current phase for the completed flag or a stageTimer deadline. During
 * calibration, PrepareNextMeasurement steps through stimulus stages, frequencies and levels, and
 * each measurement adjusts output until the meter reading converges before storing the result in
 * AudiometricCalibration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Audiometry;
using RALNOFEN.Settings;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Utility;
using Integrations.SLM;
using Pod;
using Stimuli.CustomCalibration;
using Stimuli.Pod;
using Stimuli.Transforms;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sub-frame whose FocusAcquired and FocusLost are its entry and exit points. FocusAcquired resets
/// the procedure to Ready, and FocusLost stops sound and cancels any in-flight measurement.
/// </summary>
public class PodCalibrationPanel : SubFrame
{
    #region Fields

    /// <summary>
    /// Plays every calibration and validation stimulus. StopTone halts it after each meter reading,
    /// and FocusLost clears it.
    /// </summary>
    [Header("Engine References")]
    [SerializeField] private Stimuli.Pod.PodAwareClipPlayer clipPlayer;

    [Header("Calibration Panel UI")]
    [SerializeField] private Text calibrationChannelText;
    [SerializeField] private Text instructionsText;
    [SerializeField] private Button continueButton;
    [SerializeField] private Button cancelButton;
    [SerializeField] private Button micCalibrateButton;
    [SerializeField] private Text continueButtonText;
    [SerializeField] private Text cancelButtonText;
    /// <summary>
    /// Awake fills this with two channel names. The text of the selected option is passed to
    /// SoundLevelMeter.Connect.
    /// </summary>
    [SerializeField] private Dropdown slmChannelDropdown;
    /// <summary>
    /// The IP, user name and password fields appear only during the ConnectSLM phase. The code
    /// toggles their parent objects rather than the fields themselves.
    /// </summary>
    [SerializeField] private InputField ipInputField;
    [SerializeField] private InputField userNameInputField;
    [SerializeField] private InputField passwordInputField;
    /// <summary>
    /// Holds the reference level for mic calibration. MicCalibrationSetup writes 80 into it, and
    /// MicCalibrationReading parses it back.
    /// </summary>
    [SerializeField] private InputField micCalibrationInputField;

    [Header("Calibration Summary UI")]
    [SerializeField] private InputField calibrationErrorInputField;
    /// <summary>
    /// Lists only complete historic profiles, so a position here can differ from the historic
    /// index. calibrationIndexToHistoricIndexMap translates between the two.
    /// </summary>
    [SerializeField] private Dropdown calibrationFileDropdown;
    /// <summary>
    /// Lists every historic profile in order, so its value is passed straight to
    /// AudiometricCalibration as a historic index.
    /// </summary>
    [SerializeField] private Dropdown calibrationCompareFileDropdown;
    [SerializeField] private Text calibrationErrorText;
    [SerializeField] private Text comparisonErrorText;
    [SerializeField] private Text validationErrorText;
    [SerializeField] private Button viewCalibrationButton;
    [SerializeField] private Button viewComparisonButton;
    [SerializeField] private Button viewValidationButton;

    /// <summary>
    /// The tone and band stimuli are built once in Awake. The measurement methods change their
    /// frequency, band edges, channel and TargetRMS, then build a stream from the matching sound
    /// field, so each stimulus and sound must stay paired.
    /// </summary>
    private PodCalibrationTone calibrationToneStim;
    private SoundBase calibrationToneSound;
    private PodCalibrationBand calibrationBandStim;
    private SoundBase calibrationBandSound;
    /// <summary>
    /// Created when the ConnectSLM step passes its IP and credential checks. Every noise floor,
    /// ceiling and level reading goes through this instance.
    /// </summary>
    private SoundLevelMeter soundLevelMeter;
    /// <summary>
    /// Filled by Microphone.Start in the MicCalibrationRecording phase. HandleRecording reads it
    /// and then destroys it.
    /// </summary>
    private AudioClip recordingClip;
    /// <summary>
    /// Created on entering ConnectPod. It is cancelled, disposed and set to null on completion, on
    /// error and on focus loss. The async methods test it with "?. ... ?? true", so a null source
    /// counts as cancelled; this is how in-flight work learns that the procedure has ended.
    /// </summary>
    private CancellationTokenSource calibrationCancellationSource;

    /// <summary>
    /// Handshake between async work and Update. Each connect, measure or validate method sets it to
    /// false when it starts and true when it finishes, and Update advances only when it is true.
    /// </summary>
    private bool completed = false;
    /// <summary>
    /// The state that Update and the button handlers act on. It changes only at the end of
    /// HandleNewPhase.
    /// </summary>
    private Phase phase = Phase.Ready;
    /// <summary>
    /// Pending phase request, where MAX means none. It is written from handlers, dialog callbacks
    /// and async code, then applied and reset in HandleNewPhase.
    /// </summary>
    private Phase newPhase = Phase.MAX;
    /// <summary>
    /// Set by whichever button leaves Ready. It selects the route after the Pod connects and
    /// decides which partial results DisplayError drops.
    /// </summary>
    private CalibrationMode calibrationMode = CalibrationMode.MAX;
    /// <summary>
    /// Channel under test. HandleNewPhase sets it from whether the Left or Right measurement phase
    /// was entered.
    /// </summary>
    private AudioChannel currentCalibrationChannel;
    /// <summary>
    /// Stimulus stage within one channel pass. PrepareNextMeasurement and PrepareNextValidation
    /// advance it from Oscillator to Broadband.
    /// </summary>
    private CalibrationPhase calibrationPhase = CalibrationPhase.MAX;
    /// <summary>
    /// Index into toneFrequencies or bandFrequencies for the current stage. In validation it counts
    /// the points already started in that stage.
    /// </summary>
    private int frequencyIndex;
    /// <summary>
    /// Deadline in Time.time seconds. Update compares against it during connect, measurement and
    /// mic recording phases.
    /// </summary>
    private double stageTimer;

    /// <summary>
    /// Current level in dB HL. It is set to 105 before a stage so that the first step down of 5
    /// gives 100.
    /// </summary>
    private double stimulusLevel = 91;
    /// <summary>
    /// Meter readings at the current frequency, where NaN means not yet measured. Both are reset on
    /// every frequency change and at the start of each channel, then reused for all levels at that
    /// frequency.
    /// </summary>
    private double noiseFloorSPL = double.NaN;
    private double presentationCeilingSPL = double.NaN;

    /// <summary>
    /// Makes DisplayError show errorText as a plain message instead of logging it as an error. It
    /// is cleared once the message is shown.
    /// </summary>
    private bool errorIsCancellation;
    private string errorText = "";
    private string[] comPorts;
    
    /// <summary>
    /// Set by Initialize. The three view buttons push window states through it, so Initialize must
    /// run before they are pressed.
    /// </summary>
    private MenuManager menuManager;
    /// <summary>
    /// Chosen in PrepareMic. It stays null when no device name contains the filter text.
    /// </summary>
    private string microphoneName;

    /// <summary>
    /// Maps a position in calibrationFileDropdown to a historic profile index.
    /// InitializeCalibrationFileDropdown rebuilds it each time.
    /// </summary>
    private readonly Dictionary<int, int> calibrationIndexToHistoricIndexMap = new Dictionary<int, int>();
    /// <summary>
    /// Date of the chosen comparison profile, kept so that a rebuilt compare list can reselect the
    /// same profile by date. It holds the Unix epoch until a comparison is picked.
    /// </summary>
    private DateTime compareCalibrationDate = DateTime.UnixEpoch;

    /// <summary>
    /// Upper RMS limit for tone and band stimuli, about 1.118. Estimates above it skip the point.
    /// The ceiling probe plays at one tenth of it, 20 dB lower, which is why 20 is added back to
    /// that reading.
    /// </summary>
    private readonly double MAX_ALLOWED_RMS = 0.5 * Math.Sqrt(5);

    /// <summary>
    /// Cap on presentationCeilingSPL, so no target above 100 dB SPL is ever attempted.
    /// </summary>
    private const double MAX_LEVEL_SPL = 100;
    /// <summary>
    /// Sweep bounds in dB HL. Stepping down by 5 from 100 gives 100, 95, ... 5; the next step gives
    /// 0, which is below 1, so the sweep moves to the next frequency. That gives 20 levels per
    /// frequency.
    /// </summary>
    private const double LEVEL_LOWER_BOUND = 1;
    private const double LEVEL_UPPER_BOUND = 100;
    /// <summary>
    /// Also the margin a target must clear above the noise floor before it is measured.
    /// </summary>
    private const double LEVEL_STRIDE = 5;

    /// <summary>
    /// Timeouts in seconds. The 240 s measurement watchdog must exceed the 120 s convergence limit
    /// plus the noise floor and ceiling readings, or Update would fail a measurement that is still
    /// converging.
    /// </summary>
    private const double CONNECT_POD_TIMEOUT = 30;
    private const double CONNECT_SLM_TIMEOUT = 60;
    private const double MEASURE_SLM_TIMEOUT = 240;
    private const double CONVERGE_TIMEOUT = 120;
    /// <summary>
    /// Length in seconds of each meter reading.
    /// </summary>
    private const double MEASURE_SLM_TIME = 5;

    /// <summary>
    /// The single dB HL level played at every validation point.
    /// </summary>
    private const double VALIDATION_TEST_LEVEL = 80;

    private const double MIC_CALIBRATION_LEVEL = 80;
    /// <summary>
    /// A 5 s mono clip at 44100 Hz holds 220500 samples.
    /// </summary>
    private const int MIC_RECORD_TIME = 5;
    private const int MIC_FREQUENCY = 44100;

    private double micCalibrationLevel = MIC_CALIBRATION_LEVEL;
    /// <summary>
    /// Result of HandleRecording, passed to SubmitMicCalibrationOffset with the entered reference
    /// level.
    /// </summary>
    private double micMeasuredPower = double.NaN;

    #endregion

    #region Nested Definitions

    /// <summary>
    /// Fifteen frequencies used by the oscillator and pure tone stages. A stage ends when
    /// frequencyIndex reaches this array's length.
    /// </summary>
    private static readonly double[] toneFrequencies = new double[]
    {
        250,
        500,
        1000,
        1500,
        2000, 
        3000,
        4000,
        6000,
        8000,
        9000,
        10000,
        11200,
        12500,
        14000,
        16000
    };

    /// <summary>
    /// Centre frequencies for the narrowband stage. The band edges are derived from each value in
    /// the narrowband methods.
    /// </summary>
    private static readonly double[] bandFrequencies = new double[]
    {
        250,
        500,
        1000,
        1500,
        2000, 
        3000,
        4000,
        6000,
        8000,
        9000,
        10000,
        11200,
        12500,
        14000,
        16000
    };

    // ReSharper disable once UnusedMember.Local
    private enum CalibrationMode
    {
        /// <summary>
        /// MAX is the initial unset value. The other three values are set by the Calibrate,
        /// Validate and mic buttons.
        /// </summary>
        Validation,
        Calibration,
        MicCalibration,
        MAX
    }

    private enum CalibrationPhase
    {
        /// <summary>
        /// Declaration order is the order both sweep methods follow, passing from one stage to the
        /// next with goto case.
        /// </summary>
        Oscillator,
        PureTone,
        Narrowband,
        Broadband,
        MAX
    }

    // ReSharper disable once UnusedMember.Local
    private enum Phase
    {
        /// <summary>
        /// Order matters. The sweeps finish a channel with newPhase = phase + 1, so CalibrateLeft
        /// must come directly before CalibrationSetupRight, and CalibrateRight directly before
        /// CalibrationComplete. The validate phases follow the same pattern. MAX marks no pending
        /// request.
        /// </summary>
        Ready,
        ConnectPod,
        ConnectingPod,
        ConnectSLM,
        ConnectingSLM,
        CalibrationSetupLeft,
        CalibrateLeft,
        CalibrationSetupRight,
        CalibrateRight,
        CalibrationComplete,
        ValidationSetupLeft,
        ValidateLeft,
        ValidationSetupRight,
        ValidateRight,
        ValidationComplete,
        MicCalibrationSetup,
        MicCalibrationReading,
        MicCalibrationRecording,
        MicCalibrationComplete,
        DisplayError,
        MAX
    }

    #endregion

    #region Unity Messages

    /// <summary>
    /// Builds the reusable stimuli and wires every button, dropdown and input listener, so none of
    /// them is subscribed twice across focus changes.
    /// </summary>
    void Awake()
    {
        // Empty transform collections mean stimuli are built without extra transforms.
        // ApplyToTargetInterval is set the same way on both stimuli.
        this.calibrationToneStim = new PodCalibrationTone
        {
            ApplyToTargetInterval = true,
            TransformCollection = new TransformCollection {Transforms = new List<TransformBase>()}
        };
        this.calibrationToneSound = this.calibrationToneStim.ConstructSound();

        this.calibrationBandStim = new PodCalibrationBand
        {
            ApplyToTargetInterval = true,
            TransformCollection = new TransformCollection {Transforms = new List<TransformBase>()}
        };
        this.calibrationBandSound = this.calibrationBandStim.ConstructSound();

        this.cancelButton.onClick.AddListener(CancelButtonPressed);
        this.continueButton.onClick.AddListener(ContinueButtonPressed);
        this.micCalibrateButton.onClick.AddListener(MicCalibrateButtonPressed);

        // Both SLM channel options are created here rather than in the scene, and the first
        // channel is selected by default.
        this.slmChannelDropdown.ClearOptions();
        this.slmChannelDropdown.options.Add(new Dropdown.OptionData("Channel1"));
        this.slmChannelDropdown.options.Add(new Dropdown.OptionData("Channel2"));
        this.slmChannelDropdown.value = 0;
        this.slmChannelDropdown.RefreshShownValue();
        
        // onEndEdit fires once editing ends, so the threshold is parsed and rounded once rather
        // than on every keystroke.
        this.calibrationErrorInputField.onEndEdit.AddListener(CalibrationErrorChanged);
        this.calibrationFileDropdown.onValueChanged.AddListener(CalibrationFileChanged);
        this.calibrationCompareFileDropdown.onValueChanged.AddListener(CalibrationCompareFileChanged);
        
        this.viewCalibrationButton.onClick.AddListener(ViewCalibrationButtonPressed);
        this.viewComparisonButton.onClick.AddListener(ViewComparisonButtonPressed);
        this.viewValidationButton.onClick.AddListener(ViewValidationButtonPressed);
    }

    #endregion

    #region Event Handlers

    public void Initialize(MenuManager menuManager)
    {
        this.menuManager = menuManager;
    }

    /// <summary>
    /// Resets buttons and hidden fields. It sets both phase and newPhase to Ready so the next
    /// Update runs the Ready branch, which refreshes the summary area and enables Validate only
    /// when a calibration profile exists.
    /// </summary>
    public override void FocusAcquired()
    {
        this.continueButtonText.text = "Calibrate";
        this.continueButton.interactable = true;

        this.cancelButtonText.text = "Validate";
        this.cancelButton.interactable = true;

        phase = Phase.Ready;
        newPhase = Phase.Ready;
        errorText = "";
        errorIsCancellation = false;

        comPorts = PodManager.GetPorts();

        this.slmChannelDropdown.transform.parent.gameObject.SetActive(false);
        this.ipInputField.transform.parent.gameObject.SetActive(false);
        this.userNameInputField.transform.parent.gameObject.SetActive(false);
        this.passwordInputField.transform.parent.gameObject.SetActive(false);
        this.calibrationChannelText.transform.parent.gameObject.SetActive(false);
        this.micCalibrationInputField.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Tears down any running procedure: sound stops, pending async methods see a null cancellation
    /// source and exit, and raw calibration values gathered so far are dropped.
    /// </summary>
    public override void FocusLost()
    {
        StopTone();

        clipPlayer.Clear();

        calibrationCancellationSource?.Cancel();
        calibrationCancellationSource?.Dispose();
        calibrationCancellationSource = null;

        AudiometricCalibration.DropCalibrationResults(AudiometricCalibration.Source.Raw);
    }

    private void StopTone()
    {
        clipPlayer.Stop();
    }

    /// <summary>
    /// Runs once per frame. A pending phase request is committed first, then the current phase is
    /// checked for completion or timeout.
    /// </summary>
    private void Update()
    {
        // Must run before the switch. Entering a Calibrate or Validate phase sets completed to
        // true there, so the first measurement starts in the same frame.
        HandleNewPhase();

        switch (phase)
        {
            // The mic route skips the SLM because mic calibration uses only the local microphone.
            case Phase.ConnectingPod:
                if (completed) { if (calibrationMode == CalibrationMode.MicCalibration) { newPhase = Phase.MicCalibrationSetup; } else { newPhase = Phase.ConnectSLM; } }
                else if (Time.time > stageTimer) { errorText = string.Format("Failed to connect to Pod within {0} seconds", CONNECT_POD_TIMEOUT); newPhase = Phase.DisplayError; }
                break;

            // Both sides begin at the left channel setup. Which setup phase is used depends on
            // calibrationMode.
            case Phase.ConnectingSLM:
                if (completed)
                {
                    switch (calibrationMode)
                    {
                        case CalibrationMode.Validation:
                            newPhase = Phase.ValidationSetupLeft;
                            break;
                        case CalibrationMode.Calibration:
                            newPhase = Phase.CalibrationSetupLeft;
                            break;
                        case CalibrationMode.MicCalibration:
                            newPhase = Phase.CalibrationSetupLeft;
                            break;
                        default:
                            Debug.LogError(string.Format("Unexpected CalibrationMode: {0}", calibrationMode));
                            errorText = "Calibration Procedure Error";
                            newPhase = Phase.DisplayError;
                            break;
                    }
                }
                else if (Time.time > stageTimer)
                {
                    errorText =
                        $"Failed to connect to SLM within {CONNECT_SLM_TIMEOUT} seconds";
                    newPhase = Phase.DisplayError;
                }

                break;

            // A measurement method sets completed when it finishes, whether it stored a value or
            // skipped the point. The sweep then launches the next one. A 240 s stall stops the
            // tone and reports an error.
            case Phase.CalibrateLeft:
            case Phase.CalibrateRight:
                if (completed)
                {
                    PrepareNextMeasurement();
                }
                else if (Time.time > stageTimer)
                {
                    errorText = $"Failed to receive SLM response within timeout";
                    newPhase = Phase.DisplayError;
                    StopTone();
                }
                break;

            case Phase.ValidateLeft:
            case Phase.ValidateRight:
                if (completed)
                {
                    PrepareNextValidation();
                }
                else if (Time.time > stageTimer)
                {
                    errorText = $"Failed to receive SLM response within timeout";
                    newPhase = Phase.DisplayError;
                    StopTone();
                }
                break;

            // Recording length plus one second must pass before the clip is read.
            case Phase.MicCalibrationRecording:
                if (Time.time > stageTimer)
                {
                    newPhase = Phase.MicCalibrationComplete;
                }
                break;
            // These phases wait for a button press or a dialog callback, so there is nothing to
            // poll.
            case Phase.ValidationComplete:
                break;
            case Phase.Ready:
                break;
            case Phase.ConnectPod:
                break;
            case Phase.ConnectSLM:
                break;
            case Phase.CalibrationSetupLeft:
                break;
            case Phase.CalibrationSetupRight:
                break;
            case Phase.CalibrationComplete:
                break;
            case Phase.ValidationSetupLeft:
                break;
            case Phase.ValidationSetupRight:
                break;
            case Phase.MicCalibrationSetup:
                break;
            case Phase.MicCalibrationReading:
                break;
            case Phase.MicCalibrationComplete:
                break;
            case Phase.DisplayError:
                break;
            default:
                Debug.LogError($"Unexpected Calibration Phase: {phase}");
                break;
        }
    }

    /// <summary>
    /// Advances the procedure one user step. The meaning of the button depends on the current
    /// phase.
    /// </summary>
    private void ContinueButtonPressed()
    {
        // Disabled at once so a double press cannot launch a step twice. HandleNewPhase or a
        // failed input check turns it back on.
        this.continueButton.interactable = false;
        switch (phase)
        {
            // Continue reads "Calibrate" in Ready, so pressing it here starts a calibration.
            case Phase.Ready:
                newPhase = Phase.ConnectPod;
                calibrationMode = CalibrationMode.Calibration;
                break;

            // The 30 s deadline is set before the async connect starts, so Update can time it out.
            case Phase.ConnectPod:
                newPhase = Phase.ConnectingPod;
                stageTimer = Time.time + CONNECT_POD_TIMEOUT;
                ConnectPod();
                break;

            // The IP address and user name are trimmed, but the password is used as typed.
            case Phase.ConnectSLM:
                var slmIpAddress = this.ipInputField.text.Trim();
                var slmUserName = this.userNameInputField.text.Trim();
                var slmPassword = this.passwordInputField.text;
                // On bad input a warning dialog opens, the button is re-enabled, and the phase
                // stays ConnectSLM so the user can retry.
                if (!VerifyIPAddress(slmIpAddress))
                {
                    ModalDialog.ShowSimpleModal(
                        ModalDialog.Mode.WARNING, 
                        "IP Parsing Error",
                        "IP Address Not Valid.\nEnter SLM IP Address.");
                    this.continueButton.interactable = true;
                    break;
                }
                if (string.IsNullOrEmpty(slmUserName) || string.IsNullOrEmpty(slmPassword))
                {
                    ModalDialog.ShowSimpleModal(
                        ModalDialog.Mode.WARNING, 
                        "Credentials Not Provided",
                        "Sound Level Meter requires the web UserName and Password be provided.\n" +
                        "These are set in the device preferences.");
                    this.continueButton.interactable = true;
                    break;
                }
                // The SLMLogging setting is read once here, so changing it takes effect at the
                // next connection.
                soundLevelMeter = new SoundLevelMeter(
                    slmIpAddress, 
                    slmUserName, 
                    slmPassword, 
                    BaseSettingsMenu.GetSettingBool("SLMLogging"));
                newPhase = Phase.ConnectingSLM;
                stageTimer = Time.time + CONNECT_SLM_TIMEOUT;
                ConnectSLM();
                break;

            // Starts one calibration session for both channels. The right setup does not start
            // another, so left and right values go into the same session.
            case Phase.CalibrationSetupLeft:
                AudiometricCalibration.InitiateCalibration(RETSPLManager.GetRETSPL("DD450"));
                newPhase = Phase.CalibrateLeft;
                break;

            case Phase.CalibrationSetupRight:
                newPhase = Phase.CalibrateRight;
                break;

            case Phase.MicCalibrationSetup:
                newPhase = Phase.MicCalibrationReading;
                break;

            case Phase.CalibrationComplete:
                newPhase = Phase.Ready;
                break;

            // Validation is started once on the left setup and shared by both channels, in the
            // same way as calibration.
            case Phase.ValidationSetupLeft:
                AudiometricCalibration.InitiateValidation(RETSPLManager.GetRETSPL("DD450"));
                newPhase = Phase.ValidateLeft;
                break;

            case Phase.ValidationSetupRight:
                newPhase = Phase.ValidateRight;
                break;

            case Phase.ValidationComplete:
                newPhase = Phase.Ready;
                break;

            case Phase.MicCalibrationComplete:
                newPhase = Phase.Ready;
                break;

            // Finish after an error returns to Ready. Partial results were already dropped when
            // DisplayError was entered.
            case Phase.DisplayError:
                newPhase = Phase.Ready;
                break;

            // Phases not listed here, such as the running measurement phases, only log an error.
            // The Continue button is left disabled.
            default:
                Debug.LogError($"Unexpected Calibration Phase: {phase}");
                break;
        }
    }

    /// <summary>
    /// In Ready this button reads "Validate" and starts validation. In the connect, setup and
    /// measurement phases it asks for confirmation before cancelling.
    /// </summary>
    private void CancelButtonPressed()
    {
        switch (phase)
        {
            case Phase.Ready:
                newPhase = Phase.ConnectPod;
                calibrationMode = CalibrationMode.Validation;
                break;

            // Every connect phase shows the calibration wording, even in validation or mic mode,
            // because these cases come first.
            case Phase.ConnectPod:
            case Phase.ConnectingPod:
            case Phase.ConnectSLM:
            case Phase.ConnectingSLM:
            case Phase.CalibrationSetupLeft:
            case Phase.CalibrateLeft:
            case Phase.CalibrationSetupRight:
            case Phase.CalibrateRight:
                ModalDialog.ShowSimpleModal(
                    ModalDialog.Mode.TERTIARY, 
                    "Cancel Calibration?",
                    "Are you sure you want to cancel the current calibration procedure?",
                    response =>
                    {
                        switch (response)
                        {
                            // Confirming routes to DisplayError with the cancellation flag set.
                            // DisplayError then cancels the token, which ends any measurement in
                            // flight.
                            case ModalDialog.Response.PRIMARY:
                                errorText = "Calibration cancelled.";
                                errorIsCancellation = true;
                                newPhase = Phase.DisplayError;
                                break;
                            // The dismiss response leaves the procedure running.
                            case ModalDialog.Response.TERTIARY:
                                break;
                            default:
                                Debug.LogError($"Unexpected Modal Response: {response}");
                                break;
                        }
                    });
                break;

            case Phase.ValidationSetupLeft:
            case Phase.ValidateLeft:
            case Phase.ValidationSetupRight:
            case Phase.ValidateRight:
                ModalDialog.ShowSimpleModal(
                    ModalDialog.Mode.TERTIARY, 
                    "Cancel Validation?",
                    "Are you sure you want to cancel the current validation procedure?",
                    response =>
                    {
                        switch (response)
                        {
                            case ModalDialog.Response.PRIMARY:
                                errorText = "Validation cancelled.";
                                errorIsCancellation = true;
                                newPhase = Phase.DisplayError;
                                break;
                            case ModalDialog.Response.TERTIARY:
                                break;
                            default:
                                Debug.LogError($"Unexpected Modal Response: {response}");
                                break;
                        }
                    });
                break;

            // Mic calibration can be cancelled only before recording starts. In the later mic
            // phases the button is disabled.
            case Phase.MicCalibrationSetup:
                ModalDialog.ShowSimpleModal(
                    ModalDialog.Mode.TERTIARY, 
                    "Cancel Mic Calibration?",
                    "Are you sure you want to cancel the current mic calibration procedure?",
                    response =>
                    {
                        switch (response)
                        {
                            case ModalDialog.Response.PRIMARY:
                                errorText = "Mic Calibration cancelled.";
                                errorIsCancellation = true;
                                newPhase = Phase.DisplayError;
                                break;
                            case ModalDialog.Response.TERTIARY:
                                break;
                            default:
                                Debug.LogError($"Unexpected Modal Response: {response}");
                                break;
                        }
                    });
                break;

            // Reached from Ready-like phases where the button is disabled, or from completion
            // phases.
            default:
                Debug.LogError($"Unexpected Calibration Phase: {phase}");
                break;
        }
    }
    
    /// <summary>
    /// The calibration shown is whichever profile is currently selected in AudiometricCalibration.
    /// </summary>
    private void ViewCalibrationButtonPressed()
    {
        // Push the window state for viewing the calibration
        menuManager.PushWindowState(MenuManager.WindowState.Pod_ViewCalibration, scene =>
        {
            // Enable the Pod ViewCalibration SubMenus
            scene.GetMonoBehaviour<ViewPodCalibrationPanel>()
                .ViewSingleCalibration(AudiometricCalibration.GetCustomCalibration());
        });
    }
    
    private void ViewComparisonButtonPressed()
    {
        // The compare dropdown lists every historic profile, so its value is used directly as the
        // historic index.
        menuManager.PushWindowState(MenuManager.WindowState.Pod_ViewCalibration, scene =>
        {
            var calibration = AudiometricCalibration.GetCustomCalibration();
            var compare =
                AudiometricCalibration.GetHistoricCalibrationProfile(calibrationCompareFileDropdown.value);
            scene.GetMonoBehaviour<ViewPodCalibrationPanel>().ViewCompareCalibration(calibration, compare);
        });
    }
    
    private void ViewValidationButtonPressed()
    {
        menuManager.PushWindowState(MenuManager.WindowState.Pod_ViewCalibration, scene =>
        {
            scene.GetMonoBehaviour<ViewPodCalibrationPanel>()
                .ViewValidation(AudiometricCalibration.GetValidationResults());
        });
    }

    /// <summary>
    /// Not limited to Ready: pressing it requests ConnectPod and switches the mode to mic
    /// calibration. The button is disabled once ConnectPod is entered.
    /// </summary>
    private void MicCalibrateButtonPressed()
    {
        newPhase = Phase.ConnectPod;
        calibrationMode = CalibrationMode.MicCalibration;
    }

    #endregion

    #region Asynchronous Processes

    /// <summary>
    /// Runs in the background after Continue in ConnectPod. completed is cleared first so Update
    /// waits, and the outcome is reported only through completed, errorText and newPhase.
    /// </summary>
    private async void ConnectPod()
    {
        completed = false;

        // Any nonzero result will prevent the calibration process from continuing
        var result = await PodManager.Initialize();
        // Checked after the await, because the user may have confirmed a cancel while the Pod was
        // initializing. A null source counts as cancelled.
        if (calibrationCancellationSource?.IsCancellationRequested ?? true)
        {
            errorText = "Calibration cancelled.";
            errorIsCancellation = true;
        }
        else if (result == PodManager.InitializeResult.Pass)
        {
            completed = true;
        }
        else
        {
            errorText = PodManager.InitializeResultDescription(result);
        }
        
        // Calibration routine has failed for any of the acceptable reasons
        if (!completed)
        {
            newPhase = Phase.DisplayError;
        }
    }

    /// <summary>
    /// Connects to the SLM on the selected channel. A false result or a cancelled source both route
    /// to DisplayError with the same message.
    /// </summary>
    private async void ConnectSLM()
    {
        completed = false;

        // Any false result will prevent the calibration process from continuing
        completed = await soundLevelMeter.Connect(
            this.slmChannelDropdown.options[this.slmChannelDropdown.value].text, 
            calibrationCancellationSource.Token);
        
        
        // Calibration routine has failed for any of the acceptable reasons
        if (!completed || (calibrationCancellationSource?.IsCancellationRequested ?? true))
        {
            errorText = "Failed to connect to SLM";
            newPhase = Phase.DisplayError;
        }
    }

    /// <summary>
    /// Picks the next point of the calibration sweep. It steps the level down by 5; when the level
    /// falls below 1, it moves to the next frequency with fresh noise and ceiling readings, and
    /// after the last frequency it moves to the next stage.
    /// </summary>
    private void PrepareNextMeasurement()
    {
        switch (calibrationPhase)
        {
            case CalibrationPhase.Oscillator:
                // Example: 105 becomes 100 and is measured. After 20 calls the level is 5; the
                // next call gives 0, so the level resets to 100 at the next frequency.
                stimulusLevel -= LEVEL_STRIDE;
                if (stimulusLevel < LEVEL_LOWER_BOUND)
                {
                    stimulusLevel = LEVEL_UPPER_BOUND;

                    frequencyIndex += 1;
                    noiseFloorSPL = double.NaN;
                    presentationCeilingSPL = double.NaN;

                    // When the frequency index passes 14, the level is set to 105 and the next
                    // stage's case subtracts 5, so every stage starts at 100 dB HL.
                    if (frequencyIndex >= toneFrequencies.Length)
                    {
                        stimulusLevel = 105;
                        frequencyIndex = 0;
                        calibrationPhase = CalibrationPhase.PureTone;
                        goto case CalibrationPhase.PureTone;
                    }
                }

                MeasureOscillatorToneLevel(toneFrequencies[frequencyIndex], stimulusLevel);
                break;

            case CalibrationPhase.PureTone:
                stimulusLevel -= LEVEL_STRIDE;
                if (stimulusLevel < LEVEL_LOWER_BOUND)
                {
                    stimulusLevel = LEVEL_UPPER_BOUND;

                    frequencyIndex += 1;
                    noiseFloorSPL = double.NaN;
                    presentationCeilingSPL = double.NaN;


                    if (frequencyIndex >= toneFrequencies.Length)
                    {
                        stimulusLevel = 105;
                        frequencyIndex = 0;
                        calibrationPhase = CalibrationPhase.Narrowband;
                        goto case CalibrationPhase.Narrowband;
                    }
                }

                MeasureToneLevel(toneFrequencies[frequencyIndex], stimulusLevel);
                break;

            case CalibrationPhase.Narrowband:
                stimulusLevel -= LEVEL_STRIDE;
                if (stimulusLevel < LEVEL_LOWER_BOUND)
                {
                    stimulusLevel = LEVEL_UPPER_BOUND;

                    frequencyIndex += 1;
                    noiseFloorSPL = double.NaN;
                    presentationCeilingSPL = double.NaN;


                    if (frequencyIndex >= bandFrequencies.Length)
                    {
                        stimulusLevel = 105;
                        frequencyIndex = 0;
                        calibrationPhase = CalibrationPhase.Broadband;
                        goto case CalibrationPhase.Broadband;
                    }
                }

                MeasureNarrowbandLevel(bandFrequencies[frequencyIndex], stimulusLevel);
                break;

            // Broadband has no frequency list, so after its 20 levels the channel is done.
            case CalibrationPhase.Broadband:
                stimulusLevel -= LEVEL_STRIDE;
                if (stimulusLevel < LEVEL_LOWER_BOUND)
                {
                    stimulusLevel = LEVEL_UPPER_BOUND;

                    // Relies on the Phase order: CalibrateLeft + 1 is CalibrationSetupRight and
                    // CalibrateRight + 1 is CalibrationComplete.
                    newPhase = phase + 1;
                    break;
                }

                MeasureBroadbandLevel(stimulusLevel);
                break;

            default:
                Debug.LogError($"Unexpected Stimulus Phase: {phase}");
                errorText = $"Unexpected Stimulus Phase: {phase}";
                newPhase = Phase.DisplayError;
                break;
        }
    }

    /// <summary>
    /// Validation plays one point per frequency at 80 dB HL, then one broadband point, for each
    /// channel.
    /// </summary>
    private void PrepareNextValidation()
    {
        switch (calibrationPhase)
        {
            case CalibrationPhase.Oscillator:
                if (frequencyIndex >= toneFrequencies.Length)
                {
                    frequencyIndex = 0;
                    calibrationPhase = CalibrationPhase.PureTone;
                    goto case CalibrationPhase.PureTone;
                }
                // The async method clears completed before its first await, so incrementing the
                // index right after the call is safe; Update waits until it finishes.
                ValidateOscillatorToneLevel(toneFrequencies[frequencyIndex], VALIDATION_TEST_LEVEL);
                frequencyIndex += 1;
                break;

            case CalibrationPhase.PureTone:
                if (frequencyIndex >= toneFrequencies.Length)
                {
                    frequencyIndex = 0;
                    calibrationPhase = CalibrationPhase.Narrowband;
                    goto case CalibrationPhase.Narrowband;
                }
                ValidateToneLevel(toneFrequencies[frequencyIndex], VALIDATION_TEST_LEVEL);
                frequencyIndex += 1;
                break;

            case CalibrationPhase.Narrowband:
                if (frequencyIndex >= bandFrequencies.Length)
                {
                    frequencyIndex = 0;
                    calibrationPhase = CalibrationPhase.Broadband;
                    goto case CalibrationPhase.Broadband;
                }
                ValidateNarrowbandLevel(bandFrequencies[frequencyIndex], VALIDATION_TEST_LEVEL);
                frequencyIndex += 1;
                break;

            case CalibrationPhase.Broadband:
                // frequencyIndex was reset to 0 on entering this stage, so one broadband point is
                // played, and the next call ends the channel through phase + 1.
                if (frequencyIndex >= 1)
                {
                    newPhase = phase + 1;
                    break;
                }
                ValidateBroadbandLevel(VALIDATION_TEST_LEVEL);
                frequencyIndex += 1;
                break;

            default:
                Debug.LogError($"Unexpected Stimulus Phase: {phase}");
                errorText = $"Unexpected Stimulus Phase: {phase}";
                newPhase = Phase.DisplayError;
                break;
        }
    }

    private const int OSCILLATOR_DURATION_MS = 30000;
    /// <summary>
    /// Builds a 30 s oscillator presentation attenuated on the current channel, long enough to
    /// cover a 5 s meter reading.
    /// </summary>
    private OscillatorPresentation GetOscillatorPresentation(double frequency, double attenuation)
    {
        return new OscillatorPresentation.Builder(frequency)
            .DurationMS(OSCILLATOR_DURATION_MS)
            .Attenuation(currentCalibrationChannel, attenuation)
            .Build();
    }

    /// <summary>
    /// Finds the oscillator attenuation that produces the target SPL for one frequency and level.
    /// Noise floor and ceiling readings are taken once per frequency; the attenuation is then
    /// adjusted by the measured error until it falls within tolerance.
    /// </summary>
    private async void MeasureOscillatorToneLevel(double frequency, double levelHL)
    {
        instructionsText.text = $"Measuring Osc. {frequency}Hz, {levelHL}dB";

        completed = false;
        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;

        // The first level at a frequency reads the meter with no stimulus playing, giving the
        // noise floor.
        if (double.IsNaN(noiseFloorSPL))
        {
            noiseFloorSPL = await soundLevelMeter.GetToneLevelSPL(
                frequency, 
                MEASURE_SLM_TIME,
                calibrationCancellationSource.Token);
        }

        // The probe plays at 20 dB attenuation, and 20 is added to the reading to estimate full
        // output. Example: 75 dB SPL measured gives 95, and a reading of 85 gives 105, which is
        // capped at 100.
        if (double.IsNaN(presentationCeilingSPL))
        {
            await clipPlayer.PlayOscillatorStimulusAsync(GetOscillatorPresentation(frequency,  20));
            presentationCeilingSPL = 20 + await soundLevelMeter.GetToneLevelSPL(
                frequency,
                MEASURE_SLM_TIME,
                calibrationCancellationSource?.Token ?? new CancellationToken(true));
            presentationCeilingSPL = Math.Min(presentationCeilingSPL, MAX_LEVEL_SPL);
            StopTone();
            // A 200 ms pause after stopping lets the output go quiet before the next reading or
            // playback.
            await Task.Delay(200);

            // Cancellation is checked only after the awaited reading, so a cancel confirmed
            // mid-reading is acted on here.
            if (calibrationCancellationSource?.IsCancellationRequested ?? true)
            {
                errorText = "Failed to receive measurement from SLM";
                newPhase = Phase.DisplayError;
                return;
            }

        }

        var convergeTimeout = Time.time + CONVERGE_TIMEOUT;
        // Targets come from the Raw source, the set being built during this calibration.
        var targetLevelSPL = AudiometricCalibration.GetLevelSPL(
            AudiometricCalibration.Source.Raw, 
            frequency, 
            levelHL);

        // If the target level is within 5dB of the noise floor or above the presentation ceiling measurement is skipped
        if (targetLevelSPL - LEVEL_STRIDE <= noiseFloorSPL ||
            targetLevelSPL > presentationCeilingSPL)
        {
            Debug.Log($"Skipping {currentCalibrationChannel} Oscillator Tone {frequency}Hz, {levelHL}dB HL: Out Of Range ({noiseFloorSPL}, {presentationCeilingSPL})");
            completed = true;
            return;
        }

        Debug.Log($"Calibrating {currentCalibrationChannel} Oscillator Tone {frequency}Hz, {levelHL}dB HL. ({targetLevelSPL}dB SPL)");
        // Starts from AudiometricCalibration's estimate. A NaN estimate falls through the negative
        // check, because NaN comparisons are false, and is replaced by the fallback below.
        var estimateAttenuation = AudiometricCalibration.EstimateOscillatorAttenuation(
            AudiometricCalibration.Source.Raw, 
            frequency,
            levelHL,
            currentCalibrationChannel);
        // Tolerance is a ratio of the SPL target. Example: at 60 dB SPL, below 8000 Hz it accepts
        // 59.41 to 60.6; from 8000 Hz up it accepts 58.82 to 61.2.
        var range = frequency < 8000 ? 1.01 : 1.02;
        var converged = false;

        do
        {
            // Negative attenuation would mean amplification beyond full output, so the point is
            // skipped but counted as completed.
            if (estimateAttenuation < 0)
            {
                Debug.LogWarning($"Skipping calibration of {frequency}Hz, {levelHL}dB HL because it exceeds output");
                completed = true;
                return;
            }
            // Fallback guess. Example: 60 dB HL gives 40 dB of attenuation.
            if (double.IsNaN(estimateAttenuation))
            {
                estimateAttenuation = 100 - levelHL;
            }

            await clipPlayer.PlayOscillatorStimulusAsync(
                GetOscillatorPresentation(frequency, estimateAttenuation));

            var measuredLevelSPL = await soundLevelMeter.GetToneLevelSPL(
                frequency, 
                MEASURE_SLM_TIME,
                calibrationCancellationSource?.Token ?? new CancellationToken(true));

            StopTone();
            await Task.Delay(200);

            if (calibrationCancellationSource?.IsCancellationRequested ?? true)
            {
                errorText = "Failed to receive measurement from SLM";
                newPhase = Phase.DisplayError;
                return;
            }

            // A NaN reading fails both comparisons, so the loop keeps going instead of converging.
            if (measuredLevelSPL >= targetLevelSPL / range && measuredLevelSPL <= targetLevelSPL * range)
            {
                converged = true;
                break;
            }
            
            // Attenuation in dB moves by the measured error. Example: target 60, measured 63 gives
            // 3 dB more attenuation. A NaN reading makes the estimate NaN, which the next pass
            // resets to the fallback.
            estimateAttenuation += measuredLevelSPL - targetLevelSPL;
        }
        while (Time.time <= convergeTimeout);

        // The loop runs until Time.time passes the 120 s limit, checked after each pass of about
        // 5.2 s. A point that never converges is skipped and the sweep continues.
        if (!converged)
        {                
            Debug.LogWarning($"Skipping calibration of osc {frequency}Hz, {levelHL}dB HL because it failed to converge");
            completed = true;
            return;
        }
        else if (!double.IsNaN(estimateAttenuation))
        {
            Debug.Log($"Osc {frequency}Hz, {levelHL}dB HL -> Attenuation = {estimateAttenuation}");
            AudiometricCalibration.PushOscillatorCalibrationValue(levelHL, frequency, currentCalibrationChannel, estimateAttenuation);
        }

        completed = true;
    }

    /// <summary>
    /// Same convergence scheme as the oscillator method, but it adjusts the RMS of the streamed
    /// pure tone instead of an attenuation.
    /// </summary>
    private async void MeasureToneLevel(double frequency, double levelHL)
    {
        instructionsText.text = $"Measuring {frequency}Hz, {levelHL}dB";

        completed = false;
        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;

        this.calibrationToneStim.Frequency = frequency;
        this.calibrationToneStim.PresentationChannel = currentCalibrationChannel;

        if (double.IsNaN(noiseFloorSPL))
        {
            noiseFloorSPL = await soundLevelMeter.GetToneLevelSPL(
                frequency, 
                MEASURE_SLM_TIME,
                calibrationCancellationSource.Token);
        }

        if (double.IsNaN(presentationCeilingSPL))
        {
            // Plays at one tenth of the RMS limit, 20 dB below it, so 20 added to the reading
            // estimates the level at the limit.
            this.calibrationToneStim.TargetRMS = 0.1 * MAX_ALLOWED_RMS;
            await clipPlayer.PlayStreamAsync(calibrationToneSound.BuildStream(true));
            presentationCeilingSPL = 20 + await soundLevelMeter.GetToneLevelSPL(
                frequency,
                MEASURE_SLM_TIME,
                calibrationCancellationSource?.Token ?? new CancellationToken(true));
            presentationCeilingSPL = Math.Min(presentationCeilingSPL, MAX_LEVEL_SPL);
            StopTone();
            await Task.Delay(200);

            if (calibrationCancellationSource?.IsCancellationRequested ?? true)
            {
                errorText = "Failed to receive measurement from SLM";
                newPhase = Phase.DisplayError;
                return;
            }
        }

        var convergeTimeout = Time.time + CONVERGE_TIMEOUT;
        var targetLevelSPL = AudiometricCalibration.GetLevelSPL(
            AudiometricCalibration.Source.Raw, 
            frequency, 
            levelHL);

        // If the target level is within 5dB of the noise floor or above the presentation ceiling measurement is skipped
        if (targetLevelSPL - LEVEL_STRIDE <= noiseFloorSPL ||
            targetLevelSPL > presentationCeilingSPL)
        {
            Debug.Log($"Skipping {currentCalibrationChannel} Tone {frequency}Hz, {levelHL}dB HL: Out Of Range ({noiseFloorSPL}, {presentationCeilingSPL})");
            completed = true;
            return;
        }

        Debug.Log($"Calibrating {currentCalibrationChannel} Tone {frequency}Hz, {levelHL}dB HL. ({targetLevelSPL}dB SPL)");
        var estimateRMS = AudiometricCalibration.EstimateRMS(
            AudiometricCalibration.Source.Raw,
            AudiometricCalibration.CalibrationSet.PureTone,
            frequency,
            levelHL,
            currentCalibrationChannel);
        var range = frequency < 8000 ? 1.01 : 1.02;
        var converged = false;

        do
        {
            if (estimateRMS > MAX_ALLOWED_RMS)
            {
                Debug.LogWarning($"Skipping calibration of {frequency}Hz, {levelHL}dB HL because it exceeds output");
                completed = true;
                return;
            }
            if (double.IsNaN(estimateRMS))
            {
                // Scales the reference RMS by 20 dB per decade relative to the default level.
                // Example: 20 dB above the default level gives ten times the reference RMS.
                estimateRMS = Calibration.ReferenceRMS * Math.Pow(10, (levelHL - Calibration.DefaultLevel) / 20);
            }

            this.calibrationToneStim.TargetRMS = estimateRMS;
            await clipPlayer.PlayStreamAsync(calibrationToneSound.BuildStream(true));

            var measuredLevelSPL = await soundLevelMeter.GetToneLevelSPL(
                frequency, 
                MEASURE_SLM_TIME,
                calibrationCancellationSource?.Token ?? new CancellationToken(true));

            StopTone();
            await Task.Delay(200);

            if (calibrationCancellationSource?.IsCancellationRequested ?? true)
            {
                errorText = "Failed to receive measurement from SLM";
                newPhase = Phase.DisplayError;
                return;
            }

            if (measuredLevelSPL >= targetLevelSPL / range && measuredLevelSPL <= targetLevelSPL * range)
            {
                converged = true;
                break;
            }
            
            // Multiplicative correction for the dB error. Example: target 60, measured 54 gives a
            // factor of 10^(6/20), about 1.995.
            estimateRMS *= Math.Pow(10, (targetLevelSPL - measuredLevelSPL) / 20);
        }
        while (Time.time <= convergeTimeout);

        if (!converged)
        {                
            Debug.LogWarning($"Skipping calibration of {frequency}Hz, {levelHL}dB HL because it failed to converge");
            completed = true;
            return;
        }
        else if (!double.IsNaN(estimateRMS))
        {
            Debug.Log($"{frequency}Hz, {levelHL}dB HL -> RMS = {estimateRMS}");
            AudiometricCalibration.PushCalibrationValue(levelHL,
                AudiometricCalibration.CalibrationSet.PureTone, frequency, currentCalibrationChannel, estimateRMS);
        }

        completed = true;
    }

    /// <summary>
    /// Narrowband version of the pure tone convergence. The band is centred on the frequency, and
    /// the meter reads only that band.
    /// </summary>
    private async void MeasureNarrowbandLevel(double frequency, double levelHL)
    {
        instructionsText.text = $"Measuring Narrowband {frequency}Hz, {levelHL}dB";

        completed = false;
        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;

        // Below 8000 Hz the band is a third of an octave wide; from 8000 Hz up it is a sixth.
        // Example: 1000 Hz gives about 890.9 to 1122.5 Hz, and 10000 Hz gives about 9438.7 to
        // 10594.6 Hz.
        var bandMultiplier = frequency < 8000 ? Math.Pow(2, 1.0 / 6.0) : Math.Pow(2, 1.0 / 12.0);
        var lowerFrequency = frequency / bandMultiplier;
        var upperFrequency = frequency * bandMultiplier;

        this.calibrationBandStim.CenterFrequency = frequency;
        this.calibrationBandStim.LowerFrequency = lowerFrequency;
        this.calibrationBandStim.UpperFrequency = upperFrequency;
        this.calibrationBandStim.PresentationChannel = currentCalibrationChannel;


        // The noise floor is read over the same band edges the stimulus will use, so the floor and
        // the target are compared on the same band.
        if (double.IsNaN(noiseFloorSPL))
        {
            noiseFloorSPL = await soundLevelMeter.GetNarrowBandLevelSPL(
                lowerFrequency, 
                upperFrequency, 
                MEASURE_SLM_TIME,
                calibrationCancellationSource.Token);
        }

        if (double.IsNaN(presentationCeilingSPL))
        {
            this.calibrationBandStim.TargetRMS = 0.1 * MAX_ALLOWED_RMS;
            await clipPlayer.PlayStreamAsync(calibrationBandSound.BuildStream(true));
            presentationCeilingSPL = 20 + await soundLevelMeter.GetNarrowBandLevelSPL(
                lowerFrequency,
                upperFrequency,
                MEASURE_SLM_TIME,
                calibrationCancellationSource?.Token ?? new CancellationToken(true));
            presentationCeilingSPL = Math.Min(presentationCeilingSPL, MAX_LEVEL_SPL);
            StopTone();
            await Task.Delay(200);

            if (calibrationCancellationSource?.IsCancellationRequested ?? true)
            {
                errorText = "Failed to receive measurement from SLM";
                newPhase = Phase.DisplayError;
                return;
            }
        }

        var convergeTimeout = Time.time + CONVERGE_TIMEOUT;
        var targetLevelSPL = AudiometricCalibration.GetLevelSPL(
            AudiometricCalibration.Source.Raw, 
            frequency, 
            levelHL);

        // If the target level is within 5dB of the noise floor or above the presentation ceiling measurement is skipped
        if (targetLevelSPL - LEVEL_STRIDE <= noiseFloorSPL ||
            targetLevelSPL > presentationCeilingSPL)
        {
            Debug.Log($"Skipping {currentCalibrationChannel} Narrowband {frequency}Hz, {levelHL}dB HL: Out Of Range ({noiseFloorSPL}, {presentationCeilingSPL})");
            completed = true;
            return;
        }

        Debug.Log($"Calibrating {frequency}Hz, {levelHL}dB HL. ({targetLevelSPL}dB SPL)");
        var estimateRMS = AudiometricCalibration.EstimateRMS(
            AudiometricCalibration.Source.Raw,
            AudiometricCalibration.CalibrationSet.Narrowband,
            frequency,
            levelHL,
            currentCalibrationChannel);
        var range = frequency < 8000 ? 1.01 : 1.02;
        var converged = false;

        do
        {
            if (estimateRMS > MAX_ALLOWED_RMS)
            {
                completed = true;
                Debug.LogWarning($"Skipping calibration of {frequency}Hz, {levelHL}dB HL because it exceeds output");
                return;
            }
            if (double.IsNaN(estimateRMS))
            {
                estimateRMS = Calibration.ReferenceRMS * Math.Pow(10, (levelHL - Calibration.DefaultLevel) / 20);
            }

            this.calibrationBandStim.TargetRMS = estimateRMS;
            await clipPlayer.PlayStreamAsync(calibrationBandSound.BuildStream(true));

            var measuredLevelSPL = await soundLevelMeter.GetNarrowBandLevelSPL(
                lowerFrequency,
                upperFrequency,
                MEASURE_SLM_TIME,
                calibrationCancellationSource?.Token ?? new CancellationToken(true));

            StopTone();
            await Task.Delay(200);

            if (calibrationCancellationSource?.IsCancellationRequested ?? true)
            {
                errorText = "Failed to receive measurement from SLM";
                newPhase = Phase.DisplayError;
                return;
            }

            if (measuredLevelSPL >= targetLevelSPL / range && measuredLevelSPL <= targetLevelSPL * range)
            {
                converged = true;
                break;
            }
            
            estimateRMS *= Math.Pow(10, (targetLevelSPL - measuredLevelSPL) / 20);
        }
        while (Time.time <= convergeTimeout);

        if (!converged)
        {                
            Debug.LogWarning($"Skipping calibration of {frequency}Hz, {levelHL}dB HL because it failed to converge");
            completed = true;
            return;
        }
        else if (!double.IsNaN(estimateRMS))
        {
            AudiometricCalibration.PushCalibrationValue(levelHL,
                AudiometricCalibration.CalibrationSet.Narrowband, frequency, currentCalibrationChannel, estimateRMS);
        }

        completed = true;
    }

    /// <summary>
    /// Broadband convergence over a fixed 2000 to 14000 Hz band. The dB HL to SPL conversion and
    /// the stored calibration are both keyed to 2000 Hz.
    /// </summary>
    private async void MeasureBroadbandLevel(double levelHL)
    {
        instructionsText.text = $"Measuring Broadband {levelHL}dB";

        completed = false;
        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;

        
        // A NaN centre frequency is set here together with explicit band edges, unlike the
        // narrowband case.
        this.calibrationBandStim.CenterFrequency = double.NaN;
        this.calibrationBandStim.LowerFrequency = 2000;
        this.calibrationBandStim.UpperFrequency = 14000;
        this.calibrationBandStim.PresentationChannel = currentCalibrationChannel;

        if (double.IsNaN(noiseFloorSPL))
        {
            noiseFloorSPL = await soundLevelMeter.GetBroadBandLevelSPL(
                MEASURE_SLM_TIME,
                calibrationCancellationSource.Token);
        }

        if (double.IsNaN(presentationCeilingSPL))
        {
            this.calibrationBandStim.TargetRMS = 0.1 * MAX_ALLOWED_RMS;
            await clipPlayer.PlayStreamAsync(calibrationBandSound.BuildStream(true));
            presentationCeilingSPL = 20 + await soundLevelMeter.GetBroadBandLevelSPL(
                MEASURE_SLM_TIME,
                calibrationCancellationSource?.Token ?? new CancellationToken(true));
            presentationCeilingSPL = Math.Min(presentationCeilingSPL, MAX_LEVEL_SPL);
            StopTone();
            await Task.Delay(200);

            if (calibrationCancellationSource?.IsCancellationRequested ?? true)
            {
                errorText = "Failed to receive measurement from SLM";
                newPhase = Phase.DisplayError;
                return;
            }
        }

        var convergeTimeout = Time.time + CONVERGE_TIMEOUT;
        var targetLevelSPL = AudiometricCalibration.GetLevelSPL(
            AudiometricCalibration.Source.Raw, 
            2000, 
            levelHL);

        // If the target level is within 5dB of the noise floor or above the presentation ceiling measurement is skipped
        if (targetLevelSPL - LEVEL_STRIDE <= noiseFloorSPL ||
            targetLevelSPL > presentationCeilingSPL)
        {
            Debug.Log($"Skipping {currentCalibrationChannel} Broadband, {levelHL}dB HL: Out Of Range ({noiseFloorSPL}, {presentationCeilingSPL})");
            completed = true;
            return;
        }

        var estimateRMS = AudiometricCalibration.EstimateRMS(
            AudiometricCalibration.Source.Raw,
            AudiometricCalibration.CalibrationSet.Broadband,
            2000,
            levelHL,
            currentCalibrationChannel);
        // A fixed tolerance is used because there is no single frequency to choose a range from.
        const double range = 1.01;
        var converged = false;

        do
        {
            if (estimateRMS > MAX_ALLOWED_RMS)
            {
                completed = true;
                Debug.LogWarning($"Skipping calibration of broadband, {levelHL}dB HL because it exceeds output");
                return;
            }
            if (double.IsNaN(estimateRMS))
            {
                estimateRMS = Calibration.ReferenceRMS * Math.Pow(10, (levelHL - Calibration.DefaultLevel) / 20);
            }

            this.calibrationBandStim.TargetRMS = estimateRMS;
            await clipPlayer.PlayStreamAsync(calibrationBandSound.BuildStream(true));

            var measuredLevelSPL = await soundLevelMeter.GetBroadBandLevelSPL(
                MEASURE_SLM_TIME,
                calibrationCancellationSource?.Token ?? new CancellationToken(true));

            StopTone();
            await Task.Delay(200);

            if (calibrationCancellationSource?.IsCancellationRequested ?? true)
            {
                errorText = "Failed to receive measurement from SLM";
                newPhase = Phase.DisplayError;
                return;
            }

            if (measuredLevelSPL >= targetLevelSPL / range && measuredLevelSPL <= targetLevelSPL * range)
            {
                converged = true;
                break;
            }
            
            estimateRMS *= Math.Pow(10, (targetLevelSPL - measuredLevelSPL) / 20);
        }
        while (Time.time <= convergeTimeout);

        if (!converged)
        {                
            Debug.LogWarning($"Skipping calibration of Broadband, {levelHL}dB HL because it failed to converge");
            completed = true;
            return;
        }
        else if (!double.IsNaN(estimateRMS))
        {
            AudiometricCalibration.PushCalibrationValue(levelHL,
                AudiometricCalibration.CalibrationSet.Broadband, 2000, currentCalibrationChannel, estimateRMS);
        }

        completed = true;
    }

    /// <summary>
    /// Validation differs from calibration: it plays once at the attenuation the stored calibration
    /// predicts, and records the measured level converted back to dB HL for comparison.
    /// </summary>
    private async void ValidateOscillatorToneLevel(double frequency, double levelHL)
    {
        instructionsText.text = $"Validating Osc {frequency}Hz, {levelHL}dB";

        completed = false;
        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;

        this.calibrationToneStim.Frequency = frequency;
        this.calibrationToneStim.PresentationChannel = currentCalibrationChannel;

        // Uses the PureTone source, not the Raw source used while calibrating, so the check runs
        // against the stored calibration.
        var targetLevelSPL = AudiometricCalibration.GetLevelSPL(
            AudiometricCalibration.Source.PureTone, 
            frequency, 
            levelHL);

        Debug.Log($"Validating {currentCalibrationChannel} Tone {frequency}Hz, {levelHL}dB HL. ({targetLevelSPL}dB SPL)");
        
        var expectedAttenuation = AudiometricCalibration.EstimateOscillatorAttenuation(
            AudiometricCalibration.Source.PureTone,
            frequency,
            levelHL,
            currentCalibrationChannel);

        // A point the calibration cannot reach is skipped and logged, and the sweep moves on.
        if (expectedAttenuation < 0)
        {
            completed = true;
            Debug.LogWarning($"Skipping validation of {frequency}Hz, {levelHL}dB HL because it exceeds output");
            return;
        }

        await clipPlayer.PlayOscillatorStimulusAsync(
            GetOscillatorPresentation(frequency, expectedAttenuation));

        var measuredLevelSPL = await soundLevelMeter.GetToneLevelSPL(
            frequency, 
            MEASURE_SLM_TIME,
            calibrationCancellationSource?.Token ?? new CancellationToken(true));

        StopTone();
        await Task.Delay(200);

        if (calibrationCancellationSource?.IsCancellationRequested ?? true)
        {
            errorText = "Failed to receive measurement from SLM";
            newPhase = Phase.DisplayError;
            return;
        }

        // A NaN reading stores nothing, but completed is still set, so the sweep continues.
        if (!double.IsNaN(measuredLevelSPL))
        {
            var measuredLevelHL = AudiometricCalibration.GetLevelHL(
                AudiometricCalibration.Source.PureTone, 
                frequency, 
                measuredLevelSPL);
            
            Debug.Log($"Osc {frequency}Hz, {levelHL}dB HL, Expected Attenuation = {expectedAttenuation} -> {measuredLevelHL}dB HL");

            AudiometricCalibration.PushOscillatorValidationValue(
                levelHL, 
                frequency, 
                currentCalibrationChannel, 
                expectedAttenuation, 
                measuredLevelHL);
        }

        completed = true;
    }

    /// <summary>
    /// Plays the pure tone at the RMS that the PureTone calibration predicts, and stores the
    /// measured dB HL next to that RMS.
    /// </summary>
    private async void ValidateToneLevel(double frequency, double levelHL)
    {
        instructionsText.text = $"Validating {frequency}Hz, {levelHL}dB";

        completed = false;
        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;

        this.calibrationToneStim.Frequency = frequency;
        this.calibrationToneStim.PresentationChannel = currentCalibrationChannel;

        var targetLevelSPL = AudiometricCalibration.GetLevelSPL(
            AudiometricCalibration.Source.PureTone, 
            frequency, 
            levelHL);

        Debug.Log($"Validating {currentCalibrationChannel} Tone {frequency}Hz, {levelHL}dB HL. ({targetLevelSPL}dB SPL)");
        
        var expectedRMS = AudiometricCalibration.EstimateRMS(
            AudiometricCalibration.Source.PureTone,
            AudiometricCalibration.CalibrationSet.PureTone,
            frequency,
            levelHL,
            currentCalibrationChannel);

        // NaN also passes this check, since the comparison is false, and would be played as the
        // target RMS.
        if (expectedRMS > MAX_ALLOWED_RMS)
        {
            completed = true;
            Debug.LogWarning($"Skipping validation of {frequency}Hz, {levelHL}dB HL because it exceeds output");
            return;
        }

        this.calibrationToneStim.TargetRMS = expectedRMS;
        await clipPlayer.PlayStreamAsync(calibrationToneSound.BuildStream(true));

        var measuredLevelSPL = await soundLevelMeter.GetToneLevelSPL(
            frequency, 
            MEASURE_SLM_TIME,
            calibrationCancellationSource?.Token ?? new CancellationToken(true));

        StopTone();
        await Task.Delay(200);

        if (calibrationCancellationSource?.IsCancellationRequested ?? true)
        {
            errorText = "Failed to receive measurement from SLM";
            newPhase = Phase.DisplayError;
            return;
        }

        if (!double.IsNaN(measuredLevelSPL))
        {
            var measuredLevelHL = AudiometricCalibration.GetLevelHL(
                AudiometricCalibration.Source.PureTone, 
                frequency, 
                measuredLevelSPL);
            
            Debug.Log($"{frequency}Hz, {levelHL}dB HL, Expected RMS = {expectedRMS} -> {measuredLevelHL}dB HL");

            AudiometricCalibration.PushValidationValue(
                levelHL, 
                AudiometricCalibration.CalibrationSet.PureTone, 
                frequency, 
                currentCalibrationChannel, 
                expectedRMS, 
                measuredLevelHL);
        }

        completed = true;
    }

    /// <summary>
    /// Narrowband validation with the same band edge rule as calibration. Measured SPL is converted
    /// with the PureTone source at the centre frequency.
    /// </summary>
    private async void ValidateNarrowbandLevel(double frequency, double levelHL)
    {
        instructionsText.text = $"Validating Narrowband {frequency}Hz, {levelHL}dB";

        completed = false;
        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;

        var bandMultiplier = frequency < 8000 ? Math.Pow(2, 1.0 / 6.0) : Math.Pow(2, 1.0 / 12.0);
        var lowerFrequency = frequency / bandMultiplier;
        var upperFrequency = frequency * bandMultiplier;

        this.calibrationBandStim.CenterFrequency = frequency;
        this.calibrationBandStim.LowerFrequency = lowerFrequency;
        this.calibrationBandStim.UpperFrequency = upperFrequency;
        this.calibrationBandStim.PresentationChannel = currentCalibrationChannel;

        var targetLevelSPL = AudiometricCalibration.GetLevelSPL(
            AudiometricCalibration.Source.PureTone, 
            frequency, 
            levelHL);

        Debug.Log($"Validating {frequency}Hz, {levelHL}dB HL. ({targetLevelSPL}dB SPL)");
        
        var expectedRMS = AudiometricCalibration.EstimateRMS(
            AudiometricCalibration.Source.PureTone,
            AudiometricCalibration.CalibrationSet.Narrowband,
            frequency,
            levelHL,
            currentCalibrationChannel);

        if (expectedRMS > MAX_ALLOWED_RMS)
        {
            completed = true;
            Debug.LogWarning($"Skipping validation of {frequency}Hz, {levelHL}dB HL because it exceeds output");
            return;
        }

        this.calibrationBandStim.TargetRMS = expectedRMS;
        await clipPlayer.PlayStreamAsync(calibrationBandSound.BuildStream(true));

        var measuredLevelSPL = await soundLevelMeter.GetNarrowBandLevelSPL(
            lowerFrequency,
            upperFrequency,
            MEASURE_SLM_TIME,
            calibrationCancellationSource?.Token ?? new CancellationToken(true));

        StopTone();
        await Task.Delay(200);

        if (calibrationCancellationSource?.IsCancellationRequested ?? true)
        {
            errorText = "Failed to receive measurement from SLM";
            newPhase = Phase.DisplayError;
            return;
        }

        if (!double.IsNaN(measuredLevelSPL))
        {
            var measuredLevelHL = AudiometricCalibration.GetLevelHL(
                AudiometricCalibration.Source.PureTone, 
                frequency, 
                measuredLevelSPL);

            AudiometricCalibration.PushValidationValue(
                levelHL, 
                AudiometricCalibration.CalibrationSet.Narrowband, 
                frequency, 
                currentCalibrationChannel, 
                expectedRMS, 
                measuredLevelHL);
        }

        completed = true;
    }

    /// <summary>
    /// Single broadband validation point over 2000 to 14000 Hz. Its dB HL conversions use 2000 Hz,
    /// matching how the broadband calibration was stored.
    /// </summary>
    private async void ValidateBroadbandLevel(double levelHL)
    {
        instructionsText.text = $"Validating Broadband {levelHL}dB";

        completed = false;
        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;

        
        this.calibrationBandStim.CenterFrequency = double.NaN;
        this.calibrationBandStim.LowerFrequency = 2000;
        this.calibrationBandStim.UpperFrequency = 14000;
        this.calibrationBandStim.PresentationChannel = currentCalibrationChannel;

        var targetLevelSPL = AudiometricCalibration.GetLevelSPL(
            AudiometricCalibration.Source.PureTone, 
            2000, 
            levelHL);

        Debug.Log($"Validating Broadband, {levelHL}dB HL. ({targetLevelSPL}dB SPL)");
        
        var expectedRMS = AudiometricCalibration.EstimateRMS(
            AudiometricCalibration.Source.PureTone,
            AudiometricCalibration.CalibrationSet.Broadband,
            2000,
            levelHL,
            currentCalibrationChannel);

        if (expectedRMS > MAX_ALLOWED_RMS)
        {
            completed = true;
            Debug.LogWarning($"Skipping validation of broadband, {levelHL}dB HL because it exceeds output");
            return;
        }

        this.calibrationBandStim.TargetRMS = expectedRMS;
        await clipPlayer.PlayStreamAsync(calibrationBandSound.BuildStream(true));

        var measuredLevelSPL = await soundLevelMeter.GetBroadBandLevelSPL(
            MEASURE_SLM_TIME,
            calibrationCancellationSource?.Token ?? new CancellationToken(true));

        StopTone();
        await Task.Delay(200);

        if (calibrationCancellationSource?.IsCancellationRequested ?? true)
        {
            errorText = "Failed to receive measurement from SLM";
            newPhase = Phase.DisplayError;
            return;
        }

        if (!double.IsNaN(measuredLevelSPL))
        {
            var measuredLevelHL = AudiometricCalibration.GetLevelHL(
                AudiometricCalibration.Source.PureTone, 
                2000, 
                measuredLevelSPL);

            AudiometricCalibration.PushValidationValue(
                levelHL, 
                AudiometricCalibration.CalibrationSet.Broadband, 
                2000, 
                currentCalibrationChannel, 
                expectedRMS, 
                measuredLevelHL);
        }

        completed = true;
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Applies one pending phase request: it sets up UI and state for the new phase, then commits
    /// it. Returning early from a branch leaves the request pending, so that branch runs again on
    /// the next frame.
    /// </summary>
    private void HandleNewPhase()
    {
        if (newPhase == Phase.MAX)
        {
            return;
        }

        switch (newPhase)
        {
            case Phase.Ready:
                instructionsText.text = "Press a button to initiate calibration";
                this.continueButton.interactable = true;
                continueButtonText.text = "Calibrate";
                // Validate is offered only when a calibration profile exists to validate against.
                this.cancelButton.interactable = AudiometricCalibration.HasCalibrationProfile();
                cancelButtonText.text = "Validate";
                this.micCalibrateButton.interactable = true;

                this.slmChannelDropdown.transform.parent.gameObject.SetActive(false);
                this.ipInputField.transform.parent.gameObject.SetActive(false);
                this.userNameInputField.transform.parent.gameObject.SetActive(false);
                this.passwordInputField.transform.parent.gameObject.SetActive(false);

                InitializeCalibrationSummaryUI();
                break;

            case Phase.ConnectPod:
                // A fresh token source is made for each run. It lives until completion, error or
                // focus loss.
                calibrationCancellationSource = new CancellationTokenSource();
                instructionsText.text = "Connect Pod";
                this.continueButton.interactable = true;
                continueButtonText.text = "Continue";
                this.cancelButton.interactable = true;
                cancelButtonText.text = "Cancel";
                this.micCalibrateButton.interactable = false;

                ShowCalibrationSummaryControls(false);
                break;

            case Phase.ConnectSLM:
                
                this.slmChannelDropdown.transform.parent.gameObject.SetActive(true);
                this.ipInputField.transform.parent.gameObject.SetActive(true);
                this.userNameInputField.transform.parent.gameObject.SetActive(true);
                this.passwordInputField.transform.parent.gameObject.SetActive(true);
                
                instructionsText.text = "Connect SLM and enter IP Address";
                this.continueButton.interactable = true;
                continueButtonText.text = "Continue";

                ShowCalibrationSummaryControls(false);
                break;

            case Phase.ConnectingPod:
                instructionsText.text = "Connecting to Pod";
                break;

            case Phase.ConnectingSLM:
                instructionsText.text = "Connecting to SLM";
                
                this.slmChannelDropdown.transform.parent.gameObject.SetActive(false);
                this.ipInputField.transform.parent.gameObject.SetActive(false);
                this.userNameInputField.transform.parent.gameObject.SetActive(false);
                this.passwordInputField.transform.parent.gameObject.SetActive(false);
                break;

            case Phase.CalibrationSetupLeft:
            case Phase.ValidationSetupLeft:
                instructionsText.text = "Prepare Left (Black) headphone";
                this.continueButton.interactable = true;
                continueButtonText.text = "Continue";
                // The channel label is shown at each setup step and hidden at completion or error.
                this.calibrationChannelText.transform.parent.gameObject.SetActive(true);
                this.calibrationChannelText.text = "Left";
                break;

            case Phase.CalibrationSetupRight:
            case Phase.ValidationSetupRight:
                instructionsText.text = "Prepare Right (Red) headphone";
                this.continueButton.interactable = true;
                continueButtonText.text = "Continue";
                this.calibrationChannelText.transform.parent.gameObject.SetActive(true);
                this.calibrationChannelText.text = "Right";
                break;

            case Phase.CalibrationComplete:
                
                // Finalized before the token is cancelled, so the results are stored before the
                // run is torn down.
                AudiometricCalibration.FinalizeCalibrationResults();

                instructionsText.text = "Complete";
                this.calibrationChannelText.transform.parent.gameObject.SetActive(false);
                this.continueButton.interactable = true;
                continueButtonText.text = "Continue";
                
                calibrationCancellationSource?.Cancel();
                calibrationCancellationSource?.Dispose();
                calibrationCancellationSource = null;

                // OK on the dialog returns to Ready, as Continue does in this phase.
                ModalDialog.ShowCustomSimpleModal(
                    "Calibration Complete", 
                    "Calibration completed successfully.", 
                    "OK", 
                    "",
                    "",
                    _ =>
                    {
                        newPhase = Phase.Ready;
                    });

                break;

            case Phase.CalibrateLeft:
            case Phase.CalibrateRight:
                // Resets all sweep state for the new channel. The oscillator stage starts again at
                // the first frequency, and the noise floor and ceiling are re-read.
                currentCalibrationChannel = newPhase == Phase.CalibrateLeft ? AudioChannel.Left : AudioChannel.Right;
                noiseFloorSPL = double.NaN;
                presentationCeilingSPL = double.NaN;
                calibrationPhase = CalibrationPhase.Oscillator;
                frequencyIndex = 0;
                // Setting 105 here means the first decrement gives 100 dB HL.
                stimulusLevel = 105;

                // Setting completed here makes Update call PrepareNextMeasurement in this same
                // frame.
                completed = true;
                break;

            case Phase.ValidateLeft:
            case Phase.ValidateRight:
                currentCalibrationChannel = newPhase == Phase.ValidateLeft ? AudioChannel.Left : AudioChannel.Right;
                noiseFloorSPL = double.NaN;
                presentationCeilingSPL = double.NaN;
                calibrationPhase = CalibrationPhase.Oscillator;
                // stimulusLevel is not reset here because validation always plays at 80 dB HL.
                frequencyIndex = 0;

                completed = true;
                break;

            case Phase.ValidationComplete:
                instructionsText.text = "Complete";
                this.calibrationChannelText.transform.parent.gameObject.SetActive(false);
                this.continueButton.interactable = true;
                continueButtonText.text = "Continue";
                
                calibrationCancellationSource?.Cancel();
                calibrationCancellationSource?.Dispose();
                calibrationCancellationSource = null;

                // The results are finalized and summarized in a dialog whose OK returns to Ready.
                HandleValidationResults(AudiometricCalibration.FinalizeValidationResults());

                break;

            case Phase.MicCalibrationSetup:
                instructionsText.text = "Prepare Mic Calibration";
                // The entry field is reset to 80 dB each time, so an earlier entry is not carried
                // over.
                micCalibrationLevel = MIC_CALIBRATION_LEVEL;
                this.micCalibrationInputField.transform.parent.gameObject.SetActive(true);
                this.micCalibrationInputField.text = micCalibrationLevel.ToString();
                this.continueButton.interactable = true;
                continueButtonText.text = "Continue";
                this.cancelButton.interactable = true;
                break;

            case Phase.MicCalibrationReading:
                instructionsText.text = "Recording";
                this.micCalibrationInputField.transform.parent.gameObject.SetActive(false);
                micCalibrationLevel = double.Parse(this.micCalibrationInputField.text);
                // The coroutine asks for microphone permission and picks a device, then requests
                // either the recording phase or an error.
                StartCoroutine(PrepareMic());
                this.continueButton.interactable = false;
                this.cancelButton.interactable = false;
                break;

            case Phase.MicCalibrationRecording:
                instructionsText.text = "Recording";
                // One second beyond the 5 s clip, so the recording has ended before
                // HandleRecording reads it.
                stageTimer = Time.time + MIC_RECORD_TIME + 1;
                this.continueButton.interactable = false;
                this.cancelButton.interactable = false;
                // Records a non-looping 5 s clip at 44100 Hz from the chosen device, or from the
                // default device if microphoneName is null.
                recordingClip = Microphone.Start(microphoneName, false, MIC_RECORD_TIME, MIC_FREQUENCY);
                break;

            case Phase.MicCalibrationComplete:
                instructionsText.text = "Complete";
                this.continueButton.interactable = true;
                continueButtonText.text = "Finish";
                this.cancelButton.interactable = false;
                // The mic offset is computed from the recorded power and the entered reference
                // level.
                micMeasuredPower = HandleRecording();
                AudiometricCalibration.SubmitMicCalibrationOffset(micMeasuredPower, micCalibrationLevel, double.NaN);
                break;

            case Phase.DisplayError:
                // Cancellations are shown as-is. Anything else is logged as an error and prefixed
                // with "Calibration Error:".
                if (errorIsCancellation)
                {
                    instructionsText.text = errorText;
                    errorIsCancellation = false;
                }
                else
                {
                    Debug.LogError($"Unexpected Calibration Error: {errorText}");
                    instructionsText.text = $"Calibration Error: {errorText}";
                }
                this.continueButton.interactable = true;
                continueButtonText.text = "Finish";
                this.cancelButton.interactable = false;
                cancelButtonText.text = "Cancel";
                
                // Cancelling the token makes pending async methods exit at their next cancellation
                // check.
                calibrationCancellationSource?.Cancel();
                calibrationCancellationSource?.Dispose();
                calibrationCancellationSource = null;

                // Validation and calibration drop their own partial results, then fall through to
                // the mic case, which hides every input group.
                switch (calibrationMode)
                {
                    case CalibrationMode.Validation:
                        AudiometricCalibration.DropValidationResults();
                        goto case CalibrationMode.MicCalibration;
                    case CalibrationMode.Calibration:
                        AudiometricCalibration.DropCalibrationResults(AudiometricCalibration.Source.Raw);
                        goto case CalibrationMode.MicCalibration;
                    case CalibrationMode.MicCalibration:
                        this.slmChannelDropdown.transform.parent.gameObject.SetActive(false);
                        this.ipInputField.transform.parent.gameObject.SetActive(false);
                        this.userNameInputField.transform.parent.gameObject.SetActive(false);
                        this.passwordInputField.transform.parent.gameObject.SetActive(false);
                        this.calibrationChannelText.transform.parent.gameObject.SetActive(false);
                        this.micCalibrationInputField.transform.parent.gameObject.SetActive(false);
                        break;
                    default:
                        // Returning here leaves newPhase pending, so DisplayError is applied again
                        // on the next frame.
                        Debug.LogError($"Unexpected CalibrationMode: {calibrationMode}");
                        return;
                }

                break;

            default:
                Debug.LogError($"Unexpected New Calibration Phase: {phase}");
                return;
        }

        // Committed only after the branch succeeds. Resetting to MAX stops the same request being
        // applied twice.
        phase = newPhase;
        newPhase = Phase.MAX;
    }

    /// <summary>
    /// Waits for the platform permission prompt before checking access, because the request
    /// completes asynchronously.
    /// </summary>
    private IEnumerator PrepareMic()
    {
        yield return Application.RequestUserAuthorization(UserAuthorization.Microphone);
        var hasPermission = Application.HasUserAuthorization(UserAuthorization.Microphone);

        if (hasPermission && Microphone.devices.Length > 0)
        {
            // Find suitable microphone device
            microphoneName = Microphone.devices.FirstOrDefault(x => x.Contains("BRIRIZA_WPOD"));

            // Recording is requested even when no name matched the filter; Unity then uses the
            // default device.
            newPhase = Phase.MicCalibrationRecording;
        }
        else
        {
            if (!hasPermission)
            {
                Debug.LogError("Unable to monitor ambient noise because of a lack of microphone permission");
                errorText = "Unable to monitor ambient noise because of a lack of microphone permission";
            }
            else
            {
                Debug.LogError("Unable to monitor ambient noise because of a lack of microphone");
                errorText = "Unable to monitor ambient noise because of a lack of microphone";
            }
            newPhase = Phase.DisplayError;
        }
    }

    /// <summary>
    /// Reads the whole clip and keeps only the first channel of stereo data. It releases the
    /// microphone and clip, then returns the average spectral power.
    /// </summary>
    private double HandleRecording()
    {
        var samples = new float[recordingClip.samples * recordingClip.channels];
        recordingClip.GetData(samples, 0);

        // Stereo data is interleaved, so the even indices hold the first channel. Example: 441000
        // interleaved samples give 220500 mono samples.
        if (recordingClip.channels == 2)
        {
            var tmp = samples;
            samples = new float[tmp.Length / 2];
            for (var i = 0; i < samples.Length; ++i)
            {
                samples[i] = tmp[2 * i];
            }
        }

        Microphone.End(null);
        Destroy(recordingClip);
        recordingClip = null;

        return GetBroadbandPower(samples);
    }
    
    /// <summary>
    /// Averages the finite bins of the spectral decomposition. The first two bins are skipped, and
    /// NaN or infinite bins are excluded from both the sum and the count.
    /// </summary>
    private double GetBroadbandPower(float[] samples)
    {
        // 2^12 = 4096 bands
        var psd = PowerSpectralDensity.Decompose(samples, 12);
        var power = 0d;
        var count = 0;
        for (var i = 2; i < psd.Length; ++i)
        {
            if (double.IsNaN(psd[i]) || double.IsInfinity(psd[i]))
                continue;
            
            power += psd[i];
            count++;
        }
        return power / count;
    }

    /// <summary>
    /// For each stimulus category, computes the mean absolute difference between attempted and
    /// measured dB HL over both ears, and records the single worst point. It then shows the results
    /// in a dialog.
    /// </summary>
    private void HandleValidationResults(ValidationResults validationResults)
    {
        var worstOscillator = "";
        var avgOscillator = "";
        var worstPuretone = "";
        var avgPuretone = "";
        var worstNarrow = "";
        var avgNarrow = "";
        var avgSweeps = "";
        var worstDelta = 0d;
        double sumDelta = 0;
        int count = 0;

        foreach (var oscillatorPoint in validationResults.Oscillator.Points)
        {
            foreach (var level in oscillatorPoint.Levels.Points)
            {
                // Points without a measurement on an ear hold NaN there and are left out of the
                // mean. Example: attempted 80 and measured 78.5 gives a 1.5 dB delta.
                if (!double.IsNaN(level.LeftLevelHL))
                {
                    var delta = Math.Abs(level.AttemptedLevelHL - level.LeftLevelHL);
                    if (delta > worstDelta)
                    {
                        worstDelta = delta;
                        worstOscillator = $"Left {oscillatorPoint.Frequency} Hz {level.AttemptedLevelHL:0.##}dB HL. {worstDelta:0.##}dB Delta";
                    }
                    sumDelta += delta;
                    count++;
                }

                if (!double.IsNaN(level.RightLevelHL))
                {
                    var delta = Math.Abs(level.AttemptedLevelHL - level.RightLevelHL);
                    if (delta > worstDelta)
                    {
                        worstDelta = delta;
                        worstOscillator = $"Right {oscillatorPoint.Frequency} Hz {level.AttemptedLevelHL:0.##}dB HL. {worstDelta:0.##}dB Delta";
                    }
                    sumDelta += delta;
                    count++;
                }
            }
        }

        // Formatted with "0.##", so 1.456 is shown as 1.46.
        avgOscillator = $"{sumDelta / count:0.##}dB";

        sumDelta = 0;
        count = 0;
        // Reset before each category so each worst point is found within its own category.
        worstDelta = 0;

        foreach (var pureToneSweepPoint in validationResults.PureTone.Points)
        {
            foreach (var level in pureToneSweepPoint.Levels.Points)
            {
                if (!double.IsNaN(level.LeftLevelHL))
                {
                    var delta = Math.Abs(level.AttemptedLevelHL - level.LeftLevelHL);
                    if (delta > worstDelta)
                    {
                        worstDelta = delta;
                        worstPuretone = $"Left {pureToneSweepPoint.Frequency} Hz {level.AttemptedLevelHL:0.##}dB HL. {worstDelta:0.##}dB Delta";
                    }
                    sumDelta += delta;
                    count++;
                }

                if (!double.IsNaN(level.RightLevelHL))
                {
                    var delta = Math.Abs(level.AttemptedLevelHL - level.RightLevelHL);
                    if (delta > worstDelta)
                    {
                        worstDelta = delta;
                        worstPuretone = $"Right {pureToneSweepPoint.Frequency} Hz {level.AttemptedLevelHL:0.##}dB HL. {worstDelta:0.##}dB Delta";
                    }
                    sumDelta += delta;
                    count++;
                }
            }
        }

        avgPuretone = $"{sumDelta / count:0.##}dB";

        sumDelta = 0;
        count = 0;
        worstDelta = 0;

        foreach (var narrowbandSweepPoint in validationResults.Narrowband.Points)
        {
            foreach (var level in narrowbandSweepPoint.Levels.Points)
            {
                if (!double.IsNaN(level.LeftLevelHL))
                {
                    var delta = Math.Abs(level.AttemptedLevelHL - level.LeftLevelHL);
                    if (delta > worstDelta)
                    {
                        worstDelta = delta;
                        worstNarrow = $"Left {narrowbandSweepPoint.Frequency} Hz {level.AttemptedLevelHL:0.##}dB HL. {worstDelta:0.##}dB Delta";
                    }
                    sumDelta += delta;
                    count++;
                }

                if (!double.IsNaN(level.RightLevelHL))
                {
                    var delta = Math.Abs(level.AttemptedLevelHL - level.RightLevelHL);
                    if (delta > worstDelta)
                    {
                        worstDelta = delta;
                        worstNarrow = $"Right {narrowbandSweepPoint.Frequency} Hz {level.AttemptedLevelHL:0.##}dB HL. {worstDelta:0.##}dB Delta";
                    }
                    sumDelta += delta;
                    count++;
                }
            }
        }

        avgNarrow = $"{sumDelta / count:0.##}dB";

        sumDelta = 0;
        count = 0;

        // Broadband results are a flat list of levels, and only their average is reported.
        foreach (var level in validationResults.Broadband.Points)
        {
            if (!double.IsNaN(level.LeftLevelHL))
            {
                sumDelta += Math.Abs(level.AttemptedLevelHL - level.LeftLevelHL);
                count++;
            }

            if (!double.IsNaN(level.RightLevelHL))
            {
                sumDelta += Math.Abs(level.AttemptedLevelHL - level.RightLevelHL);
                count++;
            }
        }

        avgSweeps = $"{sumDelta / count:0.##}dB";

        // OK on the summary returns to Ready.
        ModalDialog.ShowCustomSimpleModal(
            "Validation Complete", 
            "Average Oscillator Delta: " + avgOscillator +
            "\nAverage Puretone Delta: " + avgPuretone +
            "\nAverage Narrowband Delta: " + avgNarrow +
            "\nAverage Broadband Delta: " + avgSweeps +
            "\nWorst Oscillator: " + worstOscillator +
            "\nWorst Puretone: " + worstPuretone +
            "\nWorst Narrowband: " + worstNarrow, 
            "OK", "", "",
            _ =>
            {
                newPhase = Phase.Ready;
            });
    }

    private static bool VerifyIPAddress(string ipAddress)
    {
        if (string.IsNullOrWhiteSpace(ipAddress))
        {
            return false;
        }

        var octets = ipAddress.Split('.');
        if (octets.Length != 4)
        {
            return false;
        }

        foreach (var octet in octets)
        {
            // int.TryParse with its default style also allows surrounding white space and a
            // leading sign.
            if (!int.TryParse(octet, out var value))
            {
                return false;
            }

            if (value < 0 || value > 255)
            {
                return false;
            }
        }

        return true;
    }
    #endregion

    #region Calibration Summary

    /// <summary>
    /// UpdateCalibrationError already refreshes the summaries. They are refreshed again after the
    /// dropdowns are rebuilt because the compare selection may have changed.
    /// </summary>
    private void InitializeCalibrationSummaryUI()
    {
        UpdateCalibrationError();
        InitializeCalibrationFileDropdown();
        UpdateCalibrationSummaries();
        ShowCalibrationSummaryControls(true);
    }
    
    /// <summary>
    /// Shows the stored threshold rather than the typed text, so rejected or rounded input is
    /// visibly corrected.
    /// </summary>
    private void UpdateCalibrationError()
    {
        this.calibrationErrorInputField.text = AudiometricCalibration.GetCalibrationErrorThreshold().ToString("0.##");
        UpdateCalibrationSummaries();
    }
    
    private void ShowCalibrationSummaryControls(bool show)
    {
        calibrationErrorInputField.transform.parent.gameObject.SetActive(show);
        calibrationFileDropdown.transform.parent.gameObject.SetActive(show);
        calibrationCompareFileDropdown.transform.parent.gameObject.SetActive(show);
        calibrationErrorText.transform.parent.gameObject.SetActive(show);
        comparisonErrorText.transform.parent.gameObject.SetActive(show);
        validationErrorText.transform.parent.gameObject.SetActive(show);
    }
    
    /// <summary>
    /// Empty or non-numeric text keeps the old threshold, and the field is still reset to the
    /// stored value.
    /// </summary>
    private void CalibrationErrorChanged(string text)
    {
        if(text != null && text.Length > 0 && double.TryParse(text, out var newError))
        {
            // Rounds to two decimals. The .0001 nudge makes halfway values round up despite binary
            // error: 1.235 becomes 123.5001 and then 1.24, while 1.234 becomes 1.23.
            newError = Math.Round(newError * 100 + .0001) / 100;
            AudiometricCalibration.SetCalibrationErrorThreshold(newError);
            
        }
        
        UpdateCalibrationError();
    }

    /// <summary>
    /// Rebuilds both profile lists, selects the current profile, and picks a comparison by the
    /// remembered date or a neighbouring index.
    /// </summary>
    private void InitializeCalibrationFileDropdown()
    {
        calibrationFileDropdown.ClearOptions();
        calibrationCompareFileDropdown.ClearOptions();
        calibrationIndexToHistoricIndexMap.Clear();

        // With no historic profiles both lists stay empty, and the summaries show "n/a".
        var numIndices = AudiometricCalibration.NumHistoricCalibrationProfiles();
        if (numIndices == 0)
        {
            return;
        }
        
        int currentIndex = -1;
        var compareIndex = -1;
        for (var i = 0; i < numIndices; ++i)
        {
            var calibrationDate = AudiometricCalibration.GetHistoricCalibrationDate(i);
            if (AudiometricCalibration.IsHistoricCalibrationComplete(i))
            {
                // The key is the position the option is about to take, so dropdown positions map
                // to historic indices even when incomplete profiles are skipped.
                calibrationIndexToHistoricIndexMap[calibrationFileDropdown.options.Count] = i;
                calibrationFileDropdown.options.Add(new Dropdown.OptionData(string.Format("{0}", calibrationDate))); 
            }
            calibrationCompareFileDropdown.options.Add(new Dropdown.OptionData(string.Format("{0}", calibrationDate)));
            // Example: profiles 0 and 2 are complete and 2 is selected; the file list holds two
            // options, the map is {0→0, 1→2}, and the current position is 1.
            if (AudiometricCalibration.IsSelectedHistoricCalibrationProfile(i))
            {
                currentIndex = calibrationFileDropdown.options.Count - 1;
            }
            // Compare options are added for every profile, so the historic index i is also the
            // compare dropdown position.
            if (calibrationDate == compareCalibrationDate)
            {
                compareIndex = i;
            }
        }
        // Assigning value raises onValueChanged when it differs from the current value, which can
        // call CalibrationFileChanged and reselect that profile.
        if (currentIndex >= 0 && currentIndex < calibrationFileDropdown.options.Count)
        {
            calibrationFileDropdown.value = currentIndex;
        } 
        else 
        {
            calibrationFileDropdown.value = 0;
        }
        calibrationFileDropdown.RefreshShownValue();

        if (compareIndex >= 0 && compareIndex < calibrationCompareFileDropdown.options.Count)
        {
            calibrationCompareFileDropdown.value = compareIndex;
        } 
        else if (currentIndex >= 0 && currentIndex + 1 < calibrationFileDropdown.options.Count)
        {
            // Translates the current position to its historic index and tries the next one as the
            // comparison.
            var historicIndex = calibrationIndexToHistoricIndexMap[currentIndex];
            if (historicIndex + 1 < calibrationFileDropdown.options.Count)
            {
                calibrationCompareFileDropdown.value = historicIndex + 1;
            } 
            else 
            {
                calibrationCompareFileDropdown.value = 0;
            }
        } 
        else 
        {
            calibrationCompareFileDropdown.value = 0;
        }
        calibrationCompareFileDropdown.RefreshShownValue();
    }
    
    /// <summary>
    /// Selects the historic profile behind this dropdown position, then refreshes all three
    /// summaries.
    /// </summary>
    private void CalibrationFileChanged(int newIndex)
    {
        AudiometricCalibration.SetCustomCalibration(calibrationIndexToHistoricIndexMap[newIndex]);
        UpdateCalibrationSummaries();
    }
    
    /// <summary>
    /// Stores the date so later rebuilds keep this comparison. Only the comparison summary depends
    /// on it, so only that summary is refreshed.
    /// </summary>
    private void CalibrationCompareFileChanged(int newIndex)
    {
        compareCalibrationDate = AudiometricCalibration.GetHistoricCalibrationDate(newIndex);
        UpdateHistoricCompareCalibrationSummary();
    }

    /// <summary>
    /// All three summary texts depend on the threshold and the current profile, so they are
    /// refreshed together.
    /// </summary>
    private void UpdateCalibrationSummaries()
    {
        UpdateCurrentCalibrationSummary();
        UpdateHistoricCompareCalibrationSummary();
        UpdateValidationSummary();
    }
    
    /// <summary>
    /// Shows "n/a" unless a current custom calibration exists.
    /// </summary>
    private void UpdateCurrentCalibrationSummary()
    {
        calibrationErrorText.text = "n/a";
        
        var calibration = AudiometricCalibration.GetCustomCalibration();
        if (calibration == null)
        {
            return;
        }
        var viewPodCalibration = new ViewPodSingleCalibration(calibration);
        calibrationErrorText.text = GetErrorString(viewPodCalibration);
    }
    
    private void UpdateHistoricCompareCalibrationSummary()
    {
        comparisonErrorText.text = "n/a";

        // An empty compare list means no historic profiles, so there is nothing to compare.
        if (this.calibrationCompareFileDropdown.options.Count == 0)
        {
            return;
        }

        var calibration = AudiometricCalibration.GetCustomCalibration();
        var compare =
            AudiometricCalibration.GetHistoricCalibrationProfile(calibrationCompareFileDropdown.value);
        
        if (calibration == null || compare == null)
        {
            return;
        }
        
        var compareCalibration = new ViewPodCompareCalibration(calibration, compare);
        comparisonErrorText.text = GetErrorString(compareCalibration);
    }
    
    /// <summary>
    /// Shows "n/a" until validation results exist.
    /// </summary>
    private void UpdateValidationSummary()
    {
        validationErrorText.text = "n/a";

        var validation = AudiometricCalibration.GetValidationResults();
        if (validation == null)
        {
            return;
        }
        var validationResult = new ViewPodValidation(validation);
        validationErrorText.text = GetErrorString(validationResult);
    }

    /// <summary>
    /// Lists every point whose largest error reaches the threshold, in the order pure tone,
    /// narrowband, oscillator, then broadband. Example: with a threshold of 2 and a 2.5 dB error at
    /// pure tone 1000 Hz, the text is "PT 1000Hz".
    /// </summary>
    private static string GetErrorString(IViewPodCalibration viewPodCalibration)
    {
        var error = AudiometricCalibration.GetCalibrationErrorThreshold();
        var errorValues = new List<string>();

        foreach (var pureToneFrequency in viewPodCalibration.GetFrequencies(FrequencySource.PureTone))
        {
            if(viewPodCalibration.GetLargestError(FrequencySource.PureTone, pureToneFrequency) >= error)
            {
                errorValues.Add($"PT {pureToneFrequency}Hz");   
            }
        }

        foreach (var narrowBandFrequency in viewPodCalibration.GetFrequencies(FrequencySource.NarrowBand))
        {
            if(viewPodCalibration.GetLargestError(FrequencySource.NarrowBand, narrowBandFrequency) >= error)
            {
                errorValues.Add($"NB {narrowBandFrequency}Hz");   
            }
        }

        foreach (var oscillatorFrequency in viewPodCalibration.GetFrequencies(FrequencySource.Oscillator))
        {
            if(viewPodCalibration.GetLargestError(FrequencySource.Oscillator, oscillatorFrequency) >= error)
            {
                errorValues.Add($"Osc {oscillatorFrequency}Hz");   
            }
        }

        // Broadband has no frequency list and is queried with frequency 0.
        if (viewPodCalibration.GetLargestError(FrequencySource.BroadBand, 0) >= error)
        {
            errorValues.Add("Broadband");
        }

        // Returns "None" when no point reaches the threshold, so the text never ends up blank.
        return errorValues.Count > 0 ? string.Join(", ", errorValues) : "None";
    }
    
    #endregion
}

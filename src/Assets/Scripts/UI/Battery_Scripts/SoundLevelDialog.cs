using RALNOFEN.IO;
using RALNOFEN.UI.Panels;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The warning a battery shows before its next stage when it asks for full system volume and the volume is lower:
/// the stage waits until the user has turned the volume up and continues.
/// </summary>
public class SoundLevelDialog : ModePanel
{
    /// <summary>
    /// The options for the sound-level warning
    /// </summary>
    [RALNOFEN.Parameters.PropertyChoiceTitle("Sound Level Options", "SoundLevelOptions")]
    [RALNOFEN.Parameters.BoolDisplay("RequireFullVolume", "Require Full System Volume", false)]
    [RALNOFEN.Parameters.StringFieldDisplay("WarningText", "Warning Text", "Please set the system volume to 100% before continuing.")]
    public class SoundConfigurationOptions : RALNOFEN.Parameters.CommonPropertyGroup, Stimuli.IBatteryStageConfiguration
    {
        /// <inheritdoc/>
        public string BatteryStageName => "Sound Level";

        [RALNOFEN.Parameters.DisplayInputField(nameof(RequireFullVolume))]
        public bool RequireFullVolume { get; set; }

        [RALNOFEN.Parameters.DisplayInputField(nameof(WarningText))]
        public string WarningText { get; set; }
    }

    [Header("Sound Level UI Elements")]
    [SerializeField] private Text warningText = null;
    [SerializeField] private Button continueButton = null;

    /// <summary>Whether the running battery asks for full volume and the system volume is below it.</summary>
    public static bool ShouldShow =>
        BatteryManager.GetConfiguration<SoundConfigurationOptions>().RequireFullVolume && NativeMethods.GetVolume() < 1f;

    private void Awake()
    {
        continueButton.onClick.AddListener(BatteryManager.AdvanceBatteryStage);
    }

    public void Show()
    {
        var options = BatteryManager.GetConfiguration<SoundConfigurationOptions>();
        warningText.text = $"{options.WarningText}\n(System volume: {NativeMethods.GetVolume() * 100f:0}%)";
    }

    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
    }
}

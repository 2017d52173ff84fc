/*
 * Records a fixed span of microphone audio for an ambient-noise battery stage and reports its
 * power back to the battery. Start asks once for microphone permission and picks a device.
 * ShowAmbientNoiseMonitoring then starts a recording sized to the stage's duration and sets a
 * deadline that Update checks every frame. When the deadline passes, HandleRecording reads the
 * samples, stops and frees the clip, stores the measured power, publishes the stage's outputs to
 * the runtime context and advances the battery. Losing focus while recording stops the microphone
 * and frees the clip.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

using RALNOFEN.Artemis.Stimuli;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using Stimuli;

/// <summary>
/// No special configurators as of yet.
/// </summary>
public class AmbientNoiseMonitorPanelUI : ModePanel
{
    #region non-UI configurators
    AmbientNoiseStageInfo ambientNoiseStageInfo;
    AudioClip recordingClip = null;
    GlobalRuntimeContext runtimeContext = null;
    const int microphoneFreq = 44100;//Magic number based on Nyquist freq for ~20kHz sound.
    /// <summary>
    /// waiting and progressTime form the deadline that Update checks. progressTime starts at
    /// float.MaxValue, so no deadline can pass before a recording sets it.
    /// </summary>
    private bool waiting = false;
    private float progressTime = float.MaxValue;
    /// <summary>
    /// Start sets this when permission or a device is missing. Later requests to run the stage then
    /// show an error and abort the battery instead of recording.
    /// </summary>
    bool errorReported = false;
    string microphone;
    #endregion

    #region functionality
    IEnumerator Start()
    {
        yield return Application.RequestUserAuthorization(UserAuthorization.Microphone);
        var authorized = Application.HasUserAuthorization(UserAuthorization.Microphone);

        if (!authorized || Microphone.devices.Length == 0)
        {
            if (!authorized)
                Debug.LogError("Unable to monitor ambient noise because of a lack of microphone permission");
            else if (Microphone.devices.Length == 0)
                Debug.LogError("Unable to monitor ambient noise because of a lack of microphone");
            errorReported = true;
        }
        else
        {
            // FirstOrDefault leaves microphone null when no device name contains the substring,
            // and Unity's Microphone API treats a null device name as the default microphone.
            microphone = Microphone.devices.FirstOrDefault(x => x.Contains("BRIRIZA_WPOD"));
        }
    }

    void Update()
    {
        if (waiting && Time.time > progressTime)
        {
            waiting = false;
            HandleRecording();
        }  
    }

    public void ShowAmbientNoiseMonitoring(AmbientNoiseStageInfo ambientNoiseStageInfo, GlobalRuntimeContext runtimeContext)
    {
        this.ambientNoiseStageInfo = ambientNoiseStageInfo;
        this.runtimeContext = runtimeContext;

        if (errorReported)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.INFORM, "Microphone Error", 
                "This battery stage cannot be performed because no microphone has been dectected!", 
                _ => BatteryManager.AbortBattery(), null, true);
            return;
        }    

        ambientNoiseStageInfo.InitializeParameters(runtimeContext);
        // Microphone.Start takes whole seconds, so the duration is rounded up: 2.3 s records 3 s.
        // The deadline below uses the same rounded value, so the clip is full when it is read.
        int durationSeconds = (int)Math.Ceiling(ambientNoiseStageInfo.Duration);

        recordingClip = Microphone.Start(microphone, false, durationSeconds, microphoneFreq);

        progressTime = Time.time + durationSeconds;
        waiting = true;
    }

    void HandleRecording()
    {
        // GetData fills interleaved samples, so the buffer needs samples times channels entries.
        // At 44100 Hz for 3 s in stereo that is 264600 floats.
        float[] rawSamples = new float[recordingClip.samples * recordingClip.channels];
        recordingClip.GetData(rawSamples, 0);
        // Stereo is reduced to its first channel by taking every even-indexed interleaved value,
        // which halves 264600 floats to 132300. Any other channel count is passed on as recorded.
        if (recordingClip.channels == 2)
        {
            float[] samples = rawSamples;
            rawSamples = new float[samples.Length / 2];
            for (int i = 0; i < rawSamples.Length; i++)
            {
                rawSamples[i] = samples[2 * i];
            }
        }
        Microphone.End(microphone);
        Destroy(recordingClip);
        recordingClip = null;

        ambientNoiseStageInfo.Power = ambientNoiseStageInfo.MonitorBand.GetPower(rawSamples);

        ambientNoiseStageInfo.PopulateScriptContextOutputs(runtimeContext);
        BatteryManager.AdvanceBatteryStage();
    }

    public override void FocusAcquired()
    {
        return;
    }

    public override void FocusLost()
    {
        if (recordingClip != null)
        {
            Microphone.End(microphone);
            Destroy(recordingClip);
            recordingClip = null;
        }        
    }

    #endregion
}

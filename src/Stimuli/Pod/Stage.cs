/*
 * Declares the Pod enumerations: the task stages, the keys that name each device setting passed to
 * ISerialPodStream.UpdateStateAsync, and the two audio sources a channel can use.
 */
using RALNOFEN.Mathematics;

namespace Stimuli.Pod
{
    public enum PodStage
    {
        Initialize,
        YesNo,
        OpenInterval,
        CustomSelection,
        MAX
    }

    /// <summary>
    /// Each enum's trailing MAX equals its count of real members, here 33; adding a member above
    /// MAX renumbers every later key.
    /// </summary>
    public enum PodKey
    {
        FirmwareVersion,
        RightMute,
        LeftMute,
        RightPulsing,
        LeftPulsing,
        RightSource,
        LeftSource,
        RightAttenuation,
        LeftAttenuation,
        RightFilterType,
        LeftFilterType,
        RightPreampGain,
        LeftPreampGain,
        RightFilterFreq,
        LeftFilterFreq,
        SineFreq,
        MicSelect,
        MemoryStoreIndex, 
        MemoryStoreValue,
        MemoryAutoIndex, 
        SetSync, 
        PulsePresentTime, 
        PulseMuteTime,
        LowerAttenuationLimit, 
        UpperAttenuationLimit,
        SineFreqCal, 
        RightFreqCal, 
        LeftFreqCal,
        RightVUMeter, 
        LeftVUMeter, 
        DialCount, 
        KeysRead, 
        DialReset,
        MAX
    }

    public enum PodAudioSource
    {
        AudioInput,
        Oscillator,
        MAX
    }
}

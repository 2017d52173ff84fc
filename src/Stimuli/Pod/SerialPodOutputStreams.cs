using RALNOFEN.Extensions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Stimuli.Pod
{
    /// <summary>
    /// Defines an interface to manage a stream of SerialPodOutput objects, to be used with the Pod Syringe.
    /// </summary>
    public interface ISerialPodStream
    {
        /// <summary>
        /// Read-only. Per the UpdateStateAsync summary, that method is the route to finding out
        /// this value.
        /// </summary>
        public int FirmwareVersion { get; }

        /// <summary>
        /// Each property here matches the PodKey member of the same name, in the same order. The
        /// one exception is MicSelectEna, whose key is PodKey.MicSelect.
        /// </summary>
        public bool RightMute { get; }
        public bool LeftMute { get; }

        public bool RightPulsing { get; }
        public bool LeftPulsing { get; }

        /// <summary>
        /// Typed by PodAudioSource, so it holds AudioInput or Oscillator. MAX is a count and not a
        /// source.
        /// </summary>
        public PodAudioSource RightSource { get; }

        public PodAudioSource LeftSource { get; }

        public int RightAttenuation { get; }

        public int LeftAttenuation { get; }

        public int RightFilterType { get; }

        public int LeftFilterType { get; }

        public int RightPreampGain { get; }

        public int LeftPreampGain { get; }

        public int RightFilterFreq { get; }

        public int LeftFilterFreq { get; }

        public int SineFreq { get; }

        /// <summary>
        /// Its key is PodKey.MicSelect. This is the one property whose name does not match its key.
        /// </summary>
        public bool MicSelectEna { get; }

        public int MemoryStoreIndex { get; }

        public int MemoryStoreValue { get; }

        public bool MemoryAutoIndex { get; }

        public int SetSync { get; }

        public int PulsePresentTime { get; }

        public int PulseMuteTime { get; }

        public int LowerAttenuationLimit { get; }

        public int UpperAttenuationLimit { get; }

        public int SineFreqCal { get; }

        public int RightFreqCal { get;  }

        public int LeftFreqCal { get; }

        public int RightVUMeter { get; }

        public int LeftVUMeter { get; }

        /// <summary>
        /// Read-only. The UpdateStateAsync summary lists resetting DialCount among that method's
        /// uses.
        /// </summary>
        public int DialCount { get; }

        public int KeysRead { get; }

        public int DialReset { get; }

        /// <summary>
        /// Updates the state of the SerialPodOutput object, transmits the new information to the attached Device, then awaits cancellation.
        /// This method can be used to set and immediately transmit a new configuration to the Pod Syringe, Reset the DialCount, and determine its FirmwareVersion, as needed.
        /// </summary>
        /// <param name="key">The PodKey indicating the type of information we are updating.</param>
        /// <param name="value">The new value to store.</param>
        /// <param name="showOutput">Whether or not to display the ConsoleOutput, helpful in debugging.</param>
        /// <returns></returns>
        public Task UpdateStateAsync(PodKey key, int value, bool showOutput = false);

        /// <summary>
        /// Convenience overload, accepts a boolean and performs the necessary unsigned integer conversion.
        /// </summary>
        /// <param name="key">The PodKey indicating the type of information we are updating.</param>
        /// <param name="value">The new value to store.</param>
        /// <returns></returns>
        public Task UpdateStateAsync(PodKey key, bool value);

        /// <summary>
        /// Convenience overload to modify multiple properties individually and transmit all changes at once, must await cancellation of the internal methods.
        /// </summary>
        /// <param name="keyValues">The IEnumerable of (key, value) pairs to update on individual SerialPodOutputs in this SerialPodOutputStream.</param>
        /// <param name="showOutput">Whether or not to display the ConsoleOutput, helpful in debugging.</param>
        /// <returns></returns>
        public Task UpdateStatesAsync(IEnumerable<(PodKey key, int value)> keyValues, bool showOutput = false);
    }
}

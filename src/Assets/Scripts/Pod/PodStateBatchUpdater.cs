/*
 * Collects device key/value changes and sends them in one call, wrapped in a mute and unmute, so
 * that intermediate settings are not heard. The `PodManager` extension methods fill it by calling
 * `Add`, and the caller then awaits `Send`. After a successful `Send` the list is empty and the
 * updater can be reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Stimuli.Pod
{
    public class PodStateBatchUpdater
    {
        /// <summary>
        /// Queued changes in insertion order. Duplicate keys are kept and sent as they are.
        /// </summary>
        private readonly List<(PodKey key, int value)> statesList = new List<(PodKey key, int value)>();
        private readonly ISerialPodStream podStream;

        public PodStateBatchUpdater(ISerialPodStream podStream)
        {
            this.podStream = podStream;
        }

        /// <summary>
        /// Mute keys are refused because `Send` sets mute itself before and after the batch; a
        /// queued mute would conflict with that bracketing.
        /// </summary>
        public void Add(PodKey key, int value)
        {
            if (key == PodKey.RightMute || key == PodKey.LeftMute)
            {
                throw new ArgumentException("Cannot mute or unmute during a batch update.");
            }

            statesList.Add((key, value));
        }

        public void Add(PodKey key, bool value)
        {
            this.Add(key, value ? 1 : 0);
        }

        public void Add(PodKey key, PodAudioSource source)
        {
            this.Add(key, (int)source);
        }

        /// <summary>
        /// An empty batch sends nothing, not even mute commands.
        /// </summary>
        public async Task Send()
        {
            if (statesList.Count > 0)
            {
                List<Task> awaitList = new List<Task>();

                // Mute the pod:
                bool leftMuted = podStream.LeftMute;
                // The mute states read here are remembered, so afterwards only the channels this
                // method muted are unmuted, and a channel that was already muted stays muted.
                if (!leftMuted)
                {
                    awaitList.Add(podStream.UpdateStateAsync(PodKey.LeftMute, true));
                }

                bool rightMuted = podStream.RightMute;
                if (!rightMuted)
                {
                    awaitList.Add(podStream.UpdateStateAsync(PodKey.RightMute, true));
                }

                // Wait for mute/unmute to finish:
                if (awaitList.Count > 0)
                {
                    // All mutes complete before any setting is sent, so the changes are applied
                    // while silent.
                    await Task.WhenAll(awaitList);
                    awaitList.Clear();
                }

                // Update the pod states:
                await podStream.UpdateStatesAsync(statesList.ToArray(), false);
                // If sending throws, this line is skipped, so the queued states remain and neither
                // channel is unmuted here.
                statesList.Clear();

                // Unmute the pod:
                if (!leftMuted)
                {
                    awaitList.Add(podStream.UpdateStateAsync(PodKey.LeftMute, false));
                }

                if (!rightMuted)
                {
                    awaitList.Add(podStream.UpdateStateAsync(PodKey.RightMute, false));
                }

                // Wait for mute/unmute to finish:
                if (awaitList.Count > 0)
                {
                    await Task.WhenAll(awaitList);
                    awaitList.Clear();
                }
            }
        }
    }
}

using RALNOFEN.Audio;
using RALNOFEN.Audio.Audiometry;
using RALNOFEN.Utility;
using System;
using System.Linq;
using System.Threading.Tasks;
using RALNOFEN.Settings;
using UnityEngine;

namespace Stimuli.Pod {
    /// <summary>
    /// Plays streams through the base player. When the Pod is initialized it also sets Pod
    /// attenuation and filters, and plays Pod oscillator stimuli, whose end is timed in Update.
    /// </summary>
    public class PodAwareClipPlayer : RALNOFENClipPlayer {
        private enum OscillatorState {
            Playing,
            Muting,
            Stopped,
            MAX
        }

        private Task mutingTask;
        private double mutingTaskStartTimestamp;
        private OscillatorState oscillatorState = OscillatorState.Stopped;
        /// <summary>
        /// Uses Unity Time.time seconds and stays -1 until the first oscillator presentation.
        /// </summary>
        private float endStimulusTime = -1.0f;
        /// <summary>
        /// True only for the duration of the Stop(invoke, fadeOut) overload.
        /// </summary>
        private bool muteAtOnce = false;

        public override bool IsPlaying => base.IsPlaying || IsOscillatorPlaying;

        public bool IsOscillatorPlaying => oscillatorState != OscillatorState.Stopped;

        public override void PlayStream(IBGCStream stream, bool disposeWhenComplete = false) {
            // if pod is integrated, use async version of PlayStream using PodManager
            if(PodManager.Initialized) {
                // Fire-and-forget: this returns before the stream is prepared or played.
                Task.Run(() => PlayStreamAsync(stream, disposeWhenComplete));
                Debug.Log("Should be using async version with Pod");
            } else { // if not, just call base implementation
                SetStream(stream, disposeWhenComplete);
                Play();
            }
        }

        public async Task PlayStreamAsync(IBGCStream stream, bool disposeWhenComplete = false) {
            await PrepareStreamAsync(stream, disposeWhenComplete);
            Play();
        }

        /// <summary>
        /// Allows one to get ready to play the given stream/clip without actually playing it.
        /// This will put the stream/data across the Pod (if enabled).
        /// 
        /// One might choose to use this method to create a "safe" period between when the stim is presented
        /// and when the subject is asked to respond.
        /// 
        /// If you're using the Pod, you will still need to call Play on this instance when you want to hear the sound.
        /// </summary>
        /// <param name="stream">The data (probably a clip or RALNOFENStream) for the sound to present.</param>
        /// <param name="disposeWhenComplete">If true, the stream is disposed when done playing.</param>
        /// <returns></returns>
        public async Task PrepareStreamAsync(IBGCStream stream, bool disposeWhenComplete = false) {
            // The loudest channel's RMS chooses the band. A NaN amplitude skips Pod configuration
            // entirely and only sets the stream.
            var amplitude = stream.GetChannelRMS().Max();

            // if pod is already configured, upload the stimulus
            if(PodManager.Initialized && !double.IsNaN(amplitude)) {
                var batch = PodManager.CreateBatchUpdater();
                PodManager.SetSource(batch, AudioChannel.Both, PodAudioSource.AudioInput);
                PodManager.SetPulsing(batch, AudioChannel.Both, false);
                // Each band boosts the samples by a factor and has the Pod attenuate by the
                // matching dB (20 * log10 of the factor), so the net level is unchanged. For
                // example, an amplitude of 2e-4 is scaled by 100 (+40 dB) and attenuated 40 dB on
                // the Pod.
                if(amplitude < 3.125e-05) {
                    PodManager.SetAttenuation(batch, AudioChannel.Both, 60);
                    stream = stream.Scale(1000);
                } else if(amplitude < 0.0003125) {
                    PodManager.SetAttenuation(batch, AudioChannel.Both, 40);
                    stream = stream.Scale(100);
                } else if(amplitude < 0.003125) {
                    PodManager.SetAttenuation(batch, AudioChannel.Both, 20);
                    stream = stream.Scale(10);
                } else {
                    // no change
                    PodManager.SetAttenuation(batch, AudioChannel.Both, 0.0);
                }
                // Entries 0 and 1 are taken as left and right, so at least two constraints are
                // expected.
                var constraint = stream.GetPresentationConstraints().ToArray();
                if(constraint[0]?.compromise == true || constraint[1]?.compromise == true) {
                    Debug.LogWarning("Presentation features are the result of a compromise of incompatible types.");
                }
                PodManager.PrepareFilters(batch, AudioChannel.Left, constraint[0]);
                PodManager.PrepareFilters(batch, AudioChannel.Right, constraint[1]);
                await batch.Send();
                // Unmuting waits until the batch is sent, so the new settings are in place before
                // sound passes.
                await PodManager.SetMuteStateAsync(AudioChannel.Both, false);
            }
            SetStream(stream, disposeWhenComplete);
        }

        public async Task PlayOscillatorStimulusAsync(OscillatorPresentation oscillatorPresentation) {

            if(!PodManager.Initialized) {
                Debug.LogError("Unable to play a pod stimulus - the pod is not initialized");
                return;
            }

            if(oscillatorPresentation.LeftStimulus == null && oscillatorPresentation.RightStimulus == null) {
                Debug.LogError("Submitted fully null oscillator stimulus");
                return;
            }

            var targetedChannel = GetTargetChannel(oscillatorPresentation);
            // Only the targeted channels are muted while the new oscillator settings are sent, and
            // the other channel is left as it was.
            await PodManager.SetMuteStateAsync(targetedChannel, true);

            var batch = PodManager.CreateBatchUpdater();
            if(oscillatorPresentation.LeftStimulus != null) {
                PodManager.SetPodOscillatorFeatures(
                    batch,
                    AudioChannel.Left,
                    oscillatorPresentation.Frequency,
                    oscillatorPresentation.LeftStimulus.Attenuation,
                    oscillatorPresentation.LeftStimulus.Pulsing,
                    oscillatorPresentation.PulsePresentTimeMS,
                    oscillatorPresentation.PulseMuteTimeMS
                );
            }

            if(oscillatorPresentation.RightStimulus != null) {
                PodManager.SetPodOscillatorFeatures(
                    batch,
                    AudioChannel.Right,
                    oscillatorPresentation.Frequency,
                    oscillatorPresentation.RightStimulus.Attenuation,
                    oscillatorPresentation.RightStimulus.Pulsing,
                    oscillatorPresentation.PulsePresentTimeMS,
                    oscillatorPresentation.PulseMuteTimeMS
                );
            }

            await batch.Send();
            await PodManager.SetMuteStateAsync(targetedChannel, false);

            oscillatorState = OscillatorState.Playing;
            // The timer starts after unmuting, not when this method was called. DurationMS is
            // converted to seconds to match Time.time.
            endStimulusTime = Time.time + (float)(oscillatorPresentation.DurationMS * 0.001);
        }

        private void Update() {
            switch(oscillatorState) {
                case OscillatorState.Playing:
                    if(Time.time > endStimulusTime) {
                        EndOscillatorPlayback();
                    }
                    break;
                case OscillatorState.Muting:
                    // Completion is observed here, so the notifier runs from Update rather than
                    // from the muting task.
                    if(mutingTask.IsCompleted) {
                        mutingTask = null;
                        oscillatorState = OscillatorState.Stopped;
                        playbackEndedNotifier?.Invoke();
                    } else if(Epoch.Time - mutingTaskStartTimestamp > 1000) {
                        Debug.LogError("Still waiting for muting task.");
                        mutingTaskStartTimestamp = Epoch.Time;
                    }
                    break;
            }
        }

        private void EndOscillatorPlayback() {
            PlaybackEnded();
            if(!IsOscillatorPlaying) {
                // Likely case - notify subscribers that playback has ended.
                playbackEndedNotifier?.Invoke();
            }
            // Else, the stream playback hasn't ended yet and is still calling Update and will notify in turn.
        }

        public override void Stop(bool invoke = false) {
            // A playing stream takes priority. The oscillator is stopped here only when no stream
            // is playing.
            if(base.IsPlaying) {
                base.Stop(invoke);
            } else if(IsOscillatorPlaying) {
                PlaybackEnded();
                if(invoke == true && !IsOscillatorPlaying) {
                    // Likely case - notify subscribers that playback has ended.
                    playbackEndedNotifier?.Invoke();
                }
                // Else, the clip playback hasn't ended yet and is still calling Update and will notify in turn.
            }
        }

        /// <summary>Stops playback; without fade-out an early-stopped pod oscillator is muted at once, not after the estimated latency.</summary>
        public void Stop(bool invoke = false, bool fadeOut = true) {
            // This flag is read by PlaybackEnded during the Stop call, then reset so that later
            // endings use the latency delay.
            muteAtOnce = !fadeOut;
            // Through the base type, so that the override above is called rather than this overload again.
            ((RALNOFENClipPlayer)this).Stop(invoke);
            muteAtOnce = false;
        }

        protected override void PlaybackEnded() {
            base.PlaybackEnded();
            if(PodManager.Initialized) {
                // A Playing state means the timer in Update ran out. Any other state, including a
                // stream ending by itself, takes the early-stop path.
                if(oscillatorState == OscillatorState.Playing) {
                    // The normal case. Silence the Pod, but as soon as possible so we're ready for the next stimulus.
                    oscillatorState = OscillatorState.Muting;
                    // Assigning a new task replaces any muting task still pending.
                    mutingTask = PodManager.SetMuteStateAsync(AudioChannel.Both, true);
                } else {
                    // We're being stopped ahead of schedule, so halt the stimulus as close to perceived cessation time as possible.
                    oscillatorState = OscillatorState.Muting;
                    // Milliseconds, as passed to Task.Delay.
                    var latency = BaseSettingsMenu.GetSettingInt("PodEstimatedLatency");
                    mutingTask = muteAtOnce ? PodManager.SetMuteStateAsync(AudioChannel.Both, true) : WaitThenMute(latency);
                }
                mutingTaskStartTimestamp = Epoch.Time;
            }
        }

        private async Task WaitThenMute(int duration) {
            await Task.Delay(duration);
            await PodManager.SetMuteStateAsync(AudioChannel.Both, true);
        }

        /// <summary>
        /// Both, Left or Right depending on which stimuli are set. This throws when both are null,
        /// which PlayOscillatorStimulusAsync checks first.
        /// </summary>
        private static AudioChannel GetTargetChannel(OscillatorPresentation oscillatorPresentation) {
            if(oscillatorPresentation.LeftStimulus != null && oscillatorPresentation.RightStimulus != null) {
                return AudioChannel.Both;
            } else if(oscillatorPresentation.LeftStimulus != null) {
                return AudioChannel.Left;
            } else if(oscillatorPresentation.RightStimulus != null) {
                return AudioChannel.Right;
            } else {
                throw new ArgumentException("OscillatorPresentation Left and Right stimulus were both null.");
            }
        }
    }
}

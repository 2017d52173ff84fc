using System;
using System.Collections;
using UnityEngine;

namespace RALNOFEN.Audio
{
    /// <summary>
    /// Plays an <see cref="IBGCStream"/> through the object's AudioSource. A finite stream is rendered into a clip and
    /// ends when its duration has passed; an endless stream plays until stopped. When playback ends by itself,
    /// <see cref="playbackEndedNotifier"/> is invoked.
    /// </summary>
    public class RALNOFENClipPlayer : MonoBehaviour
    {
        private enum PlaybackState
        {
            Empty,
            Ready,
            Playing,
            MAX
        }

        /// <summary>Called when playback ends (by itself, or on Stop(true)).</summary>
        public Action playbackEndedNotifier;

        private AudioSource audioSource;
        private IBGCStream stream;
        private bool disposeWhenComplete;
        private PlaybackState state = PlaybackState.Empty;
        /// <summary>
        /// Raised on every start and halt, so an older WatchPlayback coroutine sees a different id
        /// and ends without notifying.
        /// </summary>
        private int playbackId;
        private AudioClip renderedClip;

        public virtual bool IsPlaying => state == PlaybackState.Playing;

        private AudioSource Source
        {
            get
            {
                // Uses the object's AudioSource, adding one when there is none.
                if (audioSource == null)
                {
                    audioSource = GetComponent<AudioSource>();
                    if (audioSource == null)
                    {
                        audioSource = gameObject.AddComponent<AudioSource>();
                    }
                }
                return audioSource;
            }
        }

        /// <summary>Loads the stream for playback (stopping what plays), without starting it.</summary>
        public void SetStream(IBGCStream stream, bool disposeWhenComplete = false)
        {
            if (state == PlaybackState.Playing)
            {
                Halt();
            }
            // The old stream is disposed only if it was loaded with disposeWhenComplete.
            ReleaseStream();

            this.stream = stream;
            this.disposeWhenComplete = disposeWhenComplete;
            // A finite stream is rendered into a clip entirely when loaded; an endless stream gets
            // no clip.
            ReplaceClip(RenderClip(stream));
            state = stream == null ? PlaybackState.Empty : PlaybackState.Ready;
        }

        /// <summary>Starts the loaded stream from its beginning.</summary>
        public void Play()
        {
            if (stream == null)
            {
                Debug.LogError("RALNOFENClipPlayer: Play called with no stream set.");
                return;
            }

            state = PlaybackState.Playing;
            playbackId++;
            Source.Play();
            // For an endless stream the watcher ignores Source.isPlaying and runs until the id
            // changes.
            StartCoroutine(WatchPlayback(playbackId, stream.ChannelSamples == RALNOFENStream.Infinite));
        }

        public virtual void PlayStream(IBGCStream stream, bool disposeWhenComplete = false)
        {
            SetStream(stream, disposeWhenComplete);
            Play();
        }

        /// <summary>Stops playback; the notifier is invoked only when asked.</summary>
        public virtual void Stop(bool invoke = false)
        {
            // Stopping when nothing plays does nothing and never invokes the notifier, even with
            // invoke true.
            if (state != PlaybackState.Playing)
            {
                return;
            }

            PlaybackEnded();
            if (invoke)
            {
                playbackEndedNotifier?.Invoke();
            }
        }

        /// <summary>Stops playback silently, releases the stream and forgets the notifier's subscribers.</summary>
        public void Clear()
        {
            if (state == PlaybackState.Playing)
            {
                Halt();
            }
            ReleaseStream();
            ReplaceClip(null);
            state = PlaybackState.Empty;
            playbackEndedNotifier = null;
        }

        /// <summary>Ends the current playback; derived players add their own ending steps.</summary>
        protected virtual void PlaybackEnded()
        {
            Halt();
            // A stream loaded with disposeWhenComplete is released at the end, so replaying it
            // needs a new SetStream.
            if (disposeWhenComplete)
            {
                ReleaseStream();
                state = PlaybackState.Empty;
            }
        }

        private void Halt()
        {
            playbackId++;
            Source.Stop();
            state = stream == null ? PlaybackState.Empty : PlaybackState.Ready;
        }

        private void ReleaseStream()
        {
            if (stream != null && disposeWhenComplete)
            {
                stream.Dispose();
            }
            stream = null;
        }

        private void ReplaceClip(AudioClip clip)
        {
            if (renderedClip != null)
            {
                // The previous clip is destroyed before it is replaced.
                Destroy(renderedClip);
            }
            renderedClip = clip;
            Source.clip = clip;
        }

        private IEnumerator WatchPlayback(int id, bool endless)
        {
            // Waits one frame so that Source.isPlaying has become true before it is polled.
            yield return null;
            while (id == playbackId && (endless || Source.isPlaying))
            {
                yield return null;
            }

            // Notifies only if no newer playback started and nothing has stopped this one.
            if (id == playbackId && state == PlaybackState.Playing)
            {
                PlaybackEnded();
                playbackEndedNotifier?.Invoke();
            }
        }

        private static AudioClip RenderClip(IBGCStream stream)
        {
            if (stream == null || stream.ChannelSamples == RALNOFENStream.Infinite)
            {
                return null;
            }

            float[] samples = RALNOFENStream.ReadAll(stream);
            // The length is per channel and must be at least 1, so a zero-sample stream gives a
            // one-sample clip.
            AudioClip clip = AudioClip.Create("RALNOFENStream", Math.Max(1, stream.ChannelSamples), stream.Channels, (int)stream.SamplingRate, false);
            clip.SetData(samples, 0);
            return clip;
        }
    }
}

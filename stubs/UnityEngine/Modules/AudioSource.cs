// Stand-in for UnityEngine.AudioSource (Unity engine): plays a clip on the simulated clock. There is no sound device: a
// source counts as playing from Play() until the clip's length has passed in Time.time.
namespace UnityEngine
{
    public class AudioBehaviour : Behaviour
    {
    }

    public class AudioSource : AudioBehaviour
    {
        private double startTime;
        private bool started;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;

        public bool isPlaying => started && clip != null && Time.timeAsDouble - startTime < clip.length;

        public void Play()
        {
            startTime = Time.timeAsDouble;
            started = true;
        }

        public void Stop()
        {
            started = false;
        }
    }
}

// Stand-in for UnityEngine.ParticleSystem (Unity engine): no particles are simulated; the system keeps its main-module
// settings and plays on the simulated clock: a looping system plays until stopped, a one-shot one for duration + lifetime.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private bool playing;
        private double playStart;
        private float mainDuration = 5f;
        private bool mainLoop = true;
        private MinMaxCurve mainStartLifetime = 5f;
        private MinMaxCurve mainStartSize = 1f;
        private MinMaxGradient mainStartColor = Color.white;

        public MainModule main => new MainModule(this);

        public bool isPlaying
        {
            get
            {
                if (playing && !mainLoop && Time.timeAsDouble - playStart >= mainDuration + mainStartLifetime.constant)
                {
                    playing = false;
                }
                return playing;
            }
        }

        public void Play()
        {
            if (!isPlaying)
            {
                // Play after Pause restarts the clock here, because Pause clears playing and
                // isPlaying then reads false. Unity's Play resumes a paused system from where it
                // left off.
                playStart = Time.timeAsDouble;
            }
            playing = true;
        }

        public void Pause()
        {
            playing = false;
        }

        public void Stop()
        {
            playing = false;
        }

        // Unity's handle on the system's main settings: a struct whose setters write through to the system.
        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float duration
            {
                get => system.mainDuration;
                set => system.mainDuration = value;
            }

            public bool loop
            {
                get => system.mainLoop;
                set => system.mainLoop = value;
            }

            public MinMaxCurve startLifetime
            {
                get => system.mainStartLifetime;
                set => system.mainStartLifetime = value;
            }

            public MinMaxCurve startSize
            {
                get => system.mainStartSize;
                set => system.mainStartSize = value;
            }

            public MinMaxGradient startColor
            {
                get => system.mainStartColor;
                set => system.mainStartColor = value;
            }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public float constant { get; set; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public Color color { get; set; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}

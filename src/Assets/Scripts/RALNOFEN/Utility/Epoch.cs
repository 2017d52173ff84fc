using UnityEngine;

namespace RALNOFEN {
    namespace Utility {

        // Milliseconds since Init, on the engine's clock (the frames' time), as the callers read it.
        public static class Epoch {
            public static double Time {
                get { return (UnityEngine.Time.timeAsDouble - start) * 1000.0; }
            }
            static double start;
            /// <summary>
            /// Before Init runs, start is still 0, so Time counts from engine startup.
            /// </summary>
            static public void Init() {
                start = UnityEngine.Time.timeAsDouble;
            }
        }

    }
}

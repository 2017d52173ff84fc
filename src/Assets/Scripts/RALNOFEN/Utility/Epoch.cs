using UnityEngine;
using System.Diagnostics;

namespace RALNOFEN {
    namespace Utility {

        public static class Epoch {
            public static double Time {
                get { return ((double)sw.ElapsedMilliseconds) / Stopwatch.Frequency; }
            }
            static Stopwatch sw = null;
            // NOTE: This can't receive awake since the Stopwatch method
            // accesses native methods. These must be called on the main thread as
            // they could not handle multiple accessors.
            static public void Init() {
                sw = new Stopwatch();
                sw.Start();
            }
        }

    }
}

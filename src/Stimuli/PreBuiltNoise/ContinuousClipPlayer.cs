using RALNOFEN.Audio;
using UnityEngine;

namespace Stimuli.PreBuiltNoise
{
    /// <summary>
    /// The player of the background noise that runs through a task (a pre-built noise), shared by the task screens.
    /// It lives on an object of its own; the tasks stop and clear it when they end.
    /// </summary>
    public static class ContinuousClipPlayer
    {
        private static RALNOFENClipPlayer player;

        private static RALNOFENClipPlayer Player
        {
            get
            {
                if (player == null)
                {
                    GameObject playerObject = new GameObject("ContinuousClipPlayer");
                    player = playerObject.AddComponent<RALNOFENClipPlayer>();
                }
                return player;
            }
        }

        public static void Stop() => Player.Stop();

        public static void Clear() => Player.Clear();
    }
}

using System;
using System.Globalization;

namespace RALNOFEN.IO
{
    /// <summary>
    /// The calls the app makes into the operating system: the system volume and the paired pod's port,
    /// each read from a setting.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>Environment variable naming the serial port of the paired pod; no pod when unset.</summary>
        public const string PodPortVariable = "PROGRAM_POD";

        /// <summary>Environment variable holding the system volume (0 to 1); full volume when unset.</summary>
        public const string VolumeVariable = "PROGRAM_VOLUME";

        /// <summary>The system output volume, from 0 to 1.</summary>
        public static float GetVolume()
        {
            string setting = Environment.GetEnvironmentVariable(VolumeVariable);
            if (!string.IsNullOrWhiteSpace(setting)
                && float.TryParse(setting, NumberStyles.Float, CultureInfo.InvariantCulture, out float volume))
            {
                return Math.Clamp(volume, 0f, 1f);
            }
            return 1f;
        }

        /// <summary>Finds the paired pod's serial port.</summary>
        public static ConnectPodResult TryConnectPod()
        {
            string port = Environment.GetEnvironmentVariable(PodPortVariable);
            if (string.IsNullOrWhiteSpace(port))
            {
                return new ConnectPodResult(ConnectPodStatus.NoPairedPodFound);
            }
            return new ConnectPodResult(ConnectPodStatus.Success, port.Trim());
        }
    }
}

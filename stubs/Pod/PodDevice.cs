// Part of the pod stand-in: the device's state and its text protocol, as SerialPodStream speaks it. A command ends with
// CR; the answer is its lines, each ended by CR, then the prompt '>'. INIT answers INITOK (IDLE once the pod has slept
// after a minute without commands; WAKE answers READY and wakes it), HELP dumps every key as "KEY=VALUE description",
// INFO the identity and firmware version, and "K=V,K=V" sets keys and answers their stored values ('?' for anything else).
using System;
using System.Collections.Generic;
using System.Linq;

namespace PodStandIn
{
    public sealed class PodDevice
    {
        public const int FirmwareVersion = 105;

        // The level a channel gives at no attenuation and no gain, and the room's level when both channels are muted.
        private const double FullScaleLevel = 100.0;
        private const double RoomLevel = 25.0;
        private static readonly TimeSpan SleepAfter = TimeSpan.FromMinutes(1);

        // The keys in the order of the HELP dump, with their power-on values.
        private static readonly (string key, int value, string description)[] Keys =
        {
            ("FV", FirmwareVersion, "firmware version"),
            ("RM", 1, "right mute"), ("LM", 1, "left mute"),
            ("RP", 0, "right pulsing"), ("LP", 0, "left pulsing"),
            ("RS", 1, "right source (0 input, 1 oscillator)"), ("LS", 1, "left source (0 input, 1 oscillator)"),
            ("RA", 350, "right attenuation (0.1 dB)"), ("LA", 350, "left attenuation (0.1 dB)"),
            ("RT", 0, "right filter type"), ("LT", 0, "left filter type"),
            ("RG", 20, "right preamp gain (0.5 dB)"), ("LG", 20, "left preamp gain (0.5 dB)"),
            ("RF", 1000, "right filter frequency (Hz)"), ("LF", 1000, "left filter frequency (Hz)"),
            ("SF", 1000, "sine frequency (Hz)"),
            ("MS", 0, "microphone select"),
            ("MI", 0, "memory store index"), ("MV", 0, "memory store value"), ("MA", 0, "memory auto index"),
            ("SS", 0, "set sync"),
            ("PP", 50, "pulse present time (10 ms)"), ("PM", 50, "pulse mute time (10 ms)"),
            ("LL", 0, "lower attenuation limit (0.1 dB)"), ("UL", 1599, "upper attenuation limit (0.1 dB)"),
            ("SC", 0, "sine frequency calibration"), ("RC", 0, "right frequency calibration"), ("LC", 0, "left frequency calibration"),
            ("RV", 0, "right VU meter"), ("LV", 0, "left VU meter"),
            ("DC", 0, "dial count"), ("KR", 0, "keys read"), ("DR", 0, "dial reset"),
        };

        private static readonly string[] ReadOnlyKeys = { "FV", "RV", "LV", "DC", "KR" };

        private readonly object gate = new object();
        private readonly Dictionary<string, int> values = Keys.ToDictionary(k => k.key, k => k.value);
        private bool initialized;
        private bool sleeping;
        private DateTime lastCommand = DateTime.Now;

        public string[] Answer(string command)
        {
            lock (gate)
            {
                if (initialized && DateTime.Now - lastCommand > SleepAfter)
                {
                    sleeping = true;
                }
                lastCommand = DateTime.Now;

                switch (command)
                {
                    case "INIT":
                        initialized |= !sleeping;
                        return new[] { sleeping ? "IDLE" : "INITOK" };
                    case "WAKE":
                        sleeping = false;
                        return new[] { "READY" };
                    case "HELP":
                        return Keys.Select(k => $"{k.key}={values[k.key]} {k.description}").ToArray();
                    case "INFO":
                        return new[] { "BRIRIZA_WPOD pod (stand-in)", $"Firmware version {values["FV"]}" };
                    default:
                        return new[] { Set(command) };
                }
            }
        }

        // "K=V,K=V": every key known and writable and every value a number, or nothing is set. Attenuations are held
        // within the attenuation limits. The answer reads the keys back from the state.
        private string Set(string command)
        {
            var settings = new List<(string key, int value)>();
            foreach (string part in command.Split(','))
            {
                string[] keyValue = part.Split('=');
                if (keyValue.Length != 2 || !values.ContainsKey(keyValue[0]) || ReadOnlyKeys.Contains(keyValue[0])
                    || !int.TryParse(keyValue[1], out int value))
                {
                    return "?";
                }
                settings.Add((keyValue[0], value));
            }

            foreach ((string key, int value) in settings)
            {
                values[key] = key == "RA" || key == "LA" ? Math.Clamp(value, values["LL"], values["UL"]) : value;
            }
            return string.Join(",", settings.Select(s => $"{s.key}={values[s.key]}"));
        }

        /// <summary>The sound level (dB SPL) the pod's output implies: its loudest unmuted channel.</summary>
        public double Level()
        {
            lock (gate)
            {
                double level = RoomLevel;
                foreach (string side in new[] { "R", "L" })
                {
                    if (values[side + "M"] == 0)
                    {
                        level = Math.Max(level, FullScaleLevel + values[side + "G"] / 2.0 - values[side + "A"] / 10.0);
                    }
                }
                return level;
            }
        }
    }
}

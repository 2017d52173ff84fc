/*
 * Writes one second of sound from the caller's sample function to a unique temp WAV file, then
 * sets PROGRAM_MICROPHONE to its path. Dispose puts back the previous value and deletes the file,
 * so an instance belongs in a using block around the session that records.
 */
using System;
using System.IO;
using System.Text;

namespace Program.Tests.Jobs
{
    /// <summary>
    /// A second of sound (each sample from -1 to 1) as a 16-bit mono WAV at 44.1 kHz, which PROGRAM_MICROPHONE names
    /// while it lasts: what the microphone stand-in records.
    /// </summary>
    internal sealed class MicrophoneSound : IDisposable
    {
        /// <summary>
        /// The file holds exactly Rate samples, which is one second of sound.
        /// </summary>
        public const int Rate = 44100;
        private readonly string path = Path.Combine(Path.GetTempPath(), "microphone-" + Guid.NewGuid().ToString("N") + ".wav");
        /// <summary>
        /// Read at construction, so Dispose can restore it; restoring null removes the variable.
        /// </summary>
        private readonly string previous = Environment.GetEnvironmentVariable("PROGRAM_MICROPHONE");

        public MicrophoneSound(Func<int, double> sample)
        {
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size counts the bytes after this field: 36 header bytes plus 2 * 44100
                // data bytes, which is 88236.
                writer.Write(36 + 2 * Rate);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                // Format 1 is PCM, followed by one channel.
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(Rate);
                // Byte rate is 2 bytes per mono sample times the rate; block align is 2.
                writer.Write(2 * Rate);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(2 * Rate);
                for (int i = 0; i < Rate; i++)
                {
                    // Samples must lie within -1 to 1 so the scaled value fits a short.
                    writer.Write((short)(32767 * sample(i)));
                }
            }
            Environment.SetEnvironmentVariable("PROGRAM_MICROPHONE", path);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PROGRAM_MICROPHONE", previous);
            File.Delete(path);
        }
    }
}

// Stand-in for the pod, a serial audio device (and, with --meter, the sound-level meter). It opens a pseudo-terminal,
// prints its path (the value for PROGRAM_POD) as its first line, and answers the app from its own state until its
// standard input closes.
//   dotnet run --project stubs/Pod [-- --meter PORT [--level DB]]
using System;
using System.Globalization;
using System.Text;
using System.Threading;

namespace PodStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int meterPort = 0;
            double? level = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--meter")
                {
                    meterPort = int.Parse(args[++i]);
                }
                else if (args[i] == "--level")
                {
                    level = double.Parse(args[++i], CultureInfo.InvariantCulture);
                }
            }

            var pod = new PodDevice();
            var terminal = new PseudoTerminal();
            Console.WriteLine(terminal.SlavePath);
            if (meterPort > 0)
            {
                new Meter(pod, level, meterPort).Start();
                Console.WriteLine($"Meter on http://127.0.0.1:{meterPort}/");
            }

            new Thread(() => Serve(pod, terminal)) { IsBackground = true }.Start();
            Console.In.ReadToEnd();
            return 0;
        }

        private static void Serve(PodDevice pod, PseudoTerminal terminal)
        {
            var buffer = new byte[1024];
            var line = new StringBuilder();
            while (true)
            {
                int count = terminal.Read(buffer);
                for (int i = 0; i < count; i++)
                {
                    char c = (char)buffer[i];
                    if (c != '\r' && c != '\n')
                    {
                        line.Append(c);
                        continue;
                    }
                    if (line.Length > 0)
                    {
                        string[] answer = pod.Answer(line.ToString().Trim());
                        terminal.Write(Encoding.ASCII.GetBytes(string.Concat(Array.ConvertAll(answer, a => a + "\r")) + ">"));
                        line.Clear();
                    }
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace Host
{
    /// <summary>
    /// The program's start: boots MenuManager, prints the first screen, then reads one command a line from standard
    /// input and prints what changed on screen after each.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            ProgramHost.Boot();
            List<string> shown = ProgramHost.Screen();
            shown.ForEach(Console.WriteLine);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!ProgramHost.Execute(line, Console.WriteLine))
                {
                    break;
                }
                if (line.Trim() == "screen")
                {
                    continue;
                }
                List<string> now = ProgramHost.Screen();
                foreach (string gone in shown.Except(now))
                {
                    Console.WriteLine("- " + gone);
                }
                foreach (string added in now.Except(shown))
                {
                    Console.WriteLine("+ " + added);
                }
                shown = now;
            }
            return 0;
        }
    }
}

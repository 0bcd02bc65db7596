using System;
using System.IO;

namespace Drateto.Example
{
    /// <summary>
    /// Runs the game in the console: one command a line from standard input, until quit or the end
    /// of the input.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            string dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            string prefsPath = Path.Combine(dataFolder, "drateto", "prefs.txt");
            var host = new ConsoleHost(Console.Out, prefsPath);
            string line;
            while (host.IsRunning && (line = Console.ReadLine()) != null)
            {
                host.Execute(line);
            }

            host.Close();
        }
    }
}

/*
 * Reads the start scene and prefs file from the arguments, creates the prefs folder, starts a
 * GameHost with echo on, and passes it each line of standard input until input ends or a quit
 * command arrives.
 */
using System;
using System.IO;

namespace Host
{
    public static class Program
    {
        /// <summary>dotnet run --project host [-- SceneName] [--prefs FILE]: starts the game and reads typed commands.</summary>
        public static int Main(string[] args)
        {
            string scene = "MainMenu";
            string prefs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ferris-wheel-game", "playerprefs.json");
            for (int i = 0; i < args.Length; i++)
            {
                // Any other word becomes the scene, including a --prefs with no value after it;
                // the last such word wins.
                if (args[i] == "--prefs" && i + 1 < args.Length) prefs = args[++i];
                else scene = args[i];
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(prefs)));

            var host = new GameHost(echo: true);
            host.Start(scene, prefs);
            Console.WriteLine("commands: tap <object | x y>, drag <from> <to>, wait <seconds>, look, scene <SceneName>, quit");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!host.Execute(line)) break;
            }
            return 0;
        }
    }
}

// Starts the game: loads scene 0 and runs the player loop on commands from standard input.
using System;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            HostApp.RealTime = true;
            HostApp.Boot();
            Console.WriteLine("Main Menu loaded. Commands: scene, click, type, slide, key, hold, release, grid, wait, mouse, peer, show, quit.");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!HostApp.Execute(line)) return 0;
            }
            UnityEngine.Application.Quit();
            return 0;
        }
    }
}

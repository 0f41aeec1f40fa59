// Stands in for the engine's part of the start (the Unity player): the console program that reads typed commands.
using System;
using UnityEngine;

namespace PlayerStandIn
{
    public static class Program
    {
        /// <summary>Player [--server URL] [--prefs FILE] [--log]: one command a line on standard input, until quit.</summary>
        public static void Main(string[] args)
        {
            string server = null, prefs = "PlayerPrefs.json";
            bool log = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--server" && i + 1 < args.Length) server = args[++i];
                else if (args[i] == "--prefs" && i + 1 < args.Length) prefs = args[++i];
                else if (args[i] == "--log") log = true;
            }
            Debug.Quiet = !log;   // the game's Debug.Log lines only with --log; errors always show
            GamePlayer player = GamePlayer.Start(server, prefs);
            Console.WriteLine("server " + BgServer.serverAddress + ", PlayerPrefs in " + prefs);
            string line;
            while (!player.Quit && (line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                Console.WriteLine(player.Execute(line));
            }
            player.Stop();
        }
    }
}

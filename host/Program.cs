// dotnet run --project host -- [--server URL] [--data DIR] [--save DIR] [--seconds N] [--fast] [--no-player]
// Boots the game as its boot scene would, runs it for N seconds of game time (60 frames a second at the wall
// clock's pace; with --fast only until the game is initialized), then pauses and quits it so it saves. The save
// goes to DIR/save unless --save is given. The player stand-in (Player.cs) presses what the unwritten scenes
// offer, unless --no-player.
using System;
using System.IO;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Bathyscapher.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string server = Boot.ConfigServer, data = "data", save = null;
            float seconds = 20f;
            bool fast = false, player = true;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--server": server = args[++i]; break;
                    case "--data": data = args[++i]; break;
                    case "--save": save = args[++i]; break;
                    case "--seconds": seconds = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
                    case "--fast": fast = true; break;
                    case "--no-player": player = false; break;
                    default:
                        Console.Error.WriteLine($"unknown option {args[i]}; options: --server URL --data DIR --save DIR --seconds N --fast --no-player");
                        return 2;
                }
            }
            var app = Boot.Start(data, save ?? Path.Combine(data, "save"), server);
            // Start-up waits on the servers, so it runs at the clock's pace even with --fast.
            if (Boot.RunUntil(() => app.IsInitialized, seconds, true, player))
            {
                Console.WriteLine($"[host] initialized after {Time.time:0.0} s; {Boot.Summary()}");
            }
            Boot.Run(seconds - Time.time, !fast, player);
            Boot.Stop();
            Console.WriteLine($"[host] quit after {Time.time:0.0} s; initialized: {app.IsInitialized}; scene: {SceneManager.GetActiveScene().name}; {Boot.Summary()}");
            return app.IsInitialized ? 0 : 1;
        }
    }
}

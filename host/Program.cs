// dotnet run --project host -- [--server URL] [--data DIR] [--save DIR] [--seconds N] [--fast]
// Boots the game as its boot scene would, runs it for N seconds (60 frames a second, at the wall clock's pace unless
// --fast), then pauses and quits it so it saves. The save goes to DIR/save unless --save is given.
using System;
using System.IO;
using System.Globalization;
using UnityEngine.SceneManagement;

namespace Bathyscapher.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string server = Boot.ConfigServer, data = "data", save = null;
            float seconds = 20f;
            bool fast = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--server": server = args[++i]; break;
                    case "--data": data = args[++i]; break;
                    case "--save": save = args[++i]; break;
                    case "--seconds": seconds = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
                    case "--fast": fast = true; break;
                    default:
                        Console.Error.WriteLine($"unknown option {args[i]}; options: --server URL --data DIR --save DIR --seconds N --fast");
                        return 2;
                }
            }
            var app = Boot.Start(data, save ?? Path.Combine(data, "save"), server);
            Boot.Run(seconds, !fast);
            Boot.Stop();
            Console.WriteLine($"[host] {seconds} s run; initialized: {app.IsInitialized}; scene: {SceneManager.GetActiveScene().name}; {Boot.Summary()}");
            return app.IsInitialized ? 0 : 1;
        }
    }
}

// The host's part, what Unity does for this game: it builds each scene and prefab in code, loads the scene named on
// the command line and runs the player loop at 60 frames a second, driven by commands read from standard input.
using System;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "capture")
                return CaptureExample.Run(args);

            Scenes.Start(args.Length > 0 ? args[0] : "Menu");
            Console.WriteLine("Scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + " loaded. Commands: " + Commands.Help);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var output = Commands.Run(line);
                if (output == null)
                    break;
                if (output.Length > 0)
                    Console.WriteLine(output);
            }
            return 0;
        }
    }
}

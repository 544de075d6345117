// Stand-in for the game engine's player: `Player <program> [frames]`, driving Host.Run with the console.
using System;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.WriteLine("usage: Player <program> [frames]   programs: " + string.Join(", ", Scenes.Names));
                return 2;
            }
            int frames = 1;
            if (args.Length == 2 && (!int.TryParse(args[1], out frames) || frames < 0))
            {
                Console.WriteLine("frames must be a whole number >= 0: " + args[1]);
                return 2;
            }
            return Host.Run(args[0], frames, Console.In, Console.Out);
        }
    }
}

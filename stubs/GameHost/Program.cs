// Stands in for the game: creates the script as the game does, in the game's folder (the one that
// holds scripts/), ticks it and aborts it at the end; typed lines play the game's part.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using GTA;

namespace GameHost
{
    public static class Program
    {
        public static void Main()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            var script = new KillStreak.Main();
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                Ped player = Game.Player.Character;
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                switch (words.FirstOrDefault())
                {
                    case "kill": World.CreatePed().Kill(player); break;
                    case "runover": World.CreatePed().Kill(World.CreateVehicle(player)); break;
                    case "assist":
                        Ped hurt = World.CreatePed();
                        hurt.Hurt(player);
                        hurt.Kill(World.CreatePed());
                        break;
                    case "other": World.CreatePed().Kill(World.CreatePed()); break;
                    case "die": player.Kill(null); break;
                    case "wait" when words.Length == 2 && double.TryParse(words[1], out double seconds):
                        // The script's Interval is 0: the game ticks it every frame, here about 60 a second.
                        for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(16)) script.RaiseTick();
                        break;
                    default:
                        Console.WriteLine("Commands: kill, runover, assist, other, die, wait N (seconds), quit");
                        continue;
                }
                script.RaiseTick();
                player.IsDead = false;
                Console.WriteLine("> " + line.Trim());
                // Colour codes such as ~o~ are left out, as the game shows them as colours.
                foreach (string row in Drawn.Rows()) Console.WriteLine("  " + Regex.Replace(row, "~.~", ""));
            }
            script.RaiseAborted();
        }
    }
}

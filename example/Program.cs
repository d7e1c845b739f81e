// Starts the game and reads the player's commands from standard input, one a line:
// frames N | hold KEYS N | press KEY | click NAME | quit. After each it prints what the screen shows.
using System;

public static class Program
{
    public static void Main(string[] args)
    {
        Host.Start(args.Length > 0 && int.TryParse(args[0], out int seed) ? seed : null);
        Host.Frames(1);
        Console.WriteLine(Host.Describe());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            switch (words[0].ToLowerInvariant())
            {
                case "quit": return;
                case "frames" when words.Length == 2 && int.TryParse(words[1], out int n):
                    Host.Frames(n);
                    break;
                case "hold" when words.Length == 3 && int.TryParse(words[2], out int n):
                    Host.Frames(n, words[1].Split('+', ','));
                    break;
                case "press" when words.Length == 2:
                    Host.Press(words[1]);
                    break;
                case "click" when words.Length == 2:
                    if (!Host.Click(words[1])) Console.WriteLine($"{words[1]} cannot be clicked now");
                    break;
                default:
                    Console.WriteLine("commands: frames N | hold KEYS N | press KEY | click NAME | quit");
                    continue;
            }
            Console.WriteLine(Host.Describe());
        }
    }
}

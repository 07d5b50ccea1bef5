// The game program's stand-in: starts the world with the mod loaded, then reads the console from standard input.
// Its first argument that is not a -flag is the game's language, saved where the game keeps it before the mod loads.
internal static class Program
{
    private static void Main(string[] args)
    {
        string language = System.Array.Find(args, a => !a.StartsWith("-"));
        if (language != null) UnityEngine.PlayerPrefs.SetString("language", language);
        World world = World.Start();
        foreach (string line in world.TakeOutput(allLog: true)) System.Console.WriteLine(line);
        string input;
        while (!world.Quitting && (input = System.Console.ReadLine()) != null)
        {
            foreach (string line in world.Execute(input)) System.Console.WriteLine(line);
        }
    }
}

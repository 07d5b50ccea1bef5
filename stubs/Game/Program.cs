// The game program's stand-in: starts the world with the mod loaded, then reads the console from standard input.
internal static class Program
{
    private static void Main()
    {
        World world = World.Start();
        foreach (string line in world.TakeOutput(allLog: true)) System.Console.WriteLine(line);
        string input;
        while (!world.Quitting && (input = System.Console.ReadLine()) != null)
        {
            foreach (string line in world.Execute(input)) System.Console.WriteLine(line);
        }
    }
}

// Stand-in for Jotunn's ConsoleCommand: a mod's console command (name, help line, what it does with its arguments).
namespace Jotunn.Entities
{
    public abstract class ConsoleCommand
    {
        /// <summary>The word typed in the console.</summary>
        public abstract string Name { get; }

        /// <summary>The line "help" shows for the command.</summary>
        public abstract string Help { get; }

        /// <summary>Runs the command with the words typed after its name.</summary>
        public abstract void Run(string[] args);
    }
}

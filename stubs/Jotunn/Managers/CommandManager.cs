// Stand-in for Jotunn's CommandManager: mod console commands, registered into the game's console (Terminal) command table.
using System.Linq;
using Jotunn.Entities;

namespace Jotunn.Managers
{
    public class CommandManager
    {
        private static CommandManager s_instance;

        public static CommandManager Instance => s_instance ??= new CommandManager();

        /// <summary>
        /// Registers the command in the game's console: typing its name there runs Run with the words after it. A name
        /// that is already a command is refused with a warning.
        /// </summary>
        public void AddConsoleCommand(ConsoleCommand cmd)
        {
            if (cmd == null || string.IsNullOrWhiteSpace(cmd.Name))
            {
                Logger.LogWarning("A console command without a name was not added.");
                return;
            }
            if (Terminal.commands.ContainsKey(cmd.Name))
            {
                Logger.LogWarning("Console command " + cmd.Name + " already exists and was not added.");
                return;
            }
            new Terminal.ConsoleCommand(cmd.Name, cmd.Help, args => cmd.Run(args.Args.Skip(1).ToArray()));
        }
    }
}

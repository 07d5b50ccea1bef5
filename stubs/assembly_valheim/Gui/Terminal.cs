// Stands in for the game's Terminal: the command table shared by the console and the chat, and their output lines.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Terminal : MonoBehaviour
{
    public delegate void ConsoleEvent(ConsoleEventArgs args);

    public class ConsoleEventArgs
    {
        public string FullLine;
        public string[] Args;
        public Terminal Context;

        public ConsoleEventArgs(string line, Terminal context)
        {
            FullLine = line ?? "";
            Args = FullLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Context = context;
        }

        public int Length => Args.Length;

        public string this[int i] => Args[i];
    }

    public class ConsoleCommand
    {
        public string Command;
        public string Description;
        public bool IsCheat;
        public ConsoleEvent action;

        /// <summary>Registers the command in the shared table under its name (a later one with the same name wins).</summary>
        public ConsoleCommand(string command, string description, ConsoleEvent action, bool isCheat = false)
        {
            Command = command;
            Description = description;
            this.action = action;
            IsCheat = isCheat;
            commands[command] = this;
        }

        public void RunAction(ConsoleEventArgs args) => action?.Invoke(args);
    }

    /// <summary>Every command the console and the chat run, by name (case ignored).</summary>
    public static Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>(StringComparer.OrdinalIgnoreCase);

    /// <summary>Whether cheat commands may run.</summary>
    public static bool m_cheat;

    private static bool m_terminalInitialized;

    /// <summary>The lines shown in this terminal, oldest first. The host reads and clears them.</summary>
    public List<string> m_chatBuffer = new List<string>();

    public int m_maxBufferLength = 1000;

    public bool m_focused;

    static Terminal()
    {
        InitTerminal();
    }

    /// <summary>Built-in commands of the game's terminal.</summary>
    public static void InitTerminal()
    {
        if (m_terminalInitialized) return;
        m_terminalInitialized = true;
        new ConsoleCommand("help", "Shows the commands", args =>
        {
            var names = new List<string>(commands.Keys);
            names.Sort(StringComparer.OrdinalIgnoreCase);
            foreach (string name in names)
            {
                ConsoleCommand c = commands[name];
                if (c.IsCheat && !m_cheat) continue;
                args.Context?.AddString(c.Command + " - " + c.Description);
            }
        });
    }

    public bool HasFocus() => m_focused && gameObject.activeInHierarchy;

    public void AddString(string text)
    {
        foreach (string line in (text ?? "").Split('\n'))
            m_chatBuffer.Add(line);
        while (m_chatBuffer.Count > m_maxBufferLength) m_chatBuffer.RemoveAt(0);
    }

    /// <summary>
    /// Runs the command named by the first word of the line with the rest as its arguments. An unknown command says
    /// so in the output unless silentFail; a cheat command is refused while cheats are off unless skipAllowedCheck.
    /// </summary>
    public void TryRunCommand(string text, bool silentFail = false, bool skipAllowedCheck = false)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        var args = new ConsoleEventArgs(text.Trim(), this);
        if (args.Length == 0) return;
        if (!commands.TryGetValue(args[0], out ConsoleCommand command))
        {
            if (!silentFail) AddString("Unknown command: " + args[0]);
            return;
        }
        if (command.IsCheat && !m_cheat && !skipAllowedCheck)
        {
            AddString("Cheats are not enabled: " + command.Command);
            return;
        }
        try
        {
            command.RunAction(args);
        }
        catch (Exception e)
        {
            AddString(command.Command + " failed: " + e.Message);
            Debug.LogException(e);
        }
    }

}

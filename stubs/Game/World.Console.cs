// Stands in for the player at the keyboard: a line naming a console command goes to the game's console; other
// lines are the player's verbs (a table, filled by the verbs' own file). Each line answers what it changed.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class World
{
    /// <summary>The player's verbs by name; each gets the words after its name and tells what it did with Say.</summary>
    public readonly Dictionary<string, Action<string[]>> Verbs = new Dictionary<string, Action<string[]>>(StringComparer.OrdinalIgnoreCase);

    private readonly List<string> _said = new List<string>();
    private int _logShown;

    /// <summary>Adds a line to what the current line answers (after the messages shown to the player so far).</summary>
    public void Say(string text)
    {
        if (MessageHud.instance != null) _said.AddRange(MessageHud.instance.TakeShownMessages());
        _said.Add(text);
    }

    /// <summary>
    /// Runs one input line, then a frame, and returns what changed: the lines the console printed, what the verb said
    /// and the messages shown to the player (in the order they came), and the warnings and errors logged.
    /// </summary>
    public List<string> Execute(string line)
    {
        string[] words = (line ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length > 0)
        {
            if (Terminal.commands.ContainsKey(words[0])) global::Console.instance.TryRunCommand(line.Trim());
            else if (Verbs.TryGetValue(words[0], out Action<string[]> verb)) Run(verb, words.Skip(1).ToArray());
            else Say("unknown command: " + words[0] + " (help lists the console commands; verbs: " + string.Join(", ", Verbs.Keys) + ")");
            // What the world does in the line's frame (an orb absorbed, an item picked up) is told too.
            Act(() => EngineLoop.Frame());
        }
        return TakeOutput();
    }

    /// <summary>Runs a verb; a verb that cannot be done, or fails, says so in one line.</summary>
    private void Run(Action<string[]> verb, string[] args)
    {
        try
        {
            verb(args);
        }
        catch (VerbError e)
        {
            Say("error: " + e.Message);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            Say("error: " + e.GetType().Name + ": " + e.Message);
        }
    }

    /// <summary>What changed since the last call (see Execute); the log's info lines only with <paramref name="allLog"/>.</summary>
    public List<string> TakeOutput(bool allLog = false)
    {
        var output = new List<string>();
        output.AddRange(global::Console.instance.m_chatBuffer);
        global::Console.instance.m_chatBuffer.Clear();
        output.AddRange(_said); // with the messages shown before each line said
        _said.Clear();
        output.AddRange(MessageHud.instance.TakeShownMessages());
        for (; _logShown < Log.Count; _logShown++)
            if (allLog || Log[_logShown].Type != LogType.Log) output.Add(Log[_logShown].ToString());
        return output;
    }
}

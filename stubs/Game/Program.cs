// The game program's stand-in: runs the engine loop and reads the console from standard input.
using System;
using UnityEngine;

internal static class Program
{
    private static void Main()
    {
        EngineLoop.Frame();
        string line;
        while ((line = System.Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0) continue;
            if (line == "quit") break;
            System.Console.WriteLine("unknown command: " + line);
            EngineLoop.Frame();
        }
    }
}

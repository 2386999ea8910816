// The start: builds the scene and runs it on standard input, a line per step, printing after each
// line what on the screen has changed. With --debug the game runs without the intro.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        var scene = Scene.Build(args.Contains("--debug"));
        var shown = new Dictionary<string, string>();
        string line;
        while (PlayerLoop.Running && (line = Console.ReadLine()) != null)
        {
            scene.Run(line);
            foreach (var (label, value) in scene.Screen())
            {
                if (shown.TryGetValue(label, out var last) && last == value) continue;
                shown[label] = value;
                Console.WriteLine($"{label}: {value}");
            }
        }
    }
}

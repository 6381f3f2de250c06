// The start: registers the build list, loads "Main Menu" (or the scene named as the argument) and runs
// the commands read from standard input, one a line, until the input ends.
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        StandIn.Reset();
        Scenes.RegisterAll();
        string scene = args.Length > 0 ? string.Join(" ", args) : "Main Menu";
        try { StandIn.LoadScene(scene); }
        catch (ArgumentException)
        {
            Console.Error.WriteLine($"no scene '{scene}' in the build list (Main Menu, Level1..Level5)");
            return 1;
        }
        var host = new Host(Console.Out);
        bool echo = Console.IsInputRedirected;
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (echo && line.Trim().Length > 0) Console.WriteLine("> " + line.Trim());
            host.Execute(line);
        }
        return 0;
    }
}

// Test support: a fresh stand-in engine with the example's scenes, and the example's Host driven by
// command lines, its replies and the log lines kept for the assertions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Game
{
    public readonly StringWriter Output = new StringWriter();
    public readonly List<string> Log = new List<string>();
    public readonly Host Host;

    /// <summary>Resets the engine, registers the example's build list and loads the scene, if one is named.</summary>
    public Game(string scene = null)
    {
        Console.SetOut(TextWriter.Null);
        StandIn.Reset();
        StandIn.Logged += Log.Add;
        Scenes.RegisterAll();
        if (scene != null) StandIn.LoadScene(scene);
        Host = new Host(Output);
    }

    /// <summary>Runs command lines as a player types them; returns what the host replied.</summary>
    public string Run(params string[] lines)
    {
        int start = Output.GetStringBuilder().Length;
        foreach (string line in lines) Host.Execute(line);
        return Output.ToString().Substring(start);
    }

    public GameObject Object(string name) => StandIn.AllGameObjects.Where(g => g.name == name).OrderByDescending(g => g.activeInHierarchy).First();
    public T Find<T>(string name) => Object(name).GetComponent<T>();
    public bool Logged(string fragment) => Log.Any(l => l.Contains(fragment));
    public int CountLogged(string fragment) => Log.Count(l => l.Contains(fragment));
}

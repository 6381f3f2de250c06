// Blank placeholder assets (audio clips, sprites, video clips, textures) with a name and a length, and a
// registry by name that the host's `call` command also searches (e.g. a GameEvent asset).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using Object = UnityEngine.Object;

public static class Assets
{
    static readonly Dictionary<string, Object> registry = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

    static Assets() { StandIn.Resetting += registry.Clear; }

    /// <summary>A silent clip of the given length (44.1 kHz mono), registered by name; the same name gives the same clip.</summary>
    public static AudioClip Clip(string name, float seconds = 1f)
        => Named(name, () => AudioClip.Create(name, Mathf.Max(0, (int)Math.Round(seconds * 44100f)), 1, 44100, false));

    /// <summary>A blank sprite with the given name.</summary>
    public static Sprite Sprite(string name) => Named(name, () => UnityEngine.Sprite.StandInCreate(name));

    /// <summary>A blank video clip of the given length.</summary>
    public static VideoClip Video(string name, double seconds) => Named(name, () => VideoClip.StandInCreate(name, seconds));

    /// <summary>The asset of that name and type if there is one, else a new one registered under the name.</summary>
    static T Named<T>(string name, Func<T> make) where T : Object
        => registry.TryGetValue(name, out Object found) && found is T asset && asset != null ? asset : Register(name, make());

    /// <summary>Keeps an asset under its name (and names it so when it has none).</summary>
    public static T Register<T>(string name, T asset) where T : Object
    {
        if (asset == null) return asset;
        if (string.IsNullOrEmpty(asset.name) || asset.name == asset.GetType().Name) asset.name = name;
        registry[name] = asset;
        return asset;
    }

    /// <summary>The registered asset of that name (case-insensitive), or null.</summary>
    public static Object Find(string name)
        => name != null && registry.TryGetValue(name, out Object o) && o != null ? o : null;
}

/// <summary>The voice lines in the AudioLibrary: name, transcription (subtitle) and clip length in seconds.
/// The level's voice-line components take these names.</summary>
public static class VoiceLines
{
    public const string Intro = "Intro";
    public const string TutorialDrive = "Tutorial Drive";
    public const string TutorialEject = "Tutorial Eject";
    public const string TutorialSensors = "Tutorial Sensors";
    public const string CorridorAhead = "Corridor Ahead";
    public const string StandingStill = "Standing Still";
    public const string LaserWarning = "Laser Warning";
    public const string LaserDeath1 = "Laser Death 1";
    public const string LaserDeath2 = "Laser Death 2";
    public const string HazardWarning = "Hazard Warning";
    public const string PoisonWarning = "Poison Warning";
    public const string SensorFound = "Sensor Found";
    public const string ObjectiveNear = "Objective Near";
    public const string LevelCompleted5 = "LevelCompleted5";

    public static readonly (string name, string transcription, float seconds)[] All =
    {
        (Intro, "Welcome to the test facility, delivery unit. Your customer is waiting at the end of this corridor.", 4f),
        (TutorialDrive, "Use W and S to drive, A and D to turn.", 3f),
        (TutorialEject, "Press Space to launch a pizza from your hatch.", 3f),
        (TutorialSensors, "Press E to open your sensor inventory, and Tab to switch camera views.", 3.5f),
        (CorridorAhead, "Careful. The next section has not passed its safety inspection.", 3f),
        (StandingStill, "The pizza is getting cold. Keep moving.", 2.5f),
        (LaserWarning, "Lasers detected. Do not touch the beams.", 2.5f),
        (LaserDeath1, "That was the last delivery unit we had. Printing another.", 3f),
        (LaserDeath2, "Sliced. Just like the pizza.", 2f),
        (HazardWarning, "Hot floor ahead. Your warranty does not cover melting.", 3f),
        (PoisonWarning, "That cloud is not steam. Hold your breath, if you had any.", 3f),
        (SensorFound, "A new sensor. Install it in your inventory.", 2.5f),
        (ObjectiveNear, "The customer's door is just ahead. Deliver the pizza through it.", 3f),
        (LevelCompleted5, "Delivery complete. Five stars.", 2f),
    };
}

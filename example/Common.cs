// The build list, the persistent managers made first in every scene, and small UI helpers shared by the scene builders.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public static class Scenes
{
    public const int ScreenWidth = 1920, ScreenHeight = 1080;

    /// <summary>The build list: "Main Menu" (0) and "Level1".."Level5" (1..5, one layout).</summary>
    public static void RegisterAll()
    {
        StandIn.RegisterScene("Main Menu", MainMenu.Build);
        for (int i = 1; i <= 5; i++) StandIn.RegisterScene("Level" + i, Level.Build);
    }

    /// <summary>GameManager, AudioManager (with the AudioLibrary), SensorManager and ScreenTransitionManager.
    /// Made first in every scene; from the second scene on the copies remove themselves (their Awake says so).</summary>
    public static void Persistent()
    {
        // each level's scene file holds its own level index (Level1 is 0), as the menu sets it when it starts one
        new GameObject("GameManager").AddComponent<GameManager>().currentLevel = UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex - 1;

        var audio = new GameObject("AudioManager").AddComponent<AudioManager>();
        StandIn.Set(audio, "library", Library());

        new GameObject("SensorManager").AddComponent<SensorManager>();

        var transition = new GameObject("ScreenTransitionManager");
        var manager = transition.AddComponent<ScreenTransitionManager>();
        var player = transition.AddComponent<VideoPlayer>();
        player.playOnAwake = false;
        // its own overlay canvas, a child so that it survives scene loads with the manager
        GameObject canvasObject = Canvas("Transition Canvas").gameObject;
        canvasObject.transform.SetParent(transition.transform, false);
        var video = UI("Transition Video", canvasObject.transform, Vector2.zero, new Vector2(ScreenWidth, ScreenHeight));
        video.AddComponent<RawImage>().color = Color.black;
        StandIn.Set(manager, "transitionVisuals", canvasObject);
        StandIn.Set(manager, "transitionVideoPlayer", player);
        StandIn.Set(manager, "transitionOutClip", Assets.Video("Transition Out", 1.0));
        StandIn.Set(manager, "transitionInClip", Assets.Video("Transition In", 1.0));
    }

    static readonly (string name, float seconds, float volume, bool randomPitch)[] Sfx =
    {
        ("Woosh", 0.4f, 0.8f, true),
        ("ButtonClick", 0.15f, 1f, false),
        ("DoorClose", 1.2f, 1f, false),
        ("Door Creak", 1.5f, 1f, false),
        ("Robot Hurt", 0.5f, 1f, true),
        ("Death Sfx", 1.5f, 1f, false),
        ("Toaster Eject", 0.6f, 1f, true),
        ("Laser Pulse", 0.5f, 0.9f, false),
        ("Laser Hum", 2f, 0.6f, false),
        ("Pizza Splat", 0.4f, 1f, true),
        ("PickupPing", 0.5f, 1f, false),
    };

    static readonly (string name, float seconds, float volume)[] Music =
    {
        ("MenuTrack", 60f, 0.6f), ("DefaultTrack", 90f, 0.5f), ("VictoryTrack", 20f, 0.7f), ("DeathTrack", 15f, 0.7f),
    };

    /// <summary>The one AudioLibrary asset: every SFX the scripts play, the voice lines with their
    /// transcriptions (VoiceLines.All) and the four music tracks.</summary>
    public static AudioLibrary Library()
    {
        if (Assets.Find("AudioLibrary") is AudioLibrary existing) return existing;
        var library = StandIn.CreateAsset<AudioLibrary>(lib =>
        {
            var sfx = new List<AudioLibrary.SfxEntry>();
            foreach (var s in Sfx)
                sfx.Add(new AudioLibrary.SfxEntry { name = s.name, clip = Assets.Clip(s.name, s.seconds), volume = s.volume, randomizePitch = s.randomPitch });
            var voice = new List<AudioLibrary.VoiceLineEntry>();
            foreach (var v in VoiceLines.All)
                voice.Add(new AudioLibrary.VoiceLineEntry { name = v.name, clip = Assets.Clip(v.name, v.seconds), transcription = v.transcription });
            var music = new List<AudioLibrary.MusicTrackEntry>();
            foreach (var m in Music)
                music.Add(new AudioLibrary.MusicTrackEntry { name = m.name, clip = Assets.Clip(m.name, m.seconds), volume = m.volume });
            StandIn.Set(lib, "sfx", sfx);
            StandIn.Set(lib, "voiceLines", voice);
            StandIn.Set(lib, "musicTracks", music);
        });
        return Assets.Register("AudioLibrary", library);
    }

    /// <summary>A UI object (RectTransform, anchors and pivot at the centre) under parent.</summary>
    public static GameObject UI(string name, Transform parent, Vector2 anchoredPosition, Vector2 size)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rect = (RectTransform)go.transform;
        if (parent != null) rect.SetParent(parent, false);
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = anchoredPosition;
        rect.sizeDelta = size;
        return go;
    }

    /// <summary>A screen-space overlay canvas root, 1920x1080 centred at (960,540): a child's world position is its screen pixel.</summary>
    public static Canvas Canvas(string name)
        => UI(name, null, new Vector2(ScreenWidth / 2f, ScreenHeight / 2f), new Vector2(ScreenWidth, ScreenHeight)).AddComponent<Canvas>();
}

// The rules and error paths the game rests on, one test a rule group; objects from StandIn.Build or the example's scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static BasicFunctions;
using static AudioLibrary;

public class RulesTests
{
    /// <summary>
    /// Reads whichever GameManager instance the current Game's scene built, so it is only
    /// meaningful after BareScenes, Arena or a named scene has loaded.
    /// </summary>
    static float Health => GameManager.Instance.CurrentHealth;
    static string SceneName => SceneManager.GetActiveScene().name;
    /// <summary>
    /// Passed to ReloadCurrentLevel as a level index. The assertion that the active scene becomes
    /// "TestB" is what checks that this index lines up with the registration order in BareScenes.
    /// </summary>
    const int TestB = 7;  // after the example's six scenes and TestA

    /// <summary>
    /// The setter of the static property is not public, so it is fetched with GetSetMethod(true)
    /// and invoked with a null target. Callers restore -1 in a finally block, and the fresh-game
    /// test treats that value as having no completed level.
    /// </summary>
    static void SetProgress(int level)
        => typeof(GameManager).GetProperty(nameof(GameManager.HighestCompletedLevel)).GetSetMethod(true).Invoke(null, new object[] { level });

    /// <summary>The example's scenes and two of only the persistent managers.</summary>
    static Game BareScenes()
    {
        // Resets the engine and registers the example's build list without loading any scene.
        var g = new Game();
        // Loading either test scene runs only Scenes.Persistent, so the tests can drive the
        // managers without any level content.
        StandIn.RegisterScene("TestA", Scenes.Persistent);
        StandIn.RegisterScene("TestB", Scenes.Persistent);
        // Callers use GameManager.Instance right after this returns, so the load of TestA is what
        // they rely on to create it.
        StandIn.LoadScene("TestA");
        return g;
    }

    /// <summary>
    /// Builds a throwaway scene in which the persistent managers are created before the caller's
    /// objects. One frame then runs, so the objects are live before the test moves them.
    /// </summary>
    static Game Arena(Action build)
    {
        var g = new Game();
        StandIn.Build(() => { Scenes.Persistent(); build(); });
        g.Run("frames 1");
        return g;
    }

    static void Trigger<T>(Action<T> setup) where T : MonoBehaviour
    {
        // A default box collider scaled by 2 spans -1 to 1 on each axis around the origin. Body's
        // start at z -50 is therefore outside it, and moving a body to the origin is an enter.
        var go = new GameObject(typeof(T).Name) { transform = { localScale = 2f * Vector3.one } };
        go.AddComponent<BoxCollider>().isTrigger = true;
        // The setup runs right after the component is added, before any frame runs.
        setup(go.AddComponent<T>());
    }

    /// <summary>A 1 m box at z -50; its collider on a child when onChild.</summary>
    static GameObject Body(string name, string tag, bool onChild)
    {
        // Bodies start far outside the trigger, so each test chooses the moment of entry by
        // setting the position.
        var go = new GameObject(name) { tag = tag, transform = { position = new Vector3(0f, 0f, -50f) } };
        // A kinematic rigidbody gives the trigger a body to report without gravity moving it.
        go.AddComponent<Rigidbody>().isKinematic = true;
        GameObject holder = go;
        // With onChild, the collider sits on a child while the tag and rigidbody stay on the root,
        // so the zone has to resolve the child back to the tagged root.
        if (onChild) { holder = new GameObject(name + "Body"); holder.transform.SetParent(go.transform, false); }
        holder.AddComponent<BoxCollider>();
        return go;
    }

    /// <summary>
    /// Steps a coroutine to its end at once, so any wait it yields takes no game time.
    /// ReachObjective's delays are skipped this way.
    /// </summary>
    static void RunRoutine(IEnumerator routine) { while (routine.MoveNext()) { } }
    /// <summary>
    /// The sample count is seconds times 44100 at 44100 Hz mono, so Clip("Long", 3f) has 132300
    /// samples and lasts 3 s.
    /// </summary>
    static AudioClip Clip(string name, float seconds = 1f) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    /// <summary>
    /// Pitch randomisation is off, so these entries play at the source's own pitch.
    /// </summary>
    static SfxEntry Sfx(string n, AudioClip c, float volume = 1f) => new SfxEntry { name = n, clip = c, volume = volume, randomizePitch = false };
    static VoiceLineEntry Voice(string n, AudioClip c, string text) => new VoiceLineEntry { name = n, clip = c, transcription = text };
    static LegacyEntry Legacy(string n, AudioClip c, bool voice = false, string text = null) => new LegacyEntry { name = n, clip = c, isVoiceLine = voice, transcription = text };

    /// <summary>
    /// Invariant formatting keeps the decimal point in the command as '.', whatever the culture.
    /// </summary>
    static string Slice(int i) => FormattableString.Invariant($"mouse {MainMenu.SlicePixel(i).x} {MainMenu.SlicePixel(i).y}");

    [Fact]
    public void GameManager_DamageNeverHeals_KillingHitMapsType_OneDeathPerLife()
    {
        var g = BareScenes();
        var gm = GameManager.Instance;
        var deaths = new List<DeathType>();
        // Collects every DeathType the manager reports, to show that only one death fires.
        gm.OnDeath += deaths.Add;
        // Starting from 100, this hit leaves 70. The -20 that follows changes nothing, which the
        // assertion of 70 shows.
        gm.TakeDamage(DamageType.Lava, 30f);
        gm.TakeDamage(DamageType.Lava, -20f);  // negative damage counts as zero
        Assert.Equal(70f, Health);
        gm.TakeDamage(DamageType.None, 500f);  // clamped at zero; an unmapped type dies Unknown
        Assert.Equal((0f, true), (Health, gm.IsDead));
        gm.TakeDamage(DamageType.Laser, 10f);  // later hits and deaths are ignored
        gm.Die(DeathType.Laser);
        Assert.Equal(new[] { DeathType.Unknown }, deaths);
        // Four TakeDamage calls are made but three "Took " lines are expected: the zero hit still
        // logs, while the hit after death logs nothing. The explicit Die adds no second "Player
        // died" and no second count.
        Assert.Equal((1, 1, 3), (gm.DeathCounter, g.CountLogged("Player died"), g.CountLogged("Took ")));
    }

    [Fact]
    public void GameManager_RespawnOnlyForItsScene_OnceOnNewLevel_NotUnderEndscreen()
    {
        var g = BareScenes();
        var gm = GameManager.Instance;
        int spawns = 0;
        gm.OnSpawn += () => spawns++;
        gm.Die(DeathType.Laser);  // reloads its scene after the delay and the transition
        // Six seconds covers the death delay plus the scene transition.
        g.Run("wait 6");
        Assert.Equal(("TestA", 1, false, 1), (SceneName, spawns, gm.IsDead, gm.DeathCounter));  // the same scene keeps the count

        gm.ReloadCurrentLevel(TestB, true);  // pending for TestB, but TestA reloads first
        // TestA is loaded directly instead of the pending TestB, so spawns must stay at 1.
        StandIn.LoadScene("TestA");
        Assert.Equal(1, spawns);
        // Without the cancel, the pending TestB respawn would still be waiting when TestB loads
        // below.
        gm.CancelPendingRespawn();

        gm.ReloadCurrentLevel(TestB, false);  // a new level that is also the pending one spawns once
        g.Run("wait 3");
        // Moving to a new level resets DeathCounter to 0 and raises OnSpawn once, even though
        // TestB was also pending.
        Assert.Equal(("TestB", 2, 0), (SceneName, spawns, gm.DeathCounter));

        gm.SetEndscreenOpen(true);  // counted, but the player decides
        gm.Die(DeathType.Fire);
        g.Run("wait 6");
        // The death counts and IsDead stays true, but no respawn follows with the endscreen open.
        Assert.Equal((2, true, 1), (spawns, gm.IsDead, gm.DeathCounter));
    }

    [Fact]
    public void GameManager_ProgressNeverLowered_OneCompletionPerSpawn()
    {
        // The returned Game is not needed because no commands are run; only the loaded managers
        // are.
        BareScenes();
        var gm = GameManager.Instance;
        int goals = 0;
        gm.OnReachedGoal += () => goals++;
        try
        {
            // Sets the level being completed, then runs the objective routine to its end
            // synchronously.
            void Reach(int level) { gm.currentLevel = level; RunRoutine(gm.ReachObjective()); }
            SetProgress(2);
            // Completing level 1 while progress is 2 leaves the progress at 2. The repeat without
            // a Spawn between them adds no goal, so goals stays 1.
            Reach(1);
            Reach(1);
            Assert.Equal((2, 1), (GameManager.HighestCompletedLevel, goals));
            // Spawn opens a new life, so completing level 3 raises progress to 3 and goals to 2.
            gm.Spawn();
            Reach(3);
            Assert.Equal((3, 2), (GameManager.HighestCompletedLevel, goals));
            gm.Spawn();
            // A dead player's completion of level 4 is ignored.
            gm.Die(DeathType.Lava);
            Reach(4);
            gm.Spawn();
            gm.SetEndscreenOpen(true);
            // With the endscreen open, a completion after a spawn is also ignored, so the values
            // stay at 3 and 2.
            Reach(4);
            Assert.Equal((3, 2), (GameManager.HighestCompletedLevel, goals));
        }
        finally { SetProgress(-1); }
    }

    [Fact]
    public void AudioLibrary_TrimmedCaseBlindNames_FirstDuplicateWins_LegacyMigratedOnce()
    {
        // Only the engine reset is needed here; no scene is loaded.
        new Game();
        AudioClip first = Clip("first"), boom = Clip("boom");
        // The list holds " Hit " with volume 0.5, then a duplicate "hit", a null, a blank name and
        // an entry without a clip.
        var lib = StandIn.CreateAsset<AudioLibrary>(l => StandIn.Set(StandIn.Set(l, "voiceLines", new[] { Voice("Line", null, "  ") }.ToList()),
            "sfx", new[] { Sfx(" Hit ", first, 0.5f), Sfx("hit", Clip("second")), null, Sfx("   ", boom), Sfx("NoClip", null, 0.3f) }.ToList()));
        // Trimming and case-blind matching map "HIT" to " Hit ", and the first of the duplicates
        // wins, so its clip and 0.5 come back.
        Assert.True(lib.TryGetSfxClipAndVolume("HIT", out AudioClip clip, out float volume));
        Assert.Equal((first, 0.5f), (clip, volume));
        Assert.True(lib.TryGetSfxClip("  hit  ", out _));
        // Blank and null names never match, which also leaves the blank-named entry unreachable.
        Assert.False(lib.TryGetSfxClip("   ", out _) || lib.TryGetSfxClip(null, out _));
        Assert.False(lib.TryGetSfxClipAndVolume("NoClip", out _, out volume));  // no clip: fails, volume kept
        Assert.Equal(0.3f, volume);
        Assert.False(lib.TryGetSfxSettings("missing", out _, out volume, out bool randomPitch));
        // On a miss the out values fall back to volume 1 and random pitch on.
        Assert.Equal((1f, true), (volume, randomPitch));
        Assert.True(lib.TryGetVoiceLine("line", out _));  // found even with no clip
        Assert.False(lib.TryGetVoiceLineTranscription("line", out _));  // a blank subtitle is none

        // Legacy entries become an sfx, a voice line with text, and a blank name that is dropped.
        var legacy = StandIn.CreateAsset<AudioLibrary>(l => StandIn.Set(l, "legacyEntries",
            new[] { Legacy("Boom", boom), Legacy("Hello", first, true, "Hi there"), Legacy(" ", boom) }.ToList()));
        Assert.True(legacy.TryGetSfxSettings("boom", out clip, out volume, out randomPitch));
        // A migrated sfx gets volume 1 and random pitch on.
        Assert.Equal((boom, 1f, true), (clip, volume, randomPitch));
        Assert.True(legacy.TryGetVoiceLineTranscription("HELLO", out _));
        // Calls OnEnable again through reflection, as a reload would.
        typeof(AudioLibrary).GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(legacy, null);  // reloaded
        Assert.True(legacy.TryGetSfxClip("Boom", out _));
        // One sfx and one voice line after the second OnEnable show that migration did not add
        // duplicates and that the blank legacy name was dropped. The emptied legacy list is what
        // stops a repeat.
        Assert.Equal((1, 1), (legacy.Sfx.Count, legacy.VoiceLines.Count));
        Assert.Empty((IList)StandIn.Get(legacy, "legacyEntries"));

        var mixed = StandIn.CreateAsset<AudioLibrary>(l => StandIn.Set(StandIn.Set(l, "sfx", new[] { Sfx("Other", first) }.ToList()),
            "legacyEntries", new[] { Legacy("Boom", boom) }.ToList()));
        // The legacy "Boom" is not found because the sfx list already had an entry.
        Assert.Equal((false, 1), (mixed.TryGetSfxClip("Boom", out _), mixed.Sfx.Count));  // never merged into filled lists
    }

    /// <summary>
    /// Beep has volume 0.5 and fixed pitch, while Warble has random pitch. The voice lines last 3
    /// s, 1 s, and none for Silent, which has text but no clip.
    /// </summary>
    static AudioManager BareAudioManager(out Game g)
    {
        g = new Game();
        var lib = StandIn.CreateAsset<AudioLibrary>(l =>
        {
            StandIn.Set(l, "sfx", new[] { Sfx("Beep", Clip("Beep"), 0.5f), new SfxEntry { name = "Warble", clip = Clip("Warble"), volume = 1f, randomizePitch = true } }.ToList());
            StandIn.Set(l, "voiceLines", new[] { Voice("Long", Clip("Long", 3f), "Long."), Voice("Short", Clip("Short"), "Short."), Voice("Silent", null, "Text only.") }.ToList());
        });
        AudioManager am = null;
        // The private library field is set inside the build, so it is in place before the
        // manager's first frame.
        StandIn.Build(() => StandIn.Set(am = new GameObject("AudioManager").AddComponent<AudioManager>(), "library", lib));
        g.Run("frames 1");
        return am;
    }

    [Fact]
    public void AudioManager_SfxPoolReusesFinishedSources_CallerSourceRestoredToItsOwnPitch()
    {
        AudioManager am = BareAudioManager(out Game g);
        // Counts the pooled one-shot sources by their name prefix.
        int Pool() => StandIn.AllGameObjects.Count(o => o.name.StartsWith("SFX OneShot"));

        am.PlaySfx("Beep");
        am.PlaySfx("Beep");  // the first is busy: a second source
        Assert.Equal(2, Pool());
        // The 1 s clips have ended after 1.1 s.
        g.Run("wait 1.1");
        am.PlaySfx("Beep");  // both finished: the first is reused
        Assert.Equal(2, Pool());

        var source = new GameObject("Emitter").AddComponent<AudioSource>();
        source.pitch = 1.25f;
        // A caller's source is used instead of the pool, with spatialBlend set to 1 while it
        // plays.
        am.PlaySfx("Beep", source);  // positional while it plays
        Assert.Equal((1f, true), (source.spatialBlend, source.isPlaying));
        // A 1 s clip at pitch 1.25 ends after 0.8 s, so 0.85 s is past its end.
        g.Run("wait 0.85");  // 1 s clip at pitch 1.25
        // Afterwards the source is back to 2D and its own pitch of 1.25, and the pool still has 2
        // sources.
        Assert.Equal((0f, 1.25f, 2), (source.spatialBlend, source.pitch, Pool()));

        am.PlaySfx("Warble", source);
        // Warble's random pitch is applied to the caller's source.
        Assert.NotEqual(1.25f, source.pitch);
        am.PlaySfx("Beep", source);  // while the random-pitched one plays: at the source's own pitch
        Assert.Equal(1.25f, source.pitch);
        g.Run("wait 1");
        // After both plays end, the source again holds spatialBlend 0 and pitch 1.25.
        Assert.Equal((0f, 1.25f), (source.spatialBlend, source.pitch));
    }

    [Fact]
    public void AudioManager_ReplacedVoiceLineNeverFinishes_FinishedAfterPitchedLength()
    {
        AudioManager am = BareAudioManager(out Game g);
        var (played, finished) = (new List<string>(), new List<string>());
        // Invariant formatting keeps the seconds as "3", "1" or "2", with no culture-specific
        // decimal mark.
        am.OnVoiceLinePlayed += (name, text, seconds) => played.Add(FormattableString.Invariant($"{name}|{text}|{seconds}"));
        am.OnVoiceLineFinished += finished.Add;
        // The voice source is a private field, read through StandIn.Get.
        var voice = (AudioSource)StandIn.Get(am, "voiceSource");

        am.PlayVoiceLine("Long");
        g.Run("wait 1");
        // The name is trimmed and matched case-blind, so " short " plays Short.
        am.PlayVoiceLine(" short ");  // replaces it
        g.Run("wait 1.1");
        // Short, started at 1 s and lasting 1 s, has finished by 2.1 s. The voice source is idle,
        // and "Long" never entered the finished list.
        Assert.Equal(("Short", false), (finished.Single(), voice.isPlaying));  // the long one was stopped
        g.Run("wait 2");  // the replaced line never finishes
        Assert.Equal(new[] { "Long|Long.|3", "Short|Short.|1" }, played);

        am.PlayVoiceLine("Long");
        g.Run("wait 1");
        am.PlayVoiceLine("Silent");  // subtitle only, no clip: the line goes on
        // With no clip, the event reports 0 seconds and the voice source keeps playing Long.
        Assert.Equal(("Silent|Text only.|0", true), (played.Last(), voice.isPlaying));
        // Long started 3.1 s ago, so its 3 s have run out and it finishes, because Silent did not
        // replace it.
        g.Run("wait 2.1");

        voice.pitch = 1.5f;  // 3 s at pitch 1.5 lasts 2 s
        am.PlayVoiceLine("Long");
        Assert.Equal("Long|Long.|2", played.Last());
        g.Run("wait 2.05");
        // The pitched Long ends just after its 2 s, adding the second "Long".
        Assert.Equal(new[] { "Short", "Long", "Long" }, finished);
    }

    [Fact]
    public void Observable_Validator_NoEventOnEqualValue()
    {
        var (o, seen) = (new Observable<string>(), new List<string>());
        // Logs old>new:Value, which shows that Value already holds the new value when the event
        // fires.
        o.OnValueChanged += (was, now) => seen.Add($"{was ?? "null"}>{now}:{o.Value}");
        o.Value = null;  // equal (null) value: nothing
        o.Value = "a";
        // Setting the same value again raises no event.
        o.Value = "a";
        o.SetValidator(v => v?.Trim());
        o.Value = " a ";  // validated to the value held: nothing
        // " b" is trimmed to "b", giving "a>b:b".
        o.Value = " b";
        // Upper-casing the held "b" gives "B" and fires "b>B:B".
        o.SetValidator(v => v.ToUpperInvariant());  // the held value is re-validated
        o.SetValidator(null);  // identity
        // With no validator, " c" is stored as given.
        o.Value = " c";
        Assert.Equal(new[] { "null>a:a", "a>b:b", "b>B:B", "B> c: c" }, seen);
    }

    [Fact]
    public void MaxCapacityList_OrderAfterWrapping_Clear()
    {
        var list = new MaxCapacityList<int>(3);
        for (int i = 1; i <= 3; i++) list.Add(i);
        // Three adds into a capacity of 3 do not yet count as exceeding it.
        Assert.False(list.HasExceededMaxCapacity);
        for (int i = 4; i <= 6; i++) list.Add(i);
        Assert.Equal(new[] { 4, 5, 6 }, list.GetSortedList());  // wrapped back to slot 0
        list.Add(7);
        // The oldest value is dropped and order stays oldest to newest.
        Assert.Equal(new[] { 5, 6, 7 }, list.GetSortedList());
        list.Clear();
        // Clear also resets the exceeded flag.
        Assert.Equal((0, false), (list.GetSortedList().Count, list.HasExceededMaxCapacity));
        for (int i = 1; i <= 4; i++) list.Add(i);
        // After Clear, wrapping starts again: 1 to 4 leaves 2, 3, 4.
        Assert.Equal(new[] { 2, 3, 4 }, list.GetSortedList());
    }

    [Fact]
    public void TimeFormats_ZeroPaddedInFront_Prefixes_PartsByFlags()
    {
        // The expected strings read hours 1, minutes 5, seconds 7 and milliseconds 30. The default
        // format pads these to 2, 2, 2 and 4 digits and joins them with '-'.
        var t = new TimeContainer(1, 5, 7, 30);
        TimeContainerLarge date = GetCurrentDateTimeFromSystemDateTime(new DateTime(2024, 3, 9));
        // The four bool flags pick hours, minutes, seconds and milliseconds, unpadded and joined
        // with ':'. The date's time fields are all zero, and GetTimeFromSeconds(-5f) yields zeros.
        Assert.Equal(new[] { "01-05-07-0030", "h:01_m:05_s:07_ms:0030", "1:5:7:30", "1:5:30", "1:5", "30", "7", "2024-03-09-00-00-00-0000",
            "Y:2024.M:03.D:09.h:00.m:00.s:00.ms:0000", "00-00-00-0000" }, new[] { t.GetTimeAsString(), t.GetTimeAsString(true, '_'),
            t.GetTimeAsString(true, true, true, true), t.GetTimeAsString(true, true, false, true), t.GetTimeAsString(true, true, false, false),
            t.GetTimeAsString(false, false, false, true), t.GetTimeAsString(false, false, true, false),
            date.GetTimeAsString(), date.GetTimeAsString(true, '.'), GetTimeFromSeconds(-5f).GetTimeAsString() });
    }

    /// <summary>
    /// Rounding to 4 decimals lets float results be compared exactly.
    /// </summary>
    static float[] R(params float[] v) => v.Select(f => MathF.Round(f, 4)).ToArray();

    [Fact]
    public void BasicFunctions_Numbers_RemapRoundRandom_ColliderMeasures()
    {
        // Remap clamps: 15 and -5 give the ends 200 and 100. The reversed range maps 2.5 to 200 +
        // 0.25 × (100 − 200) = 175.
        Assert.Equal(new[] { 200f, 100f, 175f }, R(Remap(15f, 0f, 10f, 100f, 200f), Remap(-5f, 0f, 10f, 100f, 200f), Remap(2.5f, 0f, 10f, 200f, 100f)));
        // Maps -10..0..100 onto -1..0..1 piecewise, so 50 gives 0.5, -5 gives -0.5 and 1000 clamps
        // to 1.
        static float PR(float v) => ProportionalRemap(v, -10f, 0f, 100f, -1f, 0f, 1f);
        Assert.Equal(new[] { 0.5f, -0.5f, 0f, 1f, -0.5f }, R(PR(50f), PR(-5f), PR(0f), PR(1000f), ProportionalRemap(-5f, 100f, 0f, -10f, 1f, 0f, -1f)));  // last: bounds reversed
        // A negative multiple acts like a positive one, and a multiple of 0 returns the value
        // unchanged. Floor of -7 to 5 is -10, and floor of 7 to -5 is 5.
        Assert.Equal(new[] { 10f, 10f, 7f, -10f, 5f, 0f }, R(CeilToNearestMultipleOf(7f, 5f), CeilToNearestMultipleOf(7f, -5f),
            CeilToNearestMultipleOf(7f, 0f), FloorToNearestMultipleOf(-7f, 5f), FloorToNearestMultipleOf(7f, -5f),
            GetInterpolationValueBetweenPointsIgnoreY(new Vector3(1, 0, 1), new Vector3(1, 5, 1), Vector3.zero)));  // last: A and B share XZ
        new Game();
        // The distinct sorted results of 400 rolls, which show the range a call covers.
        static string Rolls(int low, int high) => string.Join(" ", Enumerable.Range(0, 400).Select(_ => GetRandomInt(low, high)).Distinct().OrderBy(v => v));
        // The high bound is never rolled: (-3, -1) gives only -3 and -2.
        Assert.Equal(new[] { "-3 -2", "-2 -1 0 1" }, new[] { Rolls(-3, -1), Rolls(-2, 2) });

        var box = new GameObject("Box") { transform = { position = new Vector3(10f, 0f, 0f), localScale = 2f * Vector3.one } };
        box.AddComponent<BoxCollider>().size = 2f * Vector3.one;
        var ball = new GameObject("Ball") { transform = { localScale = new Vector3(1f, 2f, 1f) } }.AddComponent<SphereCollider>();
        ball.radius = 1f;
        var mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.up, Vector3.forward } };
        mesh.triangles = new[] { 0, 2, 1, 0, 1, 3, 0, 3, 2, 1, 2, 3 };  // a tetrahedron of 1/6
        var shard = new GameObject("Shard") { transform = { localScale = new Vector3(1f, 2f, 3f) } }.AddComponent<MeshCollider>();
        shard.sharedMesh = mesh;
        Vector3 top = GetHighestPointInWorldSpace(box.GetComponent<Collider>());
        // The sphere's radius is scaled by the largest axis, 2: 4/3 × π × 2³ = 33.5103. The 1/6
        // tetrahedron scaled by 1 × 2 × 3 has a volume of 1.
        Assert.Equal(new[] { 2f, 2f, 2f, 33.5103f, 1f }, R(top.x, top.y, top.z, GetSphereColliderVolume(ball), GetMeshColliderVolume(shard)));

        BoxCollider myCollider = null;  // found on the child of that name, whether missing or destroyed
        var named = new GameObject("myCollider").AddComponent<BoxCollider>();
        named.transform.SetParent(box.transform, false);
        // With the field null, ValidateComponent returns the BoxCollider on the child named
        // "myCollider" under the given transform.
        Assert.Same(named, ValidateComponent(myCollider, typeof(BoxCollider), box.transform, () => myCollider));
        myCollider = ball.gameObject.AddComponent<BoxCollider>();
        // A destroyed component compares equal to null in Unity, so the same fallback is expected.
        UnityEngine.Object.DestroyImmediate(myCollider);
        Assert.Same(named, ValidateComponent(myCollider, typeof(BoxCollider), box.transform, () => myCollider));
    }

    [Fact]
    public void BasicFunctions_Strings_DecimalsPaddedAtTheBack()
    {
        // By default padding goes in front and a long text is cut at the back ("12345" becomes
        // "123"). With false, the padding goes behind.
        Assert.Equal(new[] { "700", "123", "bab7", "7aba", "  7" }, new[] { SetFixedStringLength("7", 3, "0", false),
            SetFixedStringLength("12345", 3, "0"), SetFixedStringLength("7", 4, "ab"), SetFixedStringLength("7", 4, "ab", false),
            SetFixedStringLength("7", 3, "") });  // overshoot of a long fill trimmed off the far side; an empty fill is a space
        static string D(string s, byte n, bool zeros = true, char split = '.') => SetFixedFloatStringDecimalNumbers(s, n, zeros, split);
        // Missing decimals are padded with zeros, while extra decimals are cut to n ("100.222"
        // stays at 3). Input is trimmed first, no padding happens when zeros is false, and n of 0
        // leaves the integer bare.
        Assert.Equal(new[] { "100.200", "100.222", "1.23", "100.000", "100", "100,50", "100,000", "100" },
            new[] { D("100.2", 3), D("100.222", 3), D("1.2345", 2), D(" 100 ", 3), D("100", 3, false), D("100,5", 2, true, ','),
            D("100", 3, true, ','), D("100", 0) });
        // A count of 0 or less, or an empty input, gives "". Thousands use one decimal, millions
        // two, and -999 stays as it is.
        Assert.Equal(new[] { "ababab", "", "", "-5.0K", "-2.50M", "-999" }, new[] { GetStringXTimes("ab", 3), GetStringXTimes("", 3), GetStringXTimes("a", -1),
            ShortIntToString(-5000), ShortIntToString(-2500000), ShortIntToString(-999) });
    }

    [Fact]
    public void BasicFunctions_PathsCrossAndDistance()
    {
        // Pairs a flat list of floats into points; an odd last value would be dropped.
        static List<Vector2> P(params float[] xy) => Enumerable.Range(0, xy.Length / 2).Select(i => new Vector2(xy[2 * i], xy[2 * i + 1])).ToList();
        static bool X(List<Vector2> a, List<Vector2> b) => DoPathsCross(a, b);
        Assert.Equal(new[] { true, false, true, false, true, true, false }, new[] {
            X(P(0, 0, 2, 2), P(0, 2, 2, 0)), X(P(0, 0, 2, 0), P(0, 1, 2, 1)),  // crossing; parallel
            X(P(0, 0, 1, 0), P(1, 0, 2, 0)), X(P(0, 0, 1, 0), P(2, 0, 3, 0)),  // collinear: touching; apart
            X(P(0, 0, 2, 0), P(1, 0, 1, 2)), X(P(5, 5, 6, 6, 0, 0, 2, 0), P(1, -1, 1, 1)),  // T; a later segment
            X(P(0, 0), P(0, 0, 1, 1)) });  // a point has no segment
        static float Gap(List<Vector2> a, List<Vector2> b) => GetMinimumDistanceBetweenPaths(a, b);
        // The expected gaps are: crossing gives 0; y=0 against a segment starting at (1,1) gives
        // 1; (1,0) to the nearest point (3,0) gives 2; a one-point path gives MaxValue; the
        // repeated point (2,3) lies 3 above the segment.
        Assert.Equal(new[] { 0f, 1f, 2f, float.MaxValue, 3f }, R(Gap(P(0, 0, 2, 2), P(0, 2, 2, 0)), Gap(P(0, 0, 2, 0), P(1, 1, 1, 3)),
            Gap(P(0, 0, 1, 0), P(9, 9, 4, 0, 3, 0)), Gap(P(0, 0), P(0, 0, 1, 1)), Gap(P(0, 0, 4, 0), P(2, 3, 2, 3))));  // last: a repeated point
    }

    [Fact]
    public void ExtensionFunctions_LoopingBothWays_IndexWithinRange()
    {
        // The extension changes v in place, so Loop returns the adjusted copy. 0 − 1 in 5 gives 4,
        // 3 + 12 in 5 gives 0, and -6 from 0 in 5 gives 4.
        int Loop(int v, int count, int add) { v.AdjustLooping(count, add); return v; }
        (int, bool) Looped(int v, int count, int add) { v.AdjustLooping(count, out bool looped, add); return (v, looped); }
        Assert.Equal(new[] { 4, 0, 0, 4, 0 }, new[] { Loop(0, 5, -1), Loop(3, 5, 12), Loop(3, 0, 1), AdjustLooping(0, 5, -6), AdjustLooping(3, 0) });
        // The flag is set when the index wraps past either end, 4 + 1 or 0 − 1. With a count of 0,
        // this overload leaves 3 as it was.
        Assert.Equal(new[] { (0, true), (2, false), (4, true), (3, false) }, new[] { Looped(4, 5, 1), Looped(1, 5, 1), Looped(0, 5, -1), Looped(3, 0, 1) });
        int[] three = { 1, 2, 3 };
        // An index must be from 0 to below the count, and a null or empty collection always fails.
        // The last call compares against the plain count 2.
        Assert.Equal(new[] { true, false, false, false, false, false, true, false }, new[] { 2.IndexWithinRange(three), 3.IndexWithinRange(three),
            (-1).IndexWithinRange(three), 0.IndexWithinRange((int[])null), 0.IndexWithinRange(new int[0]),
            IndexWithinRange(0, (List<int>)null), IndexWithinRange(1, new List<int> { 1, 2 }), IndexWithinRange(2, 2) });
    }

    [Fact]
    public void MainMenu_FreshGamePlaysLevel1_UnmadeGateBeatsProgress()
    {
        try
        {
            // Start from no completed level.
            SetProgress(-1);
            var g = new Game("Main Menu");
            // Slice 0 opens Level1 with the zero-based currentLevel 0.
            g.Run("tap x", "wait 1.5", Slice(0), "frames 5", "click", "wait 3");
            Assert.Equal(("Level1", 0), (SceneName, GameManager.Instance.currentLevel));

            SetProgress(6);
            g = new Game("Main Menu");
            // With progress at 6, Enter on slice 4 brings up only the not-yet-made popup, and the
            // menu scene stays.
            string s = g.Run("tap x", "wait 1.5", Slice(4), "frames 5", "tap enter", "wait 3", "show");
            Assert.Equal("Main Menu", SceneName);
            Assert.Contains("LevelNotYetMadePopup", s);
            Assert.DoesNotContain("LevelNotYetAvailablePopup", s);
            // The popup is closed and input re-enabled through commands before slice 3 is picked,
            // which opens Level4 with currentLevel 3.
            g.Run("call LevelNotYetMadePopup SetActive false", "call MainMenuManager EnableInput", Slice(3), "frames 5", "click", "wait 3");
            Assert.Equal(("Level4", 3), (SceneName, GameManager.Instance.currentLevel));
        }
        finally { SetProgress(-1); }
    }

    [Fact]
    public void SensorSwapUI_RefusesOutOfGridAndHeldCells_Moves_Lifts()
    {
        var g = new Game("Level1");
        SensorSwapUI swap = SensorSwapUI.Instance;
        Sensor color = g.Find<ColorCamera>("ColorCamera"), thermo = g.Find<ThermoCamera>("ThermoCamera");  // 2 x 2; 2 across, 1 down
        // grid A: 4 x 3 cells centred at (400 + 100x, 750 - 100y)
        Assert.True(swap.TryGetCell(new Vector2(540f, 610f), color, out var grid, out int x, out int y));
        // The point (540, 610) falls nearest the cell centred at (500, 650), which is cell (1, 1)
        // of a grid 4 wide and 3 tall.
        Assert.Equal((1, 1, 4, 3), (x, y, grid.GetLength(0), grid.GetLength(1)));

        // Places the sensor with its footprint running right and down from the given cell. Color's
        // 2 × 2 at (2, 1) covers columns 2–3 and rows 1–2.
        bool Put(Sensor s, int cx, int cy) => swap.CommitPlacementOnly(s, grid, cx, cy);
        // out right, bottom, left; placed; over held cells; out right; placed; moved over its own cells
        Assert.Equal(new[] { false, false, false, true, false, false, true, true },
            new[] { Put(color, 3, 0), Put(color, 0, 2), Put(color, -1, 0), Put(color, 2, 1), Put(thermo, 1, 1), Put(thermo, 3, 0), Put(thermo, 0, 0), Put(color, 1, 1) });
        Assert.True(swap.TryGetSensorPlacement(color, out _, out x, out y));
        Assert.Equal((1, 1), (x, y));
        // Moving color to (1, 1) overlaps only its own old cells. It frees (3, 1) and (3, 2) and
        // keeps (2, 2).
        Assert.Equal(new Sensor[] { null, null, color }, new[] { grid[3, 1].sensor, grid[3, 2].sensor, grid[2, 2].sensor });

        Color Tint(int cx, int cy) => grid[cx, cy].anchor.GetComponent<Image>().color;
        swap.RefreshIndicators();
        Color held = Tint(0, 0), free = Tint(3, 0);
        Assert.NotEqual(held, free);
        swap.LiftSensor(thermo);
        swap.RefreshIndicators();
        // Lifting thermo frees (0, 0), which takes the free cells' tint after the refresh.
        Assert.Equal((false, true, free), (swap.IsSensorPlaced(thermo), swap.IsSensorPlaced(color), Tint(0, 0)));
    }

    [Fact]
    public void Endscreen_FirstOutcomeShownWins()
    {
        var g = new Game("Level1");
        // The wait of 2.5 s lets the victory screen open before the death.
        string s = g.Run("frames 2", "call GameManager ReachObjective", "wait 2.5", "call GameManager Die Laser", "wait 5", "show");
        Assert.Contains("PrimaryButtonTitle @(760,300): \"Main Menu\"", s);  // victory stays, no reload
        // The death is still counted and IsDead set, but the level is not reloaded.
        Assert.Equal(("Level1", true, 1), (SceneName, GameManager.Instance.IsDead, GameManager.Instance.DeathCounter));

        g = new Game("Level1");
        // Dying one frame after the objective lets the death screen open first.
        s = g.Run("frames 2", "call GameManager ReachObjective", "frames 1", "call GameManager Die Laser", "wait 6", "show");
        Assert.Contains("PrimaryButtonTitle @(760,300): \"Retry\"", s);  // the delayed victory comes too late
        Assert.DoesNotContain("\"Main Menu\"", s);
        Assert.True(GameManager.Instance.IsDead);  // no reload: the player decides
    }

    [Fact]
    public void TakeDamageTriggerZone_HalfSecondTicks_ExitResets_VoiceOnce()
    {
        GameObject robot = null;
        var g = Arena(() =>
        {
            // An over-time Lava zone dealing 10 per second, with the hazard warning as its voice
            // line.
            Trigger<TakeDamageTriggerZone>(z => (z.damageTakeMethod, z.damageType, z.DamageAmount, z.tagVoiceLine)
                = (TakeDamageTriggerZone.DamageTakeType.OverTime, DamageType.Lava, 10f, VoiceLines.HazardWarning));
            robot = Body("Robot", "Player", onChild: true);  // a child collider counts through its root
        });
        int warnings = 0;
        AudioManager.Instance.OnVoiceLinePlayed += (name, _, _) => warnings += name == VoiceLines.HazardWarning ? 1 : 0;
        var health = new List<float>();
        // Waits the given time, then records health.
        void Stay(float seconds) { g.Run(FormattableString.Invariant($"wait {seconds}")); health.Add(Health); }

        robot.transform.position = Vector3.zero;
        Stay(0.4f);  // no partial tick
        // After 0.7 s in total, one tick at 0.5 s has dealt 5.
        Stay(0.3f);  // 10 a second, in 5-point ticks
        robot.transform.position = new Vector3(0f, 0f, -50f);
        // Three frames let the exit register.
        g.Run("frames 3");
        robot.transform.position = Vector3.zero;
        // 0.4 s after re-entering, no tick yet, so the timer restarted on exit.
        Stay(0.4f);  // the time before the exit does not count
        Stay(0.7f);
        // 1.1 s after re-entering, two more ticks take health from 95 to 85. A single warning over
        // both entries shows the voice line plays once.
        Assert.Equal(new[] { 100f, 95f, 95f, 85f }, health);
        Assert.Equal(1, warnings);
    }

    [Fact]
    public void FireTriggerZone_DealsFireDamageToThePlayerOnly_FireDeath()
    {
        GameObject robot = null, crate = null;
        var g = Arena(() =>
        {
            // The damage rate is a private field, set through StandIn.Set.
            Trigger<FireTriggerZone>(z => StandIn.Set(z, "FireDamagePerSecond", 50f));
            robot = Body("Robot", "Player", onChild: false);
            crate = Body("Crate", "Untagged", onChild: false);
        });
        var (types, deaths) = (new List<DamageType>(), new List<DeathType>());
        GameManager.Instance.OnTakeDamage += types.Add;
        GameManager.Instance.OnDeath += deaths.Add;

        crate.transform.position = Vector3.zero;
        g.Run("wait 0.5");
        // An untagged body takes no damage.
        Assert.Equal(100f, Health);
        robot.transform.position = Vector3.zero;
        g.Run("wait 1");
        // The range allows for frame timing around 1 s at 50 a second.
        Assert.InRange(Health, 48f, 52f);  // 50 a second
        g.Run("wait 1.2");
        // A further 1.2 s puts the player past 2 s at 50 a second, so death comes from fire, and
        // every damage event was Fire.
        Assert.Equal((DamageType.Fire, DeathType.Fire), (types.Distinct().Single(), deaths.Single()));
    }

    [Fact]
    public void DamageIndicator_EntryForType_ElseNoneEntry_ElseTypeName()
    {
        static object Entry(string type, object kind, string title, string subtitle)
        {
            // The entry types are non-public nested types, so they are built and filled through
            // reflection. The kind's type picks the damageType or deathType field.
            Type t = typeof(DamageIndicator).GetNestedType(type, BindingFlags.NonPublic);
            object entry = Activator.CreateInstance(t);
            t.GetField(kind is DamageType ? "damageType" : "deathType").SetValue(entry, kind);
            t.GetField("title").SetValue(entry, title);
            t.GetField("subtitle").SetValue(entry, subtitle);
            return entry;
        }
        TMP_Text title = null, subtitle = null;
        Arena(() =>
        {
            // A RectTransform is created for the UI object before the indicator is added.
            var d = new GameObject("Indicator", typeof(RectTransform)).AddComponent<DamageIndicator>();
            StandIn.Set(d, "titleText", title = new GameObject("Title").AddComponent<TextMeshProUGUI>());
            StandIn.Set(d, "subtitleText", subtitle = new GameObject("Subtitle").AddComponent<TextMeshProUGUI>());
            // The entries are Lava first, a None fallback with no subtitle, a Falling entry with a
            // blank title, and a second Lava that is never shown.
            StandIn.Set(d, "texts", new[] { Entry("DamageText", DamageType.Lava, "Hot!", "Get off."), Entry("DamageText", DamageType.None, "Damage taken", null),
                Entry("DamageText", DamageType.Falling, "  ", "A hard fall."), Entry("DamageText", DamageType.Lava, "Second Lava", "unused") });
            StandIn.Set(d, "deathTexts", new[] { Entry("DeathText", DeathType.Laser, "Sliced", "gone") });
        });
        var gm = GameManager.Instance;
        var shown = new List<string>();
        // Records title and subtitle right after each act, so the text must update at once.
        void Hit(Action act) { act(); shown.Add(title.text + "|" + subtitle.text); }
        Hit(() => gm.TakeDamage(DamageType.Lava, 1f));  // the first entry for the type
        Hit(() => gm.TakeDamage(DamageType.Fire, 1f));  // none for it: the None entry
        Hit(() => gm.TakeDamage(DamageType.Falling, 1f));  // a blank title: the type's name
        Hit(() => gm.Die(DeathType.Laser));
        // Spawn starts a new life, so the next Die is not ignored.
        gm.Spawn();
        Hit(() => gm.Die(DeathType.Fire));  // no entry and no None entry
        Assert.Equal(new[] { "Hot!|Get off.", "Damage taken|", "Falling|A hard fall.", "Sliced|gone", "You Died (Fire)|" }, shown);
    }
}

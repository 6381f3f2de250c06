// The menu, transitions, the robots, pizza, delivery, hazards, death, the endscreen, the header and audio,
// each played through the example's scenes with Host commands, asserting what a player sees or hears.
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Formats.Alembic.Importer;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Xunit;

/// <summary>
/// Each test starts a Game on a scene, drives it with Run commands and checks the output text, the
/// active scene and GameManager state. GameManager's progress is static and outlives scene loads,
/// so tests that depend on it set it first.
/// </summary>
public class MenuAndRobotTests
{
    /// <summary>
    /// Health is read from the GameManager singleton, which carries across scene loads.
    /// </summary>
    static float Health => GameManager.Instance.CurrentHealth;
    /// <summary>
    /// The active scene's name shows when a transition has actually switched scenes.
    /// </summary>
    static string Scene => SceneManager.GetActiveScene().name;
    static Vector3 Pos(Game g, string name) => g.Object(name).transform.position;
    /// <summary>
    /// Regex.Escape makes characters such as the parentheses in "LifeBar(Clone)" match literally.
    /// </summary>
    static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

    /// <summary>Moves the pointer onto menu slice i (0-based) as seen through the menu camera.</summary>
    static string Slice(int i)
    {
        // The invariant culture writes fractional pixels with a dot whatever the machine's locale.
        Vector2 p = MainMenu.SlicePixel(i);
        return "mouse " + p.x.ToString(CultureInfo.InvariantCulture) + " " + p.y.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>The saved progress (static, so it outlives a scene reset): -1 none, 0 level 1 completed.</summary>
    static void SetProgress(int level)
        => typeof(GameManager).GetProperty(nameof(GameManager.HighestCompletedLevel)).GetSetMethod(true).Invoke(null, new object[] { level });

    [Fact]
    public void MainMenu_AnyKeyOpensBox_HoverLabelsSlices_LockedAndUnmadeLevelsShowPopups_UnlockedLevelStarts()
    {
        // Progress 0 means level 1 is completed. That colours slice 0 green and unlocks slice 1,
        // which is level 2.
        SetProgress(0);  // level 1 completed
        var g = new Game("Main Menu");
        // Hovering and waiting 1.5 s on first boot leaves the lid shut at rotation 0 and the label
        // empty.
        string s = g.Run(Slice(0), "wait 1.5", "show", "where PizzaBoxLid");
        Assert.Contains("PizzaBoxLid: position (0, 0.3, 1.7) rotation (0, 0, 0)", s);      // first boot: shut until a key
        Assert.Contains("LevelText @(960,960): \"\"", s);                                    // so hovering does nothing

        // Any key, here x, swings the lid open to 280° about x.
        Assert.Contains("rotation (280, 0, 0)", g.Run("tap x", "wait 1.5", "where PizzaBoxLid"));
        // Thirty frames lets the hovered piece slide out its full SlideDistance. Pieces are
        // numbered from 1, so slice 0 is "Slice1Piece".
        s = g.Run(Slice(0), "frames 30", "show");
        Assert.Contains("LevelText @(960,960): \"Level 1/8\" color (0.45, 1, 0.45, 1)", s);   // completed colour
        Assert.Equal(MainMenu.SlideDistance, g.Object("Slice1Piece").transform.localPosition.magnitude, 2);
        // Moving off the box keeps the label for a moment, and 0.3 s later it has cleared.
        Assert.Contains("LevelText @(960,960): \"Level 1/8\"", g.Run("mouse 100 100", "frames 5", "show"));   // kept a moment,
        Assert.Contains("LevelText @(960,960): \"\"", g.Run("wait 0.3", "show"));                            // then cleared

        // Slice 2 is level 3, which is locked at progress 0. Its label is white, the locked popup
        // shows, and piece 1 has slid back to rest.
        s = g.Run(Slice(2), "frames 30", "click", "show");
        Assert.Contains("\"Level 3/8\" color (1, 1, 1, 1)", s);
        Assert.Contains("LevelNotYetAvailablePopup", s);
        Assert.Equal(0f, g.Object("Slice1Piece").transform.localPosition.magnitude, 2);   // slid back
        // Hovering slice 1 under the popup leaves the label on level 3.
        Assert.Contains("\"Level 3/8\"", g.Run(Slice(1), "frames 5", "show"));         // input off under the popup

        // The popup is closed and input re-enabled by direct calls.
        g.Run("call LevelNotYetAvailablePopup SetActive false", "call MainMenuManager EnableInput");
        // Level 5 would also be locked at progress 0, yet it shows only the not-yet-made popup, so
        // that popup takes precedence.
        s = g.Run(Slice(4), "frames 5", "click", "show");
        Assert.Contains("\"Level 5/8\"", s);
        Assert.Contains("LevelNotYetMadePopup", s);
        Assert.DoesNotContain("LevelNotYetAvailablePopup", s);

        g.Run("call LevelNotYetMadePopup SetActive false", "call MainMenuManager EnableInput");
        // Enter on level 2 starts the transition video while Main Menu is still active. Three
        // seconds later Level2 is loaded, and currentLevel is 1, counted from 0 like the slices.
        s = g.Run(Slice(1), "frames 5", "tap enter", "frames 2", "show");
        Assert.Contains("raw    Transition Video", s);
        Assert.Equal("Main Menu", Scene);
        g.Run("wait 3");
        Assert.Equal("Level2", Scene);
        Assert.Equal(1, GameManager.Instance.currentLevel);
    }

    [Fact]
    public void ScreenTransition_PlaysOutClip_LoadsScene_PlaysInClip_ThenHides()
    {
        var g = new Game("Level1");
        var player = g.Find<VideoPlayer>("ScreenTransitionManager");
        // The scene name is recorded at the moment the out clip finishes, which proves that the
        // switch comes after it.
        string sceneAtOutFinished = null;
        ScreenTransitionManager.Instance.TransitionOutFinished += () => sceneAtOutFinished = Scene;

        // At 0.5 s, Level1 is still up and the out clip is playing.
        string s = g.Run("call ScreenTransitionManager StartTransition Level2", "wait 0.5", "show");
        Assert.Contains("screen (Level1", s);
        Assert.Contains("raw    Transition Video @(960,540)", s);
        Assert.True(player.isPlaying);
        Assert.Equal("Transition Out", player.clip.name);

        // By 1.2 s the event has fired while Level1 was active, and Level2 now plays the in clip.
        s = g.Run("wait 0.7", "show");
        Assert.Equal("Level1", sceneAtOutFinished);
        Assert.Contains("screen (Level2", s);
        Assert.Contains("raw    Transition Video", s);
        Assert.Equal("Transition In", player.clip.name);

        // By 2.4 s the video is hidden, and ObjectiveTitle appears once, so the new scene's UI is
        // not duplicated.
        s = g.Run("wait 1.2", "show");
        Assert.DoesNotContain("Transition Video", s);
        Assert.Equal(1, Count(s, "text   ObjectiveTitle"));   // the new scene, once

        // a new request while the load holds its activation: that load goes on, the new one follows
        bool outFinished = false;
        // A fresh flag is used so that only the Level3 out clip's end is caught.
        ScreenTransitionManager.Instance.TransitionOutFinished += () => outFinished = true;
        g.Run("call ScreenTransitionManager StartTransition Level3");
        while (!outFinished) g.Run("frames 1");
        // The Level4 request arrives during Level3's transition. Five seconds is enough for both
        // to run through, ending on Level4.
        g.Run("call ScreenTransitionManager StartTransition Level4", "wait 5");
        Assert.Equal("Level4", Scene);
    }

    [Fact]
    public void Robot_DrivesAndTurnsWithKeys_TracksAnimateAndSound_FrozenWhenDead()
    {
        var g = new Game("Level1");
        // The track players' CurrentTime advances with each track's motion, which shows the
        // direction it drives.
        var left = g.Find<AlembicStreamPlayer>("LeftTrack");
        var right = g.Find<AlembicStreamPlayer>("RightTrack");

        // One second of w plays the looping tracks audio, moves the robot to z 3 (3 m/s) and
        // advances both tracks by 1 s.
        Assert.Contains("source TracksAudio: Robot Tracks (loop)", g.Run("key w down", "wait 1", "key w up", "listen"));
        Assert.Equal(3f, Pos(g, "Robot").z, 1);
        Assert.Equal(1f, left.CurrentTime, 1);
        Assert.Equal(1f, right.CurrentTime, 1);

        // Half a second of d turns the robot 45°, which is 90°/s. The left track gains 0.5 and the
        // right loses 0.5 from their 1 s.
        string s = g.Run("key d down", "wait 0.5", "key d up", "frames 2", "listen");
        Assert.Equal(45f, g.Object("Robot").transform.eulerAngles.y, 0);
        Assert.Equal(3f, Pos(g, "Robot").z, 1);                       // turned on the spot
        Assert.Equal(1.5f, left.CurrentTime, 1);                      // skid steering: left forward,
        Assert.Equal(0.5f, right.CurrentTime, 1);                     // right backward
        Assert.DoesNotContain("TracksAudio", s);                      // silent once released

        // After a laser death, holding w and a for 1 s changes neither position, yaw nor sound.
        g.Run("call GameManager Die Laser");
        s = g.Run("key w down", "key a down", "wait 1", "listen");
        Assert.Equal(3f, Pos(g, "Robot").z, 1);
        Assert.Equal(45f, g.Object("Robot").transform.eulerAngles.y, 0);
        Assert.DoesNotContain("TracksAudio", s);
    }

    [Fact]
    public void ForceRobot_Throttle_MaxSpeed_MouseLook_Grip_Steering_Brake_Cursor()
    {
        var g = new Game("Level1");
        var rb = g.Find<Rigidbody>("ForceRobot");
        Transform robot = rb.transform, pivot = g.Object("ForceRobotCameraPivot").transform;
        // Starting the level locks and hides the cursor.
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);

        // The pointer is centred first to give mouse look a baseline.
        g.Run("mouse 960 540", "frames 1");
        float yaw = robot.eulerAngles.y;
        g.Run("key w down", "wait 1.5", "key w up");
        // After 1.5 s of throttle, the forward speed rounds to 18 and goes no higher.
        Assert.Equal(18f, Vector3.Dot(rb.linearVelocity, robot.forward), 0);   // up to maxSpeed, no further

        g.Run("mouse 1410 540", "frames 1");                                   // 450 px right: a quarter turn
        // 450 px gives 90°, which is 0.2° per pixel. Mathf.Repeat wraps the expected yaw into
        // 0..360.
        Assert.Equal(Mathf.Repeat(yaw + 90f, 360f), robot.eulerAngles.y, 0);
        g.Run("wait 0.5");
        // The turn leaves the old forward speed pointing sideways, and within 0.5 s grip brings it
        // under 2.
        Assert.True(rb.linearVelocity.magnitude < 2f, "grip damps the sideways slide: " + rb.linearVelocity);

        g.Run("mouse 1410 1540", "frames 1");                                  // far up: pitch clamped
        // 290 equals -70 in Unity's 0..360 angle range.
        Assert.Equal(290f, pivot.localEulerAngles.x, 0);

        yaw = robot.eulerAngles.y;
        g.Run("key d down", "wait 0.3", "key d up");
        // Repeat(d + 180, 360) - 180 maps the yaw change into -180..180, so a turn across 0/360 is
        // measured correctly.
        Assert.True(Mathf.Abs(Mathf.Repeat(robot.eulerAngles.y - yaw + 180f, 360f) - 180f) > 5f, "steering turns it");

        g.Run("key w down", "wait 1", "key w up");
        float coasting = rb.linearVelocity.magnitude;
        g.Run("key space down", "wait 0.3", "key space up");
        // The robot coasts faster than 3, and 0.3 s of brake brings it under 0.5.
        Assert.True(coasting > 3f && rb.linearVelocity.magnitude < 0.5f, $"brake: {coasting} -> {rb.linearVelocity.magnitude}");

        g.Run("tap escape");
        // Escape unlocks and shows the cursor.
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
    }

    [Fact]
    public void Space_EjectsPizzaFromHatch_ItSplitsIntoSlicesOnFirstContact()
    {
        var g = new Game("Level1");
        string s = g.Run("tap space", "frames 2", "listen");
        // Space plays the eject one-shot and starts the launch source.
        Assert.Contains("one-shot Toaster Eject", s);
        Assert.Contains("source PizzaEjectionAudio: Pizza Launch", s);
        Vector3 start = Pos(g, "Pizza(Clone)");
        // The pizza spawns within 0.5 of the hatch at (0, 0.8, 0.7).
        Assert.True(Vector3.Distance(start, new Vector3(0f, 0.8f, 0.7f)) < 0.5f, "at the hatch: " + start);

        g.Run("wait 0.3");
        // More than 1.5 m in 0.3 s is an average above 5 m/s.
        Assert.True(Pos(g, "Pizza(Clone)").z > start.z + 1.5f, "flies forward");
        // Kinematic slices mean the pizza has not split yet.
        Assert.True(g.Find<Rigidbody>("PizzaSlice1").isKinematic);             // still whole
        Assert.False(g.Logged("Pizza has exploded!"));

        g.Run("wait 1");   // it meets the sensor pickup's trigger at z 5
        // At 1.3 s in, the first contact splits the pizza exactly once and disables its collider.
        // The freed slices end more than 1 m apart and beyond z 6.
        Assert.Equal(1, g.CountLogged("Pizza has exploded!"));
        Assert.True(g.Logged("SFX played: 'Pizza Splat'"));
        Assert.False(g.Find<Collider>("Pizza(Clone)").enabled);
        Vector3 a = Pos(g, "PizzaSlice1"), b = Pos(g, "PizzaSlice5");
        Assert.False(g.Find<Rigidbody>("PizzaSlice1").isKinematic);
        Assert.True(Vector3.Distance(a, b) > 1f && a.z > 6f, $"the slices fly on and apart: {a} {b}");

        g.Run("key w down", "frames 5", "tap space", "wait 0.5", "key w up");  // ejecting pauses the drive for one step only
        // 0.5 s at 3 m/s alone gives 1.5 m, so this passes only if ejecting costs very little
        // drive time.
        Assert.True(Pos(g, "Robot").z > 1.5f, "drives on: " + Pos(g, "Robot"));
    }

    [Fact]
    public void DrivingToTheDoor_OpensIt_SliceThroughDoorCompletesLevel_VictoryMusicAndEndscreen()
    {
        // -1 means no level has been completed yet.
        SetProgress(-1);
        var g = new Game("Level1");
        // Toggling again 0.4 s in reverses the swing, and after 1.5 s the door is back at 0°.
        g.Run("call Objective ToggleDoor", "wait 0.4", "call Objective ToggleDoor", "wait 1.5");  // reversed mid-swing
        Assert.Contains("rotation (0, 0, 0)", g.Run("where ObjectiveDoor"));
        // 19.7 s at 3 m/s is about z 59. Entering the zone swings the door to about 90°.
        g.Run("key w down", "wait 19.7", "key w up", "frames 3");               // into the zone before the door
        Assert.Contains("rotation (0, 89.95, 0)", g.Run("where ObjectiveDoor"));
        // The regex accepts a cutoff from 1000 to 4999 Hz.
        Assert.Matches("Music Source A: cutoff [1-4][0-9]{3}(\\.[0-9]+)? Hz", g.Run("listen"));   // muffled near the door
        Assert.Equal(-1, GameManager.HighestCompletedLevel);

        // A slice fired through the door sets progress to 0 and swaps the default track for the
        // victory track.
        string s = g.Run("tap space", "wait 1", "listen");
        Assert.Equal(0, GameManager.HighestCompletedLevel);
        Assert.Contains("Music Source A: VictoryTrack (loop)", s);
        Assert.DoesNotContain("DefaultTrack", s);
        Assert.Contains("Endscreen: alpha 0", g.Run("show"));                    // shown after a delay
        s = g.Run("wait 2", "show");
        // The endscreen is at alpha 0 right after the win and fully shown 2 s later.
        Assert.Contains("group  Endscreen: alpha 1", s);
        Assert.Contains("\"Main Menu\"", s);
        Assert.Contains("sprite EndscreenRetryIcon", s);
    }

    [Fact]
    public void Hazards_InstantOverTimeFirePoison_DamageIndicatorShowsTypeAndFades()
    {
        var g = new Game("Level1");
        // 7.8 s at 3 m/s is z 23.4. The instant zone takes 15, leaving 85.
        string s = g.Run("key w down", "wait 7.8", "key w up", "frames 1", "show");      // the instant zone at z 23.5
        Assert.Equal(85f, Health, 1);
        // Alpha 0.7 after 0.3 s fits a fade of 1 per second, which is done well within the next
        // 1.2 s.
        Assert.Contains("group  DamageIndicator: alpha 0.7", s);                         // hit 0.3 s ago
        Assert.Contains("\"Impact!\"", s);
        s = g.Run("wait 1.2", "show");
        Assert.Contains("group  DamageIndicator: alpha 0 ", s);
        Assert.DoesNotContain("Impact!", s);
        Assert.Equal(85f, Health, 1);                                                   // once only

        s = g.Run("key w down", "wait 1.5", "key w up", "wait 0.5", "listen", "show");  // into the lava at z 28
        // A loss of 10 means two ticks of 5.
        Assert.Equal(75f, Health, 1);                                                   // 5 per half second inside
        Assert.Contains("one-shot Hazard Warning", s);
        Assert.Contains("\"Hot surface!\"", s);

        // 11 s of total driving brings the robot to z 33.
        g.Run("key w down", "wait 1.7", "key w up");                                    // into the first fire zone at z 33
        GameObject fire = g.Object("FireZone1");
        var vfx = g.Find<ParticleSystem>("FireVfx1");
        float before = Health;
        bool on = fire.activeSelf;
        g.Run("wait 2");
        Assert.NotEqual(on, fire.activeSelf);                                           // cycles every 2 s
        Assert.Equal(fire.activeSelf, vfx.isPlaying);
        g.Run("wait 2");
        Assert.Equal(on, fire.activeSelf);
        // The zone is on 2 s and off 2 s, so after 4 s it is back in its first state, and 20/s for
        // the 2 s on costs 40. The effect plays only while the zone is active.
        Assert.Equal(before - 40f, Health, 0);                                          // 20/s during the 2 s on

        // The poison warning plays on entry, and 1 s inside drains 5.
        s = g.Run("key w down", "wait 1.8", "key w up", "frames 1", "listen");        // into the poison at z 40
        Assert.Contains("one-shot Poison Warning", s);
        before = Health;
        g.Run("wait 1");
        Assert.Equal(before - 5f, Health, 0);                                           // 5/s
    }

    [Fact]
    public void Death_ByLaserTrapOrHealthAtZero_DeathMusicEndscreenAndCount()
    {
        var g = new Game("Level1");
        // 17.3333 s at 3 m/s is z 52, and 1 s of d turns 90° to face the branch. The beam starts
        // inactive.
        g.Run("key w down", "wait 17.3333", "key w up", "key d down", "wait 1", "key d up");  // facing the branch at z 52
        Assert.False(g.Object("LaserBeam1").activeSelf);
        string s = g.Run("key w down", "wait 3", "show", "listen");
        // Three seconds on, the trap has slid to x 6 and the beam is active. Rounded to one
        // decimal, the beam is 3.9 long.
        Assert.Contains("LaserTrap: position (6, 1, 52)", g.Run("where LaserTrap"));     // slid 2 m in
        Assert.True(g.Object("LaserBeam1").activeSelf);
        var beam = g.Find<LineRenderer>("LaserBeam1");
        Assert.Equal(3.9f, Vector3.Distance(beam.GetPosition(0), beam.GetPosition(1)), 1);  // stopped by the far wall
        // The death is logged with its cause, counted once, and shows the "Sliced" endscreen over
        // the death track.
        Assert.True(g.Logged("Player died (Laser)."));
        Assert.True(GameManager.Instance.IsDead);
        Assert.Equal(1, GameManager.Instance.DeathCounter);
        Assert.Contains("\"Sliced\"", s);
        Assert.Contains("\"Retry\"", s);
        Assert.Contains("group  Endscreen: alpha 1", s);
        Assert.Contains("Music Source A: DeathTrack (loop)", s);
        Assert.True(Pos(g, "Robot").x < 7f, "stopped at the beam");

        g = new Game("Level1");
        // The robot stops at z 27.9, having already taken 15 at the instant zone. It is still
        // alive 5 s in and at exactly 0 three seconds later.
        g.Run("key w down", "wait 9.3", "key w up", "wait 5");                          // stands in the lava at z 28
        Assert.False(GameManager.Instance.IsDead);
        s = g.Run("wait 3", "show", "listen");
        Assert.Equal(0f, Health);
        Assert.True(g.Logged("Player died (Lava)."));
        Assert.Equal(1, GameManager.Instance.DeathCounter);
        Assert.Contains("\"Melted\"", s);
        Assert.Contains("\"Retry\"", s);
        Assert.Contains("DeathTrack (loop)", s);
    }

    [Fact]
    public void Endscreen_VictoryMenuRetry_DeathRetryMenu_EachThroughTheTransition()
    {
        var g = new Game("Level1");
        // On a death screen, the secondary button leads to the menu.
        g.Run("call GameManager Die Fire", "wait 1", "call Endscreen OnSecondaryButtonPressed", "wait 3.5");  // death: menu
        Assert.Equal("Main Menu", Scene);
        // After the first boot, the lid opens without a key.
        Assert.Contains("rotation (280, 0, 0)", g.Run("where PizzaBoxLid"));   // and the box opens by itself now

        g.Run("load Level1");
        // The robot reference is kept so that a reload can be detected: Unity's == reports a
        // destroyed object as null.
        GameObject robot = g.Object("Robot");
        g.Run("call GameManager ReachObjective", "wait 2.5");
        // On a victory screen the buttons swap roles, and the secondary button retries.
        string s = g.Run("call Endscreen OnSecondaryButtonPressed", "frames 1", "listen", "show");   // victory: retry
        Assert.Contains("one-shot ButtonClick", s);
        Assert.Contains("raw    Transition Video", s);
        Assert.Contains("\"Main Menu\"", s);                        // stays up until covered
        s = g.Run("wait 2.5", "show");
        Assert.Equal("Level1", Scene);
        Assert.True(robot == null, "the level was reloaded");
        Assert.Contains("group  Endscreen: alpha 0", s);
        Assert.DoesNotContain("Transition Video", s);

        robot = g.Object("Robot");
        // On a death screen the primary button retries, resetting the dead flag and health.
        g.Run("call GameManager Die Fire", "wait 1", "call Endscreen OnPrimaryButtonPressed", "wait 2.5");   // death: retry
        Assert.Equal("Level1", Scene);
        Assert.True(robot == null, "the level was reloaded");
        Assert.False(GameManager.Instance.IsDead);
        Assert.Equal(100f, Health);

        // On a victory screen the primary button leads to the menu.
        g.Run("call GameManager ReachObjective", "wait 2.5", "call Endscreen OnPrimaryButtonPressed", "wait 2.5"); // victory: menu
        Assert.Equal("Main Menu", Scene);
    }

    [Fact]
    public void Header_ShowsObjectiveAndOneBarPerLife()
    {
        var g = new Game("Level1");
        string s = g.Run("frames 2", "show");
        Assert.Contains("\"Objective 1: Deliver pizza\"", s);
        // Counting "LifeBar(Clone)" gives one bar at the start. A death adds one at once, the
        // count survives a retry, and a second death makes three.
        Assert.Equal(1, Count(s, "LifeBar(Clone)"));
        Assert.Equal(2, Count(g.Run("call GameManager Die Laser", "show"), "LifeBar(Clone)"));   // at once
        g.Run("wait 1", "call Endscreen OnPrimaryButtonPressed", "wait 2.5");                     // retry
        Assert.Equal(2, Count(g.Run("show"), "LifeBar(Clone)"));
        g.Run("call GameManager Die Laser", "wait 1", "call Endscreen OnPrimaryButtonPressed", "wait 2.5");
        Assert.Equal(3, Count(g.Run("show"), "LifeBar(Clone)"));

        // A new level resets the count to one bar and shows its own objective.
        s = g.Run("call ScreenTransitionManager StartTransition Level2", "wait 2.5", "show");   // a new level: one bar again
        Assert.Contains("\"Objective 2: Deliver pizza\"", s);
        Assert.Equal(1, Count(s, "LifeBar(Clone)"));
    }

    [Fact]
    public void Audio_SfxVoiceLinesMusicPerSceneWithCrossfade_LowPassNearTargets()
    {
        var g = new Game("Main Menu");
        // With the box open, hovering a slice plays the menu track on source B at 0.6 along with
        // Woosh.
        string s = g.Run("tap x", "wait 1.5", Slice(0), "frames 3", "listen");
        Assert.Contains("Music Source B: MenuTrack (loop) volume 0.6", s);
        Assert.Contains("one-shot Woosh", s);   // the slice slides out

        // Six frames into the load, the menu track is fading out (0.1 to 0.5) while the default
        // track fades in (0.1 to 0.4).
        s = g.Run("load Level1", "frames 6", "listen");                               // crossfade
        Assert.Matches("MenuTrack \\(loop\\) volume 0\\.[1-5]", s);
        Assert.Matches("DefaultTrack \\(loop\\) volume 0\\.[1-4]", s);
        // After 20 more frames, only the default track plays, at 0.5 on source A, with the intro
        // line on the voice source.
        s = g.Run("frames 20", "listen");
        Assert.Contains("Music Source A: DefaultTrack (loop) volume 0.5", s);
        Assert.DoesNotContain("MenuTrack", s);
        Assert.Contains("source AudioManager (voice): one-shot Intro", s);

        // 1.1 s is z 3.3, 1.7 m short of the pickup at z 5. The cutoff is parsed with the
        // invariant culture.
        s = g.Run("key w down", "wait 1.1", "key w up", "wait 1", "listen");          // 1.7 m from the sensor pickup
        float near = float.Parse(Regex.Match(s, "low-pass Music Source A: cutoff ([0-9.]+) Hz").Groups[1].Value, CultureInfo.InvariantCulture);
        Assert.True(near < 3000f, "muffled near a target: " + near);
        // Reversing for 2 s moves away, and the cutoff rises above 15000 Hz.
        s = g.Run("key s down", "wait 2", "key s up", "wait 1", "listen");             // back away
        float far = float.Parse(Regex.Match(s, "low-pass Music Source A: cutoff ([0-9.]+) Hz").Groups[1].Value, CultureInfo.InvariantCulture);
        Assert.True(far > 15000f, "clear away from targets: " + far);

        // Three frames after the death, the death track is fading in.
        s = g.Run("call GameManager Die Fire", "frames 3", "listen");
        Assert.Matches("DeathTrack \\(loop\\) volume 0\\.[0-9]", s);                        // fading in
        s = g.Run("load Level1", "wait 3", "listen");                                   // the same level again, the crossfade cut short
        // Three seconds after the reload, the default track plays at 0.5 and the death track is
        // gone.
        Assert.Contains("DefaultTrack (loop) volume 0.5", s);
        Assert.DoesNotContain("DeathTrack", s);
    }

    [Fact] // a library saved before the typed lists (all in the legacy list) still plays and subtitles
    public void Audio_LegacyLibraryEntries_AreMigrated()
    {
        // No scene is loaded yet, so the library can be registered before Level1 reads it.
        var g = new Game();
        // This library fills only the legacy list and a single music track. StandIn.Set writes
        // each field by name.
        Assets.Register("AudioLibrary", StandIn.CreateAsset<AudioLibrary>(lib =>
        {
            StandIn.Set(lib, "legacyEntries", new[]
            {
                new AudioLibrary.LegacyEntry { name = "Toaster Eject", clip = Assets.Clip("Toaster Eject", 0.6f) },
                new AudioLibrary.LegacyEntry { name = "Intro", clip = Assets.Clip("Intro", 1f), isVoiceLine = true, transcription = "Old intro." },
            }.ToList());
            StandIn.Set(lib, "musicTracks", new[] { new AudioLibrary.MusicTrackEntry { name = "DefaultTrack", clip = Assets.Clip("DefaultTrack", 90f) } }.ToList());
        }));
        // The library was registered before this load.
        StandIn.LoadScene("Level1");
        string s = g.Run("tap space", "frames 5", "listen");
        // The clip taken from the legacy entry still plays, and the entry flagged as a voice line
        // plays on the voice source.
        Assert.Contains("one-shot Toaster Eject", s);
        Assert.Contains("source AudioManager (voice): one-shot Intro", s);
        // The music track plays at volume 1, and the subtitle comes from the legacy transcription.
        s = g.Run("wait 1.5", "listen", "show");
        Assert.Contains("DefaultTrack (loop) volume 1", s);
        Assert.Contains("CommsText @(1020,110): \"Old intro.\"", s);
    }
}

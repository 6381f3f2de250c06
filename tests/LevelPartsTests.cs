// The level's smaller parts (voice lines and subtitles, the sensor
// pickup, inventory and screens, facility doors, fog, the how-to-play overlay, game events, the frame
// rate, observables) driven through the example's scenes as a player would, and the utility library.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each fact builds a fresh Game on a scene and drives it with text commands through Run. The
/// assertions search the text that Run returns: "show" lists UI elements with their positions,
/// sprites and colours, "listen" lists audio, and "where" gives transforms. Logged and CountLogged
/// check the log.
/// </summary>
public class LevelPartsTests
{
    // ---------- 12. voice lines and subtitles ----------
    [Fact]
    public void VoiceLinesPlayOnTheirCuesWithSubtitlesThatTypeOutAndFade()
    {
        // Starting from the menu and then loading Level1 means the voice cues are timed from that
        // load. One frame runs so that the intro line has already started before the first
        // "listen".
        var g = new Game("Main Menu");
        g.Run("load Level1", "frames 1");
        Assert.Contains("voice): one-shot Intro ", g.Run("listen"));
        // After 1 s the subtitle is only part-typed. The regex accepts any text after "Welcome to
        // the", and the next check makes sure the sentence's end has not appeared yet.
        string typing = g.Run("wait 1", "show");
        Assert.Matches("text   CommsText @\\(1020,110\\): \"Welcome to the [^\"]+\" color \\(1, 1, 1, 1\\)", typing);
        Assert.DoesNotContain("end of this corridor.", typing);
        Assert.Contains("image  CommsBackground @(960,110): sprite none color (0, 0, 0, 0.6)", typing);   // its own alpha

        // The clock is now about 5.1 s from the load (1 s plus 4.1 s), just past the Drive cue at
        // 5 s.
        Assert.Contains("voice): one-shot Tutorial Drive", g.Run("wait 4.1", "listen"));   // 5 s in
        // Drive started at 5 s and lasts 3 s, so Eject is due at 8 s. The clock is now about 8.2
        // s.
        Assert.Contains("voice): one-shot Tutorial Eject", g.Run("wait 3.1", "listen"));   // chained: after Drive's 3 s
        // The robot has not moved since the load, so the idle line has fired by about 10.2 s.
        Assert.Contains("voice): one-shot Standing Still", g.Run("wait 2", "listen"));     // 10 s without moving
        // Holding w for 3 s at the robot's 3 m/s takes it from z 0 to z 9, where the corridor
        // trigger sits.
        Assert.Contains("voice): one-shot Corridor Ahead", g.Run("key w down", "wait 3", "key w up", "listen"));  // the trigger at z 9

        // Given 3.5 s, the corridor line's subtitle has typed out completely.
        Assert.Contains("CommsText @(1020,110): \"Careful. The next section has not passed its safety inspection.\"", g.Run("wait 3.5", "show"));
        // Two more seconds leaves the text empty at alpha 0, and the background is dropped from
        // the shown list altogether.
        string faded = g.Run("wait 2", "show");
        Assert.Contains("CommsText @(1020,110): \"\" color (1, 1, 1, 0)", faded);
        Assert.DoesNotContain("CommsBackground", faded);
    }

    // ---------- 13. sensor pickup ----------
    [Fact]
    public void SensorPickupFloatsAndSpinsThenTouchingItCollectsTheSensor()
    {
        var g = new Game("Level1");
        // The test reads the visual's local transform directly to sample its bob and its spin.
        Transform visual = g.Object("SensorPickupVisual").transform;
        var heights = new List<float>();
        // Eight samples taken 0.2 s apart cover 1.6 s of motion.
        for (int i = 0; i < 8; i++) { g.Run("wait 0.2"); heights.Add(visual.localPosition.y); }
        // The bob has to stay within 0 to 0.12 local height, with 0.001 of slack, and its samples
        // must span more than 0.05 so that it visibly moves.
        Assert.All(heights, y => Assert.InRange(y, -0.001f, 0.121f));
        Assert.True(heights.Max() - heights.Min() > 0.05f);
        Assert.Equal(40f, visual.eulerAngles.y, 0.5f);   // 25 degrees a second for 1.6 s

        // 1.5 s at 3 m/s puts the robot's centre at z 4.5. The test relies on that being close
        // enough to touch the pickup at z 5.
        string heard = g.Run("key w down", "wait 1.5", "key w up", "listen");   // the robot reaches the pickup at z 5
        Assert.Contains("voice): one-shot Sensor Found", heard);
        Assert.Contains("one-shot PickupPing", heard);
        // Half a second after the pickup, the notifier is fully shown with its title and the
        // sensor's icon.
        string shown = g.Run("wait 0.5", "show");
        Assert.Contains("group  PickupNotifier: alpha 1", shown);
        Assert.Contains("PickupNotifierTitle @(1010,330): \"Sensor collected: Night Vision Camera\"", shown);
        Assert.Contains("PickupNotifierIcon @(680,300): sprite Night Vision Icon", shown);
        // Collecting the sensor removes the floating visual from the scene.
        Assert.Contains("no object named 'SensorPickupVisual'", g.Run("where SensorPickupVisual"));
        // Opening the inventory with e shows the collected item at its spawn point (1400,600).
        Assert.Contains("image  SensorItem(Clone) @(1400,600): sprite Night Vision Icon", g.Run("tap e", "show"));
        // Eight seconds later the notifier group has faded back to alpha 0.
        Assert.Contains("group  PickupNotifier: alpha 0", g.Run("wait 8", "show"));
    }

    // ---------- 14. sensor inventory ----------
    [Fact]
    public void SensorInventoryTogglesAndPlacesMovesAndReturnsItems()
    {
        var g = new Game("Level1");
        g.Run("key w down", "wait 1.5", "key w up");      // collect the night-vision sensor (2x1: one cell across, two down)
        // The inventory panel stays hidden until e toggles it.
        Assert.DoesNotContain("SensorSwapPanel", g.Run("show"));
        Assert.Contains("image  SensorSwapPanel", g.Run("tap e", "show"));

        // A drop at (100,100) lands on neither grid, so an item not yet placed goes back to its
        // spawn point.
        Assert.Contains("SensorItem(Clone) @(1400,600)", g.Run("drag SensorItem(Clone) 100 100", "show"));   // off the grids: back
        // Orange at 0.6 alpha marks a cell an item holds, and white at 0.25 marks a free cell.
        const string held = "sprite none color (1, 0.6, 0, 0.6)", free = "sprite none color (1, 1, 1, 0.25)";
        // Cells are named column then row, 100 px apart, with row 0 at y 750. The 1x2 item dropped
        // at (400,700) therefore covers column 0, rows 0 and 1, at y 750 and 650.
        string placed = g.Run("drag SensorItem(Clone) 400 700", "show");
        Assert.Contains("SensorItem(Clone) @(400,700)", placed);
        Assert.Contains("SensorGridA_Cell_0_0 @(400,750): " + held, placed);
        Assert.Contains("SensorGridA_Cell_0_1 @(400,650): " + held, placed);
        Assert.Contains("SensorGridA_Cell_1_0 @(500,750): " + free, placed);
        // No ButtonClick has been logged yet.
        Assert.False(g.Logged("ButtonClick"));            // a first placement is silent

        // Dropping 100 px to the right shifts the item one column. Column 0 is freed, column 1 is
        // held, and a move plays ButtonClick.
        string moved = g.Run("drag SensorItem(Clone) 500 700", "show", "listen");
        Assert.Contains("SensorItem(Clone) @(500,700)", moved);
        Assert.Contains("SensorGridA_Cell_0_0 @(400,750): " + free, moved);
        Assert.Contains("SensorGridA_Cell_1_1 @(500,650): " + held, moved);
        Assert.Contains("one-shot ButtonClick", moved);
        string back = g.Run("drag SensorItem(Clone) 100 100", "show");  // a placed item dropped off the grids holds its cells again
        // An item that was already placed keeps its last spot (500,700) instead of going back to
        // spawn.
        Assert.Contains("SensorItem(Clone) @(500,700)", back);
        Assert.Contains("SensorGridA_Cell_1_1 @(500,650): " + held, back);

        // Hover starts a delay. The tooltip is absent at 1 s and present by 1.3 s, and it sits at
        // y 840, above the item at y 700.
        g.Run("hover SensorItem(Clone) enter");
        Assert.DoesNotContain("SensorItemTooltip", g.Run("wait 1", "show"));
        Assert.Contains("SensorItemTooltipName @(500,840): \"Night Vision Camera\"", g.Run("wait 0.3", "show"));
        // Leaving the item hides the tooltip at once, with no delay.
        Assert.DoesNotContain("SensorItemTooltip", g.Run("hover SensorItem(Clone) exit", "show"));
        // A second e closes the panel.
        Assert.DoesNotContain("SensorSwapPanel", g.Run("tap e", "show"));
    }

    // ---------- 15. sensor screens ----------
    [Fact]
    public void TabCyclesTheFullScreenSensorThroughTheNavigationBar()
    {
        var g = new Game("Level1");
        // The test reads each UI element's sizeDelta so that it can check size as well as position
        // when the screens swap.
        Func<string, Vector2> size = name => ((RectTransform)g.Object(name).transform).sizeDelta;
        // After one frame the colour camera fills the screen at 1920x1080, centred on (960,540).
        // The thermo view is a 192x108 thumbnail at (1790,540), a tenth of each side.
        string start = g.Run("frames 1", "show");
        Assert.Contains("raw    ColorCameraSensorUI(Clone) @(960,540): texture RenderTexture 640x360", start);
        Assert.Contains("raw    ThermoCameraSensorUI(Clone) @(1790,540): texture RenderTexture 640x360", start);
        Assert.Contains("raw    BlackAndWhiteCameraSensorUI(Clone) @(190,960)", start);   // not full-screen: its own corner
        Assert.Equal(new Vector2(1920, 1080), size("ColorCameraSensorUI(Clone)"));
        Assert.Equal(new Vector2(192, 108), size("ThermoCameraSensorUI(Clone)"));

        // Tab swaps the two views' places and sizes and plays Woosh.
        string next = g.Run("tap tab", "show", "listen");
        Assert.Contains("raw    ThermoCameraSensorUI(Clone) @(960,540)", next);
        Assert.Contains("raw    ColorCameraSensorUI(Clone) @(1790,540)", next);
        Assert.Contains("one-shot Woosh", next);
        Assert.Equal(new Vector2(1920, 1080), size("ThermoCameraSensorUI(Clone)"));
        Assert.Equal(new Vector2(192, 108), size("ColorCameraSensorUI(Clone)"));

        // A second tab brings the colour camera back to full screen.
        Assert.Contains("raw    ColorCameraSensorUI(Clone) @(960,540)", g.Run("tap tab", "show"));   // wraps round
    }

    // ---------- 16. facility doors ----------
    [Fact]
    public void FacilityDoorsOpenWhileTheRobotIsInTheDoorSensorAndCloseAfter()
    {
        var g = new Game("Level1");
        // 3 s at 3 m/s is z 9. The lower door is still at its closed height of y 1.25.
        g.Run("key w down", "wait 3");                    // z 9: the sensor (z 10..22) is ahead
        Assert.Contains("FacilityDoorBelow: position (0, 1.25, 13)", g.Run("where FacilityDoorBelow"));
        g.Run("wait 2");                                  // z 15: inside
        // At z 15 both doors have risen 2.5 m to y 3.75, and the "DoorClose" clip has been logged
        // once so far.
        Assert.Contains("FacilityDoorBelow: position (0, 3.75, 13)", g.Run("where FacilityDoorBelow"));
        Assert.Contains("FacilityDoorAbove: position (0, 3.75, 19)", g.Run("where FacilityDoorAbove"));
        Assert.Equal(1, g.CountLogged("SFX played: 'DoorClose'"));
        // 3 + 2 + 3.5 s of driving at 3 m/s ends at z 25.5. The extra second lets the doors slide
        // back.
        g.Run("wait 3.5", "key w up", "wait 1");          // z 25.5: out of it
        Assert.Contains("FacilityDoorBelow: position (0, 1.25, 13)", g.Run("where FacilityDoorBelow"));
        Assert.Contains("FacilityDoorAbove: position (0, 1.25, 19)", g.Run("where FacilityDoorAbove"));
        // Leaving the sensor logs the clip a second time.
        Assert.Equal(2, g.CountLogged("SFX played: 'DoorClose'"));
    }

    // ---------- 17. fog ----------
    [Fact]
    public void FogVolumeFadesTheRobotsFogPlaneInAndOut()
    {
        var g = new Game("Level1");
        // The fog plane's SpriteRenderer colour is the value that the volume drives.
        SpriteRenderer fog = g.Find<SpriteRenderer>("FogPlane");
        // 14.3 s at 3 m/s is z 42.9. The extra second lets any fade settle before the check for
        // clear.
        g.Run("key w down", "wait 14.3", "key w up", "wait 1");   // z 42.9, just before the volume (z 44..48)
        Assert.Equal(Color.clear, fog.color);
        // Another 0.35 s adds 1.05 m, giving z 43.95. An alpha between 0.2 and 0.9 shows a gradual
        // fade rather than a jump.
        g.Run("key w down", "wait 0.35");                          // z 43.95: just inside, fading in
        Assert.InRange(fog.color.a, 0.2f, 0.9f);
        // Another 0.65 s adds 1.95 m, giving z 45.9, and half a second then lets the fade finish.
        // Both red and alpha near 1 mean opaque white.
        g.Run("wait 0.65", "key w up", "wait 0.5");                // z 45.9: white (each stay restarts the fade)
        Assert.InRange(fog.color.r, 0.98f, 1f);
        Assert.InRange(fog.color.a, 0.98f, 1f);
        // Another 1.5 s adds 4.5 m, giving z 50.4, past the volume's end at 48. Within 0.6 s the
        // fog is back to clear.
        g.Run("key w down", "wait 1.5", "key w up", "wait 0.6");  // z 50.4: out again
        Assert.Equal(Color.clear, fog.color);
    }

    // ---------- 18. how-to-play overlay ----------
    [Fact]
    public void HowToPlayButtonOpensAndClosesTheOverlay()
    {
        var g = new Game("Level1");
        g.Run("frames 1");
        // The panel is absent before the first toggle.
        Assert.DoesNotContain("HowToPlayPanel", g.Run("show"));

        // The method is called directly here.
        g.Run("call HowToPlay ToggleOverlay");   // the "?" button's click
        string open = g.Run("frames 1", "show", "listen");
        Assert.Contains("image  HowToPlayPanel", open);
        // While open, the button's label reads "X", and each toggle plays ButtonClick.
        Assert.Contains("HowToPlayButtonText @(1870,1030): \"X\"", open);
        Assert.Contains("one-shot ButtonClick", open);

        g.Run("call HowToPlay ToggleOverlay");
        string closed = g.Run("frames 1", "show");
        Assert.DoesNotContain("HowToPlayPanel", closed);
        Assert.Contains("HowToPlayButtonText @(1870,1030): \"?\"", closed);
    }

    // ---------- 19. game events ----------
    [Fact]
    public void GameEventsReachTheirListenersNowOrAfterADelay()
    {
        var g = new Game("Level1");
        // The event asset is fetched so the test can also raise it from code, with a delay.
        var toggle = (GameEvent)Assets.Find("DoorToggleEvent");
        // The door's y reads 3.75 when open and 1.25 when closed.
        Func<string> door = () => g.Run("where EventDoor");

        // raised now: the listener's pairing toggles the side door open
        g.Run("call DoorToggleEvent Raise", "wait 1");
        // One second after the raise, the door has slid open.
        Assert.Contains("position (-2.6, 3.75, 6)", door());

        // raised after 2 s: nothing yet at 1 s, closed after the delay and the slide
        toggle.RaiseDelayed(null, null, 2f);
        g.Run("wait 1");
        Assert.Contains("position (-2.6, 3.75, 6)", door());
        g.Run("wait 2");
        Assert.Contains("position (-2.6, 1.25, 6)", door());

        // an added pairing answers its own event, once as it unregisters after a raise; the first pairing's event still toggles the door
        var ring = StandIn.CreateAsset<GameEvent>(null);
        var response = new CustomGameEvent();
        response.AddListener((sender, data) => Debug.Log("rang with " + data));
        // The trailing true is the flag under test. With it set, "42" reaches the response and
        // "43" does not.
        g.Find<GameEventListener>("EventDoor").AddEventPairing(new GameEventListener.GameEventResponsePair("Ring", ring, response, true));
        ring.Raise(null, "42");
        ring.Raise(null, "43");
        g.Run("wait 1");
        Assert.Equal((true, false), (g.Logged("rang with 42"), g.Logged("rang with 43")));
        // Adding a pairing leaves the original toggle pairing in place: the door is unchanged, and
        // then the toggle opens it again.
        Assert.Contains("position (-2.6, 1.25, 6)", door());
        toggle.Raise();
        g.Run("wait 1");
        Assert.Contains("position (-2.6, 3.75, 6)", door());

        // a pairing with its event slot left empty is passed over on enable and on disable
        var bell = StandIn.CreateAsset<GameEvent>(null);
        var chime = new CustomGameEvent();
        chime.AddListener((sender, data) => Debug.Log("chimed with " + data));
        var holder = new GameObject("Bell");
        holder.SetActive(false);
        // The first pairing is a default value with no event. The holder is inactive while the
        // array is assigned, so enabling it later registers from the filled array.
        holder.AddComponent<GameEventListener>().GameEventPairings = new[] { default(GameEventListener.GameEventResponsePair), new GameEventListener.GameEventResponsePair("Bell", bell, chime, false) };
        // Enabling registers only the bell pairing and skips the empty slot. Disabling unregisters
        // it, so "2" is never heard.
        holder.SetActive(true);
        bell.Raise(null, "1");
        holder.SetActive(false);
        bell.Raise(null, "2");
        Assert.Equal((true, false), (g.Logged("chimed with 1"), g.Logged("chimed with 2")));
    }

    // ---------- 20. frame rate ----------
    [Fact]
    public void MainMenuSetsTheFrameRateTo60()
    {
        var g = new Game("Main Menu");
        // -1 is Unity's default target frame rate.
        Assert.Equal(-1, Application.targetFrameRate);
        g.Run("frames 1");
        // After one frame the rate is 60, and one frame later the object that set it has been
        // destroyed.
        Assert.Equal(60, Application.targetFrameRate);
        Assert.Contains("no object named 'FrameRateSetter'", g.Run("frames 1", "where FrameRateSetter"));
    }

    // ---------- 21. observables ----------
    [Fact]
    public void ObservableTesterMenuCommandsChangeTheClampedValue()
    {
        var g = new Game("Level1");
        // Add10, Add1 and Sub10 give the chain 0 → 10 → 11 → 1.
        g.Run("call ObservableTester Add10", "call ObservableTester Add1", "call ObservableTester Sub10");
        Assert.True(g.Logged("Variable changed from 0 to 10"));
        Assert.True(g.Logged("Variable changed from 10 to 11"));
        Assert.True(g.Logged("Variable changed from 11 to 1"));

        // the validator clamps to 0..100: below 0 stays 0, and an unchanged value tells no one
        g.Run("call ObservableTester Sub10", "call ObservableTester Sub1");
        // Sub10 from 1 clamps to 0 and is logged. Sub1 from 0 stays at 0 and is not logged, so the
        // count is 4.
        Assert.True(g.Logged("Variable changed from 1 to 0"));
        Assert.Equal(4, g.CountLogged("Variable changed"));
        // Eleven Add10 calls from 0 make ten changes to reach 100, and the eleventh clamps with no
        // change, so the count is 4 + 10 = 14.
        for (int i = 0; i < 11; i++) g.Run("call ObservableTester Add10");
        Assert.True(g.Logged("Variable changed from 90 to 100"));
        Assert.Equal(14, g.CountLogged("Variable changed"));

        // a new validator re-checks the value held
        var tester = g.Find<ObservableTester>("ObservableTester");
        // Setting the validator applies min(v, 50) to the held 100 at once, and that is reported
        // as a change.
        tester.TestVariable.SetValidator(v => Mathf.Min(v, 50));
        Assert.True(g.Logged("Variable changed from 100 to 50"));
        Assert.Equal(50, tester.TestVariable.Value);
    }

    // ---------- 22. utility library ----------
    [Fact]
    public void UtilityLibraryMainUses()
    {
        var g = new Game();
        // 3725.5 s is 3600 + 120 + 5 + 0.5, which is 1 h 2 min 5 s 500 ms. The milliseconds are
        // padded to four digits.
        Assert.Equal("01-02-05-0500", BasicFunctions.GetTimeFromSeconds(3725.5f).GetTimeAsString());
        // The true argument adds a unit label before each part.
        Assert.Equal("h:01-m:02-s:05-ms:0500", BasicFunctions.GetTimeFromSeconds(3725.5f).GetTimeAsString(true));

        bool flag = true;
        // Consume returns the flag's value and clears it, so the first call gives true and the
        // second false.
        Assert.True(ExtensionFunctions.Consume(ref flag));
        Assert.False(ExtensionFunctions.Consume(ref flag));
        // CastToV2 keeps x and z and drops y.
        Assert.Equal(new Vector2(1f, 3f), new Vector3(1f, 2f, 3f).CastToV2());
        // The mask starts empty, and AddLayer sets the bit for the layer named "Player".
        LayerMask mask = 0;
        mask.AddLayer("Player");
        Assert.True(mask.ContainsLayer(LayerMask.NameToLayer("Player")));

        // Eight segments produce eight gizmo lines.
        CustomGizmos.DrawCircleGizmo(Vector3.zero, Quaternion.identity, 1f, Color.red, 8, false);
        Assert.Equal(8, g.CountLogged("[Gizmos] line"));
        // A size-2 box at the origin has 12 edges, so 12 rays are drawn. One runs from corner
        // (-1,-1,-1) along x with length 2, which shows that size is the full extent.
        CustomDebugShapes.DrawWireBox(Vector3.zero, new Vector3(2f, 2f, 2f), Quaternion.identity, Color.green, 1f);
        Assert.Equal(12, g.CountLogged("[Draw] ray"));
        Assert.True(g.Logged("[Draw] ray (-1.00, -1.00, -1.00) dir (2.00, 0.00, 0.00)"));
    }
}

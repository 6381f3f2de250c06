// The level's UI, as the level scene file holds it: one screen-space overlay canvas (world position =
// screen pixel, 1920x1080, origin bottom left) with the sensor screens, the sensor inventory, the
// header, the damage indicator, the subtitles, the pickup popup, the endscreen and the how-to-play
// overlay, and the UI prefabs kept under an inactive "UIPrefabs" object.
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Build creates every object in stacking order and wires private fields through StandIn.Set. It
/// then returns the references the world builder needs.
/// </summary>
public static class LevelUI
{
    /// <summary>
    /// References handed to the world builder after the UI exists: the canvas, the managers the
    /// world talks to, and the three sensor screen templates.
    /// </summary>
    public class Parts
    {
        public Canvas canvas;
        public SensorUICanvasManager sensorCanvas;
        public SensorUI colorCameraUIPrefab, blackAndWhiteUIPrefab, thermoUIPrefab;
        public SensorSwapUI sensorSwap;
        public HeaderBehavior header;
        public DamageIndicator damageIndicator;
        public CommsBehavior comms;
        public PickupNotifierPopup pickupNotifier;
        public EndscreenBehavior endscreen;
        public HowToPlayOverlay howToPlay;
    }

    /// <summary>
    /// One inventory cell in pixels. The grids, the item prefab and SensorSwapUI.CellSize all use
    /// it, so they stay the same size.
    /// </summary>
    public const float CellSize = 100f;

    /// <summary>
    /// Siblings created later draw over earlier ones in a uGUI canvas. Creation order is therefore
    /// the stacking order: the sensor screens at the bottom, the endscreen last and on top.
    /// </summary>
    public static Parts Build()
    {
        var ui = new Parts();
        new GameObject("EventSystem").AddComponent<EventSystem>();

        // The canvas root maps world position to screen pixel, which is what lets Box place
        // everything below in pixels.
        ui.canvas = Scenes.Canvas("LevelUICanvas");
        Transform root = ui.canvas.transform;

        // Sensor screens: the focused one fills the screen behind everything else.
        Transform highlight = Box("SensorHighlightParent", root, 960, 540, 1920, 1080).transform;
        // Box takes centres: the navigation bar spans x 1670..1910 at the right edge, and the
        // runtime parent spans x 30..350, y 870..1050 in the top left.
        Transform navigationBar = Box("SensorNavigationBar", root, 1790, 540, 240, 480).transform;
        Transform runtimeParent = Box("RuntimeSensorParent", root, 190, 960, 320, 180).transform;
        ui.sensorCanvas = ui.canvas.gameObject.AddComponent<SensorUICanvasManager>();
        SensorUICanvasManager manager = ui.sensorCanvas;
        manager.canvas = ui.canvas;
        manager.SensorUIParent = navigationBar;
        manager.HightlightSensorParent = highlight;
        manager.RuntimeSensorUIParent = runtimeParent;
        // The thumbnail resolution, 192x108, is one tenth of the full 1920x1080 in the same 16:9
        // shape.
        manager.minimizedRes = new Vector2(192, 108);
        manager.maximizedRes = new Vector2(1920, 1080);

        // Header: objective title and one bar per life.
        GameObject headerObject = Box("ObjectiveHeader", root, 960, 1015, 800, 110);
        // The scene's build index numbers the objective: Level1 has build index 1 and shows
        // "Objective 1".
        TMP_Text title = Text("ObjectiveTitle", headerObject.transform, 960, 1040, 800, 50,
            $"Objective {SceneManager.GetActiveScene().buildIndex}: Deliver pizza");
        Transform bars = Box("LifeBars", headerObject.transform, 960, 995, 400, 20).transform;
        ui.header = headerObject.AddComponent<HeaderBehavior>();
        StandIn.Set(ui.header, "mainTitle", title);
        StandIn.Set(ui.header, "barParent", bars);

        // Damage indicator: title and subtitle per damage and death type, None first.
        GameObject damageObject = Box("DamageIndicator", root, 960, 800, 900, 140);
        CanvasGroup damageGroup = damageObject.AddComponent<CanvasGroup>();
        TMP_Text damageTitle = Text("DamageTitle", damageObject.transform, 960, 830, 900, 60, "");
        TMP_Text damageSubtitle = Text("DamageSubtitle", damageObject.transform, 960, 775, 900, 40, "");
        ui.damageIndicator = damageObject.AddComponent<DamageIndicator>();
        StandIn.Set(ui.damageIndicator, "canvasGroup", damageGroup);
        StandIn.Set(ui.damageIndicator, "titleText", damageTitle);
        StandIn.Set(ui.damageIndicator, "subtitleText", damageSubtitle);
        // Each entry is built by Entry below. The order puts None first, followed by the specific
        // types.
        StandIn.Set(ui.damageIndicator, "texts", new List<object>
        {
            DamageText(DamageType.None, "Damage taken", "Something is hurting the robot."),
            DamageText(DamageType.Lava, "Hot surface!", "The floor is melting the tracks. Get off it."),
            DamageText(DamageType.Laser, "Laser contact!", "A beam grazed the chassis."),
            DamageText(DamageType.Falling, "Impact!", "The robot took a hard fall."),
            DamageText(DamageType.Fire, "Fire!", "The robot is burning. Drive out of the flames."),
        });
        StandIn.Set(ui.damageIndicator, "deathTexts", new List<object>
        {
            DeathText(DeathType.None, "Robot destroyed", "The delivery failed."),
            DeathText(DeathType.Unknown, "Robot destroyed", "Something went very wrong."),
            DeathText(DeathType.Lava, "Melted", "The robot melted down."),
            DeathText(DeathType.Laser, "Sliced", "The laser cut the robot in two."),
            DeathText(DeathType.Falling, "Crashed", "The robot fell to pieces."),
            DeathText(DeathType.Fire, "Burnt out", "The robot burned up."),
        });

        // Subtitles of the voice lines.
        GameObject commsObject = Box("CommsPanel", root, 960, 110, 1200, 140);
        // The background is a 60% black band; it and the portrait are the images the comms script
        // is given to enable.
        Image commsBackground = Picture("CommsBackground", commsObject.transform, 960, 110, 1200, 140, null, new Color(0f, 0f, 0f, 0.6f));
        Image commsPortrait = Picture("CommsPortrait", commsObject.transform, 430, 110, 120, 120, Assets.Sprite("CommsPortrait"), Color.white);
        TMP_Text commsText = Text("CommsText", commsObject.transform, 1020, 110, 1040, 120, "");
        ui.comms = commsObject.AddComponent<CommsBehavior>();
        StandIn.Set(ui.comms, "commsText", commsText);
        StandIn.Set(ui.comms, "uiImagesToEnable", new[] { commsBackground, commsPortrait });

        // Popup for a collected sensor.
        GameObject pickupObject = Box("PickupNotifier", root, 960, 300, 700, 150);
        pickupObject.AddComponent<CanvasGroup>();
        Image pickupBackground = Picture("PickupNotifierBackground", pickupObject.transform, 960, 300, 700, 150,
            Assets.Sprite("PickupNotifierBackground"), Color.white);
        Image pickupIcon = Picture("PickupNotifierIcon", pickupObject.transform, 680, 300, 100, 100, null, Color.white);
        TMP_Text pickupTitle = Text("PickupNotifierTitle", pickupObject.transform, 1010, 330, 560, 50, "");
        TMP_Text pickupSubtitle = Text("PickupNotifierSubtitle", pickupObject.transform, 1010, 275, 560, 60, "");
        ui.pickupNotifier = pickupObject.AddComponent<PickupNotifierPopup>();
        StandIn.Set(ui.pickupNotifier, "title", pickupTitle);
        StandIn.Set(ui.pickupNotifier, "subtitle", pickupSubtitle);
        StandIn.Set(ui.pickupNotifier, "iconImage", pickupIcon);
        StandIn.Set(ui.pickupNotifier, "backgroundImage", pickupBackground);

        // UI prefabs: templates under an inactive parent, cloned by the scripts.
        GameObject prefabs = Box("UIPrefabs", root, 960, 540, 1920, 1080);
        // The parent is inactive so the templates stay hidden and their components do not wake;
        // only clones made from them run.
        prefabs.SetActive(false);
        ui.colorCameraUIPrefab = SensorScreen<ColorCameraSensorUI>("ColorCameraSensorUI", prefabs.transform, "Color camera");
        ui.blackAndWhiteUIPrefab = SensorScreen<BlackAndWhiteCameraSensorUI>("BlackAndWhiteCameraSensorUI", prefabs.transform, "Black and white camera");
        ui.thermoUIPrefab = SensorScreen<ThermoCameraSensorUI>("ThermoCameraSensorUI", prefabs.transform, "Thermo camera");
        // One green 40x12 bar, cloned per life under the header's LifeBars.
        GameObject lifeBar = Scenes.UI("LifeBar", prefabs.transform, Vector2.zero, new Vector2(40, 12));
        lifeBar.AddComponent<Image>().color = new Color(0.2f, 0.9f, 0.3f, 1f);
        StandIn.Set(ui.header, "barPrefab", lifeBar);
        // The item prefab is built here, before the swap UI that takes it as itemPrefab.
        SensorDrag itemPrefab = SensorItem(prefabs.transform);

        // Sensor inventory: a 4x3 and a 2x2 grid of 100 px cells and the area the collected items go to.
        GameObject swapObject = Box("SensorSwapUI", root, 960, 540, 1920, 1080);
        GameObject panel = Box("SensorSwapPanel", swapObject.transform, 960, 540, 1400, 800);
        panel.AddComponent<Image>().color = new Color(0.1f, 0.1f, 0.15f, 0.9f);
        Text("SensorSwapTitle", panel.transform, 960, 900, 1000, 60, "Sensors: drag a sensor onto a grid (E closes)");
        // Grid A is 4x3 with its top-left cell at (400,750), giving a 400x300 grid centred at
        // (550,650). Grid B is 2x2 from (900,750), giving 200x200 centred at (950,700).
        SensorSwapUI.GridSetup gridA = Grid("SensorGridA", panel.transform, 4, 3, 400, 750);
        SensorSwapUI.GridSetup gridB = Grid("SensorGridB", panel.transform, 2, 2, 900, 750);
        GameObject inventory = Box("SensorInventoryArea", panel.transform, 1400, 600, 400, 400);
        inventory.AddComponent<Image>().color = new Color(1f, 1f, 1f, 0.1f);
        Text("SensorInventoryTitle", panel.transform, 1400, 830, 400, 50, "Collected");
        // The panel starts hidden; ToggleSensorSwap sits on the always-active parent, so it stays
        // awake.
        panel.SetActive(false);
        ui.sensorSwap = swapObject.AddComponent<SensorSwapUI>();
        // CellSize is a public field and is set directly; the other fields go through StandIn.Set.
        ui.sensorSwap.CellSize = CellSize;
        StandIn.Set(ui.sensorSwap, "panel", panel);
        StandIn.Set(ui.sensorSwap, "gridSetups", new[] { gridA, gridB });
        StandIn.Set(ui.sensorSwap, "inventoryArea", inventory.transform);
        StandIn.Set(ui.sensorSwap, "itemPrefab", itemPrefab);
        swapObject.AddComponent<ToggleSensorSwap>();

        // How to play: the "?" button and its overlay.
        GameObject howToObject = Box("HowToPlay", root, 960, 540, 1920, 1080);
        // A 60x60 button in the top-right corner; its "?" label is handed to the overlay as
        // buttonText.
        GameObject howToButton = Box("HowToPlayButton", howToObject.transform, 1870, 1030, 60, 60);
        howToButton.AddComponent<Image>().color = new Color(1f, 1f, 1f, 0.8f);
        TMP_Text howToButtonText = Text("HowToPlayButtonText", howToButton.transform, 1870, 1030, 60, 60, "?");
        GameObject howToPanel = Box("HowToPlayPanel", howToObject.transform, 960, 540, 1000, 600);
        howToPanel.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.85f);
        Text("HowToPlayText", howToPanel.transform, 960, 540, 900, 500,
            "W/S or Up/Down: drive forward/back. A/D or Left/Right: turn. Space: eject a pizza. " +
            "E: sensor inventory. Tab: next sensor screen. Deliver the pizza through the objective door.");
        ui.howToPlay = howToObject.AddComponent<HowToPlayOverlay>();
        // The overlay controls only the panel, so the "?" button stays visible while the panel is
        // hidden.
        StandIn.Set(ui.howToPlay, "Overlay", howToPanel);
        StandIn.Set(ui.howToPlay, "buttonText", howToButtonText);

        // Endscreen, on top: victory is menu/retry, death is retry/menu.
        GameObject endObject = Box("Endscreen", root, 960, 540, 1920, 1080);
        CanvasGroup endGroup = endObject.AddComponent<CanvasGroup>();
        // The background starts with no sprite; each variant supplies its own sprite.
        Image endBackground = Picture("EndscreenBackground", endObject.transform, 960, 540, 1920, 1080, null, Color.white);
        GameObject primary = Box("EndscreenPrimaryButton", endObject.transform, 760, 300, 320, 100);
        primary.AddComponent<Image>();
        TMP_Text primaryTitle = Text("EndscreenPrimaryButtonTitle", primary.transform, 760, 300, 300, 80, "");
        // The primary button is 320 wide for its text, while the secondary is 120 wide for an icon
        // only.
        GameObject secondary = Box("EndscreenSecondaryButton", endObject.transform, 1160, 300, 120, 100);
        secondary.AddComponent<Image>();
        Image secondaryIcon = Picture("EndscreenSecondaryButtonIcon", secondary.transform, 1160, 300, 80, 80, null, Color.white);
        ui.endscreen = endObject.AddComponent<EndscreenBehavior>();
        StandIn.Set(ui.endscreen, "canvasGroup", endGroup);
        StandIn.Set(ui.endscreen, "backgroundImage", endBackground);
        StandIn.Set(ui.endscreen, "primaryButton", (RectTransform)primary.transform);
        StandIn.Set(ui.endscreen, "secondaryButton", (RectTransform)secondary.transform);
        StandIn.Set(ui.endscreen, "primaryButtonTitle", primaryTitle);
        StandIn.Set(ui.endscreen, "secondaryButtonIcon", secondaryIcon);
        // Victory sets the primary text to "Main Menu" with a retry icon; death sets "Retry" with
        // a menu icon. The sprites are named after the first argument plus "Background".
        StandIn.Set(ui.endscreen, "victoryVisuals", Visuals("EndscreenVictory", "Main Menu", "EndscreenRetryIcon"));
        StandIn.Set(ui.endscreen, "deathVisuals", Visuals("EndscreenDeath", "Retry", "EndscreenMenuIcon"));

        return ui;
    }

    // ---------- pieces ----------

    /// <summary>A UI object centred on a screen pixel.</summary>
    static GameObject Box(string name, Transform parent, float x, float y, float width, float height)
    {
        // Scenes.UI centres the object on its parent; setting the world position then puts it at
        // an absolute screen pixel. Children are therefore given in screen pixels, not relative to
        // their parent: CommsPortrait sits at x 430 inside a panel centred on 960.
        GameObject go = Scenes.UI(name, parent, Vector2.zero, new Vector2(width, height));
        go.transform.position = new Vector3(x, y, 0f);
        return go;
    }

    static TMP_Text Text(string name, Transform parent, float x, float y, float width, float height, string text)
    {
        // TextMeshProUGUI is the canvas form of TMP_Text, so the text draws in this canvas.
        TMP_Text t = Box(name, parent, x, y, width, height).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    static Image Picture(string name, Transform parent, float x, float y, float width, float height, Sprite sprite, Color color)
    {
        Image image = Box(name, parent, x, y, width, height).AddComponent<Image>();
        image.sprite = sprite;
        image.color = color;
        return image;
    }

    /// <summary>A sensor screen prefab: the RawImage the camera renders into, a label and the
    /// "Border" child that SensorUICanvasManager shows on thumbnails.</summary>
    static T SensorScreen<T>(string name, Transform prefabs, string label) where T : SensorUI
    {
        // Unlike Box, these positions are relative to the parent: the template lies at the
        // parent's centre. The label goes 70 px below the screen's centre and the border covers
        // the whole 320x180 screen.
        GameObject go = Scenes.UI(name, prefabs, Vector2.zero, new Vector2(320, 180));
        RawImage raw = go.AddComponent<RawImage>();
        GameObject border = Scenes.UI("Border", go.transform, Vector2.zero, new Vector2(320, 180));
        border.AddComponent<Image>().color = new Color(1f, 1f, 1f, 0.5f);
        GameObject caption = Scenes.UI(name + "Label", go.transform, new Vector2(0, -70), new Vector2(300, 30));
        caption.AddComponent<TextMeshProUGUI>().text = label;
        T script = go.AddComponent<T>();
        StandIn.Set(script, "rawImage", raw);
        return script;
    }

    /// <summary>The inventory item prefab: the sensor's icon and a tooltip with its name and description.</summary>
    static SensorDrag SensorItem(Transform prefabs)
    {
        GameObject go = Scenes.UI("SensorItem", prefabs, Vector2.zero, new Vector2(CellSize, CellSize));
        Image icon = go.AddComponent<Image>();
        // The tooltip sits 110 px above the item's centre, just clear of a 100 px cell, and starts
        // hidden.
        GameObject tooltip = Scenes.UI("SensorItemTooltip", go.transform, new Vector2(0, 110), new Vector2(360, 120));
        tooltip.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.85f);
        GameObject nameObject = Scenes.UI("SensorItemTooltipName", tooltip.transform, new Vector2(0, 30), new Vector2(340, 40));
        TMP_Text nameText = nameObject.AddComponent<TextMeshProUGUI>();
        GameObject descriptionObject = Scenes.UI("SensorItemTooltipDescription", tooltip.transform, new Vector2(0, -20), new Vector2(340, 60));
        TMP_Text descriptionText = descriptionObject.AddComponent<TextMeshProUGUI>();
        tooltip.SetActive(false);
        SensorDrag drag = go.AddComponent<SensorDrag>();
        drag.icon = icon;
        StandIn.Set(drag, "tooltipObject", tooltip);
        StandIn.Set(drag, "sensorNameText", nameText);
        StandIn.Set(drag, "sensorDescriptionText", descriptionText);
        return drag;
    }

    /// <summary>A grid of width x height cells, CellSize apart, its top-left cell centred on (left, top);
    /// cells are named NAME_Cell_X_Y with y going down.</summary>
    static SensorSwapUI.GridSetup Grid(string name, Transform parent, int width, int height, float left, float top)
    {
        // The grid box is centred on the middle of its cells: for width 4, centreX = left +
        // 3*100/2 = left + 150. Each cell is drawn 96 px wide, leaving 4 px gaps. Cells are stored
        // row by row from the top, so cell (1,2) of a 4x3 grid is index 2*4+1 = 9.
        float centerX = left + (width - 1) * CellSize / 2f, centerY = top - (height - 1) * CellSize / 2f;
        Transform grid = Box(name, parent, centerX, centerY, width * CellSize, height * CellSize).transform;
        var cells = new Transform[width * height];
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                cells[y * width + x] = Box($"{name}_Cell_{x}_{y}", grid, left + x * CellSize, top - y * CellSize,
                    CellSize - 4, CellSize - 4).AddComponent<Image>().transform;
        return new SensorSwapUI.GridSetup { width = width, height = height, cells = cells };
    }

    // DamageIndicator's and EndscreenBehavior's entry types are private structs, filled as the
    // inspector fills them.
    static object DamageText(DamageType type, string title, string subtitle)
        => Entry(typeof(DamageIndicator), "DamageText", ("damageType", type), ("title", title), ("subtitle", subtitle));

    /// <summary>
    /// Same shape as DamageText, keyed by DeathType instead.
    /// </summary>
    static object DeathText(DeathType type, string title, string subtitle)
        => Entry(typeof(DamageIndicator), "DeathText", ("deathType", type), ("title", title), ("subtitle", subtitle));

    /// <summary>
    /// Both sprites come from the asset registry, so the same name yields the same sprite every
    /// time.
    /// </summary>
    static object Visuals(string background, string primaryText, string secondaryIcon)
        => Entry(typeof(EndscreenBehavior), "VariantVisuals", ("background", Assets.Sprite(background + "Background")),
            ("primaryText", primaryText), ("secondaryIcon", Assets.Sprite(secondaryIcon)));

    static object Entry(Type owner, string typeName, params (string field, object value)[] values)
    {
        // The nested type is found even when private. For a struct, CreateInstance returns a boxed
        // default value, and SetValue writes into that same box, so the returned object carries
        // every field. GetField finds only public instance fields, so the names given must be
        // those.
        Type type = owner.GetNestedType(typeName, BindingFlags.NonPublic | BindingFlags.Public);
        object entry = Activator.CreateInstance(type);
        foreach (var (field, value) in values)
            type.GetField(field).SetValue(entry, value);
        return entry;
    }
}

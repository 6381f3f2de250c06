// The "Main Menu" scene: a camera looking down at the pizza box, the lid whose "OpenBox" trigger opens it,
// eight PizzaSliceMovement slices (their hit colliders on child objects), MainMenuManager with its level
// label and both popups, HowToPlayOverlay and FrameRateSetter.
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class MainMenu
{
    public const int SliceCount = 8;
    /// <summary>The camera: above the box, looking straight down (screen up is world +Z, screen right is +X).</summary>
    public static readonly Vector3 CameraPosition = new Vector3(0f, 4f, 0f);
    public static readonly Vector3 CameraEuler = new Vector3(90f, 0f, 0f);
    public const float SliceRadius = 1.2f;          // slice centres around the box centre
    public const float SliceHitSize = 0.6f;         // side of each slice's hit box
    public const float SlideDistance = 0.35f;       // how far a hovered slice slides out
    public const float LidOpenAngle = -80f;         // the lid's local X rotation when open
    public static readonly Color LevelNotCompletedColor = Color.white;
    public static readonly Color LevelCompletedColor = new Color(0.45f, 1f, 0.45f, 1f);

    /// <summary>Slice i (0-based, level i+1) sits clockwise from 12 o'clock on screen, at 22.5 + 45 i degrees.</summary>
    public static Vector3 SliceCentre(int i)
    {
        float a = (22.5f + 45f * i) * Mathf.Deg2Rad;
        return new Vector3(MathF.Sin(a), 0f, MathF.Cos(a)) * SliceRadius;
    }

    /// <summary>The screen pixel of slice i's centre through the menu camera (the inverse of Camera.ScreenPointToRay).</summary>
    public static Vector2 SlicePixel(int i)
    {
        Quaternion rot = Quaternion.Euler(CameraEuler);
        Vector3 d = SliceCentre(i) - CameraPosition;
        Vector3 right = rot * Vector3.right, up = rot * Vector3.up, forward = rot * Vector3.forward;
        float depth = Vector3.Dot(d, forward);
        float tan = MathF.Tan(60f * 0.5f * Mathf.Deg2Rad), aspect = (float)Screen.width / Screen.height;
        float x = Vector3.Dot(d, right) / depth / (tan * aspect), y = Vector3.Dot(d, up) / depth / tan;
        return new Vector2(MathF.Round((x + 1f) * Screen.width / 2f), MathF.Round((y + 1f) * Screen.height / 2f));
    }

    public static void Build()
    {
        Scenes.Persistent();

        var cameraObject = new GameObject("MainCamera") { tag = "MainCamera" };
        cameraObject.transform.position = CameraPosition;
        cameraObject.transform.eulerAngles = CameraEuler;
        cameraObject.AddComponent<Camera>().fieldOfView = 60f;

        // the box, its lid and the pizza
        var box = new GameObject("PizzaBox");
        var boxBase = new GameObject("PizzaBoxBase");
        boxBase.transform.SetParent(box.transform, false);
        boxBase.transform.localScale = new Vector3(3.4f, 0.1f, 3.4f);
        boxBase.transform.localPosition = new Vector3(0f, -0.1f, 0f);
        boxBase.AddComponent<MeshRenderer>();

        var lid = new GameObject("PizzaBoxLid");
        lid.transform.SetParent(box.transform, false);
        lid.transform.localPosition = new Vector3(0f, 0.3f, 1.7f);   // hinged at the box's back edge
        var lidPanel = new GameObject("PizzaBoxLidPanel");
        lidPanel.transform.SetParent(lid.transform, false);
        lidPanel.transform.localPosition = new Vector3(0f, 0f, -1.7f);
        lidPanel.transform.localScale = new Vector3(3.4f, 0.05f, 3.4f);
        lidPanel.AddComponent<MeshRenderer>();
        var animator = lid.AddComponent<Animator>();
        Transform lidTransform = lid.transform;
        // the lid's opening animation: swings up about its hinge over a second
        animator.StandInOnTrigger("OpenBox", () =>
        {
            lidTransform.DOKill();
            lidTransform.DOLocalRotate(new Vector3(LidOpenAngle, 0f, 0f), 1f).SetEase(Ease.OutQuad);
        });

        var pizza = new GameObject("Pizza");
        pizza.transform.SetParent(box.transform, false);
        var slices = new PizzaSliceMovement[SliceCount];
        for (int i = 0; i < SliceCount; i++)
        {
            int n = i + 1;
            Vector3 centre = SliceCentre(i);
            var slice = new GameObject("PizzaSlice" + n) { tag = "PizzaSlice" };
            slice.transform.SetParent(pizza.transform, false);
            slice.transform.localPosition = centre;

            var piece = new GameObject("Slice" + n + "Piece");   // what slides out
            piece.transform.SetParent(slice.transform, false);
            piece.transform.localEulerAngles = new Vector3(0f, 22.5f + 45f * i, 0f);
            piece.transform.localScale = new Vector3(0.8f, 0.05f, 0.9f);
            piece.AddComponent<MeshRenderer>();

            var hit = new GameObject("Slice" + n + "Hit");        // the hover collider, at rest
            hit.transform.SetParent(slice.transform, false);
            var collider = hit.AddComponent<BoxCollider>();
            collider.size = new Vector3(SliceHitSize, 0.1f, SliceHitSize);

            var movement = slice.AddComponent<PizzaSliceMovement>();
            StandIn.Set(movement, "SelectedTargetPos", centre.normalized * SlideDistance);
            StandIn.Set(movement, "MoveSpeed", 3f);
            movement.PizzaSlice = piece.transform;
            slices[i] = movement;
        }

        // the menu's screen
        Canvas canvas = Scenes.Canvas("MenuCanvas");
        GameObject levelText = Scenes.UI("LevelText", canvas.transform, new Vector2(0f, 420f), new Vector2(600f, 100f));
        var levelLabel = levelText.AddComponent<TextMeshProUGUI>();
        levelLabel.text = "";

        GameObject notAvailable = Popup(canvas.transform, "LevelNotYetAvailable",
            "This level is not available yet. Complete the levels before it first.");
        GameObject notMade = Popup(canvas.transform, "LevelNotYetMade", "This level has not been made yet. Stay tuned!");

        // how to play: the "?" button toggles the overlay panel
        GameObject button = Scenes.UI("HowToPlayButton", canvas.transform, new Vector2(880f, 460f), new Vector2(80f, 80f));
        button.AddComponent<Image>().color = new Color(0.2f, 0.2f, 0.2f, 0.8f);
        GameObject buttonText = Scenes.UI("HowToPlayButtonText", button.transform, Vector2.zero, new Vector2(80f, 80f));
        var buttonLabel = buttonText.AddComponent<TextMeshProUGUI>();
        buttonLabel.text = "?";
        GameObject overlay = Scenes.UI("HowToPlayPanel", canvas.transform, Vector2.zero, new Vector2(1400f, 800f));
        overlay.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.85f);
        GameObject overlayText = Scenes.UI("HowToPlayPanelText", overlay.transform, Vector2.zero, new Vector2(1300f, 700f));
        overlayText.AddComponent<TextMeshProUGUI>().text =
            "Press any key to open the box. Point at a slice to pick a level, click or press Enter to play.\n" +
            "In a level: W/S or Up/Down drive, A/D or Left/Right turn, Space ejects a pizza, E opens the sensor inventory, Tab switches camera views.\n" +
            "Deliver a pizza slice through the customer's door.";
        var howToPlay = button.AddComponent<HowToPlayOverlay>();
        StandIn.Set(howToPlay, "Overlay", overlay);
        StandIn.Set(howToPlay, "buttonText", buttonLabel);

        var manager = new GameObject("MainMenuManager").AddComponent<MainMenuManager>();
        StandIn.Set(manager, "PizzaSlices", slices);
        StandIn.Set(manager, "PizzaBoxLid", lid.transform);
        StandIn.Set(manager, "PizzaBoxAnimator", animator);
        StandIn.Set(manager, "LevelText", levelLabel);
        StandIn.Set(manager, "LevelNotCompletedColor", LevelNotCompletedColor);
        StandIn.Set(manager, "LevelCompletedColor", LevelCompletedColor);
        StandIn.Set(manager, "LevelNotYetAvailablePopup", notAvailable);
        StandIn.Set(manager, "LevelNotYetMadePopup", notMade);

        new GameObject("FrameRateSetter").AddComponent<FrameRateSetter>();
    }

    /// <summary>A centred panel with a message and an OK button (its click, in the editor: hide the popup, then
    /// MainMenuManager.EnableInput — here `call NAMEPopup SetActive false` and `call MainMenuManager EnableInput`).</summary>
    static GameObject Popup(Transform canvas, string name, string message)
    {
        GameObject popup = Scenes.UI(name + "Popup", canvas, Vector2.zero, new Vector2(800f, 320f));
        popup.AddComponent<Image>().color = new Color(0.1f, 0.1f, 0.1f, 0.95f);
        GameObject text = Scenes.UI(name + "Text", popup.transform, new Vector2(0f, 50f), new Vector2(740f, 160f));
        text.AddComponent<TextMeshProUGUI>().text = message;
        GameObject ok = Scenes.UI(name + "OkButton", popup.transform, new Vector2(0f, -100f), new Vector2(200f, 70f));
        ok.AddComponent<Image>().color = new Color(0.9f, 0.55f, 0.1f, 1f);
        GameObject okText = Scenes.UI(name + "OkButtonText", ok.transform, Vector2.zero, new Vector2(200f, 70f));
        okText.AddComponent<TextMeshProUGUI>().text = "OK";
        popup.SetActive(false);
        return popup;
    }
}

// Stand-in for Unity's Input System package (Keyboard, Mouse, key/button controls, InputAction with
// binding paths and `performed`) and the legacy UnityEngine.Input, Cursor and KeyCode — plain: the host
// sets the device state (StandIn.SetKey / SetMousePosition / SetMouseButton) and the input step at the
// start of each frame applies it. Written from the game's callers.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    public static partial class StandIn
    {
        /// <summary>Holds a key down or lets it go from the next frame on. Names: "a".."z", "0".."9",
        /// "space", "tab", "enter", "escape", "up", "down", "left", "right".</summary>
        public static void SetKey(string key, bool down)
        {
            int k = (int)InputState.ParseKey(key);
            if (!down && InputState.pendingKeys[k]) InputState.releasedKeys[k] = true;
            InputState.pendingKeys[k] = down;
        }
        /// <summary>Mouse position in screen pixels (origin bottom left, screen 1920x1080), from the next frame on.</summary>
        public static void SetMousePosition(Vector2 pixel) => InputState.pendingMouse = pixel;
        /// <summary>0 left, 1 right, 2 middle.</summary>
        public static void SetMouseButton(int button, bool down)
        {
            if (button < 0 || button > 2) throw new ArgumentException("Mouse button must be 0, 1 or 2: " + button);
            if (!down && InputState.pendingButtons[button]) InputState.releasedButtons[button] = true;
            InputState.pendingButtons[button] = down;
        }
    }

    /// <summary>The device state: what the host set (pending), this frame's and last frame's.</summary>
    static class InputState
    {
        internal static readonly int KeyCount = Enum.GetValues(typeof(Key)).Length;
        internal static readonly bool[] pendingKeys = new bool[KeyCount], keys = new bool[KeyCount], lastKeys = new bool[KeyCount];
        internal static readonly bool[] pendingButtons = new bool[3], buttons = new bool[3], lastButtons = new bool[3];
        // A release and a new press between two frames still count as a new press, as queued events would.
        internal static readonly bool[] releasedKeys = new bool[KeyCount], releasedButtons = new bool[3];
        internal static Vector2 pendingMouse, mouse, lastMouse;
        internal static CursorLockMode cursorLock;
        internal static bool cursorVisible = true;
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();

        static InputState()
        {
            StandIn.BeforeFrame += Step;
            StandIn.Resetting += Clear;
        }

        static void Step()
        {
            Array.Copy(keys, lastKeys, KeyCount);
            Array.Copy(pendingKeys, keys, KeyCount);
            Array.Copy(buttons, lastButtons, 3);
            Array.Copy(pendingButtons, buttons, 3);
            for (int k = 0; k < KeyCount; k++) if (releasedKeys[k] && keys[k]) lastKeys[k] = false;
            for (int b = 0; b < 3; b++) if (releasedButtons[b] && buttons[b]) lastButtons[b] = false;
            Array.Clear(releasedKeys, 0, KeyCount);
            Array.Clear(releasedButtons, 0, 3);
            lastMouse = mouse;
            mouse = pendingMouse;
            foreach (InputAction action in enabledActions.ToArray()) action.Update();
        }

        static void Clear()
        {
            foreach (bool[] a in new[] { pendingKeys, keys, lastKeys, pendingButtons, buttons, lastButtons, releasedKeys, releasedButtons }) Array.Clear(a, 0, a.Length);
            pendingMouse = mouse = lastMouse = Vector2.zero;
            foreach (InputAction action in enabledActions.ToArray()) action.Disable();
            enabledActions.Clear();
            cursorLock = CursorLockMode.None;
            cursorVisible = true;
        }

        internal static bool AnyKey(bool[] state) { foreach (bool k in state) if (k) return true; return false; }

        /// <summary>Host key names and Input System control names (as in "&lt;Keyboard&gt;/upArrow").</summary>
        internal static Key ParseKey(string name)
        {
            string n = (name ?? "").Trim().ToLowerInvariant();
            if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z') return Key.A + (n[0] - 'a');
            if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return Key.Digit0 + (n[0] - '0');
            switch (n)
            {
                case "space": return Key.Space;
                case "tab": return Key.Tab;
                case "enter": case "return": return Key.Enter;
                case "escape": return Key.Escape;
                case "up": case "uparrow": return Key.UpArrow;
                case "down": case "downarrow": return Key.DownArrow;
                case "left": case "leftarrow": return Key.LeftArrow;
                case "right": case "rightarrow": return Key.RightArrow;
            }
            throw new ArgumentException("Unknown key name: '" + name + "'");
        }
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get => InputState.cursorLock; set => InputState.cursorLock = value; }
        public static bool visible { get => InputState.cursorVisible; set => InputState.cursorVisible = value; }
    }

    public enum KeyCode { Escape, Space }

    /// <summary>The legacy input manager: raw axes (-1, 0 or 1) from WASD/arrows; "Mouse X/Y" are the
    /// pointer's movement since last frame in pixels times 0.1 (the input manager's default sensitivity).</summary>
    public static class Input
    {
        const float MouseSensitivity = 0.1f;

        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Axis(Key.D, Key.RightArrow, Key.A, Key.LeftArrow);
                case "Vertical": return Axis(Key.W, Key.UpArrow, Key.S, Key.DownArrow);
                case "Mouse X": return (InputState.mouse.x - InputState.lastMouse.x) * MouseSensitivity;
                case "Mouse Y": return (InputState.mouse.y - InputState.lastMouse.y) * MouseSensitivity;
            }
            throw new ArgumentException("Input Axis " + axisName + " is not setup.");
        }

        static float Axis(Key plus, Key plusAlt, Key minus, Key minusAlt)
        {
            bool[] k = InputState.keys;
            return ((k[(int)plus] || k[(int)plusAlt]) ? 1f : 0f) - ((k[(int)minus] || k[(int)minusAlt]) ? 1f : 0f);
        }

        public static bool GetKey(KeyCode key) => InputState.keys[(int)ToKey(key)];
        public static bool GetKeyDown(KeyCode key) { int i = (int)ToKey(key); return InputState.keys[i] && !InputState.lastKeys[i]; }

        static Key ToKey(KeyCode code)
        {
            switch (code)
            {
                case KeyCode.Escape: return Key.Escape;
                case KeyCode.Space: return Key.Space;
            }
            throw new ArgumentException("No key for KeyCode " + code);
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A button read from this frame's and last frame's state.</summary>
    public class ButtonControl
    {
        readonly bool[] now, before;
        readonly int index;
        internal ButtonControl(bool[] now, bool[] before, int index) { this.now = now; this.before = before; this.index = index; }
        internal virtual bool Now => now[index];
        internal virtual bool Before => before[index];
        public bool isPressed => Now;
        public bool wasPressedThisFrame => Now && !Before;
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(Key key) : base(InputState.keys, InputState.lastKeys, (int)key) { }
    }

    /// <summary>Pressed while any key is down.</summary>
    public class AnyKeyControl : ButtonControl
    {
        internal AnyKeyControl() : base(null, null, 0) { }
        internal override bool Now => InputState.AnyKey(InputState.keys);
        internal override bool Before => InputState.AnyKey(InputState.lastKeys);
    }

    public class Vector2Control
    {
        public Vector2 ReadValue() => InputState.mouse;
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public enum Key
    {
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit0, Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9,
        Space, Tab, Enter, Escape, UpArrow, DownArrow, LeftArrow, RightArrow
    }

    /// <summary>Always present.</summary>
    public class Keyboard
    {
        static readonly Keyboard instance = new Keyboard();
        public static Keyboard current => instance;

        readonly KeyControl[] keys = new KeyControl[InputState.KeyCount];
        Keyboard() { for (int i = 0; i < keys.Length; i++) keys[i] = new KeyControl((Key)i); }

        public KeyControl this[Key key] => keys[(int)key];
        public AnyKeyControl anyKey { get; } = new AnyKeyControl();
        public KeyControl eKey => this[Key.E];
        public KeyControl tabKey => this[Key.Tab];
        public KeyControl enterKey => this[Key.Enter];
    }

    /// <summary>Always present; position in screen pixels.</summary>
    public class Mouse
    {
        static readonly Mouse instance = new Mouse();
        public static Mouse current => instance;

        public Vector2Control position { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl(InputState.buttons, InputState.lastButtons, 0);
        public ButtonControl rightButton { get; } = new ButtonControl(InputState.buttons, InputState.lastButtons, 1);
        public ButtonControl middleButton { get; } = new ButtonControl(InputState.buttons, InputState.lastButtons, 2);
    }

    public enum InputActionType { Button }

    /// <summary>A button-like action: pressed while any of its bound controls is; `performed` is raised
    /// in the input step of the frame in which it goes from released to pressed while enabled.</summary>
    public class InputAction
    {
        readonly List<ButtonControl> controls = new List<ButtonControl>();
        bool wasPressed;

        public InputAction(string name, InputActionType type) { }

        public bool enabled { get; private set; }
        public event Action<CallbackContext> performed;

        /// <summary>Paths "&lt;Keyboard&gt;/key" (Input System control names such as w, space, enter,
        /// upArrow, 1) and "&lt;Mouse&gt;/leftButton|rightButton|middleButton".</summary>
        public InputAction AddBinding(string path)
        {
            controls.Add(Resolve(path));
            return this;
        }

        static ButtonControl Resolve(string path)
        {
            string p = path ?? "";
            int slash = p.IndexOf('/');
            string device = slash < 0 ? "" : p.Substring(0, slash).Trim('<', '>');
            string control = slash < 0 ? p : p.Substring(slash + 1);
            if (device.Equals("Keyboard", StringComparison.OrdinalIgnoreCase))
                return Keyboard.current[InputState.ParseKey(control)];
            if (device.Equals("Mouse", StringComparison.OrdinalIgnoreCase))
                switch (control.ToLowerInvariant())
                {
                    case "leftbutton": return Mouse.current.leftButton;
                    case "rightbutton": return Mouse.current.rightButton;
                    case "middlebutton": return Mouse.current.middleButton;
                }
            throw new ArgumentException("Unsupported binding path: '" + path + "'");
        }

        bool ControlsPressed() { foreach (ButtonControl c in controls) if (c.isPressed) return true; return false; }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            wasPressed = ControlsPressed();
            InputState.enabledActions.Add(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            enabled = false;
            InputState.enabledActions.Remove(this);
        }

        public bool IsPressed() => enabled && ControlsPressed();

        internal void Update()
        {
            bool pressed = ControlsPressed();
            bool rose = pressed && (!wasPressed || controls.Exists(c => c.wasPressedThisFrame));  // a release and press between frames counts
            wasPressed = pressed;
            if (rose) performed?.Invoke(new CallbackContext());
        }

        public struct CallbackContext { }
    }
}

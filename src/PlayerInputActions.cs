/*
 * Wraps one action map of five keyboard button actions. Each action is built with its bindings
 * when the map is constructed. Enable and Disable on the wrapper forward to the map, which
 * switches every action in AllActions on or off.
 */
using UnityEngine.InputSystem;

/// <summary>
/// Hand-written stand-in for the wrapper the Input System generates from the PlayerInputActions
/// asset: one action map, PlayerActionMap, with the robot's keyboard actions.
/// </summary>
public class PlayerInputActions
{
    public PlayerActionMapActions PlayerActionMap { get; } = new PlayerActionMapActions();

    public void Enable()
    {
        PlayerActionMap.Enable();
    }

    public void Disable()
    {
        PlayerActionMap.Disable();
    }

    public class PlayerActionMapActions
    {
        public InputAction MoveForwards { get; } = CreateButton("MoveForwards", "<Keyboard>/w", "<Keyboard>/upArrow");
        public InputAction MoveBackwards { get; } = CreateButton("MoveBackwards", "<Keyboard>/s", "<Keyboard>/downArrow");
        public InputAction RotateLeft { get; } = CreateButton("RotateLeft", "<Keyboard>/a", "<Keyboard>/leftArrow");
        public InputAction RotateRight { get; } = CreateButton("RotateRight", "<Keyboard>/d", "<Keyboard>/rightArrow");
        public InputAction EjectPizza { get; } = CreateButton("EjectPizza", "<Keyboard>/space");

        /// <summary>
        /// A new array is built on each access, and Enable and Disable both loop over it, so an
        /// action property that is not listed here is never enabled or disabled.
        /// </summary>
        private InputAction[] AllActions => new[] { MoveForwards, MoveBackwards, RotateLeft, RotateRight, EjectPizza };

        public void Enable()
        {
            foreach (InputAction action in AllActions)
            {
                action.Enable();
            }
        }

        public void Disable()
        {
            foreach (InputAction action in AllActions)
            {
                action.Disable();
            }
        }

        /// <summary>
        /// Each path becomes its own binding on the same button action, so either key (W or the up
        /// arrow for MoveForwards) triggers it; with no paths the action has no binding.
        /// </summary>
        private static InputAction CreateButton(string name, params string[] bindings)
        {
            InputAction action = new InputAction(name, InputActionType.Button);
            foreach (string binding in bindings)
            {
                action.AddBinding(binding);
            }
            return action;
        }
    }
}

/*
 * Toggles the sensor swap UI through its singleton each frame the E key goes down.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class ToggleSensorSwap : MonoBehaviour
{
    void Update()
    {
        if (Keyboard.current != null && Keyboard.current.eKey.wasPressedThisFrame)
        {
            SensorSwapUI.Instance.ToggleUI();
        }
    }
}

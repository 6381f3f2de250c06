using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Use the game event pairs in GameEventListener components to respond to this event.
/// </summary>
[CreateAssetMenu(menuName = "Game Event")]
public class GameEvent : ScriptableObject
{
    /// <summary>
    /// This list is stored on the asset and filled at runtime through RegisterListener.
    /// </summary>
    public List<GameEventListener> listeners = new();

    /// <summary>
    /// Raises the event in real time. All elements listening to this event will be informed immediately.
    /// </summary>
    /// <param name="sender">The instance of the element that triggered the event.</param>
    /// <param name="data">data object that can contain additional data</param>
    public void Raise(Component sender = null, object data = null)
    {
        // Iterates backwards, so a listener that removes itself during its response does not make
        // the loop skip listeners it has not reached yet.
        for (int i = listeners.Count - 1; i >= 0; i--)
        {
            listeners[i].OnEventRaised(this, sender, data);
        }
    }

    /// <summary>
    /// Raises the event after a certain amount of time. All elements listening to this event will be informed.
    /// </summary>
    /// <param name="sender">The instance of the element that triggered the event.</param>
    /// <param name="data">data object that can contain additional data</param>
    /// <param name="delay">delay in seconds (no influence on time scale)</param>
    public void RaiseDelayed(Component sender = null, object data = null, float delay = 0)
    {
        // A delay of zero or less raises the event at once, within the same call.
        if (delay > 0)
        {
            var cr = RaiseDelayedCR(sender, data, delay);
            // A ScriptableObject cannot run coroutines, so the wait is hosted on the persistent
            // runner object.
            DelayedGameEventCRRunner.Instance.StartCoroutine(cr);
            return;
        }

        //Otherwise:
        Raise(sender, data);
    }

    private System.Collections.IEnumerator RaiseDelayedCR(Component sender = null, object data = null, float delay = 0)
    {
        yield return new WaitForSeconds(delay);

        Raise(sender, data);
    }

    /// <summary>
    /// Registers a new listener to this game event. The listener will be informed if this event is raised.
    /// </summary>
    public void RegisterListener(GameEventListener listener)
    {
        // Duplicates are ignored, so each listener is called at most once per raise.
        if (!listeners.Contains(listener))
        {
            listeners.Add(listener);

        }
    }

    /// <summary>
    /// Unregisters a listener to this game event. The listener will no longer be informed if this event is raised.
    /// </summary>
    public void UnregisterListener(GameEventListener listener)
    {
        // Removing a listener that is not registered does nothing.
        if (listeners.Contains(listener))
        {
            listeners.Remove(listener);
        }
    }
}

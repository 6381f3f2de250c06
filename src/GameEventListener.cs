/*
 * Connects GameEvent assets to UnityEvent responses set up per pairing. OnEnable registers this
 * component with each pairing's event and OnDisable unregisters it. When an event is raised, it
 * calls OnEventRaised, which finds the pairing for that event and invokes its response with the
 * sender and data. Pairings marked UnregisterAfterRaise detach the listener after their first
 * response.
 */
using UnityEngine;
using System;


/// <summary>
/// Add this component if you want to listen to specific game event(s), use the inspector to define the pairings.
/// Defining multiple pairings allows you to respond with different methods to different events.
/// </summary>
public class GameEventListener : MonoBehaviour
{
    [System.Serializable] public struct GameEventResponsePair
    {
        [Tooltip("The game event to listen to")]
        public GameEvent gameEvent;
        [Tooltip("The methods to call as response to this event")]
        public CustomGameEvent response;
        [Tooltip("If set to true, the listener will unregister right after the event is triggered. Use for events that only trigger once")]
        public bool UnregisterAfterRaise;

        public GameEventResponsePair(string _name, GameEvent _event, CustomGameEvent _response, bool _unregister)
        {
            gameEvent = _event;
            response = _response;
            UnregisterAfterRaise = _unregister;
        }

    }

    public GameEventResponsePair[] GameEventPairings;


    protected virtual void OnEnable()
    {
        if (GameEventPairings.Length == 0)
        {
            Debug.LogWarning("No game events to listen to defined. Please remove this listener unless new events are added later during runtime");
            return;
        }

        for (int i = 0; i < GameEventPairings.Length; i++)
        {
            if (GameEventPairings[i].gameEvent == null)
            {
                // A pairing without an event is skipped, and only the object's name is logged.
                Debug.Log("name: " + gameObject.name);
                continue;
            }
            GameEventPairings[i].gameEvent.RegisterListener(this);
        }
    }

    protected virtual void OnDisable()
    {
        for (int i = 0; i < GameEventPairings.Length; i++)
        {
            if (GameEventPairings[i].gameEvent == null) continue;
            GameEventPairings[i].gameEvent.UnregisterListener(this);
        }
    }

    public virtual void OnEventRaised(GameEvent _event, Component sender, object data)
    {
        // FindIndex returns the first pairing whose event matches. If two pairings share an event,
        // only the first response runs, because RegisterListener also ignores a listener that is
        // already in the list.
        int ID = Array.FindIndex(GameEventPairings, s => s.gameEvent == _event);
        GameEventPairings[ID].response.Invoke(sender, data);
        if (GameEventPairings[ID].UnregisterAfterRaise)
        {
            // This removes the whole listener from the event. GameEvent.Raise walks its list
            // backwards, so removing the current entry mid-raise skips no listener that has not
            // yet been called.
            _event.UnregisterListener(this);
        }
    }


    //easy way to add new responses, also registers the new game event to the listener
    public void AddEventPairing(GameEventResponsePair newPair)
    {
        // Arrays are fixed-size, so the pairings are copied into one a slot longer and the new
        // pair goes last.
        GameEventResponsePair[] pairs = new GameEventResponsePair[GameEventPairings.Length + 1];
        for (int i = 0; i < GameEventPairings.Length; i++)
        {
            pairs[i] = GameEventPairings[i];
        }
        pairs[pairs.Length - 1] = newPair;
        GameEventPairings = pairs;

        GameEventPairings[GameEventPairings.Length - 1].gameEvent.RegisterListener(this);
    }
}

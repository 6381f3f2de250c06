using UnityEngine;
using UnityEngine.Events;


/// <summary>
/// A unity event that sets data, such as a Vector3 or GameObject, to the listener that is being used to during response.
/// </summary>
[System.Serializable] public class CustomGameEvent : UnityEvent<Component, object>
{

}

using UnityEngine;

/// <summary>
/// The on-screen panel of a sensor; the Sensor instantiates it at Start and hands itself over.
/// </summary>
public abstract class SensorUI : MonoBehaviour
{
    public abstract void Initialize(Sensor sensorScript);
}

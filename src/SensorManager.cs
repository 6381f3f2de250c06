/*
 * Persistent singleton in which later copies destroy themselves. PickupSensor only logs and does
 * not use its sensor argument.
 */
using UnityEngine;

public class SensorManager : MonoBehaviour
{
    public static SensorManager Instance { get; private set; }

    private void Awake()
	{
		if (Instance != null && Instance != this)
		{
			Destroy(gameObject);
			return;
		}

		Instance = this;
		DontDestroyOnLoad(gameObject);
    }

    public void PickupSensor(Sensor sensor)
    {

        Debug.Log("New Sensor");
    }
}

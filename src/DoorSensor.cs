/*
 * Trigger volume that opens two linked FacilityDoor instances while an object tagged Player is
 * inside and closes them when it leaves, playing a door sound each time.
 */
using UnityEngine;

public class DoorSensor : MonoBehaviour
{

    public FacilityDoor doorAbove;
    public FacilityDoor doorBelow;

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Player")
        {
            doorAbove.Open();
            doorBelow.Open();
            AudioManager.Instance.PlaySfx("DoorClose");
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "Player")
        {
            doorAbove.Close();
            doorBelow.Close();
            AudioManager.Instance.PlaySfx("DoorClose");
        }
    }
}

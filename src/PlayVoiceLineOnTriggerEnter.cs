/*
 * Plays tagVoiceLine the first time an object tagged Player enters this trigger, then destroys
 * this game object so it cannot fire again.
 */
using UnityEngine;

public class PlayVoiceLineOnTriggerEnter : MonoBehaviour
{
    public string tagVoiceLine;
    private bool voiceLineTriggered = false;
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Player" && !voiceLineTriggered)
        {
            print("yooo");
            voiceLineTriggered = true;
            AudioManager.Instance.PlayVoiceLine(tagVoiceLine, 1);
            Destroy(gameObject);
        }
    }
}

/*
 * Kills the player on first contact with this laser trigger and plays one voice line, picked at
 * random from tagVoiceLine at Start.
 */
using UnityEngine;

public class KillPlayerLaser : MonoBehaviour
{
    bool voiceLineTriggered;

    public string[] tagVoiceLine;
    int deathVoiceLineIndex;

    private void Start()
    {
        deathVoiceLineIndex = Random.Range(0, tagVoiceLine.Length);
    }
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Player" && !voiceLineTriggered)
        {
            voiceLineTriggered = true;
            // Disabling the player's capsule collider stops it from raising further trigger events
            // after this death.
            other.gameObject.GetComponent<CapsuleCollider>().enabled = false;

            AudioManager.Instance.PlayVoiceLine(tagVoiceLine[deathVoiceLineIndex],1f);
            GameManager.Instance.Die(DeathType.Laser);
        }
    }

 
}

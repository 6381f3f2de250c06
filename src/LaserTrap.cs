/*
 * Trap that arms the first time the player enters its trigger. It plays a voice line and slides
 * forward in world space along its forward axis. When the slide finishes, it switches on each
 * laser beam in turn, with a sound for each.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;

public class LaserTrap : MonoBehaviour
{
    bool voiceLineTriggered;
    public string tagVoiceLine;
    public float distance = 5f;     // How far forward to move
    public float duration = 1f;     // Animation duration
    public GameObject[] laserBeams; // Lasers to activate after

    public float delayBetweenLasers = 1f;
    public void ActivateTrap()
    {
        AudioManager.Instance.PlaySfx("Toaster Eject");
        // The target is taken from the current position, so each call moves the trap another full
        // distance forward.
        transform.DOMove(transform.position + transform.forward * distance, duration)
             .OnComplete(() =>
             {
                 StartShooting();
             });
    }

    private void StartShooting()
    {
        StartCoroutine(ActivateLasers());
    }

    private IEnumerator ActivateLasers()
    {
        foreach (GameObject laser in laserBeams)
        {
            laser.SetActive(true);

            AudioManager.Instance.PlaySfx("Laser Pulse");
            AudioManager.Instance.PlaySfx("Laser Hum");
            // There is also a wait after the last laser. With three beams and a 1 s delay, the
            // beams switch on at 0, 1 and 2 s after the slide ends.
            yield return new WaitForSeconds(delayBetweenLasers);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Player" && !voiceLineTriggered)
        {
            voiceLineTriggered = true;
            AudioManager.Instance.PlayVoiceLine(tagVoiceLine,1f);
            ActivateTrap();
        }
    }
}

/*
 * Alternates hazards between an off phase of PauseTime seconds, with trigger zones deactivated and
 * particles stopped, and an on phase of OnTime seconds that reverses both. Pause and Fire each
 * start the other after their wait.
 */
using System.Collections;
using UnityEngine;

/// <summary>Turns on and off the fire</summary>
public class AlternateFire : MonoBehaviour
{
    [Header("Settings")]
    public float PauseTime;
    public float OnTime;

    [Header("References")]
    [SerializeField] private GameObject[] triggerZones;
    [SerializeField] private ParticleSystem[] vfx;

    private void OnEnable()
    {
        // Stopping first keeps a single cycle running, so every enable restarts at the off phase.
        StopAllCoroutines();
        StartCoroutine("Pause");
    }

    IEnumerator Pause()
    {
        foreach (GameObject zone in triggerZones)
        {
            zone.SetActive(false);
        }

        foreach (ParticleSystem ps in vfx)
        {
            ps.Stop();
        }

        yield return new WaitForSeconds(PauseTime);

        StartCoroutine("Fire");
    }

    IEnumerator Fire()
    {
        foreach (GameObject zone in triggerZones)
        {
            zone.SetActive(true);
        }

        foreach (ParticleSystem ps in vfx)
        {
            ps.Play();
        }

        yield return new WaitForSeconds(OnTime);

        StartCoroutine("Pause");
    }
}

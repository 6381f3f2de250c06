/*
 * Hurts the player in one of two modes. Instant applies DamageAmount once on each entry. OverTime
 * treats DamageAmount as a per-second rate and deals it in half-second ticks while the player
 * stays inside.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class TakeDamageTriggerZone : MonoBehaviour
{
    bool voiceLineTriggered;
    public string tagVoiceLine;
    private const float OverTimeTickSeconds = 0.5f;
    public enum DamageTakeType
	{
		Instant,
		OverTime
	}
    private float overTimeTickTimer;
    public DamageTakeType damageTakeMethod = DamageTakeType.Instant;
    public DamageType damageType;
    public float DamageAmount;
    private Collider triggerZone;

    private void Start()
    {
        triggerZone = GetComponent<Collider>();
        triggerZone.isTrigger = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (damageTakeMethod != DamageTakeType.Instant)
        {
            return;
        }

        if (other.gameObject.CompareTag("Player"))
        {
            GameManager.Instance.TakeDamage(damageType, DamageAmount);
        }
    }

    private void OnTriggerStay(Collider other)
    {
		if (damageTakeMethod != DamageTakeType.OverTime)
		{
			return;
		}

		// Also accepts colliders whose root object is tagged Player, whereas the Instant path
		// checks only the collider's own tag.
		bool isPlayer = other.CompareTag("Player") || other.transform.root.CompareTag("Player");
		if (!isPlayer)
		{
			return;
		}



        if (!voiceLineTriggered)
        {
            voiceLineTriggered = true;
            AudioManager.Instance.PlayVoiceLine(tagVoiceLine, 1f);
        }
		overTimeTickTimer += Time.deltaTime;

		// Example: DamageAmount 10 with 0.3 s steps. The first step leaves the timer at 0.3. The
		// second brings it to 0.6, deals one tick of 5 and leaves 0.1. A long step that spans
		// several ticks deals them all in this loop.
		while (overTimeTickTimer >= OverTimeTickSeconds)
		{
			overTimeTickTimer -= OverTimeTickSeconds;
			GameManager.Instance.TakeDamage(damageType, DamageAmount * OverTimeTickSeconds);
		}
    }

    private void OnTriggerExit(Collider other)
	{
		bool isPlayer = other.CompareTag("Player") || other.transform.root.CompareTag("Player");
		if (!isPlayer)
		{
			return;
		}

		// Resetting on exit throws away partial progress, so a player who leaves and comes back
		// starts a fresh half second.
		overTimeTickTimer = 0f;
	}
}

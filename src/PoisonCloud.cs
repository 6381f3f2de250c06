/*
 * Damages the player continuously while inside and plays its voice line once. Damage is scaled by
 * frame time, so poisonDamagePerSecond acts as a per-second rate.
 */
using UnityEngine;

public class PoisonCloud : MonoBehaviour
{
	bool voiceLineTriggered;
	public string tagVoiceLine;
	public float poisonDamagePerSecond;

    private void OnTriggerStay(Collider other)
	{
		if (other.gameObject.tag == "Player" && !voiceLineTriggered)
		{
			voiceLineTriggered = true;
			AudioManager.Instance.PlayVoiceLine(tagVoiceLine, 1f);
		}



		print("damage");

		if (other.gameObject.CompareTag("Player"))
		{
			// Reported as Lava damage, so a death here maps to DeathType.Lava.
			GameManager.Instance.TakeDamage(DamageType.Lava, poisonDamagePerSecond * Time.deltaTime);
			
		}
	}
}

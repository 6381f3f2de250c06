using UnityEngine;

/// <summary>Deals damage to the player character if located inside this trigger.</summary>
public class FireTriggerZone : MonoBehaviour
{
    [SerializeField] [Tooltip("Fire damage per second")] private float FireDamagePerSecond;

    private void OnTriggerStay(Collider other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            // The rate is scaled by the frame time while the player stays inside. For example, 10
            // per second with a 0.02 s step deals 0.2 per call.
            GameManager.Instance.TakeDamage(DamageType.Fire, FireDamagePerSecond * Time.deltaTime);
        }
    }
}

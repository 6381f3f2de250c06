/*
 * Breaks a whole pizza into loose slice rigidbodies when its trigger touches something that is not
 * a slice or on a player layer. The main body stops taking part in physics, and each slice takes
 * over the body's motion, then gets a small explosion push and a random spin.
 */
using UnityEngine;
using System.Linq;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(Collider))]
[RequireComponent(typeof(AudioSource))]
public class PizzaBehavior : MonoBehaviour
{
    [SerializeField] private Rigidbody[] pizzaSlices;
    
    private void OnTriggerEnter(Collider other)
    {
        // Hacky fix: Don't explode when your final pizza split collider collides with the pizza
        if (other.CompareTag("PizzaSlice"))
            return;
        
        // gets rid of issues with visual cull
        if (other.gameObject.layer == LayerMask.NameToLayer("PlayerCulling"))
            return;
        if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
            return;

        // Cache main pizza body things
        Rigidbody pizzaRb = GetComponent<Rigidbody>();
        // GetComponents gathers every collider on the body, trigger included, so all of them are
        // switched off below.
        Collider[] pizzaColliders = GetComponents<Collider>();
        
        Vector3 inheritedVelocity = pizzaRb.linearVelocity;
        Vector3 inheritedAngularVelocity = pizzaRb.angularVelocity;
        Vector3 pivot = pizzaRb.worldCenterOfMass;
        
        
        
        // Play SFX
        AudioManager.Instance.PlaySfx("Pizza Splat", GetComponent<AudioSource>());
        
        Debug.Log("Pizza has exploded!");
        
        
        // Disable main body
        pizzaColliders.ToList().ForEach(c => c.enabled = false);
        // Kinematic freezes the main body so only the slices carry on moving.
        pizzaRb.isKinematic = true;
        
        // Enable pieces
        foreach (Rigidbody rb in pizzaSlices)
        {
            // Empty entries in the serialized array are skipped.
            if (rb == null)
                continue;
            
            rb.isKinematic = false;
            
            // transfers motion over
            Vector3 offset = rb.worldCenterOfMass - pivot;
            // Velocity of a point on a spinning rigid body is v + ω × r; with ω = (0,2,0) and
            // offset (1,0,0) the cross term is (0,0,-2).
            rb.linearVelocity = inheritedVelocity + Vector3.Cross(inheritedAngularVelocity, offset);
            rb.angularVelocity = inheritedAngularVelocity;
            
            rb.AddExplosionForce(1, transform.position, 1);
            rb.AddRelativeTorque(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
        }
    }
}

/*
 * Passes a PizzaSlice-tagged collider entering this trigger on to an ObjectiveBehavior, which
 * completes the objective. That ObjectiveBehavior is either assigned in the inspector or found on
 * this object or a parent.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class ObjectiveDoorBehavior : MonoBehaviour
{
	[SerializeField] private ObjectiveBehavior objective;

	private void Awake()
	{
		if (objective == null)
		{
			objective = GetComponentInParent<ObjectiveBehavior>();
		}

		Collider col = GetComponent<Collider>();
		// The collider is forced to be a trigger so that OnTriggerEnter fires.
		if (col != null && !col.isTrigger)
		{
			col.isTrigger = true;
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (!other.CompareTag("PizzaSlice"))
		{
			return;
		}

		if (objective == null)
		{
			Debug.LogError("ObjectiveDoorBehavior: No ObjectiveBehavior found in parents.", this);
			return;
		}

		objective.CompleteObjectiveFromDoor();
	}
}

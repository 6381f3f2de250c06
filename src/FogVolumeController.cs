/*
 * Fades the player's fog overlay sprite in while the player is inside this trigger and fades it
 * out on leaving, using DOTween colour tweens. Start takes the sprite from
 * PlayerCharacterController.Instance, so that controller must exist by then. Each handler kills
 * any running tween on the sprite before starting its own.
 */
using UnityEngine;
using DG.Tweening;

[RequireComponent(typeof(Collider))]
public class FogVolumeController : MonoBehaviour
{
    [Header("Detection")]
    [SerializeField] private string playerTag = "Player";

    private SpriteRenderer insideFogPlane;

    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset, so the collider
    /// becomes a trigger without manual setup.
    /// </summary>
    private void Reset()
    {
        Collider col = GetComponent<Collider>();
        col.isTrigger = true;
    }

    private void Start()
    {
        insideFogPlane = PlayerCharacterController.Instance.fogPlane;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag(playerTag))
        {
            return;
        }


        if (insideFogPlane != null)
        {
            insideFogPlane.DOKill();
            insideFogPlane.DOColor(Color.white, 0.5f);
            Debug.Log("Entered fog volume");
        }
    }

    private void OnTriggerStay(Collider other)
    {

        // The fade is issued again on every physics step, so the overlay keeps heading to white
        // even if another volume's exit started fading it out while this one still overlaps.
        if (!other.CompareTag(playerTag))
        {
            return;
        }


        if (insideFogPlane != null)
        {
            insideFogPlane.DOKill();
            insideFogPlane.DOColor(Color.white, 0.5f);
        }
    }


    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag(playerTag))
        {
            return;
        }

        if (insideFogPlane != null)
        {
            insideFogPlane.DOKill();
            insideFogPlane.DOColor(Color.clear, 0.5f);
        }
    }
}

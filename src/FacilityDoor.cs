/*
 * Slides a door along a direction in local space with a DOTween move and treats its starting local
 * position as closed. Open, Close and Toggle act only on a change of state and all move the door
 * through MoveDoor.
 */
using UnityEngine;
using DG.Tweening;

public class FacilityDoor : MonoBehaviour
{
    [Header("Door Settings")]
    public Vector3 slideDirection = Vector3.right;
    public float slideDistance = 2f;
    public float duration = 0.8f;
    public Ease ease = Ease.OutCubic;

    private Vector3 closedPosition;
    private bool isOpen = false;
    private Tween currentTween;

    void Awake()
    {
        // Store the starting position as the "closed" position
        closedPosition = transform.localPosition;
    }

    public void Open()
    {
        if (isOpen) return;

        // The direction is normalized, so only slideDistance sets how far the door travels:
        // slideDirection (3,0,0) with distance 2 targets closedPosition + (2,0,0).
        Vector3 target = closedPosition + slideDirection.normalized * slideDistance;
        MoveDoor(target);
        isOpen = true;
    }

    public void Close()
    {
        if (!isOpen) return;

        MoveDoor(closedPosition);
        isOpen = false;
    }

    public void Toggle()
    {
        if (isOpen)
            Close();
        else
            Open();
    }

    private void MoveDoor(Vector3 target)
    {
        currentTween?.Kill(); // Stop any existing animation

        // A reversal mid-slide starts from wherever the door stands and still takes the full
        // duration, so it moves more slowly over the shorter remaining distance.
        currentTween = transform.DOLocalMove(target, duration)
                                .SetEase(ease);
    }
}

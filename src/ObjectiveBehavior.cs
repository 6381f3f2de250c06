/*
 * Level goal. When the player enters the trigger, the door swings open. When ObjectiveDoorBehavior
 * reports a tagged item at the door, CompleteObjectiveFromDoor tells GameManager the objective is
 * reached. While this component is enabled, its transform is registered with AudioManager as a
 * music low-pass target.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Serialization;

public class ObjectiveBehavior : MonoBehaviour
{
    [Header("Door Settings")]
    public GameObject door;
    public float openAngle = 90f;
    public float duration = 1f;
    public Ease ease = Ease.OutCubic;

    private bool isOpen = false;
    private Tween currentTween;
    private bool objectiveCompleted;
    bool voiceLineTriggered;
    public string tagVoiceLine;

    private void OnEnable()
    {
        AudioManager.RegisterMusicLowPassTarget(transform);
    }

    private void OnDisable()
    {
        AudioManager.UnregisterMusicLowPassTarget(transform);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            Debug.Log("Player is in objective zone!");
            OpenDoor();
        }
    }




    public void CompleteObjectiveFromDoor()
    {

        
        // The voice line plays before the completion guard is checked, and each of the two is
        // one-shot per instance.
        if (!voiceLineTriggered)
        {
            voiceLineTriggered = true;
            AudioManager.Instance.PlayVoiceLine(tagVoiceLine, 1f);
        }



        if (objectiveCompleted)
        {
            return;
        }

        objectiveCompleted = true;
        // StartCoroutine runs ReachObjective on this component. GameManager also ignores repeat
        // calls through HasReachedGoal.
        StartCoroutine(GameManager.Instance.ReachObjective());
    }

    public void OpenDoor()
    {
        if (isOpen) return;

        // isOpen is set at the request, so a toggle mid-swing reverses the door.
        isOpen = true;
        PlayDoorTween(openAngle);
    }







    public void ToggleDoor()
    {
        isOpen = !isOpen;

        PlayDoorTween(isOpen ? openAngle : 0f);
    }

    private void PlayDoorTween(float targetY)
    {
        if (currentTween != null && currentTween.IsActive())
            currentTween.Kill();

        if (door == null)
        {
            Debug.LogError("ObjectiveBehavior: Door reference not set.", this);
            return;
        }

        AudioManager.Instance.PlaySfx("Door Creak");
        // DOLocalRotate sets the whole local rotation to (0, targetY, 0), so any X or Z tilt on
        // the door is cleared when it swings.
        currentTween = door.transform
            .DOLocalRotate(new Vector3(0f, targetY, 0f), duration)
            .SetEase(ease);
    }
}

/*
 * On each level load, watches the player for timeUntilVoiceLine seconds and plays tagVoiceLine
 * only if the player stayed within 0.1 units of their position when the event fired. Moving
 * further stops every coroutine on this component, so no line plays for that load.
 */
using UnityEngine;
using System.Collections;

public class PlaySoundIfPlayerNotMove : MonoBehaviour
{
    public float timeUntilVoiceLine;
    public string tagVoiceLine;
    [SerializeField] private Transform player;

    private Vector3 startPosition;
    private float timer;

    private void OnEnable()
    {
        GameManager.Instance.OnLevelLoad += TimerNotMoving;
    }

    private void OnDisable()
    {
        GameManager.Instance.OnLevelLoad -= TimerNotMoving;
    }

    private void TimerNotMoving(int levelIndex)
    {
        StartCoroutine(RunForSeconds(timeUntilVoiceLine));
    }

    private IEnumerator RunForSeconds(float duration)
    {
        float timer = 0f;
        startPosition = player.position;
        while (timer < duration)
        {
            timer += Time.deltaTime;

            float distanceBetween = Vector3.Distance(startPosition, player.position);
            print(distanceBetween);
            if (distanceBetween > 0.1f)
            {
                // The coroutine halts at the following yield, so StartVoiceLine below is never
                // reached.
                StopAllCoroutines();
            }

            yield return null; // wait for next frame
        }
        StartVoiceLine();
    }

    private void StartVoiceLine()
    {
        AudioManager.Instance.PlayVoiceLine(tagVoiceLine, 1f);
    }
}

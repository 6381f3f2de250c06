using UnityEngine;

/// <summary>
/// Slides one slice between its rest spot at the local origin and SelectedTargetPos whenever Hover
/// changes, starting each move from wherever the slice currently is.
/// </summary>
public class PizzaSliceMovement : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] Vector3 SelectedTargetPos;
    [SerializeField] float MoveSpeed;


    [Header("References")]
    [SerializeField] public Transform PizzaSlice;
    public Observable<bool> Hover = new(null);
    float AccelerationTime = 0.05f;
    private void OnEnable()
    {
        Hover.OnValueChanged += OnHoverValueChanged;
    }

    private void OnDisable()
    {
        Hover.OnValueChanged -= OnHoverValueChanged;
    }

    private void OnHoverValueChanged(bool prevValue, bool newValue)
    {
        // Cancels any move still running so two moves never fight over the position.
        StopAllCoroutines();
        StartCoroutine(MoveSlice(newValue ? SelectedTargetPos : Vector3.zero));
    }

    System.Collections.IEnumerator MoveSlice(Vector3 targetPos)
    {
        float Timer = 0;
        // Stops once within 0.1 units (squared distance 0.01), then snaps to the target below.
        while ((PizzaSlice.localPosition - targetPos).sqrMagnitude > 0.01f)
        {
            // Speed ramps linearly from 0 to MoveSpeed over AccelerationTime; after 0.025 s a
            // slice moves at half speed.
            float speedRamp = Mathf.Clamp01(Timer / AccelerationTime);
            float currentSpeed = Mathf.Lerp(0f, MoveSpeed, speedRamp); // 0 at start, MoveSpeed over time
            PizzaSlice.localPosition = Vector3.MoveTowards(PizzaSlice.localPosition, targetPos, currentSpeed * Time.deltaTime);
            Timer += Time.deltaTime;
            yield return null;
        }

        PizzaSlice.localPosition = targetPos; // snap exactly at the end
    }
}

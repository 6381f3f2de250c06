/*
 * Context-menu commands step a clamped Observable<int> and log every change it reports.
 */
using UnityEngine;

public class ObservableTester : MonoBehaviour
{
    [SerializeField]
    [Tooltip("Test variable")]
    public Observable<int> TestVariable = new Observable<int>(v => Mathf.Clamp(v, 0, 100));
    
    private void OnEnable() {
        TestVariable.OnValueChanged += OnVariableChanged;
    }

    private void OnDisable() {
        TestVariable.OnValueChanged -= OnVariableChanged;
    }

    [ContextMenu("Add 1")]
    public void Add1() {
        ChangeVariable(1);
    }

    [ContextMenu("Add 10")]
    public void Add10() {
        ChangeVariable(10);
    }

    [ContextMenu("Subtract 1")]
    public void Sub1() {
        ChangeVariable(-1);
    }
    
    [ContextMenu("Subtract 10")]
    public void Sub10() {
        ChangeVariable(-10);
    }

    private void ChangeVariable(int delta) {
        // The validator clamps the sum to 0–100. At 100, adding 10 leaves the value at 100, so no
        // change event fires and nothing is logged.
        TestVariable.Value += delta; // clamped by validator
    }

    private void OnVariableChanged(int OldValue, int NewValue) {
        Debug.Log($"Variable changed from {OldValue} to {NewValue}");
    }
}

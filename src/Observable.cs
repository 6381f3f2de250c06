using UnityEngine;
using System;

/// <summary>
/// A serializable observable data container. Works like a property wrapped variable,
/// supports Inspector serialization via [SerializeField], and allows optional validation.
/// See ObservableTester for an example setup.
/// </summary>
/// <typeparam name="T">Can support any type.</typeparam>
[Serializable]
public class Observable<T>
{
    [SerializeField]
    [Tooltip("The value of this variable")]
    private T _value;

    private Func<T, T> _validator;

    public event Action<T, T> OnValueChanged;

    public Observable(Func<T, T> validator = null)
    {
        SetValidator(validator);
    }

    public T Value
    {
        get => _value;
        set
        {
            T newValue = _validator != null ? _validator(value) : value;
            // object.Equals covers null and value types, so setting an equal value, or one the
            // validator maps to the current value, raises no event.
            if (!object.Equals(_value, newValue))
            {
                T oldValue = _value;
                _value = newValue;
                // The event gets the old value and the new value, in that order, after _value is
                // already updated.
                OnValueChanged?.Invoke(oldValue, newValue);
            }
        }
    }

    public void SetValidator(Func<T, T> validator)
    {
        // A null validator is replaced by Identity, so _validator is never null once the
        // constructor has run.
        _validator = validator ?? Identity;
        // Re-runs the new validator on the value already held; if that changes the value,
        // subscribers hear about it.
        Value = _value; // Re-validate existing value
    }

    private static T Identity(T value)
    {
        return value;
    }

    public void OnAfterDeserialize()
    {
      // This only runs when something calls it: the class does not implement
      // ISerializationCallbackReceiver, so Unity does not call it on its own.
      _value = _validator(_value);
    }
}

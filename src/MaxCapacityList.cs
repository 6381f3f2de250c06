using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents a list structure supporting a user-defined maximum capacity.
/// Allows preserving only the specified number of most recent entries.
/// </summary>
/// <typeparam name="T">The type of elements stored in the list.</typeparam>
[System.Serializable]
public class MaxCapacityList<T>
{
    [Tooltip("The list of type T. This class essentially works like a list except we enforce a max capacity")]
    private readonly List<T> buffer;
    
    /// <summary>
    /// The backing list only grows up to this count and never goes past it; from then on each Add
    /// writes over the oldest slot.
    /// </summary>
    [Tooltip("The max capacity of the list. The list will grow up and untill this count and then starts overwriting older entries")]
    private readonly int maxCapacity;
    
    /// <summary>
    /// Once the list is full, index points to the oldest entry, which is the next slot to be
    /// overwritten.
    /// </summary>
    [Tooltip("Points to the most recently added element in the list (not necessarily the last; we might be looping)")]
    private int index;

    [Tooltip("True if the list has ever reached its maximum capacity.")]
    public bool HasExceededMaxCapacity => HasExceededMaxCapacityObservable.Value;

    [Tooltip("Custom variable for count so we can use this just like List.Count")]
    public int Count => buffer.Count;
    
    [Tooltip("Local variable to track whether or not this list has ever exceeded max capacity.")]
    private Observable<bool> HasExceededMaxCapacityObservable = new Observable<bool>();
    
    /// <summary>
    /// Constructs a MaxCapacityList instance with a specified maximum capacity.
    /// Allows optional pre-allocation of the list's maximum capacity.
    /// </summary>
    /// <param name="maxCapacity">The maximum number of elements the list can hold. Must be greater than zero.</param>
    /// <param name="preAllocateMaxCapacity">Indicates whether to pre-allocate the maximum capacity for performance optimization. Defaults to false.</param>
    /// <exception cref="ArgumentException">Thrown when <paramref name="maxCapacity"/> is less than or equal to zero.</exception>
    public MaxCapacityList(int maxCapacity, bool preAllocateMaxCapacity = false)
    {
        // Zero or negative capacity is refused, since a full list needs at least one slot to
        // overwrite.
        if (maxCapacity <= 0)
        {
            throw new ArgumentException("Max capacity must be greater than zero.");
        }
        
        this.maxCapacity = maxCapacity;
        
        if (preAllocateMaxCapacity)
        {
            // Reserving room at the start saves growth steps while the list fills up to its
            // capacity.
            buffer = new List<T>(this.maxCapacity);
        }
        else
        {
            buffer = new List<T>();
        }
        
        HasExceededMaxCapacityObservable.Value = false;
        HasExceededMaxCapacityObservable.OnValueChanged += OnHasExceededMaxCapacityValueChanged;
    }

    /// <summary>
    /// Adds a new item to the list. If the maximum capacity is reached, the oldest item is replaced with the new item.
    /// </summary>
    /// <param name="item">The item to be added to the list.</param>
    public void Add(T item)
    {
        if (buffer.Count < maxCapacity)
        {
            buffer.Add(item);
        }
        else
        {
            // Writes over the oldest slot and then moves index on by one, wrapping inside
            // maxCapacity; with capacity 3, the fourth Add replaces slot 0 and index becomes 1.
            buffer[index] = item;
            ExtensionFunctions.AdjustLooping(ref index, maxCapacity, 1);
            
            // Set on every overwrite, but the Observable only raises its event the first time,
            // when the value goes from false to true.
            HasExceededMaxCapacityObservable.Value = true;
        }
    }
    
    /// <summary>
    /// Returns the entire list in order.
    /// </summary>
    public List<T> GetSortedList()
    {
        // Until the list wraps, or when index is back at 0, the order kept in storage is already
        // oldest to newest.
        if (buffer.Count < maxCapacity || index == 0)
            return new List<T>(buffer);

        var sorted = new List<T>(buffer.Count);

        for (int i = 0; i < buffer.Count; i++)
        {
            // Reads from index onward and wraps around; with capacity 3 and index 1, the order is
            // slots 1, 2, 0.
            int realIndex = (index + i) % buffer.Count;

            sorted.Add(buffer[realIndex]);
        }

        return sorted;
    }
    
    /// <summary>
    /// Returns the item at this Item index. You SHOULD NOT use this for sorted indices, and instead GetSortedList
    /// </summary>
    public T this[int i] => buffer[i];
    
    /// <summary>
    /// Clears the list of all items and resets the internal index.
    /// </summary>
    public void Clear()
    {
        buffer.Clear();
        // index must go back to 0 so that a list filled again begins overwriting at slot 0.
        index = 0;
        HasExceededMaxCapacityObservable.Value = false;
    }

    private void OnHasExceededMaxCapacityValueChanged(bool prevValue, bool currentValue)
    {
        
    }
}

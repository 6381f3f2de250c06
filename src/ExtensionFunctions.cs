using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Collection of Generic Static ExtensionFunctions
/// </summary>
public static class ExtensionFunctions
{
    /// <summary>Extracts and provides the value of a boolean, and then returns it modified.</summary>
    /// <param name="flag">Flag to consume.</param>
    /// <returns>True if the flag was consumed. False otherwise.</returns>
    public static bool Consume(ref bool flag)
    {
        // Returns true at most once per set, because reading a true flag also clears it.
        if (flag)
        {
            flag = false;
            return true;
        }
        return false;
    }

    public static void AdjustLooping(this ref int value, int loopCount, int addValue = 1)
    {
        // A loop count of zero or less would divide by zero, so the value is set to 0 instead.
        if (loopCount <= 0) { value = 0; return; }

        // The double modulo keeps the result in the range 0 to loopCount-1 even for negative sums.
        // For example, value 0, addValue -1, loopCount 5 gives -1 % 5 = -1, then +5 = 4, then 4 %
        // 5 = 4.
        value = ((value + addValue) % loopCount + loopCount) % loopCount;
    }

    public static void AdjustLooping(this ref int value, int loopCount, out bool hasLooped, int addValue = 1)
    {
        // In this overload, a non-positive loop count leaves the value unchanged.
        if (loopCount <= 0) { hasLooped = false; return; }

        int oldValue = value;
        int newValue = ((value + addValue) % loopCount + loopCount) % loopCount;
        // Reports a wrap whenever the result differs from the plain sum. For example, value 4,
        // addValue 1, loopCount 5 gives 0, and 0 != 5, so hasLooped is true.
        hasLooped = newValue != oldValue + addValue;

        value = newValue;
    }

    public static bool IndexWithinRange<T>(this int index, T[] collection) => BasicFunctions.IndexWithinRange(index, collection);

    public static Vector2 CastToV2(this Vector3 vector)
    {
        // Drops y and maps world z onto the Vector2 y, which gives a top-down position on the
        // ground plane.
        return new Vector2(vector.x, vector.z);
    }

    public static Vector3 Average(this Vector3[] inputVectors)
    {
        Vector3 average = Vector3.zero;
        // An empty array returns zero, which avoids dividing by a length of 0.
        if (inputVectors.Length == 0) { return average; }

        for (int i = 0; i < inputVectors.Length; i++)
        {
            average += inputVectors[i];
        }
        return average / inputVectors.Length;
    }

    public static void ResetRotationExceptX(this Transform transform)
    {
        // eulerAngles returns each angle in the range 0 to 360 and may pick a different but
        // equivalent triple, so the kept angle can differ from the value shown in the inspector.
        float rotationX = transform.rotation.eulerAngles.x;
        transform.rotation = Quaternion.Euler(rotationX, 0f, 0f);
    }

    public static void ResetRotationExceptY(this Transform transform)
    {
        float rotationY = transform.rotation.eulerAngles.y;
        transform.rotation = Quaternion.Euler(0f, rotationY, 0f);
    }

    public static void ResetRotationExceptZ(this Transform transform)
    {
        float rotationZ = transform.rotation.eulerAngles.z;
        transform.rotation = Quaternion.Euler(0f, 0f, rotationZ);
    }

    public static void PlaceAtMidpoint(this Transform transform, Vector3 PosA, Vector3 PosB)
    {
        Vector3 midPoint = (PosA + PosB) / 2;

        transform.position = midPoint;
    }

    public static void DestroyAllChildObjects(this Transform parent)
    {
        // Iterates backwards so that indices stay valid if children are removed from the list
        // during the loop.
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            GameObject.Destroy(parent.GetChild(i).gameObject);
        }
    }

    public static void DestroyAllChildObjectsImmediate(this Transform parent)
    {
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            // DestroyImmediate removes each child at once, which is why the loop runs from the
            // last child down.
            GameObject.DestroyImmediate(parent.GetChild(i).gameObject);
        }
    }

    public static void DisableAllChildObjects(this Transform parent)
    {
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            parent.GetChild(i).gameObject.SetActive(false);
        }
    }

    public static bool IsLookingUpwardsInWorldSpace(this Transform transform, bool valueIfHorizontal = true)
    {
        float dot = Vector3.Dot(transform.forward, Vector3.up);
        // Values near zero count as horizontal, and the caller then decides the result.
        if (Mathf.Approximately(dot, 0f))
        {
            return valueIfHorizontal;
        }
        return dot > 0f;
    }

    public static bool IsUprightInWorldSpace(this Transform transform, bool valueIfHorizontal = true)
    {
        float dot = Vector3.Dot(transform.up, Vector3.up);
        if (Mathf.Approximately(dot, 0f))
        {
            return valueIfHorizontal;
        }
        return dot > 0f;
    }

    public static bool IsEmpty(this LayerMask mask)
    {
        return mask.value == 0;
    }

    // True if the mask contains the layer, false otherwise
    public static bool ContainsLayer(this LayerMask mask, int layer)
    {
        // The layer must be in the range 0 to 31. C# masks an int shift count to 5 bits, so 32
        // behaves like 0.
        return (mask.value & (1 << layer)) != 0;
    }

    //int layer should be supplied as
    //  1. a simple int index (1, 2, 3, 4)
    //  2. 1 shifted left by LayerName as int (1 << LayerMask.NameToLayer("myLayerName"))
    public static void AddLayer(this ref LayerMask mask, int layerToAdd)
    {
        mask.value |= (1 << layerToAdd);
    }

    public static void AddLayer(this ref LayerMask mask, string layerToAdd)
    {
        int layerIntConversion = LayerMask.NameToLayer(layerToAdd);
        // NameToLayer returns -1 for an unknown name, and the mask is then left unchanged.
        if (layerIntConversion == -1)
        {
            Debug.LogError("Layer not found: " + layerToAdd + ", failed to add new layer to layermask " + mask.ToString());
            return;
        }

        AddLayer(ref mask, layerIntConversion);
    }
    //int layer should be supplied as
    //  1. a simple int index (1, 2, 3, 4)
    //  2. 1 shifted left by LayerName as int (1 << LayerMask.NameToLayer("myLayerName"))
    public static void RemoveLayer(this ref LayerMask mask, int layerToRemove)
    {
        mask.value &= ~(1 << layerToRemove);
    }

    public static void RemoveLayer(this ref LayerMask mask, string layerName)
    {
        int layerIntConversion = LayerMask.NameToLayer(layerName);
        if (layerIntConversion == -1)
        {
            Debug.LogError("Layer not found: " + layerName + ", failed to remove this layer from layermask " + mask.ToString());
            return;
        }

        RemoveLayer(ref mask, layerIntConversion);
    }
    
    public static Quaternion OnlyYAxis(this Quaternion rotation)
    {
        var euler = rotation.eulerAngles;

        return Quaternion.Euler(0, euler.y, 0);
    }
    
    public static bool ContainsNulls<T>(this List<T> list)
    {
        // For value types, item is never null, so this always returns false.
        foreach (var item in list)
            if (item == null)
                return true;

        return false;
    }

    /// <summary>
    /// Check if the list contains any duplicated references, regardless of whether or not they contain nulls
    /// </summary>
    public static bool ContainsDuplicates<T>(this List<T> list)
    {
        // Uses the default equality for T. A HashSet accepts a single null, so a second null
        // counts as a duplicate.
        var seenValues = new HashSet<T>();

        foreach (var item in list)
        {
            if (!seenValues.Add(item))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Check if the list contains either any duplicated references or any regardless of whether or not they contain nulls.
    /// This returns true if either is the case, while also providing which ones occured individually.
    /// 
    /// If you only need to check, it's better to call the identical function without the 2 'out bool' parameter.
    /// </summary>
    public static bool ContainsNullsOrDuplicates<T>(this List<T> list, out bool ContainsNulls, out bool ContainsDuplicateEntries)
    {
        ContainsNulls = BasicFunctions.ListContainsNulls<T>(list);
        ContainsDuplicateEntries = BasicFunctions.ListContainsDuplicates<T>(list);

        // The single | evaluates both checks, so both out values are always filled in.
        return ContainsNulls | ContainsDuplicateEntries;
    }

    /// <summary>
    /// Check if the list contains either any duplicated references or any regardless of whether or not they contain nulls.
    /// This returns true if either is the case.
    /// 
    /// If you need to know what element(s) exactly are mispresented in your list, go by calling the identical function with 2 'out bool' parameters
    /// </summary>
    public static bool ContainsNullsOrDuplicates<T>(this List<T> list)
    {
        return ContainsNullsOrDuplicates<T>(list, out bool dummy, out dummy);
    }

    /// <summary>
    /// Shuffles the element order of the specified list.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        // A null list or a list with fewer than two elements is left unchanged.
        if (list == null) { return; }
        if (list.Count <= 1) { return; }

        System.Random rng = new System.Random();

        int n = list.Count;
        while (n > 1)
        {
            n--;
            // k is drawn from 0 to n inclusive, so each element can stay in place. This is the
            // Fisher-Yates shuffle, which makes every ordering equally likely.
            int k = rng.Next(n + 1);
            (list[n], list[k]) = (list[k], list[n]);
        }
    }

    public static bool ContainsNulls<T>(this T[] array)
    {
        foreach (var item in array)
            if (item == null)
                return true;

        return false;
    }

    /// <summary>
    /// Check if the list contains any duplicated references, regardless of whether or not they contain nulls
    /// </summary>
    public static bool ContainsDuplicates<T>(this T[] array)
    {
        var seenValues = new HashSet<T>();

        foreach (var item in array)
        {
            if (!seenValues.Add(item))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Check if the array contains either any duplicated references or any regardless of whether or not they contain nulls.
    /// This returns true if either is the case, while also providing which ones occured individually.
    /// 
    /// If you only need to check, it's better to call the identical function without the 2 'out bool' parameter.
    /// </summary>
    public static bool ContainsNullsOrDuplicates<T>(this T[] array, out bool ContainsNulls, out bool ContainsDuplicateEntries)
    {
        ContainsNulls = BasicFunctions.ArrayContainsNulls<T>(array);
        ContainsDuplicateEntries = BasicFunctions.ArrayContainsDuplicates<T>(array);

        return ContainsNulls | ContainsDuplicateEntries;
    }

    /// <summary>
    /// Check if the list contains either any duplicated references or any regardless of whether or not they contain nulls.
    /// This returns true if either is the case.
    /// 
    /// If you need to know what element(s) exactly are mispresented in your list, go by calling the identical function with 2 'out bool' parameters
    /// </summary>
    public static bool ContainsNullsOrDuplicates<T>(this T[] array)
    {
        return ContainsNullsOrDuplicates<T>(array, out bool dummy, out dummy);
    }

    public static void Shuffle<T>(this T[] array)
    {
        if (array == null) { return; }
        if (array.Length <= 1) { return; }

        System.Random rng = new System.Random();

        int n = array.Length;
        while (n > 1)
        {
            n--;
            // k is drawn from 0 to n inclusive. This is the same Fisher-Yates swap as in the list
            // version.
            int k = rng.Next(n + 1);
            (array[n], array[k]) = (array[k], array[n]);
        }
    }
}

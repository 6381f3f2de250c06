using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

//Has other basic math/funciton/String functions, but they are scattered in the scripts they are commonly used
public class BasicFunctions : MonoBehaviour
{
    /// <summary>
    /// target value has to be between [fromMin, fromMax]
    /// </summary>
    /// <param name="value"></param>
    /// <param name="fromMin"></param>
    /// <param name="fromMax"></param>
    /// <param name="toMin"></param>
    /// <param name="toMax"></param>
    /// <returns></returns>
    public static float Remap(float value, float fromMin, float fromMax, float toMin, float toMax)
    {
        value = Mathf.Clamp(value, fromMin, fromMax);
        // The clamp keeps the result inside [toMin, toMax]. For example, 5 in [0,10] to [100,200]
        // gives 150, and 15 gives 200. fromMin == fromMax divides by zero.
        return toMin + (toMax - toMin) * ((value - fromMin) / (fromMax - fromMin));
    }

    //Remaps a value in range [x;x;x], to [x;x;x] respecting the interval between x and 0.
    //The 0 sits for "originalNull" but can be anywhere in between the upper and lower point in both the original range and the new range
    public static float ProportionalRemap(float inputValue, float originalLower, float originalNull, float originalUpper,
                                       float newLower, float newNull, float newUpper)
    {
        // Ensure the original bounds are correctly ordered
        if (originalLower > originalUpper)
        {
            var temp = originalUpper;
            originalUpper = originalLower;
            originalLower = temp;
        }

        // Ensure the new bounds are correctly ordered
        if (newLower > newUpper)
        {
            var temp = newUpper;
            newUpper = newLower;
            newLower = temp;
        }

        // Clamp input value within the original bounds
        inputValue = Mathf.Clamp(inputValue, originalLower, originalUpper);

        // If input is exactly at neutral point, return neutral
        if (Mathf.Approximately(inputValue, originalNull))
        {
            // This early return also avoids a zero rangeOriginal when the input sits at a bound
            // that coincides with originalNull.
            return newNull;
        }

        float factor;
        float rangeOriginal;
        float rangeNew;

        // Each side of the neutral point is scaled on its own. For example, the original range
        // [-10, 0, 100] mapped to [-1, 0, 1] sends 50 to 0.5 and -5 to -0.5.
        if (inputValue > originalNull)
        {
            rangeOriginal = GetAbsoluteDifference(originalNull, originalUpper);
            rangeNew = GetAbsoluteDifference(newNull, newUpper);
            factor = GetAbsoluteDifference(inputValue,originalNull) / rangeOriginal;
        }
        else
        {
            rangeOriginal = GetAbsoluteDifference(originalLower, originalNull);
            rangeNew = GetAbsoluteDifference(newLower, newNull);
            // Negating the factor places values below originalNull on the lower side of newNull.
            // This relies on newLower <= newNull, which holds after the reorder above only when
            // newNull lies between the bounds.
            factor = -GetAbsoluteDifference(inputValue, originalNull) / rangeOriginal;
        }

        // Linearly map within the relevant ranges
        return newNull + factor * rangeNew;
    }

    //Checks the inpout point's closeness to positionA,B and returns a value between 0.0 - 1.0
    public static float GetInterpolationValueBetweenPointsIgnoreY(Vector3 positionA,Vector3 positionB,Vector3 point)
    {
        Vector3 point0 = new Vector3(point.x, 0, point.z);
        Vector3 pointA = new Vector3(positionA.x, 0, positionA.z);
        Vector3 pointB = new Vector3(positionB.x, 0, positionB.z);

        //3D positions -> 2D planarposition
        Vector3 segmentVector = pointB - pointA;
        Vector3 pointVector = point0 - pointA;

        float distanceSqr = segmentVector.sqrMagnitude;
        // This is the projection parameter along A to B on the XZ plane. When A and B share the
        // same XZ position, there is no segment and the point counts as at A.
        float t = distanceSqr > 0 ? Vector3.Dot(pointVector, segmentVector) / distanceSqr : 0;

        return Mathf.Clamp01(t);
    }

    /// <summary>
    /// If the refMultiple is 0, it just returns the input value
    /// </summary>
    /// <param name="value"></param>
    /// <param name="refMutliple"></param>
    /// <returns></returns>
    public static float CeilToNearestMultipleOf(float value, float refMutliple)
    {
        if (Mathf.Approximately(refMutliple, 0))
        {
            return value;
        }

        // The multiples of -5 are those of 5. For example, value 7 with multiple 5 or -5 gives 10.
        refMutliple = Mathf.Abs(refMutliple);
        return Mathf.CeilToInt(value / refMutliple) * refMutliple;
    }

    /// <summary>
    /// If the refMultiple is 0, it just returns the input value
    /// </summary>
    /// <param name="value"></param>
    /// <param name="refMutliple"></param>
    /// <returns></returns>
    public static float FloorToNearestMultipleOf(float value, float refMutliple)
    {
        if (Mathf.Approximately(refMutliple, 0))
        {
            return value;
        }

        // For example, value 7 with multiple 5 or -5 gives 5, and value -7 with multiple 5 gives -10.
        refMutliple = Mathf.Abs(refMutliple);
        return Mathf.FloorToInt(value / refMutliple) * refMutliple; 
    }

    public static float GetDistIgnoreY(Vector3 positionA, Vector3 positionB)
    {
        return Vector2.Distance(positionA.CastToV2(), positionB.CastToV2());

    }

    /// <summary>
    /// Returns value between [0,100] if Clamp0_100 is true
    /// </summary>
    /// <param name="Value"></param>
    /// <param name="Total"></param>
    /// <param name="Clamp0_100"></param>
    /// <returns></returns>
    public static float GetPercentage(float Value, float Total, bool Clamp0_100 = false)
    {
        if (Mathf.Approximately(Total, 0f))
        {
            // When Total is zero, clamped callers get 100 and unclamped callers get +Infinity,
            // whatever Value is.
            return Clamp0_100 ? 100f : float.PositiveInfinity; // Handle divide-by-zero safely
        }

        float percent = (Value / Total) * 100f;
        return Clamp0_100 ? Mathf.Clamp(percent, 0f, 100f) : percent;
    }
     

    /// <summary>
    /// Returns 0 if inputs are identical.
    /// </summary>
    /// <param name="positionA"></param>
    /// <param name="positionB"></param>
    /// <returns></returns>
    public static float GetVerticalAngleBetweenPoints(Vector3 positionA, Vector3 positionB)
    {

        if (positionA == positionB) { return 0;}

        Vector3 offset = positionB - positionA;
        float opposite = offset.y;
        float adjacent = Mathf.Sqrt(offset.x * offset.x + offset.z * offset.z);

        // Elevation in degrees, in the range [-90, 90]. For example, an offset of (3, 4, 0) gives
        // about 53.13.
        return Mathf.Atan2(opposite, adjacent) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// This is more performant than the other overload of this function, but slightly less accurate (slightly larger margin of error depending on direction)
    /// </summary>
    /// <param name="lookObject"></param>
    /// <param name="target"></param>
    /// <returns></returns>
    public static bool IsLookingTowardsTarget(Transform lookObject,Vector3 target, bool ValueIfPerpendicular = false)
    {
        // A target at the object's own position normalizes to zero. The dot product is then 0, so
        // ValueIfPerpendicular is returned.
        Vector3 directionToTarget = (target - lookObject.position).normalized;
        float dot = Vector3.Dot(lookObject.forward, directionToTarget);

        // This tests only whether the target is in the forward half-space, so any angle under 90
        // degrees counts as looking at it.
        if (dot > 0) { return true; }
        if (dot < 0) { return false; }

        return ValueIfPerpendicular; 
    }

    /// <summary>
    /// This is less performant, but the angle makes it more accurate
    /// </summary>
    /// <param name="lookObject"></param>
    /// <param name="target"></param>
    /// <param name="angleThreshold"></param>
    /// <returns></returns>
    public static bool IsLookingTowardsTarget(Transform lookObject, Vector3 target, float angleThreshold)
    {
        Vector3 directionToTarget = (target - lookObject.position).normalized;
        return Vector3.Angle(lookObject.forward, directionToTarget) <= angleThreshold;
    }

    public static void LookTowardsTargetIgnoreY(Transform lookingObject, Vector3 target)
    {
        Vector3 dir = target - lookingObject.transform.position;
        dir.y = 0; // Keep only horizontal direction

        // Skips targets straight above or below, or at the object's position, where LookRotation
        // would get a zero or near-zero vector.
        if (dir.sqrMagnitude > 0.001f)
        {
            Quaternion lookRot = Quaternion.LookRotation(dir);
            // Only yaw is kept, so any existing pitch and roll on the object is reset to 0.
            lookingObject.transform.rotation = Quaternion.Euler(0f, lookRot.eulerAngles.y, 0f);
        }
    }

    /// <summary>
    /// Is input point in front of ReferencePoint
    /// </summary>
    /// <param name="point"></param>
    /// <param name="ReferencePoint"></param>
    /// <returns></returns>
    public static bool IsPointInFront(Vector3 point, Transform ReferencePoint)
    {
        Vector3 ReferenceForward = ReferencePoint.forward;
        // Both vectors are flattened to XZ, so height differences and the reference's pitch are
        // ignored.
        ReferenceForward.y = 0;

        Vector3 pointDir = point - ReferencePoint.position;
        pointDir.y = 0;

        return Vector3.Dot(ReferenceForward, pointDir) > 0;
    }

    //squareCenter is just a 2d point of the square's center (y == z world scene, y & x in 2d world)
    //squareSize holds half the width (x) and half the height (y) of the square
    public static bool PointWithinSquare(Vector2 point, Vector2 squareCenter, Vector2 squareSize)
    {
        // Negative half-sizes are treated as 0, so the area shrinks to the center point instead of
        // inverting. The edges count as inside.
        squareSize = new Vector2(Mathf.Max(squareSize.x, 0), Mathf.Max(squareSize.y, 0));

        if (point.x < squareCenter.x - squareSize.x || point.x > squareCenter.x + squareSize.x)
        {
            return false;
        }
        else if (point.y < squareCenter.y - squareSize.y || point.y > squareCenter.y + squareSize.y)
        {
            return false;
        }

        return true;
    }

    public static float MaxAbsolute(float a, float b)
    {
        // Returns the signed value with the larger magnitude. On equal magnitudes b wins:
        // MaxAbsolute(-3, 3) returns 3.
        return Mathf.Abs(a) > Mathf.Abs(b) ? a : b;
    }

    public static float GetAbsoluteDifference(float value1, float value2)
    {
        return Mathf.Abs(value1 - value2);
    }

    public static int GetRandomInt(int lowerLimit, int upperLimit, bool IncludeUpperLimit = false)
    {
        // Random.Range is called with int arguments, so its upper bound is exclusive: the upper
        // limit is returned only when IncludeUpperLimit is set.
        if (Mathf.Approximately(lowerLimit,upperLimit)) {return lowerLimit; }

        int min = Mathf.Min(lowerLimit, upperLimit);
        int max = Mathf.Max(lowerLimit, upperLimit);

        return UnityEngine.Random.Range(min,IncludeUpperLimit ? max + 1 : max);
    }

    /// <summary>
    /// Gets an array of Vector3's and adds them together, then dividing by total input size returning an average
    /// </summary>
    /// <param name="inputArray"></param>
    /// <returns></returns>
    public static Vector3 GetAverageVector3(Vector3[] inputArray)
    {
        Vector3 emptyReturn = Vector3.zero;


        if (inputArray == null) { return emptyReturn; }
        if (inputArray.Length == 0) { return emptyReturn; }


        foreach (Vector3 vector in inputArray)
        {
            emptyReturn += vector;
        }



        return emptyReturn / inputArray.Length;
    }

    public static Vector3 GetAverageVector3(List<Vector3> inputList)
    {
        Vector3 emptyReturn = Vector3.zero;

        if (inputList == null) { return emptyReturn; }
        if (inputList.Count == 0) { return emptyReturn; }

        foreach (Vector3 vector in inputList)
        {
            emptyReturn += vector;
        }

        return emptyReturn / inputList.Count;
    }

    public static bool Vector3EqualWithTolerance(Vector3 a, Vector3 b, float tolerance = 0.001f)
    {
        // The squared tolerance is compared against the squared distance, which avoids a square
        // root.
        float sqrTolerance = tolerance * tolerance;
        return (a - b).sqrMagnitude <= sqrTolerance;
    }

    public static float GetHighestValueInV3(Vector3 input)
    {
        return Mathf.Max(input.x,input.y,input.z);
    }

    public static float GetHighestAbsoluteValueInV3(Vector3 input)
    {
        return Mathf.Max(Mathf.Abs(input.x),Mathf.Abs(input.y),Mathf.Abs(input.z));
    }

    public static float GetLowestValueInV3(Vector3 input)
    {
        return Mathf.Min(input.x,input.y,input.z);
    }

    public static float GetLowestAbsoluteValueInV3(Vector3 input)
    {
        return Mathf.Min(Mathf.Abs(input.x), Mathf.Abs(input.y), Mathf.Abs(input.z));
    }

    /// <summary>
    /// Calculates the Bounds encapsulating the entire object.
    /// </summary>
    /// <param name="RootObject"></param>
    /// <param name="IncludeInactiveRenderers"></param>
    /// <returns></returns>
    public static Bounds CalculateTotalBounds(GameObject RootObject, bool IncludeInactiveRenderers = false)
    {
        Renderer[] renderers = RootObject.GetComponentsInChildren<Renderer>(IncludeInactiveRenderers);

        if (renderers.Length == 0)
        {
            // With no renderers, this returns a zero-size box at the root's position.
            return new Bounds(RootObject.transform.position, Vector3.zero);
        }

        // Starting from the first renderer's bounds keeps the world origin out of the union.
        // Encapsulating that first renderer again in the loop has no effect.
        Bounds bounds = renderers[0].bounds;

        foreach (Renderer renderer in renderers)
        {
            bounds.Encapsulate(renderer.bounds);
        }

        return bounds;
    }

    public static int AdjustLooping(int value, int loopCount, int addValue = 1)
    {
        if (loopCount <= 0) {  return 0;}
        // The double modulo keeps the result in [0, loopCount) for negative sums too. For example,
        // value 0, addValue -1, loopCount 5 gives 4.
        return ((value + addValue) % loopCount + loopCount) % loopCount;
    }

    public static string SetFixedStringLength(string input, int desiredLength,string c, bool AddToFront = true)
    {
        // Handle the case where input is already the desired length
        if (input.Length == desiredLength)
        {
            return input;
        }

        // If input is longer than desiredLength, truncate it
        if (input.Length > desiredLength)
        {
            return input.Substring(0, desiredLength);
        }

        // If input is shorter, determine direction and append new characters
        string result = input;

        //Failsafe incase an invalid char is input
        if(c.Length == 0)
        {
            // An empty fill would never grow the string and the loops would spin forever.
            c = " ";
        }

        if (AddToFront)
        {
            while (result.Length < desiredLength)
            {
                // A multi-character fill can overshoot the length. The Substring below trims the
                // extra from the far side, so the original input is kept intact.
                result = c + result;
            }

            return result.Substring(result.Length - desiredLength);
        }
        else
        {
            while (result.Length < desiredLength)
            {
                result += c;
            }

            return result.Substring(0,desiredLength);
        }
    }

    /// <summary>
    /// Input "100,222" desiredNumberOfDecimals "3" Returns "100,222"
    /// Input "100,2" desiredNumberOfDecimals "3" Returns "100,200"
    /// Input "100" desiredNumberOfDecimals "3" Returns "100,000"
    ///
    /// If the input string does NOT contain the splitChar and addZerosIfRound is false, the original string is returned
    /// </summary>
    /// <param name="inputString"></param>
    /// <param name="desiredNumberOfDecimals"></param>
    /// <param name="addZerosIfRound"></param>
    /// <param name="splitChar"></param>
    /// <returns></returns>
    public static string SetFixedFloatStringDecimalNumbers(string inputString, byte desiredNumberOfDecimals, bool addZerosIfRound = true, char splitChar = '.')
    {
        string[] splitString = inputString.Trim().Split(splitChar); //Split char

        if (splitString.Length == 1)
        {
            // Joins with splitChar; with 0 decimals the whole part stands alone.
            return addZerosIfRound && desiredNumberOfDecimals > 0 ? splitString[0] + splitChar + GetStringXTimes("0", desiredNumberOfDecimals) : splitString[0] ; 
        }

        int lastIndex = splitString.Length - 1;

        // Only the part after the last split char is padded or truncated. Truncating cuts digits
        // without rounding. For example, "1.2345" with 2 decimals gives "1.23".
        if (splitString[lastIndex].Length == desiredNumberOfDecimals)
        {
            return CombineStringParts(splitString, splitChar.ToString());
        }

        splitString[lastIndex] = SetFixedStringLength(splitString[lastIndex], desiredNumberOfDecimals,"0", false);

        return CombineStringParts(splitString, splitChar.ToString());
    }

    public static string GetStringXTimes(string strToRepeat, int timesToRepeatString)
    {
        if (string.IsNullOrEmpty(strToRepeat) || timesToRepeatString <= 0)
        {
            return string.Empty;
        }

        // StringBuilder.Insert with a count repeats the text. For example, "0" with 3 gives "000".
        return new StringBuilder(strToRepeat.Length * timesToRepeatString).Insert(0, strToRepeat, timesToRepeatString).ToString();
    }

    /// <summary>
    /// Combines any input into a SINGLE string, with a char inbetween every indexer
    /// </summary>
    /// <param name="stringParts"></param>
    /// <param name="CharInBetween"></param>
    /// <returns></returns>
    public static string CombineStringParts(string[] stringParts, string CharInBetween = "")
    {
        if(stringParts.Length == 0) { return string.Empty; }

        return string.Join(CharInBetween, stringParts);
    }

    /// <summary>
    /// Converts the int value to a K or a M if its too large
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static string ShortIntToString(int value)
    {
        float NewNumber = value;

        // For example, 1500 gives "1.5K", -2500000 gives "-2.50M".
        if (value >= 1000000 || value <= -1000000) 
        {
            NewNumber /= 1000000;

            return NewNumber.ToString("F2") + "M";
        }
        if (value >= 1000 || value <= -1000)
        {
            NewNumber /= 1000;

            return NewNumber.ToString("F1") + "K";
        }

        return NewNumber.ToString("F0");
    }


    #region Collider / Rigidbody Functions

    #region LayerMask checks

    public static bool IsLayerInLayerMask(int layer, LayerMask mask)
    {
        if (mask.IsEmpty()) { return false; } //same as writing mask.value = 0
        if (layer < 0 || layer > 31) { return false; } //Layer is outside of standard range 

        // Layer n maps to bit n of the mask. For example, layer 3 tests bit value 8.
        return (mask.value & (1 << layer)) != 0; // Bitwise AND to check if the layer is in the mask
    }

    public static bool IsLayerInLayerMask(string layerName, LayerMask mask)
    {
        if (String.IsNullOrEmpty(layerName)) { return false; }

        // NameToLayer returns -1 for unknown names, and the range check above rejects -1.
        return IsLayerInLayerMask(LayerMask.NameToLayer(layerName), mask);
    }

    #endregion

    #region Get collision data

    /// <summary>
    /// Gets collision strength, IGNORES MASS
    /// </summary>
    /// <param name="collision"></param>
    /// <returns></returns>
    public static float GetImpactOfCollisionWithoutMass(Collision collision) 
    { 
        if(collision == null) { return 0; }

        return collision.relativeVelocity.magnitude; 
    }

    /// <summary>
    /// Gets collision strength, NOT IGNORING MASS
    /// </summary>
    /// <param name="collision"></param>
    /// <returns></returns>
    public static float GetImpactOfCollisionWithMass(Collision collision) 
    {
        if (collision == null) { return 0; }

        return collision.impulse.magnitude; 
    }

    /// <summary>
    /// Gets the world space position of the average contact point on the provided collision
    /// </summary>
    /// <param name="collision"></param>
    /// <returns></returns>
    public static Vector3 GetAverageCollisionContactPoint(Collision collision)
    {
        if (collision == null) { return Vector3.zero; }

        // Average here is a Vector3[] extension that is not a standard LINQ overload.
        return collision.contacts.Select(c => c.point).ToArray().Average();
    }

    /// <summary>
    /// Gets the highest point of the input collider, in relative space, meaning it measures the collider's height, not where it is in the world
    /// </summary>
    /// <param name="col"></param>
    /// <returns></returns>
    public static Vector3 GetHighestPointInWorldSpace(Collider col)
    {
        // Get the max point of the collider's bounds in world space
        Vector3 worldTopPoint = col.bounds.max;

        // Relative to the collider's position
        return worldTopPoint - col.transform.position;
    }

    #endregion

    #region Point within collider

    //Only works for box colliders (excludes rotation) if no rotation is present, for all else, slightly off as itll try to estimate the closest bounds with no rotation
    public static bool IsPointWithinCollider(BoxCollider boxCollider, Vector3 Point)
    {
        if (boxCollider == null) {  return false; }

        // Transform the point to the local space of the box collider
        Vector3 localPoint = boxCollider.transform.InverseTransformPoint(Point);

        // Get the center and size of the box collider in local space
        Vector3 boxCenter = boxCollider.center;
        Vector3 boxHalfSize = boxCollider.size * 0.5f;

        // Check if the point is within the bounds of the box collider
        return localPoint.x >= boxCenter.x - boxHalfSize.x && localPoint.x <= boxCenter.x + boxHalfSize.x &&
               localPoint.y >= boxCenter.y - boxHalfSize.y && localPoint.y <= boxCenter.y + boxHalfSize.y &&
               localPoint.z >= boxCenter.z - boxHalfSize.z && localPoint.z <= boxCenter.z + boxHalfSize.z;
    }

    #endregion

    #region GetColliderVolume

    public static float GetBoundsVolume(Bounds bounds)
    {
        // Axis-aligned bounds volume. For example, size (2, 3, 4) gives 24.
        return Mathf.Abs(bounds.size.x * bounds.size.y * bounds.size.z);
    }

    public static float GetColliderVolume(Collider collider)
    {
        if (collider == null) {  return 0; }

        if (collider is BoxCollider bc)
        {
            return GetBoxColliderVolume(bc);
        }
        else if (collider is SphereCollider sc)
        {
            return GetSphereColliderVolume(sc); //<-- NOT Exact
        }
        else if (collider is CapsuleCollider cc)
        {
            return GetCapsuleColliderVolume(cc); //<-- NOT Exact
        }
        else if (collider is MeshCollider mc)
        {
            return GetMeshColliderVolume(mc); //<-- Should be accurate
        }

        return 0; //Unknown collider type
    }

    public static float GetBoxColliderVolume(BoxCollider collider)
    {
        Vector3 transformScale = new Vector3(
            Mathf.Abs(collider.gameObject.transform.lossyScale.x),
            Mathf.Abs(collider.gameObject.transform.lossyScale.y),
            Mathf.Abs(collider.gameObject.transform.lossyScale.z)
        );

        //Instead of getting a four point vector, and manually adjusting each point of the box (if its rotated) to figure out accurate distances, i simply take the current height/width and scale them up with their correct scales
        return collider.size.x * transformScale.x * collider.size.y * transformScale.y * collider.size.z * transformScale.z;
    }

    public static float GetSphereColliderVolume(SphereCollider collider)
    {
        float HighestScale = GetHighestAbsoluteValueInV3(collider.gameObject.transform.lossyScale);

        // The radius is scaled by the largest scale, then cubed. For example, radius 1 with scale 2
        // gives about 33.51.
        return (4f / 3f) * Mathf.PI * Mathf.Pow(collider.radius * HighestScale, 3);
    }

    public static float GetCapsuleColliderVolume(CapsuleCollider collider)
    {
        Vector3 transformScale = new Vector3(
           Mathf.Abs(collider.gameObject.transform.lossyScale.x),
           Mathf.Abs(collider.gameObject.transform.lossyScale.y),
           Mathf.Abs(collider.gameObject.transform.lossyScale.z)
           );

        float heightScale;
        float radiusScale;
        switch (collider.direction)
        {
            case 0: // X-axis
                heightScale = transformScale.x;
                // The radius takes the larger of the two cross-axis scales, matching how a capsule
                // stays round under uneven scale.
                radiusScale = Mathf.Max(transformScale.y, transformScale.z);
                break;
            case 1: // Y-axis
                heightScale = transformScale.y;
                radiusScale = Mathf.Max(transformScale.x, transformScale.z);
                break;
            case 2: // Z-axis
                heightScale = transformScale.z;
                radiusScale = Mathf.Max(transformScale.x, transformScale.y);
                break;
            default:
                return 0;
        }

        float scaledRadius = collider.radius * radiusScale;
        // The cylinder length is the full height minus both caps. It is clamped to 0 when the
        // height does not exceed the diameter, and the result is then a sphere.
        float cylinderHeight = collider.height * heightScale - 2 * scaledRadius;
        cylinderHeight = Mathf.Max(cylinderHeight, 0);

        float sphereVolume = (4f / 3f) * Mathf.PI * Mathf.Pow(scaledRadius, 3);
        float cylinderVolume =  Mathf.PI * Mathf.Pow(scaledRadius, 2) * cylinderHeight;

        return sphereVolume + cylinderVolume;
    }

    public static float GetMeshColliderVolume(MeshCollider collider)
    {
        if(collider.sharedMesh == null) {  return 0; }

        Vector3 transformScale = new Vector3(
           Mathf.Abs(collider.gameObject.transform.lossyScale.x),
           Mathf.Abs(collider.gameObject.transform.lossyScale.y),
           Mathf.Abs(collider.gameObject.transform.lossyScale.z)
           );

        Mesh mesh = collider.sharedMesh;

        Vector3[] vertices = mesh.vertices;
        int[] triangles = mesh.triangles;

        float volume = 0.0f;

        // Sums signed tetrahedra from the origin to each triangle. This gives the enclosed volume
        // for a closed, consistently wound mesh.
        for (int i = 0; i < triangles.Length; i += 3)
        {
            Vector3 p1 = vertices[triangles[i]];
            Vector3 p2 = vertices[triangles[i + 1]];
            Vector3 p3 = vertices[triangles[i + 2]];

            volume += SignedVolumeOfTriangle(p1, p2, p3);
        }

        return Mathf.Abs(volume * transformScale.x * transformScale.y * transformScale.z);
    }

    private static float SignedVolumeOfTriangle(Vector3 p1, Vector3 p2, Vector3 p3)
    {
        // Signed volume of the tetrahedron formed by the origin and the triangle: one sixth of the
        // scalar triple product.
        return Vector3.Dot(p1, Vector3.Cross(p2, p3)) / 6.0f;
    }

    #endregion

    #endregion

    #region Time

    public static TimeContainer GetTimeFromSeconds(float seconds)
    {
        float totalSeconds = Mathf.Clamp(seconds, 0, float.PositiveInfinity);

        int totalHours = Mathf.FloorToInt(totalSeconds / 3600);
        // For example, 3725.5 seconds gives 1 h, 2 min, 5 s, 500 ms. Hours are capped at 9999 when
        // the container is built.
        float remainder = totalSeconds % 3600;

        int totalMinutes = Mathf.FloorToInt(remainder / 60);
        float finalRemainder = remainder % 60;

        int wholeSeconds = Mathf.FloorToInt(finalRemainder);
        int milliseconds = Mathf.FloorToInt((finalRemainder % 1) * 1000);

        return new TimeContainer(Mathf.Clamp(totalHours, 0, 9999), Mathf.Clamp(totalMinutes, 0, 59), Mathf.Clamp(wholeSeconds, 0, 59), Mathf.Clamp(milliseconds, 0, 999));
    }

    #endregion

    #region Gameobject Components Functions

    public static TimeContainerLarge GetCurrentDateTime()
    {
        return GetCurrentDateTimeFromSystemDateTime(DateTime.Now);
    }

    public static TimeContainerLarge GetCurrentDateTimeFromSystemDateTime(DateTime now)
    {
        return new TimeContainerLarge(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Millisecond);
    }

    public static Component ValidateComponent<T>(Component Variable, Type componentType, Transform parent,Expression<Func<T>> variableExpression)
    {
        // Unity's == null, so that both a missing and a destroyed component trigger the lookup.
        if (Variable == null)
        {
            // Check if variableExpression is accessing a member (field or property)
            if (variableExpression.Body is MemberExpression memberExpression)
            {
                string variableName = memberExpression.Member.Name;

                // Looks for a child whose name matches the field or property name taken from the
                // expression, such as () => myCollider.
                Transform WantedTransform = TryFindTransformInChildren(parent, variableName);

                if (WantedTransform != null)
                {
                    Component WantedComponent = WantedTransform.GetComponent(componentType);

                    if (WantedComponent != null)
                    {
                        return WantedComponent;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            return null;
        }
        else
        {
            return Variable;
        }
    }

    /// <summary>
    /// Returns the first found transform instance with the childName, only recursively seached
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="childName"></param>
    /// <returns></returns>
    public static Transform TryFindTransformInChildren(Transform parent, string childName)
    {
        // Depth-first search: a child's whole subtree is searched before its later siblings. The
        // parent itself is never matched.
        foreach (Transform child in parent)
        {
            if (child.name.Equals(childName))
            {
                return child; // Found the transform
            }

            // Check the child's children recursively
            Transform result = TryFindTransformInChildren(child, childName);
            if (result != null)
            {
                return result; // Found the transform in the child's hierarchy
            }
        }

        return null; // Not found
    }

    /// <summary>
    /// returns the first copy of the T scripts it finds, if any is found, if not it returns default value
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="start"></param>
    /// <returns></returns>
    public static T GetComponentInAncestors<T>(Transform start) where T : Component
    {
        // The search starts at the parent, so a component on start itself is ignored.
        Transform Parent = start.parent;

        while (Parent != null)
        {
            T component = Parent.GetComponent<T>();

            if (component != null)
            {
                return component;
            }

            Parent = Parent.parent;

        }

        return default(T);
    }

    #endregion

    #region Get bool values

    public static bool ArrayContainsDuplicates<T>(T[] array)
    {
        // Uses the default equality of T. Null entries count as equal to each other, so two nulls
        // count as a duplicate.
        HashSet<T> seenItems = new HashSet<T>();
        foreach (T item in array)
        {
            if (!seenItems.Add(item))
            {
                // Duplicate found
                return true;
            }
        }
        return false;
    }

    public static bool ArrayContainsNulls<T>(T[] array)
    {
        foreach (T item in array)
        {
            if (item == null)
            {
                return true; // Null found
            }
        }
        return false; // No nulls found
    }

    public static bool ArrayContainsNullsOrDuplicates<T>(T[] array, out bool ContainsNulls, out bool ContainsDuplicateEntries)
    {
        ContainsNulls = ArrayContainsNulls(array);
        ContainsDuplicateEntries = ArrayContainsDuplicates(array);

        return ContainsNulls || ContainsDuplicateEntries;
    }

    public static bool ArrayContainsNullsOrDuplicates<T>(T[] array)
    {
        return ArrayContainsNullsOrDuplicates(array,out _, out _);
    }

    public static bool ListContainsDuplicates<T>(List<T> list)
    {
        HashSet<T> seenItems = new HashSet<T>();
        foreach (T item in list)
        {
            if (!seenItems.Add(item))
            {
                // Duplicate found
                return true;
            }
        }
        return false;
    }

    public static bool ListContainsNulls<T>(List<T> list)
    {
        foreach (T item in list)
        {
            if (item == null)
            {
                return true; // Null found
            }
        }
        return false; // No nulls found
    }

    public static bool ListContainsNullsOrDuplicates<T>(List<T> list, out bool ContainsNulls, out bool ContainsDuplicateEntries)
    {
        ContainsNulls = ListContainsNulls(list);
        ContainsDuplicateEntries = ListContainsDuplicates(list);

        return ContainsNulls || ContainsDuplicateEntries;
    }

    public static bool ListContainsNullsOrDuplicates<T>(List<T> list)
    {
        return ListContainsNullsOrDuplicates(list, out _, out _);
    }

    #endregion

    #region get collection values
    public static GameObject[] GetAllChildrenRecursive(GameObject root)
    {
        List<GameObject> allChildren = new List<GameObject>();
        if (root == null)
        {
            return allChildren.ToArray();
        }
        CollectChildrenRecursive(root.transform, allChildren);   
        return allChildren.ToArray();
    }
    private static void CollectChildrenRecursive(Transform current, List<GameObject> result)
    {
        // Pre-order traversal, with the root included first.
        result.Add(current.gameObject);
        for (int i = 0; i < current.childCount; i++)
        {
            CollectChildrenRecursive(current.GetChild(i), result);
        }
    }
    #endregion

    #region animationcurves

    public static float GetSafelyEvaluatedValueFromCurve(float TargetValue,AnimationCurve TargetCurve, float ReturnValueOnFail = 0f)
    {
        if (TargetCurve == null) { return ReturnValueOnFail; }
        if(TargetCurve.length == 0) { return ReturnValueOnFail; }

        // Keys are sorted by time, so the first and last keys bound the valid input. Values
        // outside the range return ReturnValueOnFail instead of the curve's wrap mode.
        float ValidMin = TargetCurve.keys[0].time;
        float ValidMax = TargetCurve.keys[TargetCurve.length-1].time;

        if(TargetValue < ValidMin || TargetValue > ValidMax) {  return ReturnValueOnFail; }

        return TargetCurve.Evaluate(TargetValue);
    }

    #endregion

    #region is index valid

    public static bool IndexWithinRange(int index, int collectionLength)
    {
        return (index >= 0 && index < collectionLength);
    }

    public static bool IndexWithinRange<T>(int index, T[] collection)
    {
        return (collection != null) && (index >= 0 && index < collection.Length);
    }

    public static bool IndexWithinRange<T>(int index, List<T> collection)
    {
        return (collection != null) && (index >= 0 && index < collection.Count);
    }

    #endregion

    #region Scene

    /// <summary>
    /// Checks if a scene with the provided name exists in the build settings (not adressables).
    /// Returns false if it doesnt.
    /// </summary>
    /// <param name="sceneName"></param>
    /// <returns></returns>
    public static bool SceneExistsInBuild(string sceneName)
    {
        if (string.IsNullOrEmpty(sceneName))
        {
            return false;
        }

        int sceneCount = SceneManager.sceneCountInBuildSettings;

        for (int i = 0; i < sceneCount; i++)
        {
            string scenePath = SceneUtility.GetScenePathByBuildIndex(i);
            // The name is compared without folder or extension and is case sensitive. When two
            // scenes share a file name in different folders, either one matches.
            string sceneFileName = Path.GetFileNameWithoutExtension(scenePath);

            if (string.Equals(sceneFileName, sceneName))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Gets the build index fro ma scene with the name "sceneName" CASE SENSITIVE
    /// 
    /// Also returns -1 if the input string is invalid, or none matching in the build settings are found
    /// </summary>
    /// <param name="sceneName"></param>
    /// <returns></returns>
    public static int GetBuildIndexFromSceneName(string sceneName)
    {
        if (string.IsNullOrEmpty(sceneName)) { return -1; }

        for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
        {
            string scenePath = SceneUtility.GetScenePathByBuildIndex(i);
            string fileName = Path.GetFileNameWithoutExtension(scenePath);

            if (fileName == sceneName)
            {
                // Returns the first build index with this name.
                return i;
            }
        }

        return -1; // Not found
    }

    #endregion
    #region Path collision

    /// <summary>
    /// Check if any segment from path1 intersects with any segment from path2
    /// </summary>
    public static bool DoPathsCross(List<Vector2> path1, List<Vector2> path2)
    {
        // Paths with fewer than two points have no segments, so this returns false. A null list
        // throws.
        for (int i = 0; i < path1.Count - 1; i++)
        {
            Vector2 p1 = path1[i];
            Vector2 q1 = path1[i + 1];
            
            for (int j = 0; j < path2.Count - 1; j++)
            {
                Vector2 p2 = path2[j];
                Vector2 q2 = path2[j + 1];
                
                if (DoLineSegmentsIntersect(p1, q1, p2, q2))
                {
                    return true;
                }
            }
        }
        return false;
    }

    private static bool DoLineSegmentsIntersect(Vector2 p1, Vector2 q1, Vector2 p2, Vector2 q2)
    {
        // Orientations of each segment's endpoints relative to the other segment. For example, p1
        // = (0,0), q1 = (2,2), p2 = (0,2), q2 = (2,0) gives o1 != o2 and o3 != o4, so they cross.
        int o1 = GetOrientation(p1, q1, p2);
        int o2 = GetOrientation(p1, q1, q2);
        int o3 = GetOrientation(p2, q2, p1);
        int o4 = GetOrientation(p2, q2, q1);

        // General case: segments cross when orientations are different
        if (o1 != o2 && o3 != o4)
        {
            return true;
        }

        // Special cases for collinear points and touching endpoints
        if (o1 == 0 && IsOnSegment(p1, p2, q1)) return true;
        // Collinear cases: the endpoint counts as touching only if it also lies inside the other
        // segment's bounding box. This catches overlapping or end-to-end touching segments that
        // the general case misses.
        if (o2 == 0 && IsOnSegment(p1, q2, q1)) return true;
        if (o3 == 0 && IsOnSegment(p2, p1, q2)) return true;
        if (o4 == 0 && IsOnSegment(p2, q1, q2)) return true;

        return false;
    }

    /// <summary>
    /// Sign of the 2D cross product of (q - p) and (r - q): 0 when the three points are collinear,
    /// 1 for one turn direction, 2 for the other. Near-zero values count as collinear through
    /// Mathf.Approximately.
    /// </summary>
    private static int GetOrientation(Vector2 p, Vector2 q, Vector2 r)
    {
        float val = (q.y - p.y) * (r.x - q.x) - (q.x - p.x) * (r.y - q.y);
        if (Mathf.Approximately(val, 0f)) return 0; // Collinear
        return (val > 0) ? 1 : 2; // Clockwise or counterclockwise
    }

    /// <summary>
    /// Only a bounding-box test. It means "on the segment" only when the caller already knows p, q
    /// and r are collinear.
    /// </summary>
    private static bool IsOnSegment(Vector2 p, Vector2 q, Vector2 r)
    {
        return q.x <= Mathf.Max(p.x, r.x) && q.x >= Mathf.Min(p.x, r.x) &&
               q.y <= Mathf.Max(p.y, r.y) && q.y >= Mathf.Min(p.y, r.y);
    }

    /// <summary>
    /// Returns the minimum distance between any two segments from path1 and path2.
    /// If paths cross, distance is 0.
    /// </summary>
    public static float GetMinimumDistanceBetweenPaths(List<Vector2> path1, List<Vector2> path2)
    {
        // Stays float.MaxValue when either path has fewer than two points, because no pair of
        // segments is measured.
        float minDistance = float.MaxValue;

        for (int i = 0; i < path1.Count - 1; i++)
        {
            Vector2 p1 = path1[i];
            Vector2 q1 = path1[i + 1];

            for (int j = 0; j < path2.Count - 1; j++)
            {
                Vector2 p2 = path2[j];
                Vector2 q2 = path2[j + 1];

                float dist = GetSegmentToSegmentDistance(p1, q1, p2, q2);
                if (dist < minDistance)
                {
                    minDistance = dist;
                }
            }
        }

        return minDistance;
    }

    /// <summary>
    /// For 2D segments that do not intersect, the shortest distance always involves an endpoint of
    /// one segment. So four point-to-segment checks are enough.
    /// </summary>
    private static float GetSegmentToSegmentDistance(Vector2 p1, Vector2 q1, Vector2 p2, Vector2 q2)
    {
        // If segments intersect, distance is 0
        if (DoLineSegmentsIntersect(p1, q1, p2, q2))
            return 0f;

        // Compute shortest distances between endpoints and opposite segments
        float d1 = GetPointToSegmentDistance(p1, p2, q2);
        float d2 = GetPointToSegmentDistance(q1, p2, q2);
        float d3 = GetPointToSegmentDistance(p2, p1, q1);
        float d4 = GetPointToSegmentDistance(q2, p1, q1);

        return Mathf.Min(d1, d2, d3, d4);
    }

    /// <summary>
    /// Projects p onto segment ab and clamps t to [0,1] so the closest point stays on the segment.
    /// For example, p = (1,1), a = (0,0), b = (2,0) gives t = 0.5, closest (1,0), distance 1.
    /// </summary>
    private static float GetPointToSegmentDistance(Vector2 p, Vector2 a, Vector2 b)
    {
        Vector2 ab = b - a;
        Vector2 ap = p - a;
        float abSqrLen = ab.sqrMagnitude;
        // A zero-length segment (a == b) is its point.
        float t = abSqrLen > 0 ? Vector2.Dot(ap, ab) / abSqrLen : 0f;
        t = Mathf.Clamp01(t);
        Vector2 closestPoint = a + t * ab;
        return Vector2.Distance(p, closestPoint);
    }
    #endregion
}

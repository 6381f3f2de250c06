using UnityEngine;

public class CustomGizmos : MonoBehaviour
{
    /// <summary>
    /// Draws a circle gizmo in the Unity scene view.
    /// </summary>
    /// <param name="position">The center position of the circle.</param>
    /// <param name="rotation">The rotation of the circle.</param>
    /// <param name="radius">The radius of the circle.</param>
    /// <param name="color">The color of the circle.</param>
    /// <param name="segments">The number of segments used to draw the circle.</param>
    /// <param name="CenterCross">Whether to draw a cross at the center of the circle.</param>
    public static void DrawCircleGizmo(Vector3 position, Quaternion rotation, float radius, Color color, int segments, bool CenterCross)
    {
        Gizmos.color = color;

        // Calculate the rotation for the circle
        Quaternion relativeR = rotation * Quaternion.Euler(90, 0, 0);

        // Calculate the angle between segments in degrees
        float angleBetweenSegments = 360f / segments;

        // Compute the starting position of the circle
        Vector3 startPos = position + relativeR * Quaternion.Euler(0, 0, 0) * Vector3.right * radius;

        // Draw each segment of the circle
        for (int i = 1; i <= segments; i++)
        {
            // Calculate the angle for the current segment
            float angle = i * angleBetweenSegments;

            // Compute the end position of the current segment
            Vector3 endPos = position + relativeR * Quaternion.Euler(0, angle, 0) * Vector3.right * radius;

            // Draw a line between the start and end positions of the segment
            Gizmos.DrawLine(startPos, endPos);

            // Update the start position for the next segment
            startPos = endPos;
        }

        // Draw a cross at the center of the circle if CenterCross is true
        if (CenterCross)
        {
            // The cross follows rotation itself and not relativeR, so its arms lie along the
            // rotation's up and right axes.
            Gizmos.DrawLine(position - rotation * Vector3.up * radius, position + rotation * Vector3.up * radius);
            Gizmos.DrawLine(position - rotation * Vector3.right * radius, position + rotation * Vector3.right * radius);
        }
    }

    /// <summary>
    /// Draws a cross at the specified position using Debug.DrawLine in runtime.
    /// </summary>
    /// <param name="position">The center position of the cross.</param>
    /// <param name="radius">The length of each line of the cross.</param>
    /// <param name="color">The color of the cross.</param>
    /// <param name="duration">Optional parameter to determine how long the lines should persist. Default is 0.5 seconds.</param>
    public static void DrawPositionCrossRuntime(Vector3 position, float radius, Color color, float duration = 0.5f)
    {
        // Draw a cross using three lines from the center position
        Debug.DrawLine(position - Vector3.up * radius, position + Vector3.up * radius, color, duration);
        Debug.DrawLine(position - Vector3.right * radius, position + Vector3.right * radius, color, duration);
        Debug.DrawLine(position - Vector3.forward * radius, position + Vector3.forward * radius, color, duration);
    }

    /// <summary>
    /// Draws a simple dot (short vertical line) at the specified position using Debug.DrawLine in runtime.
    /// </summary>
    /// <param name="position">The center position of the dot.</param>
    /// <param name="size">The length of the vertical line representing the dot.</param>
    /// <param name="color">The color of the dot.</param>
    /// <param name="duration">Optional parameter to determine how long the line should persist. Default is 0.5 seconds.</param>
    public static void DrawSimplePositionDotRuntime(Vector3 position, float size, Color color, float duration = 0.5f)
    {
        // The line is twice size long, reaching size both above and below the position.
        Debug.DrawLine(position - Vector3.up * size, position + Vector3.up * size, color, duration);
    }

    /// <summary>
    /// Draws a cross at the specified position using Gizmos.
    /// </summary>
    /// <param name="position">The center position of the cross.</param>
    /// <param name="radius">The length of each line of the cross.</param>
    /// <param name="color">The color of the cross.</param>
    public static void DrawPositionCross(Vector3 position, float radius, Color color)
    {
        Gizmos.color = color;
        Gizmos.DrawLine(position - Vector3.up * radius,      position + Vector3.up * radius);
        Gizmos.DrawLine(position - Vector3.right * radius,   position + Vector3.right * radius);
        Gizmos.DrawLine(position - Vector3.forward * radius, position + Vector3.forward * radius);
    }

    /// <summary>
    /// Draws a cross aligned with a rotation using Gizmos.
    /// </summary>
    /// <param name="position">The center position of the cross.</param>
    /// <param name="rotation">The rotation to align the cross with.</param>
    /// <param name="radius">The length of each line of the cross.</param>
    /// <param name="color">The color of the cross.</param>
    public static void DrawOrientedCross(Vector3 position, Quaternion rotation, float radius, Color color)
    {
       Gizmos.color = color;
       // Draws only two arms, along the rotated up and right axes, with no forward arm.
       Gizmos.DrawLine(position - rotation * Vector3.up * radius,    position + rotation * Vector3.up * radius);
       Gizmos.DrawLine(position - rotation * Vector3.right * radius, position + rotation * Vector3.right * radius);
    }
    
    /// <summary>
    /// Draws an arrow gizmo from the specified position in the given direction.
    /// </summary>
    /// <param name="position">The starting position of the arrow.</param>
    /// <param name="direction">The direction the arrow should point.</param>
    /// <param name="length">The length of the arrow.</param>
    /// <param name="headSize">The size of the arrow head.</param>
    /// <param name="color">The color of the arrow.</param>
    /// <param name="Angle">The angle of the arrow head wings.</param>
    public static void DrawArrow(Vector3 position, Vector3 direction, float length, float headSize, Color color, float Angle = 35f)
    {
        Gizmos.color = color;

        // Draw the base line of the arrow
        Vector3 endPos = position + direction.normalized * length;
        Gizmos.DrawLine(position, endPos);

        // Calculate the two wing vectors of the arrow head
        Vector3 wing1 = Quaternion.LookRotation(direction) * Quaternion.Euler(0, 180 + Angle, 0) * Vector3.forward;
        Vector3 wing2 = Quaternion.LookRotation(direction) * Quaternion.Euler(0, 180 - Angle, 0) * Vector3.forward;

        // Scale the wings by the head size
        wing1 *= headSize;
        wing2 *= headSize;

        // Draw the arrow head wings
        Gizmos.DrawLine(endPos, endPos + wing1);
        Gizmos.DrawLine(endPos, endPos + wing2);
    }

    /// <summary>
    /// Draws a large arrow gizmo from the specified position in the given direction.
    /// </summary>
    /// <param name="position">The starting position of the arrow.</param>
    /// <param name="direction">The direction in which the arrow should point.</param>
    /// <param name="length">The total length of the arrow.</param>
    /// <param name="headSize">The size of the arrowhead.</param>
    /// <param name="color">The color of the arrow.</param>
    /// <param name="Angle">The angle of the arrowhead wings.</param>
    public static void DrawLargeArrow(Vector3 position, Vector3 direction, float length, float headSize, Color color, float Angle = 35f)
    {
        Gizmos.color = color;

        // When the head or the length is about zero, nothing but the colour gets set and no line
        // is drawn.
        if (Mathf.Approximately(headSize, 0) || Mathf.Approximately(length, 0))
        {
            return;
        }

        // Normalizing makes length the true length of the shaft whatever the magnitude of the
        // input.
        direction.Normalize();

        Vector3 endPos = position + direction * length;

        // Calculate the two wing vectors of the arrow head
        Vector3 wing1 = Quaternion.LookRotation(direction) * Quaternion.Euler(180 + Angle, 0, 0) * Vector3.forward;
        Vector3 wing2 = Quaternion.LookRotation(direction) * Quaternion.Euler(0, 180 - Angle, 0) * Vector3.forward;
        Vector3 wing3 = Quaternion.LookRotation(direction) * Quaternion.Euler(0, 180 + Angle, 0) * Vector3.forward;
        Vector3 wing4 = Quaternion.LookRotation(direction) * Quaternion.Euler(180 - Angle, 0, 0) * Vector3.forward;

        // Scale the wings by the head size
        wing1 *= headSize;
        wing2 *= headSize;
        wing3 *= headSize;
        wing4 *= headSize;

        // Calculate the four points for the wire frame
        float wireFrameOffset = headSize * 0.275f;

        // Draw the arrow head wings
        Gizmos.DrawLine(endPos, endPos + wing1);
        Gizmos.DrawLine(endPos, endPos + wing2);
        Gizmos.DrawLine(endPos, endPos + wing3);
        Gizmos.DrawLine(endPos, endPos + wing4);

        // Cross products against world right and world up give the two sideways axes; if direction
        // runs parallel to either axis, that product is zero and the matching pair of shaft lines
        // shrinks onto the centre line.
        Vector3 forward = Vector3.Cross(direction, Vector3.right).normalized;
        Vector3 up = Vector3.Cross(direction, Vector3.up).normalized;

        Vector3 point1 = position + forward * wireFrameOffset;
        Vector3 point2 = position - forward * wireFrameOffset;
        Vector3 point3 = position - up * wireFrameOffset;
        Vector3 point4 = position + up * wireFrameOffset;

        Gizmos.DrawLine(point2, point1);
        Gizmos.DrawLine(point3, point4);

        // The shaft stops short of the tip by how far the wings reach back; a head of 1 at 35
        // degrees reaches back about 0.82.
        float extendedLength = headSize * Mathf.Cos(Angle * Mathf.Deg2Rad);

        // Clamped at zero, so a head longer than the shaft leaves the shaft lines with zero
        // length.
        float wireFramedistance = Mathf.Max(length - extendedLength, 0f);

        Vector3 wireEndPoint1 = point1 + direction * wireFramedistance;
        Vector3 wireEndPoint2 = point2 + direction * wireFramedistance;
        Vector3 wireEndPoint3 = point3 + direction * wireFramedistance;
        Vector3 wireEndPoint4 = point4 + direction * wireFramedistance;

        Gizmos.DrawLine(point1, wireEndPoint1);
        Gizmos.DrawLine(point2, wireEndPoint2);
        Gizmos.DrawLine(point3, wireEndPoint3);
        Gizmos.DrawLine(point4, wireEndPoint4);

        // Each shaft corner joins the wing tip on its own side, which is why the wing order is 1,
        // 4, 2, 3.
        Gizmos.DrawLine(wireEndPoint1, endPos + wing1);
        Gizmos.DrawLine(wireEndPoint2, endPos + wing4);
        Gizmos.DrawLine(wireEndPoint3, endPos + wing2);
        Gizmos.DrawLine(wireEndPoint4, endPos + wing3);
    }
    
    /// <summary>
    /// Draws two spheres with a cyllinder in between
    /// </summary>
    public static void DrawCyllinder(Vector3 posA, float radiusA, Vector3 posB, float radiusB, Color c)
    {
        Gizmos.color = c;
        
        // Each sphere has its own radius, so the side lines taper when radiusA and radiusB differ.
        Gizmos.DrawWireSphere(posA, radiusA);
        Gizmos.DrawWireSphere(posB, radiusB);

        Vector3 direction = (posB - posA).normalized;
        float distance = Vector3.Distance(posA, posB);

        // If posA and posB lie on one vertical line, or are equal, this cross product is zero and
        // the four side lines fall onto the centre line.
        Vector3 perpendicular = Vector3.Cross(direction, Vector3.up).normalized;
        Vector3 perpendicular2 = Vector3.Cross(direction, perpendicular).normalized;

        Gizmos.DrawLine(posA + perpendicular * radiusA, posB + perpendicular * radiusB);
        Gizmos.DrawLine(posA - perpendicular * radiusA, posB - perpendicular * radiusB);
        Gizmos.DrawLine(posA + perpendicular2 * radiusA, posB + perpendicular2 * radiusB);
        Gizmos.DrawLine(posA - perpendicular2 * radiusA, posB - perpendicular2 * radiusB);
    }

}

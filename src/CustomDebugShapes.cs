/*
 * Draws a rotated wire box for debugging as twelve Debug.DrawRay edges that last for the given
 * duration. The eight corners are half-size offsets, rotated and then moved to the centre. Corners
 * 0–3 form the −y ring, and 4–7 the +y ring in the same x/z order.
 */
using UnityEngine;

public class CustomDebugShapes : MonoBehaviour
{
    public static void DrawWireBox(Vector3 center, Vector3 size, Quaternion rotation, Color color, float duration)
    {
        Vector3 halfSize = size * 0.5f;

        Vector3[] vertices = new Vector3[8];

        // The offset is rotated before the centre is added, so the box turns about its own centre.
        // For example, size (2,4,2) gives corner 0 an offset of (-1,-2,-1).
        vertices[0] = center + rotation * new Vector3(-halfSize.x, -halfSize.y, -halfSize.z);
        vertices[1] = center + rotation * new Vector3(halfSize.x, -halfSize.y, -halfSize.z);
        vertices[2] = center + rotation * new Vector3(halfSize.x, -halfSize.y, halfSize.z);
        vertices[3] = center + rotation * new Vector3(-halfSize.x, -halfSize.y, halfSize.z);

        vertices[4] = center + rotation * new Vector3(-halfSize.x, halfSize.y, -halfSize.z);
        vertices[5] = center + rotation * new Vector3(halfSize.x, halfSize.y, -halfSize.z);
        vertices[6] = center + rotation * new Vector3(halfSize.x, halfSize.y, halfSize.z);
        vertices[7] = center + rotation * new Vector3(-halfSize.x, halfSize.y, halfSize.z);

        // Draw bottom square
        Debug.DrawRay(vertices[0], vertices[1] - vertices[0], color, duration);
        Debug.DrawRay(vertices[1], vertices[2] - vertices[1], color, duration);
        Debug.DrawRay(vertices[2], vertices[3] - vertices[2], color, duration);
        Debug.DrawRay(vertices[3], vertices[0] - vertices[3], color, duration);

        // Draw top square
        Debug.DrawRay(vertices[4], vertices[5] - vertices[4], color, duration);
        Debug.DrawRay(vertices[5], vertices[6] - vertices[5], color, duration);
        Debug.DrawRay(vertices[6], vertices[7] - vertices[6], color, duration);
        Debug.DrawRay(vertices[7], vertices[4] - vertices[7], color, duration);

        // Draw vertical lines connecting top and bottom squares
        Debug.DrawRay(vertices[0], vertices[4] - vertices[0], color, duration);
        // Each vertical edge joins corner i to corner i+4, which share x and z and differ only in
        // y.
        Debug.DrawRay(vertices[1], vertices[5] - vertices[1], color, duration);
        Debug.DrawRay(vertices[2], vertices[6] - vertices[2], color, duration);
        Debug.DrawRay(vertices[3], vertices[7] - vertices[3], color, duration);
    }
}

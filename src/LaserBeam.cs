/*
 * Draws a two-point laser every frame from firePoint toward aimTarget, or along firePoint's
 * forward axis, stopping at the first physics hit within maxDistance. The beam length and
 * animation values reach the renderer through a MaterialPropertyBlock, so the shared material is
 * left unchanged.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class LaserBeam : MonoBehaviour
{
    [Header("References")]
    public Transform firePoint;      // where the beam starts
    public Transform aimTarget;      // if set, beam aims here
    
     
    [Header("Beam Settings")]
    public float maxDistance = 50f;
    public LayerMask hitMask = ~0;   // everything by default
    public bool ignoreTriggers = true;

    [Header("Visual Settings")]
    public float beamWidth = 0.05f;
    public float scrollSpeed = 2f;
    public float pulseSpeed = 6f;
    public float pulseAmount = 0.2f;

    private LineRenderer lr;
    private MaterialPropertyBlock mpb;
    private Renderer lrRenderer;

    private void Awake()
    {
        lr = GetComponent<LineRenderer>();
        // Positions are in world space, so Update can write the world points of firePoint and the
        // hit directly.
        lr.positionCount = 2;
        lr.useWorldSpace = true;
        // Width is applied only here, so changing beamWidth at runtime has no effect.
        lr.startWidth = beamWidth;
        lr.endWidth = beamWidth;

        lrRenderer = lr.GetComponent<Renderer>();
        mpb = new MaterialPropertyBlock();

       
    }

    private void Update()
    {
        // Falls back to this object's transform when firePoint is unset, and keeps that value
        // afterwards.
        if (firePoint == null) firePoint = transform;

        Vector3 start = firePoint.position;
        Vector3 dir = GetAimDirection();

        var interaction = ignoreTriggers
            ? QueryTriggerInteraction.Ignore
            : QueryTriggerInteraction.UseGlobal;

        // Default end point if no hit
        Vector3 end = start + dir * maxDistance;

        // Example: with maxDistance 50, a hit 12 units away ends the beam at the hit point and
        // sets _BeamLength to 12; with no hit the length is 50.
        if (Physics.Raycast(start, dir, out RaycastHit hit, maxDistance, hitMask, interaction))
        {
            end = hit.point;
           
        }

        // Line positions
        lr.SetPosition(0, start);
        lr.SetPosition(1, end);

        // Animate UVs from start to end
        float length = Vector3.Distance(start, end);
         // Reading the block first keeps any other properties already set on this renderer.
         lrRenderer.GetPropertyBlock(mpb);
         // Length is clamped to a tiny positive value so the shader never receives 0.
         mpb.SetFloat("_BeamLength", Mathf.Max(0.0001f, length));
         mpb.SetFloat("_ScrollSpeed", scrollSpeed);
         mpb.SetFloat("_PulseSpeed", pulseSpeed);
         mpb.SetFloat("_PulseAmount", pulseAmount);
        lrRenderer.SetPropertyBlock(mpb);
    }

    private Vector3 GetAimDirection()
    {
        if (aimTarget != null)
        {
            return (aimTarget.position - firePoint.position).normalized;
        }

        return firePoint.forward;
    }
}

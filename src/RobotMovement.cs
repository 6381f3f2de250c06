/*
 * Drives a rigidbody with force-based, car-like controls read from the legacy Input axes: throttle
 * pushes along the facing, steering torque grows with speed, Space brakes, and a sideways drag
 * acts as tire grip. Mouse X yaws the whole body each frame while Mouse Y pitches a camera pivot,
 * and the cursor stays locked from Awake until Escape frees it.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class RobotMovement : MonoBehaviour
{
    [Header("Movement")]
    public float acceleration = 25f;
    public float maxSpeed = 18f;
    public float turnStrength = 60f;
    public float grip = 6f;

    [Header("Braking")]
    public float brakeStrength = 30f;

    [Header("First-person look")]
    public Transform cameraPivot;
    public float mouseSensitivity = 2f;
    public float maxLookUp = 70f;

    private Rigidbody rb;
    private float pitch;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        rb.interpolation = RigidbodyInterpolation.Interpolate;
        rb.centerOfMass = new Vector3(0, -0.5f, 0); // helps resist flipping
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    void FixedUpdate()
    {
        float throttle = Input.GetAxis("Vertical"); // W/S
        float turn = Input.GetAxis("Horizontal");   // A/D

        // ---------- Drive ----------
        Vector3 forwardVelocity = Vector3.Project(rb.linearVelocity, transform.forward);

        // Throttle is applied below maxSpeed, or at any speed when its sign opposes the current
        // forward motion, so pressing back at top speed still slows the robot.
        if (forwardVelocity.magnitude < maxSpeed || Mathf.Sign(throttle) != Mathf.Sign(Vector3.Dot(forwardVelocity, transform.forward)))
        {
            rb.AddForce(transform.forward * throttle * acceleration, ForceMode.Acceleration);
        }

        // ---------- Steering ----------
        float speedFactor = Mathf.Clamp01(rb.linearVelocity.magnitude / maxSpeed);
        // Turning keeps 20% of its strength at rest and reaches full at maxSpeed: at speed 9 of 18
        // the factor is 0.5, giving 0.6 of turnStrength.
        rb.AddTorque(Vector3.up * turn * turnStrength * (0.2f + 0.8f * speedFactor), ForceMode.Acceleration);

        // ---------- Braking ----------
        if (Input.GetKey(KeyCode.Space))
        {
            // The braking force is proportional to the current velocity, so it fades as the robot
            // slows.
            rb.AddForce(-rb.linearVelocity * brakeStrength, ForceMode.Acceleration);
        }

        // ---------- Lateral grip (stops drifting) ----------
        Vector3 lateralVel = Vector3.Project(rb.linearVelocity, transform.right);
        // Only the sideways part of the velocity is opposed, so a slide of 2 units per second with
        // grip 6 meets a deceleration of 12.
        rb.AddForce(-lateralVel * grip, ForceMode.Acceleration);
    }

    void Update()
    {
        // ---------- First-person camera ----------
        float mouseX = Input.GetAxis("Mouse X") * mouseSensitivity;
        float mouseY = Input.GetAxis("Mouse Y") * mouseSensitivity;

        transform.Rotate(0, mouseX, 0);

        if (cameraPivot != null)
        {
            // Moving the mouse up lowers pitch, tilting the view upward, and the angle is held
            // within plus or minus maxLookUp.
            pitch = Mathf.Clamp(pitch - mouseY, -maxLookUp, maxLookUp);
            cameraPivot.localRotation = Quaternion.Euler(pitch, 0, 0);
        }

        // Unlock mouse while debugging
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }
}

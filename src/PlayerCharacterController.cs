/*
 * Drives a tracked player robot from keyboard input in physics steps: held keys are read into
 * boolean observables, whose change handlers fold each opposing pair into a forward and a turn
 * axis, and those axes rotate and move the rigidbody and scroll the left and right Alembic track
 * animations. A queued eject action spawns a pizza in place of movement for one step, launching it
 * with an impulse and ignoring its collisions with the robot. A static Instance keeps one
 * controller, and static flags report whether either axis is non-zero. While the game manager
 * reports death or the end screen, input is ignored and the body is held still.
 */
using UnityEngine.Formats.Alembic.Importer;
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerCharacterController : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField]
    [Tooltip("The base movement speed of the player character")]
    private float baseMoveSpeed;

    [Header("Model")]
    [SerializeField]
    private AlembicStreamPlayer leftTrackModel;

    [SerializeField]
    private AlembicStreamPlayer rightTrackModel;

    [SerializeField]
    [Tooltip("Global multiplier for Alembic track animation playback speed")]
    private float trackAnimationSpeedMultiplier = 1f;

    [SerializeField]
    [Tooltip("The base rotation speed of the player character")]
    private float baseRotateSpeed;

    // global
    public static bool Moved;
    /// <summary>
    /// Moved and Rotated are set by the axis change handlers at the bottom of the class, true while
    /// the forward or turn axis has a magnitude of at least 0.01, and can be read without a
    /// reference to the controller.
    /// </summary>
    public static bool Rotated;

    [SerializeField]
    private PizzaBehavior pizzaBehavior;

    public float MoveSpeed => baseMoveSpeed * moveSpeedMultiplier;
    /// <summary>
    /// Fixed at 1, so MoveSpeed always equals baseMoveSpeed; the same holds for RotateSpeed below.
    /// </summary>
    private float moveSpeedMultiplier => 1f;

    public float RotateSpeed => baseRotateSpeed * rotateSpeedMultiplier;
    private float rotateSpeedMultiplier => 1f;

    [Header("Runtime - Input")]
    public Observable<bool> input_Forwards = new();
    public Observable<bool> input_Backwards = new();
    public Observable<bool> input_Left = new();
    public Observable<bool> input_Right = new();

    [Header("Runtime - Movement")]
    public Observable<float> movement_Forwards = new();
    public Observable<float> movement_Sideways = new();

    [Header("References")]
    public Rigidbody rb;

    public SpriteRenderer fogPlane;

    [SerializeField]
    private Transform pizzaEjectionPoint;

    [SerializeField]
    private AudioSource pizzaEjectionAudioSource;

    [SerializeField]
    private AudioSource tracksAudio;

    private PlayerInputActions inputActions;
    private bool ejectPizzaQueued;
    public static PlayerCharacterController Instance;

    private void Awake()
    {
        // A second controller destroys its own object and leaves the first one as Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        if (rb == null)
        {
            rb = GetComponent<Rigidbody>();
        }

        // Created here because OnEnable, which runs after Awake, enables these actions and hooks
        // EjectPizza.
        inputActions = new PlayerInputActions();

        movement_Forwards.SetValidator(v => Mathf.Clamp(v, -1f, 1f));
        movement_Sideways.SetValidator(v => Mathf.Clamp(v, -1f, 1f));
    }

    private void OnEnable()
    {
        inputActions.Enable();
        inputActions.PlayerActionMap.EjectPizza.performed += OnEjectPizzaPerformed;

        input_Forwards.OnValueChanged += OnForwardMovementValueChanged;
        input_Backwards.OnValueChanged += OnBackwardMovementValueChanged;
        input_Left.OnValueChanged += OnLeftMovementValueChanged;
        input_Right.OnValueChanged += OnRightMovementValueChanged;

        movement_Forwards.OnValueChanged += OnInterpretForwardMovementValueChanged;
        movement_Sideways.OnValueChanged += OnInterpretSidewaysMovementValueChanged;
    }

    private void OnDisable()
    {
        inputActions.Disable();
        inputActions.PlayerActionMap.EjectPizza.performed -= OnEjectPizzaPerformed;

        input_Forwards.OnValueChanged -= OnForwardMovementValueChanged;
        input_Backwards.OnValueChanged -= OnBackwardMovementValueChanged;
        input_Left.OnValueChanged -= OnLeftMovementValueChanged;
        input_Right.OnValueChanged -= OnRightMovementValueChanged;

        movement_Forwards.OnValueChanged -= OnInterpretForwardMovementValueChanged;
        movement_Sideways.OnValueChanged -= OnInterpretSidewaysMovementValueChanged;
    }

    private void FixedUpdate()
    {
        // Do not allow input when on the final screen
        if (GameManager.Instance != null && (GameManager.Instance.IsDead || GameManager.Instance.IsEndscreenOpen))
        {
            movement_Forwards.Value = 0f;
            movement_Sideways.Value = 0f;
            // A press made during the end screen is dropped instead of firing once play resumes.
            ejectPizzaQueued = false;
            if (tracksAudio != null && tracksAudio.isPlaying)
            {
                tracksAudio.Stop();
            }
            if (rb != null)
            {
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }
            return;
        }

        // Inputs are read first so their handlers update the axes before ejection, rotation and
        // movement use them.
        ReadInputs();

        // A step that ejects a pizza skips all movement, so the robot stands still for that
        // physics step; the axes keep the held keys, so it drives on in the next.
        if (PizzaEjection())
        {
            if (tracksAudio != null && tracksAudio.isPlaying)
            {
                tracksAudio.Stop();
            }
            if (rb != null)
            {
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }
            return;
        }

        ApplyRotation();
        ApplyMovement();
        AnimateTracks();
    }

    private void OnEjectPizzaPerformed(InputAction.CallbackContext context)
    {
        // The callback only records the press; PizzaEjection consumes it in the next FixedUpdate,
        // so several presses before one step yield a single pizza.
        ejectPizzaQueued = true;
    }

    private bool PizzaEjection()
    {
        if (!ejectPizzaQueued)
        {
            return false;
        }

        // Cleared before anything is spawned, so a step where spawning does nothing does not retry
        // on the next step.
        ejectPizzaQueued = false;

        Debug.Log("Ejecting pizza!");
        // With no prefab or no ejection point nothing spawns, yet the method still returns true
        // and the step's movement is skipped.
        if (pizzaBehavior != null && pizzaEjectionPoint != null)
        {
            AudioManager.Instance.PlaySfx("Toaster Eject");
            PizzaBehavior instantiatedPizza = Instantiate(pizzaBehavior, pizzaEjectionPoint.position, pizzaEjectionPoint.rotation);
            // The pizza appears at a point on the robot, so collisions between the two are
            // switched off to keep the robot's colliders from blocking or knocking it.
            IgnorePizzaCollisions(instantiatedPizza != null ? instantiatedPizza.gameObject : null);

            Rigidbody pizzaRb = instantiatedPizza.GetComponent<Rigidbody>();
            if (pizzaRb != null)
            {
                // The impulse is 7.5 along the ejection point's forward, which gives a 1 kg pizza
                // 7.5 units per second, plus a spin impulse of 6 about its own up axis.
                pizzaRb.AddForce(pizzaEjectionPoint.forward * 7.5f, ForceMode.Impulse);
                pizzaRb.AddRelativeTorque(Vector3.up * 6f, ForceMode.Impulse);
            }

            if (pizzaEjectionAudioSource != null)
            {
                pizzaEjectionAudioSource.Play();
            }
        }

        return true;
    }

    private void IgnorePizzaCollisions(GameObject pizza)
    {
        if (pizza == null)
        {
            return;
        }

        var playerColliders = GetComponentsInChildren<Collider>();
        var pizzaColliders = pizza.GetComponentsInChildren<Collider>();

        if (playerColliders == null || pizzaColliders == null)
        {
            return;
        }

        // Every player collider is paired with every pizza collider: 3 on the robot and 2 on the
        // pizza make 6 IgnoreCollision calls.
        for (int i = 0; i < playerColliders.Length; i++)
        {
            var playerCollider = playerColliders[i];
            if (playerCollider == null)
            {
                continue;
            }

            for (int j = 0; j < pizzaColliders.Length; j++)
            {
                var pizzaCollider = pizzaColliders[j];
                if (pizzaCollider == null)
                {
                    continue;
                }

                Physics.IgnoreCollision(playerCollider, pizzaCollider, true);
            }
        }
    }

    private void AnimateTracks()
    {
        float f = movement_Forwards.Value;
        // Sideways is +1 for the right key, so turn is -1 there; right alone gives left track 1
        // and right track -1, spinning in place, while forward plus right gives left 1 (2 clamped)
        // and right 0.
        float turn = -movement_Sideways.Value;

        float leftT = Mathf.Clamp(f - turn, -1f, 1f);
        float rightT = Mathf.Clamp(f + turn, -1f, 1f);

        StepTrack(leftTrackModel, leftT);
        StepTrack(rightTrackModel, rightT);
    }

    private void StepTrack(AlembicStreamPlayer track, float normalizedSpeed)
    {
        if (track == null) return;
        // Near-zero speed leaves the track frame where it is, so standing tracks do not creep.
        if (Mathf.Abs(normalizedSpeed) < 0.01f) return;

        float duration = track.Duration;
        // A clip with no length is skipped, since wrapping by a zero duration has no meaning.
        if (duration <= 0.0001f) return;

        float deltaTime = Time.fixedDeltaTime * normalizedSpeed * trackAnimationSpeedMultiplier;
        // Repeat wraps time into 0..duration: with duration 2, time 1.98 and delta 0.04 it becomes
        // 0.02, and a negative delta from 0.01 wraps back toward the end.
        track.CurrentTime = Mathf.Repeat(track.CurrentTime + deltaTime, duration);
    }

    private void ReadInputs()
    {
        input_Backwards.Value = inputActions.PlayerActionMap.MoveBackwards.IsPressed();
        input_Forwards.Value = inputActions.PlayerActionMap.MoveForwards.IsPressed();
        input_Left.Value = inputActions.PlayerActionMap.RotateLeft.IsPressed();
        input_Right.Value = inputActions.PlayerActionMap.RotateRight.IsPressed();
        if (input_Backwards.Value || input_Forwards.Value || input_Left.Value || input_Right.Value)
        {
            // Returning early only keeps an already playing track sound from restarting; the input
            // values above are already set.
            if (tracksAudio.isPlaying)
            {
                return;
            }
            tracksAudio.Play();
        } 
        else
        {
            // Stops the track sound on each step with no movement key held.
            tracksAudio.Stop();
        }
    }

    private void ApplyRotation()
    {
        float yaw = movement_Sideways.Value * RotateSpeed * Time.fixedDeltaTime;
        // Spin from collisions is discarded so the heading changes only through MoveRotation:
        // RotateSpeed 90 at a 0.02 step turns 1.8 degrees per step, clockwise seen from above for
        // the right key.
        rb.angularVelocity = Vector3.zero;
        rb.MoveRotation(rb.rotation * Quaternion.Euler(0f, yaw, 0f));
    }

    private void ApplyMovement()
    {
        Vector3 velocity = transform.forward * movement_Forwards.Value * MoveSpeed;
        // Horizontal velocity and any upward velocity are cleared so only gravity's fall remains,
        // and travel comes from MovePosition: MoveSpeed 3 at a 0.02 step moves 0.06 units.
        rb.linearVelocity = new Vector3(0f, Mathf.Min(rb.linearVelocity.y, 0f), 0f);
        rb.MovePosition(rb.position + velocity * Time.fixedDeltaTime);
    }

    private void OnForwardMovementValueChanged(bool prevValue, bool newValue)
    {
        // Pressing a key sets its own direction; releasing it falls back to the opposite key if
        // that one is still held, otherwise 0.
        movement_Forwards.Value = newValue ? 1f : input_Backwards.Value ? -1f : 0f;
    }

    private void OnBackwardMovementValueChanged(bool prevValue, bool newValue)
    {
        movement_Forwards.Value = newValue ? -1f : input_Forwards.Value ? 1f : 0f;
    }

    private void OnLeftMovementValueChanged(bool prevValue, bool newValue)
    {
        movement_Sideways.Value = newValue ? -1f : input_Right.Value ? 1f : 0f;
    }

    private void OnRightMovementValueChanged(bool prevValue, bool newValue)
    {
        movement_Sideways.Value = newValue ? 1f : input_Left.Value ? -1f : 0f;
    }

    private void OnInterpretForwardMovementValueChanged(float prevValue, float newValue)
    {
        // Each new axis value refreshes the static flag; any magnitude of 0.01 or more counts as
        // moving.
        Moved = Mathf.Abs(newValue) >= 0.01f;
    }

    private void OnInterpretSidewaysMovementValueChanged(float prevValue, float newValue)
    {
        Rotated = Mathf.Abs(newValue) >= 0.01f;
    }
}

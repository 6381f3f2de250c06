/*
 * Makes a sensor collectible that floats and spins through looping DOTween tweens until the player
 * walks into it. Start fills in the icon and floating root from fallbacks, records the root's
 * resting position and starts both tweens. On player contact the pickup marks itself taken, plays
 * its voice line once, stops the tweens and its collider, hands the sensor to the inventory,
 * informs GameManager and the popup, then destroys its visual and disables itself. While enabled,
 * its transform is registered with AudioManager as a music low-pass target.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class SensorPickup : MonoBehaviour
{
    [Header("Pickup Visuals")]
    [SerializeField]
    [Tooltip("Root object that floats/rotates (can be a parent of the icon).")]
    private Transform floatingRoot;

    [SerializeField]
    [Tooltip("SpriteRenderer used for the icon (typically a child of Floating Root).")]
    private SpriteRenderer iconSpriteRenderer;

    [SerializeField]
    [Tooltip("(Legacy) Previously used as the pickup visual root.")]
    private GameObject sensorObject;

    public Sensor sensorPickup;
    public Sprite iconSensor;

    private bool pickedUp;
    public float duration = 2f;

    [Header("Hover")]
    [SerializeField, Min(0f)]
    private float hoverAmplitude = 0.12f;
    [SerializeField, Min(0.05f)]
    private float hoverCycleSeconds = 1.6f;
    [SerializeField]
    private bool randomizeHoverPhase = true;

    [Header("Rotation")]
    [SerializeField, Min(0f)]
    private float rotateDegreesPerSecond = 25f;

    private Tween hoverTween;
    private Tween rotateTween;
    private Vector3 floatingRootBaseLocalPos;

    private bool voiceLineTriggered = false;
    public string tagVoiceLine;

    void Start()
    {
        // The sensor's own icon is used only when none was assigned in the inspector.
        if (sensorPickup != null && iconSensor == null)
        {
            iconSensor = sensorPickup.SensorInfo.icon;
        }

        if (floatingRoot == null && sensorObject != null)
        {
            floatingRoot = sensorObject.transform;
        }

        // Without a floating root there is no icon assignment and no animation at all.
        if (floatingRoot != null)
        {
            if (iconSpriteRenderer == null)
            {
                iconSpriteRenderer = floatingRoot.GetComponentInChildren<SpriteRenderer>(true);
            }

            if (iconSpriteRenderer != null)
            {
                iconSpriteRenderer.sprite = iconSensor;
            }

            // Saved before tweening so StartHoverTween can bob around this position and reset to
            // it.
            floatingRootBaseLocalPos = floatingRoot.localPosition;
            StartHoverTween();
            StartRotateTween();
        }
    }

    private void OnEnable()
    {
        AudioManager.RegisterMusicLowPassTarget(transform);
    }

    private void OnDisable()
    {
        AudioManager.UnregisterMusicLowPassTarget(transform);

        // Tweens can reference destroyed objects; stop when we're inactive to avoid errors on despawn.
        hoverTween?.Kill(false);
        // Kill(false) stops a tween without jumping it to its end state.
        hoverTween = null;
        rotateTween?.Kill(false);
        rotateTween = null;
    }

    private void StartHoverTween()
    {
        if (floatingRoot == null)
        {
            return;
        }

        // Killing the old tween first keeps repeated calls from stacking two hover loops.
        hoverTween?.Kill(false);
        if (hoverAmplitude <= 0f)
        {
            return;
        }

        // Yoyo makes each loop one leg, so a cycle is up then down; 1.6 s gives 0.8 s per leg,
        // floored at 0.01 s.
        float halfCycle = Mathf.Max(0.01f, hoverCycleSeconds * 0.5f);
        floatingRoot.localPosition = floatingRootBaseLocalPos;
        hoverTween = floatingRoot
            .DOLocalMoveY(floatingRootBaseLocalPos.y + hoverAmplitude, halfCycle)
            .SetEase(Ease.InOutSine)
            .SetLoops(-1, LoopType.Yoyo);

        if (randomizeHoverPhase)
        {
            // Jumps to a random point in the first full cycle so several pickups do not bob in
            // step; true keeps it playing.
            hoverTween.Goto(UnityEngine.Random.Range(0f, halfCycle * 2f), true);
        }
    }

    private void StartRotateTween()
    {
        if (floatingRoot == null)
        {
            return;
        }

        rotateTween?.Kill(false);
        if (rotateDegreesPerSecond <= 0f)
        {
            return;
        }

        // Time for one full turn, for example 360 / 25 = 14.4 s; LocalAxisAdd adds another 360
        // degrees on each restart.
        float fullTurnSec = 360f / Mathf.Max(0.01f, rotateDegreesPerSecond);
        rotateTween = floatingRoot
            .DOLocalRotate(new Vector3(0f, 360f, 0f), fullTurnSec, RotateMode.LocalAxisAdd)
            .SetEase(Ease.Linear)
            .SetLoops(-1, LoopType.Restart);
    }

    private void OnTriggerEnter(Collider other)
    {
        // Blocks a second trigger that arrives before the collider is disabled below.
        if (pickedUp)
        {
            return;
        }

        if (other.CompareTag("Player"))
        {
            if (!voiceLineTriggered)
            {
                voiceLineTriggered = true;
                AudioManager.Instance.PlayVoiceLine(tagVoiceLine);
            }
                
            
            pickedUp = true;

            // Stop pickup procedural animation immediately so sprite does not visibly drift during pop/flash/queue.
            hoverTween?.Kill(false);
            hoverTween = null;
            rotateTween?.Kill(false);
            rotateTween = null;

            // Disable collider to prevent re-collecting the pickup
            Collider col = GetComponent<Collider>();
            if (col != null)
            {
                col.enabled = false;
            }
            
            Debug.Log("Player entered pickup trigger!");

            SensorSwapUI.Instance.AddSensorsToInventory(sensorPickup);

            // Centralized "collected" event (for future banners/VO/achievements/progress tracking).
            if (sensorPickup != null)
            {
                SensorDescription info = sensorPickup.SensorInfo;
                GameManager.Instance?.NotifySensorCollected(info);
                AudioManager.Instance?.PlaySfx("PickupPing");

                PickupNotifierPopup popup = PickupNotifierPopup.Instance;
                if (popup != null)
                {
                    // When GameManager exists and the popup listens to it, the
                    // NotifySensorCollected call above already shows it, so a direct call would
                    // show it twice.
                    bool gmHandlesDisplay = GameManager.Instance != null && popup.IsSubscribedToGameManager;
                    if (!gmHandlesDisplay)
                    {
                        popup.ShowSensorCollected(info);
                    }
                }
            }

            // Removes the floating visual, or the older sensorObject when no root was set.
            if (floatingRoot != null)
            {
                Destroy(floatingRoot.gameObject);
            }
            else if (sensorObject != null)
            {
                Destroy(sensorObject);
            }

            floatingRoot = null;
            sensorObject = null;
            // Disabling runs OnDisable, which unregisters the low-pass target.
            enabled = false;
        }
    }
}

/*
 * Shows a title and subtitle on a CanvasGroup whenever GameManager raises OnTakeDamage or OnDeath,
 * then fades the group to transparent over fadeOutSeconds. Each event picks its text from the
 * matching inspector array by exact type. If there is no match it uses the None entry, and after
 * that a title built from the type name. A new event restarts the fade from full opacity, so
 * repeated hits keep the panel visible until fadeOutSeconds after the last one. Subscription is
 * tried in both OnEnable and Start in case GameManager.Instance is still null at first, and the
 * subscribed flag keeps the handlers from being added twice.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Damage indicator debounce: fades out after the last hit.
/// </summary>
public class DamageIndicator : MonoBehaviour
{
    /// <summary>
    /// Inspector entry that maps one damage type to its text; an entry for DamageType.None serves
    /// as the fallback.
    /// </summary>
    [System.Serializable]
    private struct DamageText
    {
        public DamageType damageType;
        public string title;
        [TextArea] public string subtitle;
    }

    /// <summary>
    /// Inspector entry that maps one death type to its text; an entry for DeathType.None serves as
    /// the fallback.
    /// </summary>
    [System.Serializable]
    private struct DeathText
    {
        public DeathType deathType;
        public string title;
        [TextArea] public string subtitle;
    }

    [Header("UI")]
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text subtitleText;

    [Header("Text Per Damage Type")]
    [SerializeField] private DamageText[] texts;

    [Header("Text Per Death Type")]
    [SerializeField] private DeathText[] deathTexts;

    [Header("Behavior")]
    [SerializeField][Min(0.01f)] private float fadeOutSeconds = 1f;
    /// <summary>
    /// When true, the fade keeps running while Time.timeScale is zero, such as during a pause.
    /// </summary>
    [SerializeField] private bool useUnscaledTime = true;
    [SerializeField] private bool startHidden = true;

    /// <summary>
    /// Handle to the running fade, kept so a new event or OnDisable can stop it first.
    /// </summary>
    private Coroutine fadeRoutine;
    /// <summary>
    /// Records whether the handlers are attached, so TrySubscribe and Unsubscribe each act only
    /// once per cycle.
    /// </summary>
    private bool subscribed;

    private void Awake()
    {
        // Falls back to a CanvasGroup on this object and adds one if none exists, because
        // FadeOutRoutine writes canvasGroup.alpha without a null check.
        if (canvasGroup == null) canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup == null) canvasGroup = gameObject.AddComponent<CanvasGroup>();

        // The indicator only displays text: it never takes clicks or blocks input to UI beneath
        // it.
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
    }

    private void OnEnable() => TrySubscribe();

    private void Start()
    {
        // Retries here in case GameManager.Instance was still null when OnEnable ran.
        TrySubscribe();
        if (startHidden) HideImmediate();
    }

    private void OnDisable()
    {
        Unsubscribe();

        if (fadeRoutine != null)
        {
            StopCoroutine(fadeRoutine);
            fadeRoutine = null;
        }
    }

    private void TrySubscribe()
    {
        if (subscribed) return;
        if (GameManager.Instance == null) return;

        GameManager.Instance.OnTakeDamage += HandleTakeDamage;
        GameManager.Instance.OnDeath += HandleDeath;

        subscribed = true;
    }

    private void Unsubscribe()
    {
        if (!subscribed) return;
        if (GameManager.Instance == null) return;

        GameManager.Instance.OnTakeDamage -= HandleTakeDamage;
        GameManager.Instance.OnDeath -= HandleDeath;

        subscribed = false;
    }

    private void HandleTakeDamage(DamageType damageType)
    {
        SetTexts(damageType);
        ShowImmediate();

        // Stopping the old fade first means only one coroutine writes alpha, and the new fade
        // starts again at full opacity.
        if (fadeRoutine != null) StopCoroutine(fadeRoutine);
        fadeRoutine = StartCoroutine(FadeOutRoutine());
    }

    private void HandleDeath(DeathType deathType)
    {
        SetDeathTexts(deathType);
        ShowImmediate();

        if (fadeRoutine != null) StopCoroutine(fadeRoutine);
        fadeRoutine = StartCoroutine(FadeOutRoutine());
    }

    private void SetTexts(DamageType damageType)
    {
        string title = null;
        string subtitle = null;

        bool found = false;

        if (texts != null)
        {
            for (int i = 0; i < texts.Length; i++)
            {
                // A matching entry with a blank title still counts as found, so the None entry is
                // skipped and the type-name fallback below supplies the title.
                if (texts[i].damageType == damageType)
                {
                    title = texts[i].title;
                    subtitle = texts[i].subtitle;
                    found = true;
                    break;
                }
            }
        }

        // Second pass: with no exact match, the first entry for DamageType.None supplies the text.
        if (!found && texts != null)
        {
            for (int i = 0; i < texts.Length; i++)
            {
                if (texts[i].damageType == DamageType.None)
                {
                    title = texts[i].title;
                    subtitle = texts[i].subtitle;
                    break;
                }
            }
        }

        // Last resort: the enum name itself, so DamageType.None would show "None".
        if (string.IsNullOrWhiteSpace(title)) title = damageType.ToString();

        if (titleText != null) titleText.text = title;
        // A missing subtitle becomes empty, so text from an earlier event never lingers.
        if (subtitleText != null) subtitleText.text = subtitle ?? string.Empty;
    }

    private void SetDeathTexts(DeathType deathType)
    {
        string title = null;
        string subtitle = null;

        bool found = false;

        if (deathTexts != null)
        {
            for (int i = 0; i < deathTexts.Length; i++)
            {
                if (deathTexts[i].deathType == deathType)
                {
                    title = deathTexts[i].title;
                    subtitle = deathTexts[i].subtitle;
                    found = true;
                    break;
                }
            }
        }

        // Same two-pass lookup as SetTexts: the exact death type first, then the DeathType.None
        // entry.
        if (!found && deathTexts != null)
        {
            for (int i = 0; i < deathTexts.Length; i++)
            {
                if (deathTexts[i].deathType == DeathType.None)
                {
                    title = deathTexts[i].title;
                    subtitle = deathTexts[i].subtitle;
                    break;
                }
            }
        }

        // The fallback title names the death type, for example "You Died (Falling)".
        if (string.IsNullOrWhiteSpace(title)) title = $"You Died ({deathType})";

        if (titleText != null) titleText.text = title;
        if (subtitleText != null) subtitleText.text = subtitle ?? string.Empty;
    }

    private System.Collections.IEnumerator FadeOutRoutine()
    {
        // Clamping keeps a zero or negative value set from code from dividing by zero below.
        float duration = Mathf.Max(0.01f, fadeOutSeconds);

        canvasGroup.alpha = 1f;

        float t = 0f;
        while (t < duration)
        {
            // Alpha falls linearly. With a duration of 1 and t at 0.25, alpha is 0.75.
            canvasGroup.alpha = Mathf.Clamp01(1f - (t / duration));
            yield return null;

            // Time is added after the yield, so the first frame of each fade always shows full
            // opacity.
            t += useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        }

        // Clears the texts as well as the alpha, then drops the handle so later events and
        // OnDisable see no fade running.
        HideImmediate();
        fadeRoutine = null;
    }

    private void ShowImmediate()
    {
        if (canvasGroup != null) canvasGroup.alpha = 1f;
    }

    /// <summary>
    /// Called at start when startHidden is set, and at the end of every fade.
    /// </summary>
    private void HideImmediate()
    {
        if (titleText != null) titleText.text = string.Empty;
        if (subtitleText != null) subtitleText.text = string.Empty;
        if (canvasGroup != null) canvasGroup.alpha = 0f;
    }
}

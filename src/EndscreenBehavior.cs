/*
 * Shows an end-of-run overlay when the player reaches the goal or dies, hooking GameManager events
 * and retrying each frame until GameManager.Instance exists. Reaching the goal starts a real-time
 * delayed show, while a death shows it at once. Show marks the endscreen open in GameManager,
 * caches and turns off the music low-pass, applies the variant's visuals, then fades the
 * CanvasGroup in and slides the buttons up on an unscaled DOTween sequence, allowing interaction
 * when it completes. A button press locks input and starts a scene change; the overlay stays
 * visible until the screen transition reports its out phase finished, then everything is reset and
 * hidden. Enabling, disabling and every scene load also reset this state.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

[RequireComponent(typeof(CanvasGroup))]
public class EndscreenBehavior : MonoBehaviour
{
	/// <summary>
	/// Selects both which VariantVisuals set is applied and which action each button takes.
	/// </summary>
	private enum Variant
	{
		Victory,
		Death
	}

	/// <summary>
	/// Per-variant look set in the inspector; a null secondaryIcon hides the icon image instead of
	/// showing an empty sprite.
	/// </summary>
	[System.Serializable]
	private struct VariantVisuals
	{
		public Sprite background;

		[Header("Primary")]
		public string primaryText;

		[Header("Secondary")]
		public Sprite secondaryIcon;
	}

	[Header("Refs")]
	[SerializeField] private CanvasGroup canvasGroup;
	[SerializeField] private Image backgroundImage;
	[SerializeField] private RectTransform primaryButton;
	[SerializeField] private RectTransform secondaryButton;
	[SerializeField] private TMP_Text primaryButtonTitle;
	[SerializeField] private Image secondaryButtonIcon;

	[Header("Variants")]
	[SerializeField] private VariantVisuals victoryVisuals;
	[SerializeField] private VariantVisuals deathVisuals;

	[Header("Animation")]
	[SerializeField, Min(0f)] private float fadeInSeconds = 0.25f;

	[SerializeField, Min(0f)] private float buttonsDelaySeconds = 0.1f;

	[SerializeField, Min(0.01f)] private float buttonsMoveSeconds = 0.45f;

	[SerializeField, Min(0f)] private float buttonsMoveFromBottomOffset = 250f;

	[SerializeField] private Ease buttonsEase = Ease.OutBack;

	[Header("Timing")]
	[SerializeField, Min(0f)] private float victoryShowDelaySeconds = 2f;

	/// <summary>
	/// True once handlers are attached to GameManager; while false, Update keeps retrying.
	/// </summary>
	private bool subscribed;
	/// <summary>
	/// Guards Show against re-entry, so a second death or goal event while the overlay is up is
	/// ignored, and gates both button handlers.
	/// </summary>
	private bool isShowing;
	/// <summary>
	/// Set by the first accepted button press so repeated clicks cannot start a second transition.
	/// </summary>
	private bool inputLocked;
	private Variant currentVariant;

	private Sequence showSequence;
	/// <summary>
	/// Resting anchored positions of the buttons; each show moves them down by the offset and
	/// animates them back to these.
	/// </summary>
	private Vector2 primaryTargetAnchoredPos;
	private Vector2 secondaryTargetAnchoredPos;
	private Coroutine delayedShowRoutine;
	/// <summary>
	/// Low-pass state from before the endscreen opened; the Set flag makes capture happen once per
	/// show and restore happen once.
	/// </summary>
	private bool cachedMusicLowPassEnabled;
	private bool cachedMusicLowPassEnabledSet;
	private Coroutine hideDuringTransitionRoutine;

	/// <summary>
	/// Kill(false) stops the sequence without completing it, so its OnComplete never sets the group
	/// interactable after a reset.
	/// </summary>
	private void ResetEndscreenState(bool hide)
	{
		isShowing = false;
		inputLocked = false;

		if (hideDuringTransitionRoutine != null)
		{
			StopCoroutine(hideDuringTransitionRoutine);
			hideDuringTransitionRoutine = null;
		}

		showSequence?.Kill(false);
		showSequence = null;

		if (delayedShowRoutine != null)
		{
			StopCoroutine(delayedShowRoutine);
			delayedShowRoutine = null;
		}

		if (hide)
			HideImmediate();
	}

	/// <summary>
	/// Input is cut immediately but the overlay is left visible; hiding is deferred to the
	/// transition midpoint so it vanishes while the screen is covered.
	/// </summary>
	private void BeginTransition()
	{
		if (canvasGroup != null)
		{
			canvasGroup.interactable = false;
			canvasGroup.blocksRaycasts = false;
		}

		if (GameManager.Instance != null)
			GameManager.Instance.SetEndscreenOpen(false);

		if (cachedMusicLowPassEnabledSet && AudioManager.Instance != null)
		{
			AudioManager.Instance.SetMusicProximityLowPassEnabled(cachedMusicLowPassEnabled, true);
			cachedMusicLowPassEnabledSet = false;
		}

		if (hideDuringTransitionRoutine != null)
			StopCoroutine(hideDuringTransitionRoutine);

		hideDuringTransitionRoutine = StartCoroutine(HideAtTransitionMidpointRoutine());
	}

	/// <summary>
	/// Waits for the transition manager's out-finished event before hiding; with no manager the
	/// overlay is hidden at once.
	/// </summary>
	private System.Collections.IEnumerator HideAtTransitionMidpointRoutine()
	{
		var tm = ScreenTransitionManager.Instance;
		if (tm == null)
		{
			hideDuringTransitionRoutine = null;
			ResetEndscreenState(true);
			yield break;
		}

		bool outFinished = false;
		void OnOutFinished() => outFinished = true;
		// The finally block removes this handler whenever the wait loop ends.
		tm.TransitionOutFinished += OnOutFinished;

		try
		{
			while (tm != null && !outFinished)
				yield return null;
		}
		finally
		{
			if (tm != null)
				tm.TransitionOutFinished -= OnOutFinished;
		}

		hideDuringTransitionRoutine = null;
		ResetEndscreenState(true);
	}

	private void Awake()
	{
		if (canvasGroup == null)
			canvasGroup = GetComponent<CanvasGroup>();

		// Resting positions are captured before HideImmediate deactivates the buttons.
		if (primaryButton != null)
			primaryTargetAnchoredPos = primaryButton.anchoredPosition;
		if (secondaryButton != null)
			secondaryTargetAnchoredPos = secondaryButton.anchoredPosition;

		HideImmediate();
	}

	private void OnEnable()
	{
		SceneManager.sceneLoaded += HandleSceneLoaded;
		// A reset here clears any state left from an earlier enable period.
		ResetEndscreenState(true);
		TrySubscribe();
	}

	private void Start()
	{
		// Start and Update retry because GameManager.Instance may not exist yet during OnEnable.
		TrySubscribe();
	}

	private void Update()
	{
		if (!subscribed)
			TrySubscribe();
	}

	/// <summary>
	/// Performs the same cleanup as BeginTransition and a reset, but leaves visibility untouched.
	/// </summary>
	private void OnDisable()
	{
		SceneManager.sceneLoaded -= HandleSceneLoaded;

		if (hideDuringTransitionRoutine != null)
		{
			StopCoroutine(hideDuringTransitionRoutine);
			hideDuringTransitionRoutine = null;
		}

		if (GameManager.Instance != null)
			GameManager.Instance.SetEndscreenOpen(false);

		if (cachedMusicLowPassEnabledSet && AudioManager.Instance != null)
		{
			AudioManager.Instance.SetMusicProximityLowPassEnabled(cachedMusicLowPassEnabled, true);
			cachedMusicLowPassEnabledSet = false;
		}
		Unsubscribe();
		showSequence?.Kill(false);
		showSequence = null;
		if (delayedShowRoutine != null)
		{
			StopCoroutine(delayedShowRoutine);
			delayedShowRoutine = null;
		}
	}

	private void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		ResetEndscreenState(true);
	}

	private void TrySubscribe()
	{
		if (subscribed) return;
		if (GameManager.Instance == null) return;

		GameManager.Instance.OnReachedGoal += HandleReachedGoal;
		GameManager.Instance.OnDeath += HandleDeath;
		subscribed = true;
	}

	private void Unsubscribe()
	{
		if (!subscribed) return;
		if (GameManager.Instance != null)
		{
			GameManager.Instance.OnReachedGoal -= HandleReachedGoal;
			GameManager.Instance.OnDeath -= HandleDeath;
		}
		subscribed = false;
	}

	private void HandleReachedGoal()
	{
		if (delayedShowRoutine != null)
			StopCoroutine(delayedShowRoutine);
		// A repeated goal event restarts the delay rather than stacking two shows.
		delayedShowRoutine = StartCoroutine(DelayedShowVictory());
	}

	private System.Collections.IEnumerator DelayedShowVictory()
	{
		// WaitForSecondsRealtime runs even when Time.timeScale is 0; a negative delay is clamped
		// so the show happens on the first run of the routine.
		float delay = Mathf.Max(0f, victoryShowDelaySeconds);
		if (delay > 0f)
			yield return new WaitForSecondsRealtime(delay);
		delayedShowRoutine = null;
		Show(Variant.Victory);
	}

	private void HandleDeath(DeathType _)
	{
		Show(Variant.Death);
	}

	private void Show(Variant variant)
	{
		if (isShowing) return;
		isShowing = true;
		inputLocked = false;
		currentVariant = variant;

		if (GameManager.Instance != null)
			GameManager.Instance.SetEndscreenOpen(true);

		if (variant == Variant.Death && GameManager.Instance != null)
			GameManager.Instance.CancelPendingRespawn();

		// Only the first show captures the state, so the value from before the endscreen is what
		// gets restored later.
		if (!cachedMusicLowPassEnabledSet && AudioManager.Instance != null)
		{
			cachedMusicLowPassEnabled = AudioManager.Instance.MusicProximityLowPassEnabled;
			cachedMusicLowPassEnabledSet = true;
		}

		if (AudioManager.Instance != null)
			AudioManager.Instance.SetMusicProximityLowPassEnabled(false, true);

		// Ensure visible first
		if (backgroundImage != null)
			backgroundImage.enabled = true;
		if (primaryButton != null)
			primaryButton.gameObject.SetActive(true);
		if (secondaryButton != null)
			secondaryButton.gameObject.SetActive(true);

		ApplyVisuals(variant);

		// Targets are read again after the buttons are activated and the visuals applied.
		if (primaryButton != null)
			primaryTargetAnchoredPos = primaryButton.anchoredPosition;
		if (secondaryButton != null)
			secondaryTargetAnchoredPos = secondaryButton.anchoredPosition;

		// Start state
		canvasGroup.alpha = 0f;
		// Raycasts are blocked while the overlay is up, but the buttons stay non-interactive until
		// the animation completes.
		canvasGroup.blocksRaycasts = true;
		canvasGroup.interactable = false;

		if (primaryButton != null)
			primaryButton.anchoredPosition = primaryTargetAnchoredPos + Vector2.down * buttonsMoveFromBottomOffset;
		if (secondaryButton != null)
			secondaryButton.anchoredPosition = secondaryTargetAnchoredPos + Vector2.down * buttonsMoveFromBottomOffset;

		showSequence?.Kill(false);
		// SetUpdate(true) runs the sequence on unscaled time. Joined tweens start with the fade,
		// so by default the sequence lasts max(0.25, 0.1 + 0.45) = 0.55 s.
		showSequence = DOTween.Sequence().SetUpdate(true);
		showSequence.Append(canvasGroup.DOFade(1f, fadeInSeconds));

		if (primaryButton != null)
			showSequence.Join(primaryButton.DOAnchorPos(primaryTargetAnchoredPos, buttonsMoveSeconds).SetDelay(buttonsDelaySeconds).SetEase(buttonsEase));

		if (secondaryButton != null)
			showSequence.Join(secondaryButton.DOAnchorPos(secondaryTargetAnchoredPos, buttonsMoveSeconds).SetDelay(buttonsDelaySeconds).SetEase(buttonsEase));

		showSequence.OnComplete(() => { canvasGroup.interactable = true; });
	}

	private void HideImmediate()
	{
		isShowing = false;
		inputLocked = false;
		// The flags are cleared even when there is no CanvasGroup to hide.
		if (canvasGroup == null) return;
		canvasGroup.alpha = 0f;
		canvasGroup.blocksRaycasts = false;
		canvasGroup.interactable = false;

		if (backgroundImage != null)
			backgroundImage.enabled = false;
		if (primaryButton != null)
			primaryButton.gameObject.SetActive(false);
		if (secondaryButton != null)
			secondaryButton.gameObject.SetActive(false);
	}

	private void ApplyVisuals(Variant variant)
	{
		// Any variant other than Victory falls back to deathVisuals.
		VariantVisuals v = variant == Variant.Victory ? victoryVisuals : deathVisuals;

		if (backgroundImage != null)
			backgroundImage.sprite = v.background;

		if (primaryButtonTitle != null)
			primaryButtonTitle.text = v.primaryText;

		if (secondaryButtonIcon != null)
		{
			secondaryButtonIcon.sprite = v.secondaryIcon;
			secondaryButtonIcon.enabled = v.secondaryIcon != null;
		}
	}

	// Hook this to the primary button
	public void OnPrimaryButtonPressed()
	{
		// On victory this returns to the main menu; after a death it reloads the current level.
		if (!isShowing) return;
		if (inputLocked) return;
		inputLocked = true;

		AudioManager.Instance.PlaySfx("ButtonClick");
		BeginTransition();

		// The build index is read before the scene changes and passed to the reload.
		int currentIndex = SceneManager.GetActiveScene().buildIndex;
		if (currentVariant == Variant.Victory)
		{
			ScreenTransitionManager.TransitionToScene("Main Menu", LoadSceneMode.Single);
		}
		else
		{
			GameManager.Instance.ReloadCurrentLevel(currentIndex, false);
		}
	}

	// Hook this to the secondary button
	public void OnSecondaryButtonPressed()
	{
		// On victory this reloads the current level; after a death it clears initialBoot and
		// returns to the main menu.
		if (!isShowing) return;
		if (inputLocked) return;
		inputLocked = true;

		AudioManager.Instance.PlaySfx("ButtonClick");
		BeginTransition();

		int currentIndex = SceneManager.GetActiveScene().buildIndex;
		if (currentVariant == Variant.Victory)
		{
			GameManager.Instance.ReloadCurrentLevel(currentIndex, false);
		}
		else
		{
			if (GameManager.Instance != null)
				GameManager.Instance.initialBoot = false;
			ScreenTransitionManager.TransitionToScene("Main Menu", LoadSceneMode.Single);
		}
	}
}

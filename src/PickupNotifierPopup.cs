/*
 * Shows a popup with a collected sensor's name, description and icon, triggered by GameManager's
 * sensor event or by a direct call to ShowSensorCollected. Each show runs one unscaled DOTween
 * sequence: fade, slide and scale in, hold, animate out, then snap back to the resting pose with
 * alpha 0. A CanvasGroup is found or added in Awake, and Instance points at the most recently
 * awakened popup until it is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class PickupNotifierPopup : MonoBehaviour
{
	[Header("UI")]
	[SerializeField] private TMP_Text title;
	[SerializeField] private TMP_Text subtitle;
	[SerializeField] private Image iconImage;
	[SerializeField] private Image backgroundImage;

	[Header("Animation")]
	[SerializeField, Min(0.01f)] private float animateInSeconds = 0.25f;
	[SerializeField] private Ease animateInEase = Ease.OutBack;
	[SerializeField] private Vector2 animateInFromOffset = new Vector2(0f, -40f);
	[SerializeField] private float animateInFromScale = 0.95f;

	[Header("Auto Hide")]
	[SerializeField, Min(0f)] private float keepVisibleSeconds = 7.5f;
	[SerializeField, Min(0.01f)] private float animateOutSeconds = 0.2f;
	[SerializeField] private Ease animateOutEase = Ease.InBack;

	public static PickupNotifierPopup Instance { get; private set; }
	/// <summary>
	/// Exposes whether the GameManager sensor handler is currently attached.
	/// </summary>
	public bool IsSubscribedToGameManager => subscribed;

	private CanvasGroup canvasGroup;
	private RectTransform rectTransform;
	/// <summary>
	/// Resting position captured in Awake; both animations move relative to it.
	/// </summary>
	private Vector2 baseAnchoredPos;
	private bool subscribed;

	private Sequence showSequence;

	private void Awake()
	{
		Instance = this;
		rectTransform = transform as RectTransform;
		canvasGroup = GetComponent<CanvasGroup>();
		if (canvasGroup == null)
			canvasGroup = gameObject.AddComponent<CanvasGroup>();

		if (rectTransform != null)
			baseAnchoredPos = rectTransform.anchoredPosition;

		HideImmediate();

		TrySubscribe();
	}

	private void OnEnable()
	{
		TrySubscribe();
	}

	private void Start()
	{
		TrySubscribe();
	}

	private void OnDisable()
	{
		Unsubscribe();
		showSequence?.Kill(false);
		showSequence = null;
	}

	private void OnDestroy()
	{
		// Clears the static reference only if another popup has not already replaced it.
		if (Instance == this)
			Instance = null;
	}

	private void Update()
	{
		if (!subscribed)
			TrySubscribe();
	}

	public void ShowSensorCollected(SensorDescription sensor)
	{
		Show(sensor);
	}

	private void TrySubscribe()
	{
		if (subscribed) return;
		if (GameManager.Instance == null) return;

		GameManager.Instance.OnSensorCollected += HandleSensorCollected;
		subscribed = true;
	}

	private void Unsubscribe()
	{
		if (!subscribed) return;

		if (GameManager.Instance != null)
		{
			GameManager.Instance.OnSensorCollected -= HandleSensorCollected;
		}

		subscribed = false;
	}

	private void HandleSensorCollected(SensorDescription sensor)
	{
		Show(sensor);
	}

	private void Show(SensorDescription sensor)
	{
		Debug.Log("Showing pickup notifier for sensor: " + sensor.name);
		if (title != null)
			title.text = "Sensor collected: " + sensor.name;

		if (subtitle != null)
			subtitle.text = sensor.description;

		if (iconImage != null)
		{
			iconImage.sprite = sensor.icon;
			iconImage.enabled = sensor.icon != null;
		}

		if (backgroundImage != null)
		{
			// The background shows only if a sprite is assigned in the scene; the sensor does not
			// supply one.
			backgroundImage.enabled = backgroundImage.sprite != null;
		}


		ShowAnimated();
	}

	private void ShowAnimated()
	{
		// A new pickup cancels the running sequence without completing it and restarts from the
		// offset pose, so the newest sensor replaces the old one.
		showSequence?.Kill(false);

		// reset state
		if (rectTransform != null)
			rectTransform.anchoredPosition = baseAnchoredPos + animateInFromOffset;

		transform.localScale = Vector3.one * animateInFromScale;
		canvasGroup.alpha = 0f;

		// Prevent accidental clicks while visible
		canvasGroup.interactable = false;
		canvasGroup.blocksRaycasts = false;

		showSequence = DOTween.Sequence().SetUpdate(true);

		// Fade in
		showSequence.Append(canvasGroup.DOFade(1f, animateInSeconds));

		// Slide + scale in
		if (rectTransform != null)
			showSequence.Join(rectTransform.DOAnchorPos(baseAnchoredPos, animateInSeconds).SetEase(animateInEase));

		showSequence.Join(transform.DOScale(1f, animateInSeconds).SetEase(animateInEase));

		// Stay visible
		if (keepVisibleSeconds > 0f)
			showSequence.AppendInterval(keepVisibleSeconds);

		// Fade out + reset
		showSequence.Append(canvasGroup.DOFade(0f, animateOutSeconds));

		if (rectTransform != null)
			showSequence.Join(rectTransform.DOAnchorPos(baseAnchoredPos + animateInFromOffset, animateOutSeconds).SetEase(animateOutEase));

		showSequence.Join(transform.DOScale(animateInFromScale, animateOutSeconds).SetEase(animateOutEase));

		showSequence.OnComplete(() =>
		{
			// Position and scale are restored to rest so the next show's offsets are applied from
			// the correct base.
			if (rectTransform != null)
				rectTransform.anchoredPosition = baseAnchoredPos;

			transform.localScale = Vector3.one;
			HideImmediate();
		});
	}

	private void HideImmediate()
	{
		// Alpha and input are cleared, but the GameObject stays active so the event subscription
		// remains live.
		if (canvasGroup == null) return;
		canvasGroup.alpha = 0f;
		canvasGroup.interactable = false;
		canvasGroup.blocksRaycasts = false;
	}
}

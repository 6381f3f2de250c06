/*
 * Shows each voice line from AudioManager.Instance.OnVoiceLinePlayed as typed-out text, holds it
 * on screen, then fades and hides the popup. The handler picks the transcription or else the
 * voice-line name and starts one coroutine. That coroutine reveals characters by raising
 * maxVisibleCharacters, waits, fades, then hides the images and clears the text. Subscription is
 * tried in both OnEnable and Start, and a guard flag stops the handler being added twice. Base
 * colours are cached once in Start, and every fade scales them.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays voice-line transcriptions (and when unavailable, voice-line names) with a typewriter effect and a delayed fade-out.
/// </summary>
public class CommsBehavior : MonoBehaviour
{
	[Header("UI")]
	[SerializeField] private TMP_Text commsText;

	[Tooltip("UI images to enable while a message is active (e.g. portrait/frame/background).")]
	[SerializeField] private Image[] uiImagesToEnable;

	[Header("Typewriter")]
	// ReSharper disable once Unity.RedundantSerializeFieldAttribute
	[SerializeField, Min(1f)] private float charactersPerSecond = 35;
	[SerializeField] private bool clearOnNewLine = true;

	[Header("Timing")]
	// ReSharper disable once Unity.RedundantSerializeFieldAttribute
	[SerializeField, Min(0f)] private float keepOnScreenSeconds = 2;
	// ReSharper disable once Unity.RedundantSerializeFieldAttribute
	[SerializeField, Min(0.01f)] private float fadeOutSeconds = 0.35f;
	[SerializeField] private bool fadeOutText = true;

	private Coroutine typewriterRoutine;
	/// <summary>
	/// Guard flag so the two TrySubscribe calls and any repeated OnDisable calls add or remove the
	/// handler only once.
	/// </summary>
	private bool subscribed;

	private Color[] uiImageBaseColors;
	private Color commsTextBaseColor;

	private void OnEnable()
	{
		// If AudioManager.Instance is still null on the first enable, the call in Start tries
		// again.
		TrySubscribe();
	}

	private void Start()
	{
		if (commsText != null && clearOnNewLine)
			commsText.text = string.Empty;

		// Caching must run before SetPopupVisible(false). With fadeOutText set, that call zeroes
		// the text alpha, and a later cache would keep the text invisible for good.
		CacheBaseColors();
		SetPopupVisible(false, immediate: true);
		TrySubscribe();
	}

	private void OnDisable()
	{
		Unsubscribe();
		
		if (typewriterRoutine != null)
		{
			StopCoroutine(typewriterRoutine);
			typewriterRoutine = null;
		}
	}

	private void CacheBaseColors()
	{
		if (uiImagesToEnable == null)
		{
			uiImageBaseColors = null;
		}
		else
		{
			uiImageBaseColors = new Color[uiImagesToEnable.Length];
			
			for (int i = 0; i < uiImagesToEnable.Length; i++)
			{
				Image img = uiImagesToEnable[i];
				// Null slots get white so the colour array stays index-aligned with
				// uiImagesToEnable.
				uiImageBaseColors[i] = img != null ? img.color : Color.white;
			}
		}

		if (commsText != null)
		{
			commsTextBaseColor = commsText.color;
		}
	}

	private void TrySubscribe()
	{
		if (subscribed)
			return;

		if (AudioManager.Instance == null)
			return;

		AudioManager.Instance.OnVoiceLinePlayed += HandleVoiceLinePlayed;
		subscribed = true;
	}

	private void Unsubscribe()
	{
		if (!subscribed)
			return;

		if (AudioManager.Instance == null)
			return;

		AudioManager.Instance.OnVoiceLinePlayed -= HandleVoiceLinePlayed;
		subscribed = false;
	}

	private void HandleVoiceLinePlayed(string voiceLineName, string transcription, float duration)
	{
		// A blank transcription falls back to the name. For example, transcription "  " with name
		// "Intro" shows "Intro".
		string message = !string.IsNullOrWhiteSpace(transcription) ? transcription : voiceLineName;

		if (string.IsNullOrWhiteSpace(message))
			return;

		StartTypewriter(message, duration);
	}

	private void StartTypewriter(string message, float durationSeconds)
	{
		if (commsText == null)
			return;

		// A new line cuts off the running one, including its hold and fade, and starts over.
		if (typewriterRoutine != null)
			StopCoroutine(typewriterRoutine);

		// Restores full alpha in case a fade was interrupted partway through.
		SetPopupVisible(true, immediate: true);
		typewriterRoutine = StartCoroutine(TypewriterRoutine(message, durationSeconds));
	}

	private System.Collections.IEnumerator TypewriterRoutine(string message, float durationSeconds)
	{
		if (clearOnNewLine)
			commsText.text = string.Empty;

		commsText.text = message ?? string.Empty;
		commsText.maxVisibleCharacters = 0;
		commsText.color = commsTextBaseColor;
		// Rebuilds the mesh now so textInfo.characterCount reflects the new message in this frame.
		commsText.ForceMeshUpdate();

		int totalCharacters = commsText.textInfo.characterCount;
		durationSeconds = Mathf.Max(0f, durationSeconds);
		if (durationSeconds > 0f && totalCharacters > 0)
		{
			// If duration is specified, distribute total characters over duration.
			// We map the first character to "1 visible" immediately, and reach the full count at "duration".
			if (totalCharacters == 1)
			{
				commsText.maxVisibleCharacters = 1;
			}
			else
			{
				// The first character shows at once, and the rest are spread over the duration.
				// For example, 2 s and 5 characters give 0.5 s per step, and all 5 show after 4
				// waits.
				float secondsPerCharacter = durationSeconds / (totalCharacters - 1);
				commsText.maxVisibleCharacters = 1;
				for (int visibleCount = 2; visibleCount <= totalCharacters; visibleCount++)
				{
					yield return new WaitForSecondsRealtime(secondsPerCharacter);
					commsText.maxVisibleCharacters = visibleCount;
				}
			}
		}
		else
		{
			// Otherwise type using the configured characters-per-second speed.
			float secondsPerCharacter = 1f / Mathf.Max(1f, charactersPerSecond);
			// Starts from 0 and waits after every step, so n characters take n+1 waits. At 35 per
			// second, 70 characters take about 2.03 s. The realtime waits keep running when
			// Time.timeScale is 0.
			for (int visibleCount = 0; visibleCount <= totalCharacters; visibleCount++)
			{
				commsText.maxVisibleCharacters = visibleCount;
				yield return new WaitForSecondsRealtime(secondsPerCharacter);
			}
		}

		if (keepOnScreenSeconds > 0f)
			yield return new WaitForSecondsRealtime(keepOnScreenSeconds);

		yield return FadeOutRoutine();

		// The handle is cleared only after the fade ends, so until then StartTypewriter treats the
		// routine as running.
		typewriterRoutine = null;
	}

	private System.Collections.IEnumerator FadeOutRoutine()
	{
		// The 0.01 floor keeps the division below from dividing by zero.
		float duration = Mathf.Max(0.01f, fadeOutSeconds);
		float elapsed = 0f;

		while (elapsed < duration)
		{
			float alpha = Mathf.Clamp01(1f - (elapsed / duration));
			SetPopupAlpha(alpha);
			// Unscaled time lets the fade run while the game is paused. The first frame is drawn
			// at alpha 1.
			elapsed += Time.unscaledDeltaTime;
			yield return null;
		}

		// The loop stops before elapsed reaches the duration, so alpha is forced to exactly 0
		// here.
		SetPopupAlpha(0f);
		SetPopupVisible(false, immediate: true);
	}

	private void SetPopupVisible(bool visible, bool immediate)
	{
		// Keep it simple and robust: enable/disable the configured image components.
		if (uiImagesToEnable != null)
		{
			for (int i = 0; i < uiImagesToEnable.Length; i++)
			{
				Image img = uiImagesToEnable[i];
				if (img != null)
					img.enabled = visible;
			}
		}

		if (!visible)
		{
			if (commsText != null)
			{
				// Hiding also empties the text. Without fadeOutText, the text keeps its alpha for
				// the next message.
				commsText.maxVisibleCharacters = 0;
				commsText.text = string.Empty;
				if (fadeOutText)
				{
					Color color = commsText.color;
					color.a = 0f;
					commsText.color = color;
				}
			}
		}
		else
		{
			if (immediate)
				SetPopupAlpha(1f);
		}
	}

	private void SetPopupAlpha(float alpha)
	{
		alpha = Mathf.Clamp01(alpha);

		if (uiImagesToEnable != null)
		{
			for (int i = 0; i < uiImagesToEnable.Length; i++)
			{
				Image img = uiImagesToEnable[i];
				if (img == null)
					continue;

				// Uses the cached base colour so that each fade scales the image's own alpha
				// and not an alpha already faded.
				Color baseColor = (uiImageBaseColors != null && i < uiImageBaseColors.Length)
					? uiImageBaseColors[i]
					: img.color;
				// Scales the cached alpha. For example, a base alpha of 0.8 at fade alpha 0.5
				// gives 0.4.
				baseColor.a *= alpha;
				img.color = baseColor;
			}
		}

		if (fadeOutText && commsText != null)
		{
			// Always starts from the cached text colour, so repeated fades never compound.
			Color textColor = commsTextBaseColor;
			textColor.a *= alpha;
			commsText.color = textColor;
		}
	}
}

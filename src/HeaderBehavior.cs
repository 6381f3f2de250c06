/*
 * Keeps the HUD header in step with GameManager: a title naming the current objective and a row of
 * bar objects counting one bar plus one per death. Each death appends a bar, each spawn rebuilds
 * the row from DeathCounter, and each level load resets it to one bar. Subscription is retried
 * only in OnEnable and Start.
 */
using UnityEngine;
using TMPro;

public class HeaderBehavior : MonoBehaviour
{
	[Header("Title")]
	[SerializeField] private TMP_Text mainTitle;

	[Header("Deaths")]
	[SerializeField] private GameObject barPrefab;
	[SerializeField] private Transform barParent;

	private bool subscribed;

	private void OnEnable()
	{
		TrySubscribe();
	}

	private void Start()
	{
		SyncBarsToDeathCounter();
		TrySubscribe();
	}

	private void OnDisable()
	{
		Unsubscribe();
	}

	private void TrySubscribe()
	{
		if (subscribed) return;
		if (GameManager.Instance == null) return;

		GameManager.Instance.OnDeath += HandlePlayerDeath;
		GameManager.Instance.OnLevelLoad += HandleLevelLoad;

		GameManager.Instance.OnSpawn += HandleSpawn;
		subscribed = true;
		// Rebuilds at once so bars added before subscribing are not missed.
		SyncBarsToDeathCounter();
	}

	private void Unsubscribe()
	{
		if (!subscribed) return;
		if (GameManager.Instance == null) return;

		GameManager.Instance.OnDeath -= HandlePlayerDeath;
		GameManager.Instance.OnLevelLoad -= HandleLevelLoad;
		GameManager.Instance.OnSpawn -= HandleSpawn;
		subscribed = false;
	}

	private void HandleSpawn()
	{
		SyncBarsToDeathCounter();
	}

	private void HandlePlayerDeath(DeathType _)
	{
		SpawnBar();
	}

	private void HandleLevelLoad(int levelIndex)
	{
		ResetToOneBar();
		if (mainTitle != null)
			mainTitle.text = $"Objective {levelIndex}: Deliver pizza";
	}

	private void ResetToOneBar()
	{
		SetBarCount(1);
	}

	private void SyncBarsToDeathCounter()
	{
		// First level (0 deaths) starts with 1 bar. Each extra death adds 1 bar.
		if (GameManager.Instance == null)
		{
			SetBarCount(1);
			return;
		}

		// DeathCounter 2 gives 3 bars; Max keeps at least one bar even for a negative counter.
		SetBarCount(Mathf.Max(1, GameManager.Instance.DeathCounter + 1));
	}

	private void SetBarCount(int count)
	{
		if (barParent == null) return;

		// Destroy is deferred to the end of the frame, so old bars still count as children until
		// then while the new ones are added.
		count = Mathf.Max(0, count);

		// Destroy existing bars in parent
		for (int i = barParent.childCount - 1; i >= 0; i--)
		{
			Destroy(barParent.GetChild(i).gameObject);
		}

		// Spawn desired amount
		for (int i = 0; i < count; i++)
		{
			SpawnBar();
		}
	}

	private void SpawnBar()
	{
		if (barPrefab == null || barParent == null) return;
		Instantiate(barPrefab, barParent);
	}
}

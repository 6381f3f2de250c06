/*
 * Persistent singleton that owns player health, deaths, goal state and the level being played, and
 * announces changes through events. TakeDamage calls Die when health runs out. Die records a
 * pending respawn for the active scene and starts a delayed reload through
 * ScreenTransitionManager. When that scene finishes loading, HandleSceneLoaded matches the pending
 * index and calls Spawn to restore health. Loading a different build index counts as a new level:
 * it resets the death counter and raises OnLevelLoad.
 */
using System;
using System.Collections;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    [Header("Health")]
    [SerializeField] private float maxHealth = 100f;
    [ReadOnly(true), SerializeField] private float currentHealth;
    [HideInInspector]
    public bool initialBoot = true;
    [Header("Deaths")]
    [ReadOnly(true), SerializeField] private int deathCounter = 0;
    [SerializeField, Min(0f)] private float deathReloadDelaySeconds = 3f;

    /// <summary>
    /// -1 means no scene has been recorded. Awake fills it from the active scene, so a later load
    /// of that same scene is not treated as a new level.
    /// </summary>
    private int currentLevelBuildIndex = -1;
    private bool pendingRespawnAfterDeath;
    private int pendingRespawnSceneBuildIndex = -1;
    private Coroutine deathReloadRoutine;

    [Header("Level")]
    [SerializeField]
    [Tooltip("The index of this level (level 1 = 0)")]
    public int currentLevel;

    /// <summary>
    /// Static and set only by ReachObjective, which never lowers it, so it keeps its value across
    /// scene loads.
    /// </summary>
    public static int HighestCompletedLevel { get; private set; } = -1;

    public static GameManager Instance { get; private set; }

    public float MaxHealth => maxHealth;
    public float CurrentHealth => currentHealth;
    public bool IsDead { get; private set; }
    public bool IsEndscreenOpen { get; private set; }
    public bool HasReachedGoal { get; private set; }

    public event Action OnSpawn;
    public event Action<DamageType> OnTakeDamage;
    public event Action<DeathType> OnDeath;
    public event Action OnReachedGoal;
    public event Action<int> OnLevelLoad;
    public event Action<SensorDescription> OnSensorCollected;

    public int DeathCounter => deathCounter;

    private void Awake()
    {
        // Any later GameManager destroys its own GameObject, so the first instance keeps its
        // health, death count and event subscribers across loads.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
        ResetHealth();
        currentLevelBuildIndex = SceneManager.GetActiveScene().buildIndex;
    }

    private void OnEnable()
    {
        SceneManager.sceneLoaded += HandleSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= HandleSceneLoaded;
    }

    private void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Build indices are compared, so reloading the same scene after a death keeps
        // deathCounter, while moving to a different scene resets it.
        bool isNewLevel = currentLevelBuildIndex != scene.buildIndex;
        if (isNewLevel)
        {
            currentLevelBuildIndex = scene.buildIndex;
            deathCounter = 0;
            OnLevelLoad?.Invoke(scene.buildIndex);
        }

        // A matching pending respawn spawns and returns, so a new level that is also the pending
        // scene spawns only once.
        if (pendingRespawnAfterDeath && scene.buildIndex == pendingRespawnSceneBuildIndex)
        {
            pendingRespawnAfterDeath = false;
            pendingRespawnSceneBuildIndex = -1;
            Spawn();
            return;
        }

        if (isNewLevel)
        {
            Spawn();
        }
    }

    /// <summary>
    /// Health and the per-attempt flags are reset before OnSpawn, so listeners see a living player
    /// who has not reached the goal.
    /// </summary>
    public void Spawn()
    {
        ResetHealth();
        HasReachedGoal = false;
        IsEndscreenOpen = false;
        OnSpawn?.Invoke();
    }

    public void SetEndscreenOpen(bool isOpen)
    {
        IsEndscreenOpen = isOpen;
    }

    public void TakeDamage(DamageType damageType, float amount)
    {
        if (IsDead)
        {
            return;
        }

        // Negative amounts become 0 and health stays within 0 to maxHealth. At 100 health a hit of
        // 30 leaves 70, and a hit of 150 leaves 0, which calls Die.
        amount = Mathf.Max(0f, amount);
        float previousHealth = currentHealth;
        currentHealth = Mathf.Clamp(currentHealth - amount, 0f, maxHealth);
        Debug.Log($"Took {amount} damage ({damageType}). Health: {previousHealth} -> {currentHealth}");

        AudioManager.Instance.PlaySfx("Robot Hurt");

        // OnTakeDamage fires before the death check, so listeners also see the killing blow.
        OnTakeDamage?.Invoke(damageType);

        if (currentHealth <= 0f)
        {
            Die(MapDamageToDeath(damageType));
        }
    }

    public void Die(DeathType deathType)
    {
        // IsDead stays set until ResetHealth clears it, so further damage or kill calls are
        // ignored until the next spawn.
        if (IsDead)
        {
            return;
        }

        IsDead = true;
        Debug.Log($"Player died ({deathType}).");
        AudioManager.Instance.PlaySfx("Death Sfx");
        OnDeath?.Invoke(deathType);

        deathCounter++;

        // With the end screen open, the death is still counted and announced, but no reload is
        // queued.
        if (IsEndscreenOpen)
        {
            return;
        }

        pendingRespawnAfterDeath = true;
        pendingRespawnSceneBuildIndex = SceneManager.GetActiveScene().buildIndex;

        if (deathReloadRoutine != null)
        {
            StopCoroutine(deathReloadRoutine);
        }

        deathReloadRoutine = StartCoroutine(ReloadAfterDeathRoutine());
    }

    /// <summary>
    /// The wait uses real time, so it also runs out while timeScale is 0. The target index is read
    /// only after the wait.
    /// </summary>
    private IEnumerator ReloadAfterDeathRoutine()
    {
        float safeDelay = Mathf.Max(0f, deathReloadDelaySeconds);
        if (safeDelay > 0f)
        {
            yield return new WaitForSecondsRealtime(safeDelay);
        }

        ScreenTransitionManager.TransitionToScene(pendingRespawnSceneBuildIndex);

        deathReloadRoutine = null;
    }

    /// <summary>
    /// Queues a respawn of the given build index in the same way a death does, either after the
    /// configured delay or at once when applyDelay is false.
    /// </summary>
    public void ReloadCurrentLevel(int buildIndex, bool applyDelay)
    {
        pendingRespawnAfterDeath = true;
        pendingRespawnSceneBuildIndex = buildIndex;

        if (deathReloadRoutine != null)
        {
            StopCoroutine(deathReloadRoutine);
        }

        if (!applyDelay)
        {
            deathReloadRoutine = null;
            ScreenTransitionManager.TransitionToScene(pendingRespawnSceneBuildIndex);
            return;
        }

        deathReloadRoutine = StartCoroutine(ReloadAfterDeathRoutine());
    }

    public void ReloadCurrentLevel(int buildIndex)
    {
        ReloadCurrentLevel(buildIndex, true);
    }

    /// <summary>
    /// Clears the pending respawn and stops any queued reload, so a later scene load will not call
    /// Spawn for it.
    /// </summary>
    public void CancelPendingRespawn()
    {
        pendingRespawnAfterDeath = false;
        pendingRespawnSceneBuildIndex = -1;

        if (deathReloadRoutine != null)
        {
            StopCoroutine(deathReloadRoutine);
            deathReloadRoutine = null;
        }
    }

    /// <summary>
    /// Written as a coroutine but never yields a value, so it runs to the end inside
    /// StartCoroutine. It completes the level at most once per spawn, because only Spawn clears
    /// HasReachedGoal.
    /// </summary>
    public IEnumerator ReachObjective()
    {
        if (IsDead || IsEndscreenOpen || HasReachedGoal)
        {
            yield break;
        }

        HasReachedGoal = true;

        if (currentLevel >= HighestCompletedLevel)
        {
            Debug.Log("Highest level increased: " + currentLevel.ToString());

            HighestCompletedLevel = currentLevel;
        }

        OnReachedGoal?.Invoke();

        AudioManager.Instance.PlayVoiceLine("LevelCompleted5",1f);

        ResetHealth();

        initialBoot = false;
        Debug.Log("winner winner chicken dinner");

        yield break;
    }




    public void NotifySensorCollected(SensorDescription sensor)
    {
        OnSensorCollected?.Invoke(sensor);
    }

    private void ResetHealth()
    {
        // maxHealth is kept at 1 or more so a reset never starts the player at 0 health.
        maxHealth = Mathf.Max(1f, maxHealth);
        currentHealth = maxHealth;
        IsDead = false;
    }

    private static DeathType MapDamageToDeath(DamageType damageType)
    {
        return damageType switch
        {
            DamageType.Lava => DeathType.Lava,
            DamageType.Laser => DeathType.Laser,
            DamageType.Falling => DeathType.Falling,
            DamageType.Fire => DeathType.Fire,
            _ => DeathType.Unknown
        };
    }
}

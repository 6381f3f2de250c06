/*
 * Plays music, sound effects and voice lines from an AudioLibrary through one persistent
 * singleton. Music follows the scene (menu track or level track) and the GameManager's level-load,
 * goal and death events, and crossfades between two child sources, A and B, while
 * `activeMusicSource` marks the one that is audible. Each frame a low-pass cutoff is smoothed
 * toward a value set by the player's distance to the nearest registered target, and it is applied
 * to both music filters. Sound effects borrow an idle pooled source or a caller's source, change
 * its pitch and spatial blend, and put them back after the clip ends, using per-source tokens.
 * Voice lines share one source and raise a played event at once and a finished event after the
 * real-time duration, guarded by a playback id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake; later duplicates destroy their own GameObject, and
    /// only the instance this points to clears it in OnDestroy.
    /// </summary>
    public static AudioManager Instance { get; private set; }

    [Header("Library")]
    [SerializeField] private AudioLibrary library;

    [Header("Playback")]
    [SerializeField] private AudioSource sfxSource;
    [SerializeField] private AudioSource voiceSource;

    [Header("Music")]
    [SerializeField] private AudioSource musicSource;
    /// <summary>
    /// Compared against scene names ignoring case in ApplyBaselineMusicForScene; every other scene
    /// gets levelTrackName.
    /// </summary>
    [SerializeField] private string mainMenuSceneName = "Main Menu";
    /// <summary>
    /// These track names are not serialized, so the inspector cannot change them; they are the
    /// names passed to TryGetMusicTrackClipAndVolume.
    /// </summary>
    private string mainMenuTrackName = "MenuTrack";
    private string levelTrackName = "DefaultTrack";
    private string victoryTrackName = "VictoryTrack";
    private string deathTrackName = "DeathTrack";
    /// <summary>
    /// Length in unscaled seconds of both a crossfade and a volume fade; zero makes every track and
    /// volume change immediate.
    /// </summary>
    [SerializeField, Min(0f)] private float musicFadeSeconds = 0.25f;

    [Header("Music Lowpass")]
    [SerializeField] private bool musicProximityLowPassEnabled = true;
    /// <summary>
    /// Beyond this distance the cutoff is musicLowPassMaxCutoff; at or inside
    /// musicProximityFullEffectDistance it is musicLowPassMinCutoff.
    /// </summary>
    [SerializeField, Min(0f)] private float musicProximityMaxDistance = 6f;
    [SerializeField, Min(0f)] private float musicProximityFullEffectDistance = 1.5f;
    [SerializeField, Range(10f, 22000f)] private float musicLowPassMinCutoff = 800f;
    [SerializeField, Range(10f, 22000f)] private float musicLowPassMaxCutoff = 22000f;
    /// <summary>
    /// SmoothDamp time for cutoff changes; zero snaps the cutoff straight to its target.
    /// </summary>
    [SerializeField, Min(0f)] private float musicLowPassSmoothSeconds = 0.2f;

    /// <summary>
    /// Grows when every pooled source is busy and never shrinks; null entries are skipped, not
    /// removed.
    /// </summary>
    private readonly List<AudioSource> sfxOneShotSources = new List<AudioSource>();
    /// <summary>
    /// Keyed by AudioSource instance id. Each play on a source bumps its counter, and a restore
    /// coroutine acts only if its token still equals the stored value.
    /// </summary>
    private readonly Dictionary<int, int> sfxPitchRestoreTokens = new Dictionary<int, int>();
    private readonly Dictionary<int, Coroutine> sfxPitchRestoreRoutines = new Dictionary<int, Coroutine>();
    /// <summary>
    /// Holds the pitch and spatial blend a source had before the first play that still has a
    /// restore pending; the entry is removed once the restore runs.
    /// </summary>
    private readonly Dictionary<int, (float pitch, float spatialBlend)> sfxSourceBaseSettings = new Dictionary<int, (float pitch, float spatialBlend)>();
    private bool subscribedToGameManager;
    private Coroutine musicFadeRoutine;
    private Coroutine musicTransitionRoutine;
    private string currentMusicTrackName;
    private AudioSource secondaryMusicSource;
    /// <summary>
    /// Points to whichever of musicSource (A) or secondaryMusicSource (B) carries the current
    /// track; only a finished crossfade or an immediate switch changes it.
    /// </summary>
    private AudioSource activeMusicSource;
    private AudioLowPassFilter musicLowPassA;
    private AudioLowPassFilter musicLowPassB;
    /// <summary>
    /// One smoothed cutoff drives both filters; the velocity is SmoothDamp's running state and is
    /// zeroed whenever the cutoff snaps.
    /// </summary>
    private float musicLowPassCurrentCutoff = 22000f;
    private float musicLowPassCutoffVelocity;
    private Coroutine voiceLineFinishedRoutine;
    /// <summary>
    /// Incremented on every cancel, so a finished-callback coroutine started for an earlier line
    /// sees a mismatch and raises nothing.
    /// </summary>
    private int voiceLinePlaybackId;

    /// <summary>
    /// Arguments are the entry name, its transcription and the expected duration in real-time
    /// seconds, which is 0 when the entry has no clip.
    /// </summary>
    public event Action<string, string, float> OnVoiceLinePlayed;
    public event Action<string> OnVoiceLineFinished;
    /// <summary>
    /// Static, so targets can register whether or not an instance exists yet; destroyed transforms
    /// are pruned in UpdateMusicProximityLowPass.
    /// </summary>
    private static readonly HashSet<Transform> musicLowPassTargets = new HashSet<Transform>();

    public bool MusicProximityLowPassEnabled => musicProximityLowPassEnabled;

    /// <summary>
    /// Enabling has no immediate effect here; the next Update turns the filters back on through
    /// SetMusicLowPassCutoff. With resetImmediately false, a disable still takes hold on the next
    /// Update, which also switches the filters off.
    /// </summary>
    public void SetMusicProximityLowPassEnabled(bool enabled, bool resetImmediately = true)
    {
        musicProximityLowPassEnabled = enabled;
        if (!enabled && resetImmediately)
        {
            EnsureMusicLowPassFilters();
            if (musicLowPassA != null)
            {
                musicLowPassA.enabled = false;
                musicLowPassA.cutoffFrequency = musicLowPassMaxCutoff;
            }

            if (musicLowPassB != null)
            {
                musicLowPassB.enabled = false;
                musicLowPassB.cutoffFrequency = musicLowPassMaxCutoff;
            }

            musicLowPassCurrentCutoff = musicLowPassMaxCutoff;
            musicLowPassCutoffVelocity = 0f;
        }
    }

    /// <summary>
    /// A HashSet, so registering the same transform twice stores it once and a single unregister
    /// removes it.
    /// </summary>
    public static void RegisterMusicLowPassTarget(Transform target)
    {
        if (target == null)
        {
            return;
        }

        musicLowPassTargets.Add(target);
    }

    public static void UnregisterMusicLowPassTarget(Transform target)
    {
        if (target == null)
        {
            return;
        }

        musicLowPassTargets.Remove(target);
    }

    /// <summary>
    /// An unassigned SFX source falls back to an AudioSource already on this object, or to a new
    /// one. A music source created here sits on this object, and EnsureDedicatedMusicSources then
    /// moves it to a child.
    /// </summary>
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        // The object outlives scene loads, which is why music is driven by sceneLoaded rather than
        // by per-scene setup.
        DontDestroyOnLoad(gameObject);

        if (sfxSource == null)
        {
            sfxSource = GetComponent<AudioSource>();
        }

        if (sfxSource == null)
        {
            sfxSource = gameObject.AddComponent<AudioSource>();
            sfxSource.playOnAwake = false;
            sfxSource.loop = false;
        }

        if (voiceSource == null)
        {
            voiceSource = gameObject.AddComponent<AudioSource>();
            voiceSource.playOnAwake = false;
            voiceSource.loop = false;
        }

        if (musicSource == null)
        {
            musicSource = gameObject.AddComponent<AudioSource>();
            musicSource.playOnAwake = false;
            musicSource.loop = true;
        }

        // Filters act on sources on their own GameObject, so keeping music on separate children
        // lets the low-pass affect music but not the SFX or voice sources on this object.
        EnsureDedicatedMusicSources();
        EnsureMusicLowPassFilters();

        if (activeMusicSource == null)
        {
            activeMusicSource = musicSource;
        }
    }

    private void OnEnable()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += HandleSceneLoaded;
        // GameManager may not exist yet; HandleSceneLoaded retries the subscription on every scene
        // load.
        TrySubscribeToGameManager();
    }

    private void Start()
    {
        // Covers the scene that is already active when this object starts; later scenes arrive
        // through HandleSceneLoaded.
        ApplyMusicForCurrentScene(immediate: false);
    }

    private void Update()
    {
        // Runs every frame, even with the proximity effect off, in which case it only keeps the
        // filters disabled.
        UpdateMusicProximityLowPass();
    }

    private void OnDisable()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= HandleSceneLoaded;
        UnsubscribeFromGameManager();

        // Stopping the pending callback here means OnVoiceLineFinished is not raised for a line
        // still playing when the object is disabled.
        if (voiceLineFinishedRoutine != null)
        {
            StopCoroutine(voiceLineFinishedRoutine);
            voiceLineFinishedRoutine = null;
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }

        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= HandleSceneLoaded;
        UnsubscribeFromGameManager();

        if (voiceLineFinishedRoutine != null)
        {
            StopCoroutine(voiceLineFinishedRoutine);
            voiceLineFinishedRoutine = null;
        }
    }

    private void CancelPendingVoiceLineFinished()
    {
        // Two guards together: StopCoroutine halts the tracked routine, and the id change makes
        // any routine still holding an older id exit without raising the event.
        voiceLinePlaybackId++;
        if (voiceLineFinishedRoutine != null)
        {
            StopCoroutine(voiceLineFinishedRoutine);
            voiceLineFinishedRoutine = null;
        }
    }

    private IEnumerator VoiceLineFinishedAfterRealtimeSeconds(int playbackId, string voiceLineName, float seconds)
    {
        // Real-time wait, so a time scale of 0 does not delay the finished event.
        if (seconds > 0f)
        {
            yield return new WaitForSecondsRealtime(seconds);
        }

        if (playbackId != voiceLinePlaybackId)
        {
            yield break;
        }

        // Reached only by the routine for the current line, so it never clears a reference that
        // belongs to a newer line.
        voiceLineFinishedRoutine = null;
        OnVoiceLineFinished?.Invoke(voiceLineName);
    }

    private void HandleSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        // Each load resets music to the menu or level track, so a victory or death track is
        // replaced when the next scene loads.
        TrySubscribeToGameManager();
        ApplyBaselineMusicForScene(scene.name, immediate: false);
    }

    private void TrySubscribeToGameManager()
    {
        // The flag prevents the handlers from being added twice when OnEnable and several scene
        // loads all call this.
        if (subscribedToGameManager)
        {
            return;
        }

        if (GameManager.Instance == null)
        {
            return;
        }

        GameManager.Instance.OnLevelLoad += HandleLevelLoad;
        GameManager.Instance.OnReachedGoal += HandleReachedGoal;
        GameManager.Instance.OnDeath += HandleDeath;
        subscribedToGameManager = true;
    }

    private void UnsubscribeFromGameManager()
    {
        if (!subscribedToGameManager)
        {
            return;
        }

        // If GameManager is already gone there is nothing to detach from, but the flag is still
        // cleared so a later subscribe can run.
        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnLevelLoad -= HandleLevelLoad;
            GameManager.Instance.OnReachedGoal -= HandleReachedGoal;
            GameManager.Instance.OnDeath -= HandleDeath;
        }

        subscribedToGameManager = false;
    }

    private void HandleLevelLoad(int levelIndex)
    {
        // The level index is ignored; the track is chosen from the active scene's name.
        ApplyMusicForCurrentScene(immediate: false);
    }

    private void HandleReachedGoal()
    {
        PlayMusicTrackByName(victoryTrackName, immediate: false);
    }

    private void HandleDeath(DeathType _)
    {
        PlayMusicTrackByName(deathTrackName, immediate: false);
    }

    private void ApplyMusicForCurrentScene(bool immediate)
    {
        var active = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
        ApplyBaselineMusicForScene(active.name, immediate);
    }

    private void ApplyBaselineMusicForScene(string sceneName, bool immediate)
    {
        // For example, a scene named "main menu" matches "Main Menu" and gets the menu track,
        // while "Level 1" gets the level track.
        bool isMainMenu = string.Equals(sceneName, mainMenuSceneName, StringComparison.OrdinalIgnoreCase);
        PlayMusicTrackByName(isMainMenu ? mainMenuTrackName : levelTrackName, immediate);
    }

    private void PlayMusicTrackByName(string trackName, bool immediate)
    {
        if (musicSource == null)
        {
            return;
        }

        // Runs before the name and library checks, so sources and filters exist even when the
        // request is rejected.
        EnsureDedicatedMusicSources();
        EnsureMusicLowPassFilters();

        if (string.IsNullOrWhiteSpace(trackName))
        {
            return;
        }

        if (library == null)
        {
            Debug.LogWarning($"AudioManager: No AudioLibrary assigned (requested MusicTrack '{trackName}').", this);
            return;
        }

        // Backwards compatible with older AudioLibrary versions that don't have music tracks.
        if (!TryGetMusicTrackClipAndVolume(library, trackName, out AudioClip clip, out float volume) || clip == null)
        {
            // Reached both when the lookup fails and when it reports success but returns no clip.
            Debug.LogWarning($"AudioManager: MusicTrack not found in library: '{trackName}'.", this);
            return;
        }

        // Trimmed so the name stored in currentMusicTrackName compares equal to later requests
        // that carry extra spaces.
        trackName = trackName.Trim();

        if (activeMusicSource == null)
        {
            activeMusicSource = musicSource;
        }

        musicSource.loop = true;
        if (secondaryMusicSource != null)
        {
            secondaryMusicSource.loop = true;
        }

        // Both currentMusicTrackName and activeMusicSource change only when a crossfade completes.
        // Asking for the incoming track in mid-fade therefore starts a new crossfade, which
        // restarts that clip from the beginning on the same incoming source.
        if (!string.Equals(currentMusicTrackName, trackName, StringComparison.OrdinalIgnoreCase) || activeMusicSource.clip != clip)
        {
            if (immediate || musicFadeSeconds <= 0f)
            {
                // The immediate path always ends on source A and silences B, whichever source was
                // active before.
                StopMusicRoutines();
                currentMusicTrackName = trackName;

                if (secondaryMusicSource != null)
                {
                    secondaryMusicSource.Stop();
                    secondaryMusicSource.volume = 0f;
                    secondaryMusicSource.clip = null;
                }

                activeMusicSource = musicSource;
                activeMusicSource.clip = clip;
                activeMusicSource.loop = true;
                activeMusicSource.volume = Mathf.Clamp01(volume);
                activeMusicSource.Play();
            }
            else
            {
                StopMusicRoutines();
                // Volume is clamped to 0..1 before the fade so the ramp target is a valid
                // AudioSource volume.
                musicTransitionRoutine = StartCoroutine(CrossfadeMusicRoutine(trackName, clip, Mathf.Clamp01(volume), musicFadeSeconds));
            }
        }
        else
        {
            // Same track already on the active source: it is not restarted, only resumed if
            // stopped and faded to the library volume.
            if (!activeMusicSource.isPlaying)
            {
                activeMusicSource.Play();
            }
            SetMusicVolume(volume, immediate);
        }
    }

    private void StopMusicRoutines()
    {
        // A crossfade stopped here leaves both sources at part volume; each caller then either
        // resets them or starts a new fade from those levels.
        if (musicFadeRoutine != null)
        {
            StopCoroutine(musicFadeRoutine);
            musicFadeRoutine = null;
        }

        if (musicTransitionRoutine != null)
        {
            StopCoroutine(musicTransitionRoutine);
            musicTransitionRoutine = null;
        }
    }

    /// <summary>
    /// Fades the active source out and the other source in over the same unscaled time. For
    /// example, with 0.25 s, a start volume of 0.8 and a target of 0.6, at t = 0.125 s p is 0.5, so
    /// the old source is at 0.4 and the new one at 0.3. Track name and active source are committed
    /// only at the end.
    /// </summary>
    private IEnumerator CrossfadeMusicRoutine(string trackName, AudioClip clip, float targetVolume, float fadeSeconds)
    {
        if (musicSource == null)
        {
            yield break;
        }

        EnsureDedicatedMusicSources();
        EnsureMusicLowPassFilters();

        if (activeMusicSource == null)
        {
            activeMusicSource = musicSource;
        }

        if (secondaryMusicSource == null)
        {
            yield break;
        }

        // Keeps the divisor above zero so p is always defined.
        fadeSeconds = Mathf.Max(0.0001f, fadeSeconds);

        AudioSource from = activeMusicSource;
        // Identity comparison picks whichever source is not currently active as the incoming one.
        AudioSource to = ReferenceEquals(from, musicSource) ? secondaryMusicSource : musicSource;

        if (to == null)
        {
            yield break;
        }

        float fromStartVolume = Mathf.Clamp01(from != null ? from.volume : 0f);
        // Stopping before the clip is assigned makes the incoming source start from the beginning
        // even if it was still playing.
        to.Stop();
        to.clip = clip;
        to.loop = true;
        to.volume = 0f;
        to.Play();

        float t = 0f;
        while (t < fadeSeconds)
        {
            t += Time.unscaledDeltaTime;
            float p = Mathf.Clamp01(t / fadeSeconds);

            if (from != null)
            {
                from.volume = Mathf.Lerp(fromStartVolume, 0f, p);
            }

            to.volume = Mathf.Lerp(0f, targetVolume, p);
            yield return null;
        }

        if (from != null)
        {
            from.volume = 0f;
            from.Stop();
        }

        to.volume = targetVolume;

        // Committed only after the fade, which is why a request made mid-fade still compares
        // against the old track.
        currentMusicTrackName = trackName;
        activeMusicSource = to;
        musicTransitionRoutine = null;
    }

    private void SetMusicVolume(float volume, bool immediate)
    {
        if (musicSource == null)
        {
            return;
        }

        volume = Mathf.Clamp01(volume);

        // Cancels an in-flight crossfade as well as a volume fade. A crossfade stopped this way
        // also stops its incoming source, so only the active track plays.
        if (musicTransitionRoutine != null && secondaryMusicSource != null)
        {
            (ReferenceEquals(activeMusicSource, musicSource) ? secondaryMusicSource : musicSource).Stop();
        }
        StopMusicRoutines();

        // Immediate mode and a zero fade length both set the volume at once and start no
        // coroutine.
        if (immediate || musicFadeSeconds <= 0f)
        {
            (activeMusicSource ?? musicSource).volume = volume;
            return;
        }

        musicFadeRoutine = StartCoroutine(FadeMusicVolumeRoutine(volume, musicFadeSeconds));
    }

    /// <summary>
    /// Fades whichever source is active when it starts, from that source's volume at that moment,
    /// over unscaled time.
    /// </summary>
    private IEnumerator FadeMusicVolumeRoutine(float targetVolume, float duration)
    {
        if (musicSource == null)
        {
            yield break;
        }

        AudioSource source = activeMusicSource ?? musicSource;
        float startVolume = source.volume;
        float t = 0f;
        duration = Mathf.Max(0.0001f, duration);

        while (t < duration)
        {
            t += Time.unscaledDeltaTime;
            float p = Mathf.Clamp01(t / duration);
            source.volume = Mathf.Lerp(startVolume, targetVolume, p);
            yield return null;
        }

        source.volume = targetVolume;
        musicFadeRoutine = null;
    }

    /// <summary>
    /// Copies routing and 3D settings only; clip, volume, loop and playOnAwake are left for the
    /// caller to set.
    /// </summary>
    private static void CopyMusicSourceSettings(AudioSource from, AudioSource to)
    {
        if (from == null || to == null)
        {
            return;
        }

        to.outputAudioMixerGroup = from.outputAudioMixerGroup;
        to.priority = from.priority;
        to.pitch = from.pitch;
        to.panStereo = from.panStereo;
        to.spatialBlend = from.spatialBlend;
        to.reverbZoneMix = from.reverbZoneMix;
        to.dopplerLevel = from.dopplerLevel;
        to.spread = from.spread;
        to.rolloffMode = from.rolloffMode;
        to.minDistance = from.minDistance;
        to.maxDistance = from.maxDistance;
        to.bypassEffects = from.bypassEffects;
        to.bypassListenerEffects = from.bypassListenerEffects;
        to.bypassReverbZones = from.bypassReverbZones;
        to.mute = from.mute;
    }

    /// <summary>
    /// If the music source sits on this object, it is replaced by a child "Music Source A" with the
    /// same settings and volume, and the old component is destroyed. B is created, or moved off
    /// this object the same way. Once both sources live on children, later calls change nothing.
    /// </summary>
    private void EnsureDedicatedMusicSources()
    {
        if (musicSource != null && musicSource.gameObject == gameObject)
        {
            AudioSource oldMusic = musicSource;
            GameObject musicObj = new GameObject("Music Source A");
            musicObj.transform.SetParent(transform, false);
            musicSource = musicObj.AddComponent<AudioSource>();
            CopyMusicSourceSettings(oldMusic, musicSource);
            musicSource.playOnAwake = false;
            musicSource.loop = true;
            musicSource.volume = oldMusic.volume;

            if (oldMusic != null)
            {
                Destroy(oldMusic);
            }
        }

        if (secondaryMusicSource == null)
        {
            GameObject secondaryObj = new GameObject("Music Source B");
            secondaryObj.transform.SetParent(transform, false);
            secondaryMusicSource = secondaryObj.AddComponent<AudioSource>();
            CopyMusicSourceSettings(musicSource, secondaryMusicSource);
            secondaryMusicSource.playOnAwake = false;
            secondaryMusicSource.loop = true;
            secondaryMusicSource.volume = 0f;
        }
        else if (secondaryMusicSource.gameObject == gameObject)
        {
            AudioSource oldSecondary = secondaryMusicSource;
            GameObject secondaryObj = new GameObject("Music Source B");
            secondaryObj.transform.SetParent(transform, false);
            secondaryMusicSource = secondaryObj.AddComponent<AudioSource>();
            CopyMusicSourceSettings(musicSource, secondaryMusicSource);
            secondaryMusicSource.playOnAwake = false;
            secondaryMusicSource.loop = true;
            secondaryMusicSource.volume = oldSecondary.volume;

            if (oldSecondary != null)
            {
                Destroy(oldSecondary);
            }
        }

        if (activeMusicSource == null)
        {
            activeMusicSource = musicSource;
        }
    }

    /// <summary>
    /// An existing filter is reused before a new one is added. The references are cached, so later
    /// calls return early once both are set.
    /// </summary>
    private void EnsureMusicLowPassFilters()
    {
        if (musicSource != null)
        {
            if (musicLowPassA == null)
            {
                musicLowPassA = musicSource.GetComponent<AudioLowPassFilter>();
            }

            if (musicLowPassA == null)
            {
                musicLowPassA = musicSource.gameObject.AddComponent<AudioLowPassFilter>();
            }
        }

        if (secondaryMusicSource != null)
        {
            if (musicLowPassB == null)
            {
                musicLowPassB = secondaryMusicSource.GetComponent<AudioLowPassFilter>();
            }

            if (musicLowPassB == null)
            {
                musicLowPassB = secondaryMusicSource.gameObject.AddComponent<AudioLowPassFilter>();
            }
        }
    }

    private void UpdateMusicProximityLowPass()
    {
        if (musicSource == null)
        {
            return;
        }

        // Disabled: filters stay off every frame and the cutoff is reset to the maximum, so
        // enabling later starts from an open filter.
        if (!musicProximityLowPassEnabled)
        {
            EnsureMusicLowPassFilters();
            if (musicLowPassA != null)
            {
                musicLowPassA.enabled = false;
            }

            if (musicLowPassB != null)
            {
                musicLowPassB.enabled = false;
            }

            musicLowPassCurrentCutoff = musicLowPassMaxCutoff;
            musicLowPassCutoffVelocity = 0f;
            return;
        }

        var playerInstance = PlayerCharacterController.Instance;
        if (playerInstance == null)
        {
            // With no player the filter eases back to the maximum cutoff rather than snapping.
            SetMusicLowPassCutoff(musicLowPassMaxCutoff, immediate: false);
            return;
        }

        float nearestDistanceSqr = float.PositiveInfinity;
        Transform nearestTarget = null;

        if (musicLowPassTargets.Count > 0)
        {
            Vector3 playerPosition = playerInstance.transform.position;
            // Null entries are gathered and removed after the loop, because a HashSet cannot be
            // changed while it is being enumerated; a destroyed Transform compares equal to null.
            List<Transform> staleTargets = null;
            foreach (var target in musicLowPassTargets)
            {
                if (target == null)
                {
                    staleTargets ??= new List<Transform>();
                    staleTargets.Add(target);
                    continue;
                }

                // Squared distances avoid a square root per target; only the nearest one is rooted
                // below.
                float distanceSqr = (target.position - playerPosition).sqrMagnitude;
                if (distanceSqr < nearestDistanceSqr)
                {
                    nearestDistanceSqr = distanceSqr;
                    nearestTarget = target;
                }
            }

            if (staleTargets != null)
            {
                for (int i = 0; i < staleTargets.Count; i++)
                {
                    musicLowPassTargets.Remove(staleTargets[i]);
                }
            }
        }

        // An empty target set leaves the distance at infinity and the cutoff eases to the maximum.
        if (nearestTarget == null || float.IsInfinity(nearestDistanceSqr))
        {
            SetMusicLowPassCutoff(musicLowPassMaxCutoff, immediate: false);
            return;
        }

        float fullRange = Mathf.Max(0f, musicProximityFullEffectDistance);
        // The small offset keeps the range above zero when both distances are set equal, so
        // InverseLerp has a span.
        float maxRange = Mathf.Max(fullRange + 0.0001f, musicProximityMaxDistance);
        float distance = Mathf.Sqrt(nearestDistanceSqr);
        float proximity = 1f - Mathf.InverseLerp(fullRange, maxRange, distance);
        // With full 1.5, max 6 and distance 3.75, InverseLerp gives (3.75 - 1.5) / 4.5 = 0.5,
        // proximity 0.5, and a cutoff of 11400 between 22000 and 800. At 1.5 or less it is 800; at
        // 6 or more it is 22000.
        float targetCutoff = Mathf.Lerp(musicLowPassMaxCutoff, musicLowPassMinCutoff, Mathf.Clamp01(proximity));
        SetMusicLowPassCutoff(targetCutoff, immediate: false);
    }

    private void SetMusicLowPassCutoff(float targetCutoff, bool immediate)
    {
        EnsureMusicLowPassFilters();

        // Clamped to the same 10..22000 range as the inspector fields.
        targetCutoff = Mathf.Clamp(targetCutoff, 10f, 22000f);
        // Scaled time: with a time scale of 0, dt is 0 and the cutoff snaps to its target instead
        // of smoothing.
        float dt = Time.deltaTime;

        if (immediate || musicLowPassSmoothSeconds <= 0f || dt <= 0f)
        {
            musicLowPassCurrentCutoff = targetCutoff;
            musicLowPassCutoffVelocity = 0f;
        }
        else
        {
            musicLowPassCurrentCutoff = Mathf.SmoothDamp(
                musicLowPassCurrentCutoff,
                targetCutoff,
                ref musicLowPassCutoffVelocity,
                musicLowPassSmoothSeconds
                );
        }

        if (musicLowPassA != null)
        {
            // Filters are switched on here, so re-enabling the proximity effect restores filtering
            // on the next frame.
            musicLowPassA.enabled = true;
            musicLowPassA.cutoffFrequency = musicLowPassCurrentCutoff;
        }

        if (musicLowPassB != null)
        {
            musicLowPassB.enabled = true;
            musicLowPassB.cutoffFrequency = musicLowPassCurrentCutoff;
        }
    }

    public void PlaySfx(string sfxName)
    {
        PlaySfx(sfxName, source: null, volumeScale: 1f);
    }

    public void PlaySfx(string sfxName, float volumeScale = 1f)
    {
        PlaySfx(sfxName, source: null, volumeScale);
    }

    /// <summary>
    /// With no source given, a pooled idle source is used. A given source is also switched to fully
    /// 3D until the restore.
    /// </summary>
    public void PlaySfx(string sfxName, AudioSource source, float volumeScale = 1f)
    {
        if (library == null)
        {
            Debug.LogWarning($"AudioManager: No AudioLibrary assigned (requested SFX '{sfxName}').", this);
            return;
        }

        if (!library.TryGetSfxSettings(sfxName, out AudioClip clip, out float volume, out bool randomPitch) || clip == null)
        {
            Debug.LogWarning($"AudioManager: SFX not found in library: '{sfxName}'.", this);
            return;
        }

        // The caller's source takes priority; otherwise a pooled one is used, which needs the SFX
        // source to exist for its settings.
        AudioSource target = source != null ? source : GetSfxOneShotSourceOrWarn();
        if (target == null)
        {
            return;
        }

        Debug.Log($"AudioManager: SFX played: '{sfxName}'.", this);

        // For example, a library volume of 0.8 and a scale of 0.5 give 0.4; negative values count
        // as 0.
        float finalVolume = Mathf.Max(0f, volume) * Mathf.Max(0f, volumeScale);

        // Pitch and spatial blend are changed on a shared source, so the original values are
        // captured here and restored after the clip ends. While an earlier play's restore is still
        // pending, the source carries that play's values, so the ones it recorded are the base.
        if (!sfxSourceBaseSettings.TryGetValue(target.GetInstanceID(), out var baseSettings))
        {
            baseSettings = (target.pitch, target.spatialBlend);
        }
        float basePitch = baseSettings.pitch;
        float baseSpatialBlend = baseSettings.spatialBlend;
        if (source != null)
        {
            // Match 3D positional behavior for moving objects, while keeping pitch/perf unchanged.
            target.spatialBlend = 1f;
        }

        // For example, a base pitch of 1 and a multiplier of 1.25 give 1.25, so a 2 s clip
        // restores after 1.6 s.
        float pitchMultiplier = randomPitch ? UnityEngine.Random.Range(0.6f, 1.4f) : 1f;
        float playbackPitch = basePitch * pitchMultiplier;

        target.pitch = playbackPitch;
        target.PlayOneShot(clip, finalVolume);

        float absPitch = Mathf.Abs(playbackPitch);
        // Playback length scales inversely with pitch; near-zero pitch falls back to the clip
        // length to avoid dividing by almost zero.
        float playbackSeconds = absPitch > 0.0001f ? (clip.length / absPitch) : clip.length;
        ScheduleSfxSourceRestore(target, basePitch, baseSpatialBlend, playbackSeconds);
    }

    private AudioSource GetSfxOneShotSourceOrWarn()
    {
        if (sfxSource == null)
        {
            Debug.LogWarning("AudioManager: No SFX AudioSource assigned.", this);
            return null;
        }

        return GetSfxOneShotSource();
    }

    private void ScheduleSfxSourceRestore(AudioSource source, float basePitch, float baseSpatialBlend, float playbackSeconds)
    {
        // A destroyed or missing source has nothing to restore, so no token or base values are
        // recorded for it.
        if (source == null)
        {
            return;
        }

        // Tokens are per source. Each new play on the same source invalidates the previous
        // restore; the base values stay recorded until a restore gives them back.
        int sourceId = source.GetInstanceID();
        sfxSourceBaseSettings[sourceId] = (basePitch, baseSpatialBlend);
        int nextToken = 1;
        if (sfxPitchRestoreTokens.TryGetValue(sourceId, out int currentToken))
        {
            nextToken = currentToken + 1;
        }
        sfxPitchRestoreTokens[sourceId] = nextToken;

        if (sfxPitchRestoreRoutines.TryGetValue(sourceId, out Coroutine existingRoutine) && existingRoutine != null)
        {
            StopCoroutine(existingRoutine);
        }

        // A zero-length clip restores the base values at once and clears the entries, so no
        // coroutine is left holding them.
        if (playbackSeconds <= 0f)
        {
            source.pitch = basePitch;
            source.spatialBlend = baseSpatialBlend;
            sfxPitchRestoreRoutines.Remove(sourceId);
            sfxSourceBaseSettings.Remove(sourceId);
            return;
        }

        sfxPitchRestoreRoutines[sourceId] = StartCoroutine(
            RestoreSfxSourceAfter(sourceId, nextToken, source, basePitch, baseSpatialBlend, playbackSeconds)
        );
    }

    private IEnumerator RestoreSfxSourceAfter(
        int sourceId,
        int token,
        AudioSource source,
        float basePitch,
        float baseSpatialBlend,
        float seconds)
    {
        // Real-time wait, matching the duration computed from clip length and pitch.
        if (seconds > 0f)
        {
            yield return new WaitForSecondsRealtime(seconds);
        }

        // A source destroyed during the wait is left alone.
        if (source == null)
        {
            yield break;
        }

        // A newer play on the same source has replaced this token, so that play's restore will put
        // the base values back instead.
        if (!sfxPitchRestoreTokens.TryGetValue(sourceId, out int currentToken) || currentToken != token)
        {
            yield break;
        }

        source.pitch = basePitch;
        source.spatialBlend = baseSpatialBlend;
        sfxPitchRestoreRoutines.Remove(sourceId);
        sfxSourceBaseSettings.Remove(sourceId);
    }

    /// <summary>
    /// Returns the first non-null idle source in the pool, otherwise adds a new child. The new
    /// source copies routing and 3D settings from the SFX source but keeps the default pitch, and
    /// its name is numbered from the pool size.
    /// </summary>
    private AudioSource GetSfxOneShotSource()
    {
        for (int i = 0; i < sfxOneShotSources.Count; i++)
        {
            AudioSource existing = sfxOneShotSources[i];
            if (existing == null)
            {
                continue;
            }

            if (!existing.isPlaying)
            {
                return existing;
            }
        }

        GameObject obj = new GameObject($"SFX OneShot {sfxOneShotSources.Count + 1}");
        obj.transform.SetParent(transform, false);

        var created = obj.AddComponent<AudioSource>();
        created.playOnAwake = false;
        created.loop = false;
        created.volume = 1f;
        if (sfxSource != null)
        {
            created.outputAudioMixerGroup = sfxSource.outputAudioMixerGroup;
            created.spatialBlend = sfxSource.spatialBlend;
            created.priority = sfxSource.priority;
            created.panStereo = sfxSource.panStereo;
            created.reverbZoneMix = sfxSource.reverbZoneMix;
            created.dopplerLevel = sfxSource.dopplerLevel;
            created.spread = sfxSource.spread;
            created.rolloffMode = sfxSource.rolloffMode;
            created.minDistance = sfxSource.minDistance;
            created.maxDistance = sfxSource.maxDistance;
        }

        sfxOneShotSources.Add(created);
        return created;
    }

    /// <summary>
    /// Replaces any line in progress, plays the new clip at volumeScale and schedules the finished
    /// event from clip length and voice pitch. An entry with no clip still raises OnVoiceLinePlayed
    /// with duration 0 but never raises OnVoiceLineFinished.
    /// </summary>
    public void PlayVoiceLine(string voiceLineName, float volumeScale = 1f)
    {
        if (voiceSource == null)
        {
            Debug.LogWarning("AudioManager: No Voice AudioSource assigned.", this);
            return;
        }

        if (library == null)
        {
            Debug.LogWarning($"AudioManager: No AudioLibrary assigned (requested VoiceLine '{voiceLineName}').", this);
            return;
        }

        if (!library.TryGetVoiceLine(voiceLineName, out AudioLibrary.VoiceLineEntry entry) || entry == null)
        {
            Debug.LogWarning($"AudioManager: VoiceLine not found in library: '{voiceLineName}'.", this);
            return;
        }

        float clipLength = 0f;
        float finishesInRealtimeSeconds = 0f;
        if (entry.clip != null)
        {
            clipLength = Mathf.Max(0f, entry.clip.length);

            // Cancel any pending completion callback from the previous line.
            CancelPendingVoiceLineFinished();

            // Stop any current playback on this source first so callers can "replace" voice.
            voiceSource.Stop();
            voiceSource.PlayOneShot(entry.clip, volumeScale);

            float absPitch = Mathf.Abs(voiceSource.pitch);
            // For example, a 3 s clip at pitch 1.5 finishes in 2 s.
            finishesInRealtimeSeconds = absPitch > 0.0001f ? (clipLength / absPitch) : clipLength;

            // Read after the cancel has incremented the id, so this routine holds the newest
            // value.
            int playbackId = voiceLinePlaybackId;
            voiceLineFinishedRoutine = StartCoroutine(
                VoiceLineFinishedAfterRealtimeSeconds(playbackId, entry.name, finishesInRealtimeSeconds)
                );
        }

        // Raised after the coroutine starts. When the duration is 0 that coroutine runs without
        // waiting, so OnVoiceLineFinished fires before this event.
        OnVoiceLinePlayed?.Invoke(entry.name, entry.transcription, finishesInRealtimeSeconds);
    }

    // Optional backwards-compat to avoid breaking old calls.
    [Obsolete("Use PlaySfx or PlayVoiceLine instead.")]
    public void PlayByName(string clipName)
    {
        // A name found among SFX plays as SFX; anything else goes to PlayVoiceLine, which logs a
        // warning if it is not a voice line either.
        if (library != null && library.TryGetSfxClip(clipName, out _))
        {
            PlaySfx(clipName);
            return;
        }

        PlayVoiceLine(clipName);
    }

    /// <summary>
    /// Looks up a track by reflection. It prefers a public instance method taking a string plus out
    /// AudioClip and out float, then falls back to a private instance field musicTracks holding a
    /// list. Volume stays 1 when no float volume is found, and any exception counts as not found.
    /// </summary>
    private static bool TryGetMusicTrackClipAndVolume(AudioLibrary audioLibrary, string trackName, out AudioClip clip, out float volume)
    {
        clip = null;
        volume = 1f;

        if (audioLibrary == null)
        {
            return false;
        }

        if (string.IsNullOrWhiteSpace(trackName))
        {
            return false;
        }

        trackName = trackName.Trim();

        // Prefer a dedicated method if the AudioLibrary provides it.
        try
        {
            var t = audioLibrary.GetType();
            var method = t.GetMethod(
                "TryGetMusicTrackClipAndVolume",
                BindingFlags.Instance | BindingFlags.Public,
                null,
                new Type[] { typeof(string), typeof(AudioClip).MakeByRefType(), typeof(float).MakeByRefType() },
                null
            );

            if (method != null)
            {
                // After Invoke, slots 1 and 2 of this array hold the method's out values, which
                // are read back into clip and volume.
                object[] args = new object[] { trackName, null, 1f };
                bool ok = (bool)method.Invoke(audioLibrary, args);
                clip = args[1] as AudioClip;
                if (args[2] is float v)
                {
                    volume = v;
                }
                return ok && clip != null;
            }

            // Fallback: try a field named `musicTracks` (entries with name + clip + volume)
            // without requiring a specific struct type.
            var field = t.GetField("musicTracks", BindingFlags.Instance | BindingFlags.NonPublic);
            if (field == null)
            {
                return false;
            }

            var list = field.GetValue(audioLibrary) as System.Collections.IList;
            if (list == null)
            {
                return false;
            }

            for (int i = 0; i < list.Count; i++)
            {
                object entry = list[i];
                if (entry == null)
                {
                    continue;
                }

                Type et = entry.GetType();
                // Fields are looked up on each entry's own type, public or private, so any entry
                // type with these field names works; a missing clip field yields a null clip.
                var nameField = et.GetField("name", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var clipField = et.GetField("clip", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var volField = et.GetField("volume", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                string entryName = nameField?.GetValue(entry) as string;
                if (string.IsNullOrWhiteSpace(entryName))
                {
                    continue;
                }

                // Names are compared trimmed and ignoring case, so " victorytrack " matches
                // "VictoryTrack".
                if (!string.Equals(entryName.Trim(), trackName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                clip = clipField?.GetValue(entry) as AudioClip;
                if (volField?.GetValue(entry) is float v)
                {
                    volume = v;
                }

                // The first matching name decides the result; a later entry with the same name is
                // never checked, even when this one has no clip.
                return clip != null;
            }
        }
        catch
        {
            // Any reflection failure is reported as not found, and PlayMusicTrackByName then logs
            // its warning.
            return false;
        }

        // Reached when the list holds no entry with a matching name.
        return false;
    }
}

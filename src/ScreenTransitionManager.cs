/*
 * Plays an out clip, optionally loads a scene while the screen is covered, then plays an in clip
 * and hides the visuals, all inside one coroutine per request. If no instance exists, the static
 * accessors create one, and it survives scene loads on its own object or on a chosen parent. The
 * scene load is held back until it reports 0.9 progress and is then allowed to activate, and
 * TransitionOutFinished fires between the out clip and the load. With no video player, each clip
 * is waited out for its length divided by its clamped speed.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;

/// <summary>
/// Global screen transition manager singleton.
/// It can keep a parent object alive between scenes and expose scene-loading transition helpers.
/// </summary>
public class ScreenTransitionManager : MonoBehaviour
{
    [Header("Transition Settings")]
    [SerializeField]
    [Tooltip("Transition visuals root (video/image/renderer). Kept disabled until StartTransition is called")]
    private GameObject transitionVisuals;

    [SerializeField]
    [Tooltip("Optional VideoPlayer for the transition visuals")]
    private VideoPlayer transitionVideoPlayer;

    [SerializeField]
    [Tooltip("Transition out clip (plays first)")]
    private VideoClip transitionOutClip;

    [SerializeField]
    [Tooltip("Playback speed multiplier for the transition out clip (1 = normal)")]
    private float transitionOutSpeed = 1f;

    [SerializeField]
    [Tooltip("Transition in clip (plays last)")]
    private VideoClip transitionInClip;

    [SerializeField]
    [Tooltip("Playback speed multiplier for the transition in clip (1 = normal)")]
    private float transitionInSpeed = 1f;

    public event Action TransitionOutFinished;

    public float TransitionOutDurationSeconds
    {
        get
        {
            if (transitionOutClip == null)
            {
                return 0f;
            }

            // Clamped the same way as in PlayTransitionClip so this matches the actual wait: a 3
            // second clip at speed 2 gives 1.5, and speed 0 is treated as 0.01, giving 300.
            float speed = Mathf.Clamp(transitionOutSpeed, 0.01f, 10f);
            return (float)transitionOutClip.length / speed;
        }
    }

    [SerializeField] private GameObject parentObjectToKeepAlive;

    private static ScreenTransitionManager instance;

    public static ScreenTransitionManager Instance
    {
        get
        {
            // Reading Instance builds a manager object when none exists yet.
            EnsureInstanceExists();
            return instance;
        }
    }

    private Coroutine transitionRoutine;
    private AsyncOperation heldSceneLoad;
    private VideoPlayer.EventHandler clipFinishedHandler;

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;

        // Unity keeps only root objects across loads, and a kept parent carries this manager with
        // it.
        if (parentObjectToKeepAlive != null)
        {
            DontDestroyOnLoad(parentObjectToKeepAlive);
        }
        else
        {
            DontDestroyOnLoad(gameObject);
        }

        // Visuals stay hidden until a transition starts.
        SetTransitionVisualsVisible(false);

        if (transitionVideoPlayer != null)
        {
            // The player is driven only from code here; skipOnDrop lets a slow frame rate drop
            // frames instead of slowing the clip.
            transitionVideoPlayer.playOnAwake = false;
            transitionVideoPlayer.waitForFirstFrame = true;
            transitionVideoPlayer.skipOnDrop = true;
        }
    }

    private void OnEnable()
    {
        SetTransitionVisualsVisible(false);
    }

    private void OnDisable()
    {
        if (transitionRoutine != null)
        {
            StopCoroutine(transitionRoutine);
            transitionRoutine = null;
        }
    }

    private void OnDestroy()
    {
        // Clearing the static field lets the next Instance access build a fresh manager.
        if (instance == this)
        {
            instance = null;
        }
    }

    public void StartTransition()
    {
        // With no scene given, the out clip and in clip play back to back.
        StartTransitionInternal(null, null, LoadSceneMode.Single);
    }

    public void StartTransition(string sceneName, LoadSceneMode loadSceneMode = LoadSceneMode.Single)
    {
        StartTransitionInternal(sceneName, null, loadSceneMode);
    }

    public void StartTransition(int sceneBuildIndex, LoadSceneMode loadSceneMode = LoadSceneMode.Single)
    {
        StartTransitionInternal(null, sceneBuildIndex, loadSceneMode);
    }

    public static void TransitionToScene(string sceneName, LoadSceneMode loadSceneMode = LoadSceneMode.Single)
    {
        EnsureInstanceExists();
        Instance.StartTransition(sceneName, loadSceneMode);
    }

    public static void TransitionToScene(int sceneBuildIndex, LoadSceneMode loadSceneMode = LoadSceneMode.Single)
    {
        EnsureInstanceExists();
        Instance.StartTransition(sceneBuildIndex, loadSceneMode);
    }

    private static void EnsureInstanceExists()
    {
        if (instance != null)
        {
            return;
        }

        var managerObject = new GameObject("ScreenTransitionManager");
        // Awake and OnEnable run at SetActive(true), once the component exists; a manager made
        // this way has no visuals, player or clips, so its transitions only perform the scene
        // load.
        managerObject.SetActive(false);
        managerObject.AddComponent<ScreenTransitionManager>();
        managerObject.SetActive(true);
    }

    private void StartTransitionInternal(string sceneName, int? sceneBuildIndex, LoadSceneMode loadSceneMode)
    {
        // A new request cancels the running transition; its scene load, if already started, still
        // goes on, as the activation it held back is allowed.
        if (transitionRoutine != null)
        {
            StopCoroutine(transitionRoutine);
            if (heldSceneLoad != null) heldSceneLoad.allowSceneActivation = true;
        }

        SetTransitionVisualsVisible(true);
        transitionRoutine = StartCoroutine(CallTransitionDelayed(sceneName, sceneBuildIndex, loadSceneMode));
    }

    private IEnumerator CallTransitionDelayed(string sceneName, int? sceneBuildIndex, LoadSceneMode loadSceneMode)
    {
        yield return PlayTransitionClip(transitionOutClip, transitionOutSpeed, markAsTransitionOut: true);

        TransitionOutFinished?.Invoke();

        AsyncOperation sceneLoad = null;

        // A non-blank name takes precedence over the build index; with neither, no scene is
        // loaded.
        if (!string.IsNullOrWhiteSpace(sceneName))
        {
            sceneLoad = SceneManager.LoadSceneAsync(sceneName, loadSceneMode);
        }
        else if (sceneBuildIndex.HasValue)
        {
            sceneLoad = SceneManager.LoadSceneAsync(sceneBuildIndex.Value, loadSceneMode);
        }

        if (sceneLoad != null)
        {
            sceneLoad.allowSceneActivation = false;
            heldSceneLoad = sceneLoad;

            // An async load with activation held back stops at 0.9 progress, which marks the point
            // where the scene is ready to activate.
            while (sceneLoad.progress < 0.9f)
            {
                yield return null;
            }

            sceneLoad.allowSceneActivation = true;

            while (!sceneLoad.isDone)
            {
                yield return null;
            }
        }

        // The in clip plays only after the new scene is fully active.
        yield return PlayTransitionClip(transitionInClip, transitionInSpeed, markAsTransitionOut: false);

        SetTransitionVisualsVisible(false);
    }

    private void SetTransitionVisualsVisible(bool visible)
    {
        if (transitionVisuals != null)
        {
            transitionVisuals.SetActive(visible);
        }

        if (transitionVideoPlayer != null)
        {
            if (!visible)
            {
                // Stopping before disabling the player clears the last frame and halts playback.
                transitionVideoPlayer.Stop();
                transitionVideoPlayer.enabled = false;
            }
            else
            {
                transitionVideoPlayer.enabled = true;
            }
        }
    }

    private IEnumerator PlayTransitionClip(VideoClip clip, float speedMultiplier, bool markAsTransitionOut)
    {
        if (clip == null)
        {
            yield break;
        }

        // Speeds are limited to 0.01..10, so a speed of 0 or a negative one plays at 0.01.
        float normalizedSpeed = Mathf.Clamp(speedMultiplier, 0.01f, 10f);

        if (transitionVideoPlayer == null)
        {
            float duration = (float)clip.length / normalizedSpeed;
            yield return new WaitForSeconds(duration);
            yield break;
        }

        transitionVideoPlayer.playbackSpeed = normalizedSpeed;
        transitionVideoPlayer.clip = clip;
        transitionVideoPlayer.isLooping = false;
        transitionVideoPlayer.time = 0;
        transitionVideoPlayer.Prepare();

        // Playback waits for preparation so the first frame is ready before Play is called.
        while (!transitionVideoPlayer.isPrepared)
        {
            yield return null;
        }

        bool finished = false;

        // Completion comes from the non-looping clip reaching its end; the handler is removed
        // afterwards, or by the next clip when a cancelled transition left it, so it does not pile
        // up across transitions.
        transitionVideoPlayer.loopPointReached -= clipFinishedHandler;
        clipFinishedHandler = delegate (VideoPlayer vp) { finished = true; };
        transitionVideoPlayer.loopPointReached += clipFinishedHandler;

        transitionVideoPlayer.Play();

        while (!finished)
        {
            yield return null;
        }

        transitionVideoPlayer.loopPointReached -= clipFinishedHandler;
        // Speed goes back to 1 so later use of the player is not left at the clip's multiplier.
        transitionVideoPlayer.playbackSpeed = 1f;
    }
}

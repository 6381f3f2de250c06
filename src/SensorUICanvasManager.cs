/*
 * Keeps a single canvas manager that shows one sensor screen from navigationBar at full size and
 * the other active ones as minimized thumbnails. SetFullScreenSensor moves the focused entry under
 * HightlightSensorParent at maximizedRes and returns the other active entries to SensorUIParent at
 * minimizedRes. Tab cycles the focus through FocusNextAvailableSensor. UpdateSetup picks a new
 * focus when the current one is no longer an active member of the list. currentFocusObj is the
 * state all of these share.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

/// <summary>
/// Runs before default-order scripts, so Instance is assigned before their Awake and OnEnable run.
/// </summary>
[DefaultExecutionOrder(-2)]
[RequireComponent(typeof(Canvas))]
public class SensorUICanvasManager : MonoBehaviour
    {
        [Header("References")]
        public Canvas canvas;
        [Tooltip("The rect transform under which we parent the sensor UI objects")]
        public Transform SensorUIParent;
        public Transform HightlightSensorParent;

        [Tooltip("Optional parent for non-fullscreen runtime sensor UIs (e.g., 'RuntimeSensorParent').")]
        public Transform RuntimeSensorUIParent;

        private GameObject currentFocusObj;

        // Singleton pattern, we only need one UI manager at a time.
        public static SensorUICanvasManager Instance;


        void Awake()
        {
            // A second manager destroys its own GameObject and leaves Instance pointing at the
            // first one.
            if (Instance != null && Instance != this)
            {
                Destroy (gameObject);
                return;
            }

            Instance = this;

            // Get the canvas component
            canvas = GetComponent<Canvas>();

            // if this is empty, parent all sensor UIs to the canvas
            if (SensorUIParent == null)
            {
                SensorUIParent = canvas.transform; // default to the canvas
            }
        }

        /// <summary>
        /// Repeats the Awake setup so Instance is assigned again whenever this manager is
        /// re-enabled.
        /// </summary>
        void OnEnable()
        {
            if (Instance != null && Instance != this)
            {
                Destroy (gameObject);
                return;
            }

            Instance = this;

            // Get the canvas component
            canvas = GetComponent<Canvas>();

            // if this is empty, parent all sensor UIs to the canvas
            if (SensorUIParent == null)
            {
                SensorUIParent = canvas.transform; // default to the canvas
            }
        }
        [Header("Screen switching")]
        public Vector2 minimizedRes = new Vector2(192, 108);
        public Vector2 maximizedRes = new Vector2(1920, 1080);

        public List<GameObject> navigationBar = new List<GameObject>();

        public void SetFullScreenSensor(GameObject focus, bool playWoosh = true)
        {
            if (focus == null)
            {
                return;
            }

            // Woosh plays only on a real change of focus, so refocusing the current screen is
            // silent.
            bool focusChanged = (currentFocusObj != focus);
            if (playWoosh && focusChanged && AudioManager.Instance != null)
            {
                AudioManager.Instance.PlaySfx("Woosh");
            }
            currentFocusObj = focus;
            foreach (var screen in navigationBar)
            {
                // Null or inactive entries are skipped and keep their current parent and size.
                if (screen == null || !screen.activeSelf)
                {
                    continue;
                }

                RectTransform RT = screen.GetComponent<RectTransform>();
                if (RT == null)
                {
                    continue;
                }

                if (screen == focus)
                {
                    // Passing false keeps local values on reparenting; the position is then set to
                    // half of maximizedRes, (960, 540) with the defaults.
                    screen.transform.SetParent(HightlightSensorParent, false);
                    RT.sizeDelta = maximizedRes;
                    RT.position = maximizedRes / 2;
                    // The focused screen hides its Border child, while every thumbnail shows its
                    // own.
                    RT.transform.Find("Border").gameObject.SetActive(false);
                }
                else
                {
                    // Thumbnails only get a new size; their position is left as it was.
                    screen.transform.SetParent(SensorUIParent, false);
                    RT.sizeDelta = minimizedRes;
                    RT.transform.Find("Border").gameObject.SetActive(true);
                }
            }
        
        }
        public void UpdateSetup() 
        { 

            // If the focus no longer points to a live, active object in the bar, try next/alive
            if (currentFocusObj != null && currentFocusObj.activeSelf && navigationBar != null && navigationBar.Contains(currentFocusObj))
            {
                return;
            }

            // Move old focus back to parent if it still exists
            if (currentFocusObj != null)
            {
                // The old focus is shrunk back even when it was deactivated or removed from the
                // list, so it does not stay full size under the highlight parent.
                RectTransform oldRT = currentFocusObj.GetComponent<RectTransform>();
                currentFocusObj.transform.SetParent(SensorUIParent, false);
                if (oldRT != null)
                {
                    oldRT.sizeDelta = minimizedRes;
                }
                Transform b = currentFocusObj.transform.Find("Border");
                if (b != null)
                    b.gameObject.SetActive(true);
            }
           
            // We removed the focused sensor, so we need to pick a new one
               
            currentFocusObj = null;

            // Try the first item first
            if (navigationBar.Count > 0 && navigationBar[0] != null && navigationBar[0].activeSelf)
            {
                SetFullScreenSensor(navigationBar[0], false);
                return;
            }

            // Else scan for the first active non-null entry
            foreach (var obj in navigationBar)
            {
                if (obj != null && obj.activeSelf)
                {
                    SetFullScreenSensor(obj, false);
                    break;
                }
            }
        }
        
        private void Update()
        {
            // Keyboard.current is null when no keyboard is present.
            if (Keyboard.current != null)
            {
                if (Keyboard.current.tabKey.wasPressedThisFrame)
                {
                    FocusNextAvailableSensor();
                }
            }
        }

        public void FocusNextAvailableSensor()
        {
            if (navigationBar == null || navigationBar.Count == 0)
            {
                return;
            }

            // Stays -1 when nothing is focused or the focus is not in the list, so the search
            // starts at index 0.
            int currentIndex = -1;
            if (currentFocusObj != null)
            {
                currentIndex = navigationBar.IndexOf(currentFocusObj);
            }

            int count = navigationBar.Count;
            for (int i = 1; i <= count; i++)
            {
                // With count 4 and currentIndex 2 the order is 3, 0, 1, 2; with -1 it is 0, 1, 2,
                // 3. The current entry is checked last, so a lone active screen stays focused.
                int nextIndex = (currentIndex + i + count) % count;
                GameObject candidate = navigationBar[nextIndex];
                if (candidate != null && candidate.activeSelf)
                {
                    SetFullScreenSensor(candidate);
                    return;
                }
            }

            // With no active entry the focus is cleared, but the old focused screen's layout is
            // left untouched.
            currentFocusObj = null;
        }


    }

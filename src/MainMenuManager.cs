/*
 * Runs a level-select menu built as a pizza box whose slices stand for levels. Each frame, once
 * the lid's rotation counts as open, a mouse raycast finds the hovered slice and writes its index
 * into SelectedIndex, and the change handler moves slices through their Hover flag and updates the
 * level text. Enter or a left click on a slice either opens a popup and freezes input until
 * EnableInput is called, or stores the level in GameManager and starts a scene transition. While
 * the lid is closed, any key or mouse button plays the opening animation.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class MainMenuManager : MonoBehaviour
{
    [Header("references")]
    [SerializeField][Tooltip("Refs to all the pizza slices")] private PizzaSliceMovement[] PizzaSlices;
    [SerializeField][Tooltip("ref to the pizza box lid to see if it's open")] private Transform PizzaBoxLid;
    [SerializeField][Tooltip("Ref to the pizza box animator")] private Animator PizzaBoxAnimator;
    [SerializeField][Tooltip("Level select TMP")] private TMPro.TMP_Text LevelText;
    [SerializeField] Color LevelNotCompletedColor;
    [SerializeField] Color LevelCompletedColor;
    [SerializeField] [Tooltip("Ref to the popup to put when we select a level that is not yet available")] GameObject LevelNotYetAvailablePopup;
    [SerializeField] [Tooltip("Ref to the popup to put when we select a level that is not made")] GameObject LevelNotYetMadePopup;
    bool ResetLevelTextCRActive = false;

    /// <summary>
    /// Unity reports localEulerAngles.x in 0..360, so values above 180 are shifted into -180..180
    /// before the test; for example 310 becomes -50 and counts as open, while 320 becomes -40 and
    /// does not.
    /// </summary>
    bool PizzaBoxOpen { get
        {
            float lidX = PizzaBoxLid.localEulerAngles.x;
            if (lidX > 180)
                lidX -= 360;
            return lidX <= -50;
        }
    }

    /// <summary>
    /// Index i of this array is the scene loaded for slice i of PizzaSlices.
    /// </summary>
    [Tooltip("The levels of the game")] static readonly string[] levelNames = { "Level1", "Level2", "Level3", "Level4", "Level5", "Level6", "Level7", "Level8" };
    /// <summary>
    /// -1 means no slice is selected; the change handler gets both the previous and the new index.
    /// </summary>
    [SerializeField] Observable<int> SelectedIndex = new(null); 
    /// <summary>
    /// Cleared when a popup opens or a transition starts; only EnableInput sets it back.
    /// </summary>
    bool TakeInput = true;

    private void Start()
    {
        // Open the pizza box 
        SelectedIndex.Value = -1;
        // On the initial boot the box stays closed until the player presses something in Update;
        // otherwise it opens straight away.
        if (!GameManager.Instance.initialBoot)
            PizzaBoxAnimator.SetTrigger("OpenBox");
        // -1 records that no level is being played while the menu is up.
        GameManager.Instance.currentLevel = -1;
        LevelNotYetAvailablePopup.SetActive(false);
        LevelNotYetMadePopup.SetActive(false);
    }

    protected void OnEnable()
    {
        SelectedIndex.OnValueChanged += OnSelectedIndexChanged;
    }
    protected void OnDisable()
    {
        SelectedIndex.OnValueChanged -= OnSelectedIndexChanged;
    }

    protected void OnSelectedIndexChanged(int prevIndex, int nextIndex)
    {
        AudioManager.Instance.PlaySfx("Woosh");
        // IndexWithinRange filters out -1, so leaving the "none" state un-hovers nothing.
        if (prevIndex.IndexWithinRange(PizzaSlices))
        {
            PizzaSlices[prevIndex].Hover.Value = false;
        }
        if (nextIndex.IndexWithinRange(PizzaSlices))
        {
            PizzaSlices[nextIndex].Hover.Value = true;
            // Completed means at or below HighestCompletedLevel; with it at 1, slices 0 and 1 get
            // LevelCompletedColor.
            LevelText.color = (SelectedIndex.Value <= GameManager.HighestCompletedLevel) ? LevelCompletedColor : LevelNotCompletedColor;
            // Shows a 1-based number, for example index 2 with eight slices gives "Level 3/8".
            LevelText.text = "Level " + (nextIndex + 1) + "/" + PizzaSlices.Length;

            // if you choose before the fade out coroutine is completely finished
            if (ResetLevelTextCRActive)
            {
                // Stops the pending ResetLevelText so the text just written is not blanked 0.25 s
                // later.
                StopAllCoroutines();
                ResetLevelTextCRActive = false;
                // return because we dont want the level to be reset to "" after the player has EXPLICITLY selected a given level
                return;
            }
        }
        else
        {
            // Moving off every slice clears the text after a short delay instead of at once.
            StartCoroutine(ResetLevelText());
        }
    }

    IEnumerator ResetLevelText()
    {
        // The flag stays true for the whole wait so the change handler can tell a clear is
        // pending.
        ResetLevelTextCRActive = true;
        yield return new WaitForSeconds(0.25f);
        LevelText.text = "";
        ResetLevelTextCRActive = false;
    }

    public void EnableInput()
    {
        TakeInput = true;
    }

    private void Update()
    {
        // don't take input during animations
        if (!TakeInput)
            return;

        if (PizzaBoxOpen)
        {
            // Locate the pizza slice we're hovering over
            Ray ray = Camera.main.ScreenPointToRay(Mouse.current.position.ReadValue());
            RaycastHit hit;
            int hoveredSliceIndex = -1;
            // The hit collider's parent must carry a PizzaSliceMovement listed in PizzaSlices; any
            // other hit, or no hit, leaves the index at -1 and deselects.
            if (Physics.Raycast(ray, out hit)
                && hit.collider.transform.parent != null
                && hit.collider.transform.parent.TryGetComponent<PizzaSliceMovement>(out PizzaSliceMovement pizzaSlice)
                && PizzaSlices.Contains(pizzaSlice))
            {
                hoveredSliceIndex = System.Array.IndexOf(PizzaSlices, pizzaSlice);
            }
            // Written every frame, so moving the mouse off a slice deselects it immediately.
            SelectedIndex.Value = hoveredSliceIndex;

            // start game
            if (Keyboard.current.enterKey.wasPressedThisFrame || Mouse.current.leftButton.wasPressedThisFrame)
            {
                // enter or click level
                if (SelectedIndex.Value != -1)
                {
                    // past the end of the list
                    if (SelectedIndex.Value.IndexWithinRange(levelNames))
                    {
                        // past the levels we've made
                        if (BasicFunctions.SceneExistsInBuild(levelNames[SelectedIndex.Value]))
                        {
                            // Indices 4 and up are turned away with a popup even when their scene
                            // is in the build, and input stays frozen.
                            if (SelectedIndex.Value >= 4) // some logic that forces you to leave the test level before moving on to the other levels
                            {
                                Debug.Log("Level not yet made");
                                TakeInput = false;
                                LevelNotYetMadePopup.SetActive(true);
                                return;
                            }
                            else if (SelectedIndex.Value > GameManager.HighestCompletedLevel + 1)// some logic that checks to make sure the slice you are picking onto is consistent with the slices you have completed
                            {
                                // Only levels up to one past the highest completed are allowed;
                                // with HighestCompletedLevel at 1, indices 0 to 2 load and 3 opens
                                // this popup.
                                Debug.Log("Highest level exceeded. Selected index: " + SelectedIndex.Value + ", highest level: " + GameManager.HighestCompletedLevel);
                                TakeInput = false;
                                LevelNotYetAvailablePopup.SetActive(true);
                                return;
                            }
                            else
                            {
                                // tell gamemanager which level it is
                                GameManager.Instance.currentLevel = SelectedIndex.Value;

                                // Single mode replaces the menu scene, and disabling input after
                                // it keeps a second press from starting another transition.
                                ScreenTransitionManager.Instance.StartTransition(levelNames[SelectedIndex.Value], LoadSceneMode.Single);
                                TakeInput = false;
                            }
                        }
                        else
                        {
                            print("test1");
                        }
                        print("test2");
                    }
                    print("test3");
                }
                print("test4");
            }
            print("test5");
        }
        else
        {
            // Open the pizza box if they hit any key
            if (Keyboard.current.anyKey.wasPressedThisFrame || Mouse.current.leftButton.wasPressedThisFrame || Mouse.current.rightButton.wasPressedThisFrame || Mouse.current.middleButton.wasPressedThisFrame)
            {
                // Any key or any of the three mouse buttons counts when the lid is closed.
                PizzaBoxAnimator.SetTrigger("OpenBox");
            }
        }
    }
}

using TMPro;
using UnityEngine;

/// <summary>
/// Handles the toggling and display of the How To Play overlay.
/// Activates the corresponding GameObject and updates the button text based on the overlay's visibility state.
/// </summary>
public class HowToPlayOverlay: MonoBehaviour
{
    [Header("References")]
    [SerializeField] private GameObject Overlay;
    
    [SerializeField] private TMP_Text buttonText;
    
    public bool HowToPlayOverlayOpen;

    private void Start()
    {
        // Start always opens in the closed state, whatever was saved in the scene, so the flag and
        // the button text match.
        Overlay.SetActive(false);
        
        buttonText.text = "?";
        
        HowToPlayOverlayOpen = false;
    }

    /// <summary>
    /// Toggles the visibility of the How To Play overlay and updates the button text accordingly.
    /// </summary>
    public void ToggleOverlay()
    {
        HowToPlayOverlayOpen = !HowToPlayOverlayOpen; // Toggle the state
        Overlay.SetActive(HowToPlayOverlayOpen);
        // Shows "X" while the overlay is open so it can be closed, and "?" while it is shut.
        buttonText.text = HowToPlayOverlayOpen ? "X" : "?";
        AudioManager.Instance.PlaySfx("ButtonClick");
    }
}

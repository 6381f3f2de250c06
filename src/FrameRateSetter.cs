/*
 * Requests 60 frames per second once at start, then destroys its own GameObject.
 */
using UnityEngine;

public class FrameRateSetter : MonoBehaviour
{
   private void Start()
   {
        Application.targetFrameRate = 60;
        Destroy(gameObject);
   }
}

/*
 * Adds no behaviour when attached: its Start method is empty.
 */
using UnityEngine;

public class MuteTutorialVoiceLines : MonoBehaviour
{
    void Start()
    {
        
    }
}

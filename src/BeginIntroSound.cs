/*
 * Asks AudioManager to play the voice line named in tagVoiceLine as soon as the component starts.
 */
using UnityEngine;

public class BeginIntroSound : MonoBehaviour
{
    public string tagVoiceLine;
    void Start()
    {
        StartVoiceLine();
    }

    private void StartVoiceLine()
    {
        print("work");
        AudioManager.Instance.PlayVoiceLine(tagVoiceLine, 1f);
    }
}

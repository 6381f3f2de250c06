using UnityEngine;

/// <summary>
/// Attach this to a new runner gameobject for game events that need to be raised with a delay
/// </summary>
public class DelayedGameEventCRRunner : MonoBehaviour
{
    private static DelayedGameEventCRRunner _instance;

    public static DelayedGameEventCRRunner Instance
    {
        get
        {
            // The runner is created lazily on first access, so no scene setup is needed.
            if (_instance == null)
            {
                var runnerObject = new GameObject("Game Event CR Runner - Do not delete :)");
                _instance = runnerObject.AddComponent<DelayedGameEventCRRunner>();
                // The runner survives scene loads, so pending delayed raises are not lost when the
                // scene changes.
                DontDestroyOnLoad(runnerObject);
            }

            return _instance;
        }
    }
}

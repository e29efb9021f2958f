using UnityEngine;

/// Attach to GameObjects to stop unloading on level change
public class DontUnload : MonoBehaviour
{
    void Start()
    {
        // Attaching this component to a child object has no effect, because DontDestroyOnLoad only
        // acts on root objects.
        DontDestroyOnLoad(gameObject);
    }
}

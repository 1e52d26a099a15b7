using UnityEngine;

/// <summary>
/// Shared asset that lets a scene Boot reach the Root held by the bootstrap scene.
/// </summary>
[CreateAssetMenu(menuName = "Channels/SceneBootChannel", fileName = "SceneBootChannel")]
public class SceneBootChannel : ScriptableObject
{
    /// <summary>
    /// Set at runtime, hidden from the Inspector; Boot.Awake checks it to detect a start outside
    /// the bootstrap scene.
    /// </summary>
    [HideInInspector] public Root root;

    public void BootCreatedSignal(Boot boot)
    {
        // Local test mode runs without a Root.
        if (root)
            root.OnBootCreated(boot);
    }
}

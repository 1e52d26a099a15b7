/*
 * Debug overlay, toggled with Escape, that exposes look sensitivity on a DebugSlider. Init must be
 * called with a Boot. The slider is bound only once the factory reports that the local player has
 * spawned, because the input property reads that player.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class DebugGameplayUI : MonoBehaviour
{
    [SerializeField] private Canvas debugCanvas;
    [SerializeField] private DebugSlider sensitivitySlider;

    private Boot _boot;
    /// <summary>
    /// Dereferences myPlayer, so it is usable only after the local player exists.
    /// </summary>
    private PlayerInput input => _boot.playersFactory.myPlayer.input;

    public void Init(Boot boot)
    {
        _boot = boot;
        _boot.playersFactory.LocalPlayerSpawned += OnLocalPlayerSpawned;

        SetOpen(false);
    }

    private void OnLocalPlayerSpawned()
    {
        // Sets a range of 0 to 2, starting from the player's current sensitivity without raising
        // the change event.
        sensitivitySlider.Setup("Look Sensitivity", 0f, 2f, input.lookSensitivity);
        sensitivitySlider.onValueChanged += ApplySensitivity;
    }

    private void Update()
    {
        if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
            SetOpen(!debugCanvas.enabled);
    }

    private void SetOpen(bool open)
    {
        debugCanvas.enabled = open;
        // Re-syncs the slider only when opening and a local player exists, which picks up changes
        // made elsewhere.
        if (open && _boot && _boot.playersFactory && _boot.playersFactory.myPlayer != null)
            sensitivitySlider.value = input.lookSensitivity;

        // When open, the cursor is freed and shown for the UI; when closed, it is locked and
        // hidden for gameplay.
        Cursor.lockState = open ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = open;
    }

    private void ApplySensitivity(float value)
    {
        if (_boot.playersFactory.myPlayer != null)
            input.lookSensitivity = value;
    }

    private void OnDestroy()
    {
        if (_boot && _boot.playersFactory)
            _boot.playersFactory.LocalPlayerSpawned -= OnLocalPlayerSpawned;
    }
}

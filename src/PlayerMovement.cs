using UnityEngine;

/// <summary>
/// Walks, runs, jumps and looks from PlayerInput in the fixed step. The ground check uses only this
/// component's own fields, so remote players call it without Init.
/// </summary>
public class PlayerMovement : MonoBehaviour
{
    private Boot _boot;
    private Player _player;

    public Transform cameraHolderTransform;
    public Rigidbody body;
    public float walkSpeed = 4f;
    public float maxSpeed = 8f;
    public float jumpSpeed = 5f;
    public float maxPitch = 85f;
    public float groundCheckDistance = 1.1f;
    public bool isGrounded;

    private float pitch;

    public void Init(Boot boot, Player player)
    {
        _boot = boot;
        _player = player;
    }

    public void ManualUpdate(float deltaTime)
    {
    }

    public void ManualFixedUpdate(float fixedDeltaTime)
    {
        UpdateGroundedState();
        var input = _player.input;

        // Look x turns the body, look y pitches the camera holder, clamped so the view can't flip.
        transform.Rotate(0, input.lookBuffer.x, 0);
        pitch = Mathf.Clamp(pitch - input.lookBuffer.y, -maxPitch, maxPitch);
        cameraHolderTransform.localRotation = Quaternion.Euler(pitch, 0, 0);

        // Horizontal velocity along the body's axes; the fall speed is left to physics.
        float speed = input.runButtonIsPressed ? maxSpeed : walkSpeed;
        var move = (transform.right * input.moveInput.x + transform.forward * input.moveInput.y) * speed;
        float vertical = input.jumpWasPressedThisFrame && isGrounded ? jumpSpeed : body.linearVelocity.y;
        body.linearVelocity = new Vector3(move.x, vertical, move.z);
    }

    /// <summary>
    /// Grounded when a short ray down from the body's centre meets something below its feet.
    /// </summary>
    public void UpdateGroundedState()
    {
        isGrounded = Physics.Raycast(new Ray(transform.position, Vector3.down), out _, groundCheckDistance);
    }
}

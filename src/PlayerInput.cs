/*
 * Reads the keyboard and mouse every rendered frame and turns them into fields the player code
 * reads: held states, edge flags, a movement axis, summed look and rotation amounts, and scroll.
 * ManualUpdate sets the held states and ORs the edge flags in, so a press seen in any frame stays
 * set until ManualFixedUpdate clears it. A fixed step that runs after several frames still sees
 * it. Look and rotation amounts keep growing until DropBuffers zeroes them.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerInput : MonoBehaviour
{
    private Boot _boot;
    private Player _player;

    public bool takeIsPressed;
    public bool takeWasPressedThisFrame;

    public bool jumpIsPressed;
    public bool jumpWasPressedThisFrame;

    public bool dropIsPressed;
    public bool dropWasPressedThisFrame;
    public bool dropWasReleasedThisFrame;

    public bool runButtonIsPressed;
    public bool runButtonWasPressedThisFrame;

    public bool rotateButtonIsPressed;
    public bool rotateButtonWasPressedThisFrame;
    public bool rotateButtonWasReleasedThisFrame;

    public float lookSensitivity = 0.2f;

    public Vector2 moveInput;
    /// <summary>
    /// Mouse movement summed over frames; the update only empties it while the middle button sends
    /// it into rotation.
    /// </summary>
    public Vector2 lookBuffer;

    public Vector3 rotationBuffer;
    public float rotationKeyboardSensetivity = 1000f;
    public float rotationMouseSensetivity = 1f;

    public float grabDistanceChange;

    public bool useToolIsPressed;
    public bool useToolWasPressedThisFrame;
    public bool useToolWasReleasedThisFrame;

    public bool useTool2IsPressed;
    public bool useTool2WasPressedThisFrame;
    public bool useTool2WasReleasedThisFrame;

    public void Init(Boot boot, Player player)
    {
        _boot = boot;
        _player = player;
    }

    public void ManualUpdate(float deltaTime)
    {
        DesktopInputUpdate(deltaTime);
    }

    private void DesktopInputUpdate(float deltaTime)
    {
        // Opposite keys cancel: holding D and A gives 0, D alone gives 1.
        moveInput.x =  (Keyboard.current.dKey.IsPressed() ? 1 : 0) + (Keyboard.current.aKey.IsPressed() ? -1 : 0);
        moveInput.y = (Keyboard.current.wKey.IsPressed() ? 1 : 0) + (Keyboard.current.sKey.IsPressed() ? -1 : 0);

        // The 0.01 added to the sensitivity keeps the scale above zero even if lookSensitivity is
        // set to 0.
        lookBuffer += (lookSensitivity + 0.01f) * Mouse.current.delta.value;

        takeIsPressed = Keyboard.current.eKey.isPressed;
        takeWasPressedThisFrame |= Keyboard.current.eKey.wasPressedThisFrame;

        jumpIsPressed = Keyboard.current.spaceKey.isPressed;

        dropIsPressed = Keyboard.current.qKey.isPressed;
        dropWasPressedThisFrame |= Keyboard.current.qKey.wasPressedThisFrame;
        dropWasReleasedThisFrame |= Keyboard.current.qKey.wasReleasedThisFrame;

        runButtonIsPressed = Keyboard.current.shiftKey.isPressed;
        runButtonWasPressedThisFrame |= Keyboard.current.shiftKey.wasPressedThisFrame;

        bool rotationIsPressedPrev = rotateButtonIsPressed;
        bool mouseMiddlePressed = Mouse.current.middleButton.isPressed;
        // Each axis is 1, -1 or 0 from a key pair, and the first key wins if both are held; at
        // 1000 sensitivity and a 0.016 s frame, holding R adds about 16 to x per frame.
        rotationBuffer += (rotationKeyboardSensetivity + 0.01f) * deltaTime 
            * new Vector3(
                Keyboard.current.rKey.IsPressed() ? 1 : Keyboard.current.fKey.IsPressed() ? -1 : 0,
                Keyboard.current.zKey.IsPressed() ? 1 : Keyboard.current.xKey.IsPressed() ? -1 : 0,
                Keyboard.current.cKey.IsPressed() ? 1 : Keyboard.current.vKey.IsPressed() ? -1 : 0);
        // Because the buffer accumulates, this stays true after the keys are let go, until
        // DropBuffers clears it.
        bool rotationWasPressedByKeyboard = rotationBuffer.magnitude > 0.01f;
        rotateButtonIsPressed = mouseMiddlePressed|| rotationWasPressedByKeyboard;
        if (mouseMiddlePressed)
        {
            // While the middle button is held, mouse movement rotates instead of looking: vertical
            // delta feeds x, horizontal feeds y, and the look buffer is emptied so that motion is
            // not also left as look input.
            rotationBuffer += new Vector3(lookBuffer.y * rotationMouseSensetivity, lookBuffer.x * rotationMouseSensetivity, 0f);
            lookBuffer = Vector2.zero;
        }

        // Edges are found by comparing with the value from before this update, since this state
        // combines two sources rather than reading one control.
        rotateButtonWasPressedThisFrame |= (! rotationIsPressedPrev) && rotateButtonIsPressed;
        rotateButtonWasReleasedThisFrame |= rotationIsPressedPrev && (! rotateButtonIsPressed);

        // Overwritten, not accumulated, so only the latest frame's scroll is kept.
        grabDistanceChange = Mouse.current.scroll.value.y;

        useToolIsPressed = Mouse.current.leftButton.isPressed;
        useToolWasPressedThisFrame |= Mouse.current.leftButton.wasPressedThisFrame;
        useToolWasReleasedThisFrame |= Mouse.current.leftButton.wasReleasedThisFrame;

        useTool2IsPressed = Mouse.current.rightButton.isPressed;
        useTool2WasPressedThisFrame |= Mouse.current.rightButton.wasPressedThisFrame;
        useTool2WasReleasedThisFrame |= Mouse.current.rightButton.wasReleasedThisFrame;

        jumpWasPressedThisFrame  |= Keyboard.current.spaceKey.wasPressedThisFrame;
    }

    public void DropBuffers()
    {
        lookBuffer = Vector2.zero;
        rotationBuffer = Vector3.zero;
    }


    public void ManualFixedUpdate(float fixedDeltaTime)  
    {
        DropFrameBuffers();
    }

    private void DropFrameBuffers()
    {
        takeWasPressedThisFrame = false;
        dropWasPressedThisFrame = false;
        dropWasReleasedThisFrame = false;
        runButtonWasPressedThisFrame = false;

        rotateButtonWasPressedThisFrame = false;
        rotateButtonWasReleasedThisFrame = false;

        useToolWasPressedThisFrame = false;
        useTool2WasPressedThisFrame = false;

        useToolWasReleasedThisFrame = false;
        useTool2WasReleasedThisFrame = false;

        jumpWasPressedThisFrame = false;
    }

} 

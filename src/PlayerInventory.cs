/*
 * Holds the player's equipped tool and, for the local player, turns the use-button edges from
 * PlayerInput into a press-and-hold use: pressing starts a hold, releasing early cancels it, and
 * holding past the tool's useTime fires it. One shared hold timer serves both buttons, so only one
 * can be held at a time. Firing goes straight to the tool on the host and through netIdentity
 * otherwise. The server and observer methods set the equipped tool and toggle the shadow objects.
 */
using UnityEngine;
using System;

public class PlayerInventory : MonoBehaviour
{
    private Boot _boot;
    private Player _player;

    public event Action<Tool> OnToolEquipped;

    public Transform toolPivot;

    public Tool equiptedTool;
    public GameObject[] toolShadows;

    public void Init(Boot boot, Player player)
    {
        _boot = boot;
        _player = player;
    }

    public void GrabTool(Tool tool)
    {

        // Zeroing local position and rotation snaps the tool onto the pivot.
        tool.transform.SetParent(toolPivot);
        tool.transform.localPosition = Vector3.zero;
        tool.transform.localRotation = Quaternion.identity;
        equiptedTool = tool;

        OnToolEquipped?.Invoke(equiptedTool);

        if(_boot.netManager.isHost)
        {
            tool.toolNet.toolOwner.value = _player.netIdentity;
        }
    }
    /// <summary>
    /// Infinity means no hold is running: Time.time minus it is negative infinity, which never
    /// exceeds useTime.
    /// </summary>
    private float holdStartTime = float.PositiveInfinity;
    private bool useIsHolded ;
    private bool use2IsHolded ;

    public void ManualFixedUpdate(float fixedDeltaTime)
    {
        if (equiptedTool == null)
            return;

        // Only the local player's inventory reacts to input.
        if (_player != _boot.playersFactory.myPlayer) return;

        if (_player.input.useToolWasPressedThisFrame) 
            StartUsingEquiptedTool();

        if (_player.input.useTool2WasPressedThisFrame)
            StartUsingEquiptedTool(1);

        if (_player.input.useToolWasReleasedThisFrame)
            CancelUsingEquiptedTool();

        if (_player.input.useTool2WasReleasedThisFrame)
            CancelUsingEquiptedTool(1);

        UseHoldFixedUpdate();
    }
    private void StartUsingEquiptedTool(int  useKeyId = 0)
    {
        // A button starts only while the other is not held, so the shared holdStartTime belongs to
        // one button at a time.
        if (useKeyId == 0 && !use2IsHolded)
        {

            useIsHolded = true;
            holdStartTime = Time.time;
            equiptedTool.UseStart(_player, useKeyId);
            _player.netIdentity.StartToolUseAnimationObservers(useKeyId);

        }
        else if (useKeyId == 1 && !useIsHolded)
        {
            use2IsHolded = true;
            holdStartTime = Time.time;
            equiptedTool.UseStart(_player, useKeyId);
            _player.netIdentity.StartToolUseAnimationObservers(useKeyId);
        }

    }
    private void CancelUsingEquiptedTool(int useKeyId = 0)
    {
        if (useKeyId == 0 && useIsHolded )
        {
            useIsHolded = false;
            holdStartTime = float.PositiveInfinity;
            _player.animator.StopToolAnimations();
            equiptedTool.UseEnd(_player, useKeyId);
            _player.netIdentity.StopToolUseAnimationObservers();
        }

        if(useKeyId == 1 && use2IsHolded)
        {
            use2IsHolded = false;
            holdStartTime = float.PositiveInfinity;
            _player.animator.StopToolAnimations();
            equiptedTool.UseEnd(_player, useKeyId);
            _player.netIdentity.StopToolUseAnimationObservers();
        }
    }
    private void UseHoldFixedUpdate()
    {
        // Example: with useTime 0.5 and a press at t = 10, the use fires on the first fixed step
        // after t = 10.5.
        float holdTime = Time.time - holdStartTime;
        if (useIsHolded)
        {
            if (holdTime > equiptedTool.useTime)
            {
                UseTimeout();
                return;
            }
        }
        else if (use2IsHolded)
        {
            if (holdTime > equiptedTool.useTime)
                UseTimeout(1);
        }
    }
    private void UseTimeout(int useKeyId = 0)
    {
        _player.animator.StopToolAnimations();
        _player.netIdentity.StopToolUseAnimationObservers();

        useIsHolded = false;
        use2IsHolded = false;
        holdStartTime = float.PositiveInfinity;

        // Animations and hold state are already reset above, so a hold that ends inside the
        // cooldown stops without firing.
        if (Time.time - equiptedTool.lastUseTime < equiptedTool.cooldown)
            return;

        equiptedTool.lastUseTime = Time.time;
        Ray ray = new(_boot.mainCameraTransform.position, _boot.mainCameraTransform.forward);

        if (_boot.netManager.isHost)
            equiptedTool.UseTool(ray, useKeyId);
        else
            _player.netIdentity.UseTool(ray, useKeyId);

        
    }
    [PurrNet.Server]
    public void GrabToolServer(Tool tool)
    {
        if (! PurrNet.NetworkManager.isServerStatic) return;

        //server only
        equiptedTool = tool;
        tool.toolNet.toolOwner.value = _player.netIdentity;
    }
    public void GrabToolViewObserver(Tool tool)
    {
        equiptedTool = tool;
        for(int i= 0; i < toolShadows.Length; i++)
        {
            // toolShadows is indexed by the numeric toolType, so only the matching shadow stays
            // active; a toolType at or beyond the array length leaves all of them hidden.
            toolShadows[i].SetActive((int) tool.toolType == i);
        }
    }
    public void DropToolViewObserver(Tool tool)
    {
        foreach(var shadow in toolShadows)
        {
            shadow.SetActive(false);
        }
    }
}

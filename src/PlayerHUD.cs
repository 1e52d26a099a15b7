/*
 * Shows the local player's HUD hints and progress circles. It stays active only for the owner, or
 * for the host when the object has no owner. Grab and spring events update the isBuildingGrabbed
 * and isToolGrabbed flags, and each hint id is chosen from those flags and the equipped tool type.
 * Update fills the progress circle from the hammer or saw clip's normalized time, and the drop
 * circle from how long the drop has been held.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

[System.Serializable]
public class HudHint
{
    public string hintId;
    public GameObject hintObject;
}

public class PlayerHUD : MonoBehaviour
{
    [SerializeField] private PlayerNet _playerNet;
    [SerializeField] private PlayerInventory playerInventory;
    [SerializeField] private PlayerGrab playerGrab;
    [SerializeField] private PlayerPIDSpring playerPIDSpring;
    
    [SerializeField] private PlayerAnimations playerAnimations;

    [SerializeField] private List<HudHint> hints;
    [SerializeField] private HudHint currentHint;

    [SerializeField] private Image dropCircle;
    [SerializeField] private Image progressCircle;
    [SerializeField] private float hammerFillSpeed;
    [SerializeField] private float sawFillSpeed;
    
    bool isBuildingGrabbed;
    bool isToolGrabbed;
    bool isThrowingStart;
    
    [SerializeField] bool canSeeHUD;
    private float targetFill;
    protected void Start()
    {
        Debug.Log($"PlayerHUD::Start() is owner {_playerNet.isOwner} is host {_playerNet.isHost} has owner {_playerNet.hasOwner}");
        
        // The owner always sees the HUD; anyone else sees it only if there is no owner and they
        // are the host.
        canSeeHUD = _playerNet.isOwner ? _playerNet.isOwner : !_playerNet.hasOwner && _playerNet.isHost;
        if (!canSeeHUD)
        {
            // Deactivating stops Update; OnDestroy's removals are then harmless, since removing a
            // handler that was never added does nothing.
            gameObject.SetActive(false);
            return;
        }
        
        playerGrab.OnGrabTool += OnToolEquipped;
        playerGrab.OnGrabBuilding += OnGrabBuilding;

        playerPIDSpring.OnThrowAwayTool += OnThrowAwayTool;
        playerPIDSpring.OnThrowAway += OnThrowAway;
        playerPIDSpring.OnStartThrowing += OnStartThrowing;
    }

    private void OnDestroy()
    {
        playerGrab.OnGrabTool -= OnToolEquipped;
        playerGrab.OnGrabBuilding -= OnGrabBuilding;

        playerPIDSpring.OnThrowAwayTool -= OnThrowAwayTool;
        playerPIDSpring.OnThrowAway -= OnThrowAway;
        playerPIDSpring.OnStartThrowing -= OnStartThrowing;
    }

    private void OnStartThrowing()
    {
        if (isBuildingGrabbed || isToolGrabbed)
        {
            isThrowingStart = true;
        }
    }

    void Update()
    {
        if (!canSeeHUD)
        {
            return;
        }
        
        if (playerAnimations.animator == null)
        {
            return;
        }
        
        AnimatorStateInfo stateInfo = playerAnimations.animator.GetCurrentAnimatorStateInfo(0);
        bool hammer = playerAnimations.animator.GetBool("hammer");
        bool saw = playerAnimations.animator.GetBool("saw");
        
        if (hammer || saw)
        {
            // Reads the first clip playing on layer 0, and fills only for the hammer and saw clip
            // names.
            string currentClip = playerAnimations.animator.GetCurrentAnimatorClipInfo(0)[0].clip.name;
            if (currentClip == "Tool-Hummer" || currentClip == "Tool-Saw-OneHand")
            {
                // The fill speed is the fraction of the clip that fills the circle; for example,
                // normalizedTime 0.5 with hammerFillSpeed 0.5 gives a full circle.
                float normalizedTime = stateInfo.normalizedTime /
                                       (currentClip == "Tool-Hummer" ? hammerFillSpeed : sawFillSpeed);
                targetFill = Mathf.Clamp01(normalizedTime);
                progressCircle.fillAmount = targetFill;
            }
        }
        else
        {
            progressCircle.fillAmount = 0;
        }
        
        if (!isThrowingStart)
        {
            return;
        }
        
        if (isBuildingGrabbed || isToolGrabbed)
        {
            // Lerp from 0 to 1 equals the clamped ratio; for example, 0.5 s held against a
            // dropHoldTimeMax of 1 fills half the circle.
            dropCircle.fillAmount = Mathf.Lerp(0f, 1f,(Time.time - playerPIDSpring.DropHoldStartTime) / playerPIDSpring.dropHoldTimeMax);
        }
    }

    private void OnThrowAway()
    {
        // After a building is thrown, the hint falls back to whichever tool is still equipped, or
        // to "Default".
        CheckInventory("Hammer", "Saw", "Default");
        
        isBuildingGrabbed = false;
        isThrowingStart = false;
        dropCircle.fillAmount = 0;
    }

    private void OnThrowAwayTool()
    {
        // Dropping a tool returns the hint to "Wood" if a building is still held.
        SwitchHint(isBuildingGrabbed ? "Wood" : "Default");
        
        isThrowingStart = false;
        isToolGrabbed = false;
        dropCircle.fillAmount = 0;
    }

    private void OnGrabBuilding()
    {
        isBuildingGrabbed = true;
        CheckInventory("HammerWood", "SawWood", "Wood");
    }

    private void OnToolEquipped(Tool tool)
    {
        Debug.Log("OnToolEquipped " + tool.name);
        
        isToolGrabbed = true;
        // While a building is held, the combined hints take priority over the tool-only ones.
        if (isBuildingGrabbed)
        {
            CheckInventory("HammerWood", "SawWood", "Wood");
            return;
        }
        
        if (tool as NailHammer != null)
        {
            SwitchHint("Hammer");
            return;
        }
        
        // Tools that are neither NailHammer nor Saw leave the current hint unchanged.
        if (tool as Saw != null)
        {
            SwitchHint("Saw");
        }
    }

    private void SwitchHint(string id)
    {
        if (!canSeeHUD)
        {
            return;
        }
        
        currentHint?.hintObject.SetActive(false);
        // Hints are matched by hintId, and the first matching entry is used.
        currentHint = hints.Find(x => x.hintId == id);
        currentHint.hintObject.SetActive(true);
    }

    private void CheckInventory(string idHammer, string idSaw, string idDef)
    {
        // The cast yields null for any other tool type, and Unity's object truth test then treats
        // it as false.
        if (playerInventory.equiptedTool as NailHammer)
        {
            SwitchHint(idHammer);
            return;
        }
        
        if (playerInventory.equiptedTool as Saw)
        {
            SwitchHint(idSaw);
            return;
        }
        
        SwitchHint(idDef);
    }
}

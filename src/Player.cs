/*
 * Player wires up the player's components and drives them from outside through ManualUpdate and
 * ManualFixedUpdate. Each component receives the boot context and this Player in an Init call. The
 * local player initializes all twelve components. Remote players go through OtherPlayerInit, which
 * initializes only seven. Death and Resurrect switch the ragdoll here and mirror the change to
 * observers through netIdentity. Collisions reach health only on the host.
 */
using PurrNet;
using UnityEngine;

public class Player : MonoBehaviour, IHealthy
{
    private Boot _boot;
    private PlayersFactory _playersFactory;
    
    public PlayerInput input;
    public PlayerMovement movement;
    public PlayerNet netIdentity;
    public PlayerGrab playerGrab;
    public PlayerPIDSpring spring;
    public PlayerInventory inventory;
    public PlayerAnimations animator;
    public PlayerNameTag playerNameTag;
    public CameraShakeManager cameraShakeManager;
    public Health health;
    public PlayerRagdoll ragdoll;
    public PlayerForceArc forceArc;
    
    /// <summary>
    /// Only Init sets this, so players set up through OtherPlayerInit keep false: ManualUpdate does
    /// nothing for them and ManualFixedUpdate takes the remote branch.
    /// </summary>
    bool isLocal;
    
    public void Init(Boot boot, PlayersFactory playersFactory)
    {
        _boot = boot;
        _playersFactory = playersFactory;
        
        isLocal = true;
        
        input.Init(boot, this);
        movement.Init(boot, this);
        netIdentity.Init(boot, this);
        playerGrab.Init(boot, this);
        spring.Init(boot, this);
        inventory.Init(boot, this);
        animator.Init(boot, this);
        playerNameTag.Init(boot, this);
        cameraShakeManager.Init(boot, this);
        health.Init(boot, this);
        ragdoll.Init(boot, this);
        forceArc.Init(boot, this);
        
        // Owner-only spring setup runs after every component, including netIdentity, has had its
        // Init.
        if (netIdentity.isOwner)
        {
            spring.OwnerInit();
        }
        
        if (_boot.root)
        {
            // The local tag shows the Steamworks persona name, while remote tags show the
            // replicated playerName value.
            playerNameTag.SetLocalName(Steamworks.SteamFriends.GetPersonaName());
        }
    }

    public void OtherPlayerInit(Boot boot, PlayersFactory playersFactory)
    {
        _boot = boot;
        _playersFactory = playersFactory;
        
        netIdentity.Init(boot, this);
        spring.Init(boot, this);
        inventory.Init(boot, this);
        animator.Init(boot, this);
        playerNameTag.Init(boot, this);
        health.Init(boot, this);
        ragdoll.Init(boot, this);
        
        if (_boot.root)
        {
            playerNameTag.SetObserverName(netIdentity.playerName.value);
        }
    }

    public void ManualUpdate(float deltaTime)
    {
        if (isLocal)
        {
            input.ManualUpdate(deltaTime);
            movement.ManualUpdate(deltaTime);
            playerGrab.ManualUpdate(deltaTime);
        }
    }

    public void ManualFixedUpdate(float fixedDeltaTime)
    {
        if (isLocal)
        {
            movement.ManualFixedUpdate(fixedDeltaTime);
            playerGrab.ManualFixedUpdate(fixedDeltaTime);
        }
        else
        {
            // Remote players still need a grounded state, because the animator reads
            // movement.isGrounded for "inAir".
            movement.UpdateGroundedState();
        }

        spring.ManualFixedUpdate(fixedDeltaTime);
        inventory.ManualFixedUpdate(fixedDeltaTime);

        // Input's fixed step and buffer drop come after movement, grab, spring and inventory have
        // run, so they all see this step's input first.
        input.ManualFixedUpdate(fixedDeltaTime);
        input.DropBuffers();

        animator.ManualFixedUpdate(fixedDeltaTime);
        playerNameTag.ManualFixedUpdate();
    }

    public void NonLetalDamage()
    {
    }

    public void Death()
    {
        // Uses the hit point and impulse saved on health, so health must hold them before Death is
        // called; observers get the same values so their ragdolls match.
        ragdoll.RagdollPlayer();
        ragdoll.ApplyImpulse(health.savedHitPoint, health.savedHitImpulse);
        netIdentity.RagdollObservers(health.savedHitPoint, health.savedHitImpulse);
    }

    public void Resurrect()
    {
        ragdoll.UnRagdollPlayer();
        netIdentity.UnRagdollObservers();
    }

    public void OnCollisionEnter(Collision collision)
    {
        // A collision can arrive before Init assigns _boot; Unity's object truth test skips it
        // then.
        if (!_boot)
        {
            return;
        }
        
        // Only the host applies collision damage.
        if (_boot.netManager.isHost)
        {
            health.OnCollision(collision);
        }
    }
}

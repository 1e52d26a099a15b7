/*
 * Connects one local Player to the network through PurrNet, so that grabbing buildings, tool use,
 * tool drops, hits, ragdolls and the player's name are requested by one peer and applied
 * everywhere. Public wrapper methods forward to ServerRpc methods, which run against the server's
 * copy of this player's Player components. ObserversRpc methods replay the visible effects on
 * every client. The name travels as a SyncVar set only through SetNameRPC, and its change handler
 * updates the name tag. Init must run before spawning, because OnSpawned and every RPC body
 * dereference _player.
 */
using UnityEngine;
using PurrNet;

public class PlayerNet : PlayerIdentity<PlayerNet>
{
    public SyncVar<bool> isGrabbingBuilding = new SyncVar<bool>(false);
    
    public SyncVar<string> playerName = new SyncVar<string>();
    
    private Boot _boot;
    
    public Player _player;

    public SpawnChannel spawnChannel;
    
    
    /// <summary>
    /// Stores the Boot and Player that the spawn report, the RPC bodies and the host check in
    /// RagdollObservers depend on.
    /// </summary>
    public void Init(Boot boot, Player player)
    {
        _boot = boot;
        
        _player = player;

        // Name changes reach the name tag only after this subscription has been made.
        playerName.onChanged += PlayerNameChanged;
    }

    protected override void OnSpawned()
    {
        base.OnSpawned();
        
        spawnChannel.ReportPlayerSpawn(_player);
    }
    
    public void DelegateSpring(Vector3 localPoint, BuildingItem building)
    {
        DelegateSpringRpc(localPoint, building);
    }

    public void DropDelegatedSpring(float velocity)
    {
        DropDelegatedSpringRPC(velocity);
    }
    
    [ObserversRpc]
    public void StartGrabObservers(BuildingItem building, Vector3 localPoint, Vector3 normal)
    {
        _player.spring.SetLocalAnchor(building, localPoint, normal);
    }
    
    [ObserversRpc]
    public void StopGrabObservers()
    {
        _player.spring.LocalBuildingDropNonServer();
    }
    
    
    [ObserversRpc]
    public void RagdollObservers()
    {
        _player.ragdoll.RagdollPlayer();
    }
    
    [ObserversRpc]
    public void RagdollObservers(Vector3 point, Vector3 impulse)
    {
        // Observers running on the host return early, so only non-host clients ragdoll and apply
        // the impulse here.
        if (_boot.netManager.isHost)
            return;
            
        _player.ragdoll.RagdollPlayer();
        _player.ragdoll.ApplyImpulse(point, impulse);
    }

    [ObserversRpc]
    public void UnRagdollObservers()
    {
        _player.ragdoll.UnRagdollPlayer();
    }
    
    public void UseTool(Ray ray, int useKeyId)
    {
        UseToolRPC(ray, useKeyId);
    }
    
    [ObserversRpc]
    public void StartToolUseAnimationObservers(int useKeyId = 0)
    {
        _player.inventory.equiptedTool.UseStart(_player, useKeyId);
    }
    
    [ObserversRpc]
    public void StopToolUseAnimationObservers()
    {
        _player.animator.StopToolAnimations();
    }

    [ServerRpc]
    public void DelegateHit(PlayerNet targetPlayernet, float damageValue, Vector3 point, Vector3 impulse)
    {
        // Runs on the server and damages the target player's health, not this player's.
        targetPlayernet._player.health.Damage(damageValue, point, impulse);
    }


    [ServerRpc]
    public void SetNameRPC(string playerName)
    {
        this.playerName.value = playerName;
    }

    public void DelegateDropTool(ToolNet toolNet, float velocity)
    {
        DelegateDropToolRPC(toolNet, velocity);
    }

    [ServerRpc]
    public void DelegateDropToolRPC(ToolNet toolNet, float velocity)
    {
        _player.spring.RevokeToolOwnership(toolNet);

        // Launches from the camera holder along its forward direction, scaled by velocity.
        toolNet._tool.transform.position = _player.movement.cameraHolderTransform.position;

        toolNet._tool.toolRigidbody.linearVelocity = _player.movement.cameraHolderTransform.forward * velocity;

        // Each spin axis is spinBase times a factor in [-1, 1]; for example, spinBase 300 and a
        // factor of 0.5 give 150 on that axis.
        float spinBase = Random.Range(200f, 500f);
        
        Vector3 spin = new Vector3(spinBase * Random.Range(-1f, 1f), spinBase * Random.Range(-1f, 1f), spinBase * Random.Range(-1f, 1f));
        
        toolNet._tool.toolRigidbody.angularVelocity = spin;

        toolNet._tool.throwabeDamager.Throw();
        
        toolNet.DropObservers(this);
        
        // The tool's final server position is the drop pivot, set after observers have been
        // notified.
        toolNet._tool.transform.position = _player.spring.toolDropPivot.position;
    }

    private void PlayerNameChanged(string newName)
    {
        _player.playerNameTag.SetObserverName(newName);
    }


    [ServerRpc]
    public void DelegateSpringRpc(Vector3 localPoint, BuildingItem building)
    {
        _player.spring.StartSpring(localPoint, building);
    }

    [ServerRpc]
    public void DropDelegatedSpringRPC(float velocity)
    {
        _player.spring.DropBuilding(velocity);
    }

    [ServerRpc]
    public void UseToolRPC(Ray ray, int useKeyId)
    {
        _player.inventory.equiptedTool.UseTool(ray, useKeyId);
    }
}

/*
 * Network side of a tool. toolOwner is a synced owner reference, and null means nobody holds the
 * tool. Grab is sent to the server, which hands network and transform ownership to the new owner's
 * connection. The server then tells that client to put the tool in its inventory and hides the
 * world model and collider locally and on observers. Drop shows them again and clears the owner.
 * Init must run before GrabToolTarget, which reads _boot.
 */
using PurrNet;
using UnityEngine;

public class ToolNet : NetworkBehaviour
{
    public void Init(Boot boot, Tool tool)
    {
        _boot = boot;
        _tool = tool;
    }

    private Boot _boot;
    public Tool _tool;

    public SpawnChannel spawnChannel;
    public SyncVar<PlayerNet> toolOwner = new SyncVar<PlayerNet>(default);
    
    public NetworkTransform netTransform;

    protected override void OnSpawned()
    {
        base.OnSpawned();
        
        spawnChannel.ReportToolSpawn(this);
    }

    /// <summary>
    /// Owner Only
    /// </summary>
    [ServerRpc]
    public void Grab(PlayerNet newOwner)
    {
        GiveOwnership(newOwner.owner);
        netTransform.GiveOwnership(newOwner.owner);
        GrabToolTarget(newOwner.owner.Value);
        
        newOwner._player.inventory.GrabToolServer(_tool);
        GrabObservers(newOwner);
        
        // The server applies the same view changes to itself that GrabObservers sends to
        // observers.
        _tool.view.SetActive(false);
        _tool.toolCollider.enabled = false;
        
        newOwner._player.inventory.GrabToolViewObserver(_tool);
    }

    [ObserversRpc]
    public void GrabObservers(PlayerNet newOwner)
    {
        _tool.view.SetActive(false);
        _tool.toolCollider.enabled = false;
        
        newOwner._player.inventory.GrabToolViewObserver(_tool);
    }
    
    /// <summary>
    /// Owner Only
    /// </summary>
    [ServerRpc]
    public void Drop()
    {
        // Observers get the current owner before it is cleared below, so they can remove the tool
        // from that player's view.
        DropObservers(toolOwner.value);
        _tool.view.SetActive(true);
        _tool.toolCollider.enabled = true;
        
        toolOwner.value._player.inventory.DropToolViewObserver(_tool);
        toolOwner.value = null;
    }

    [TargetRpc]
    public void GrabToolTarget(PlayerID target)
    {
        // The target argument only picks the receiving client; the body works on that client's own
        // local player.
        _boot.playersFactory.myPlayer.inventory.GrabTool(_tool);
    }
    
    [ObserversRpc]
    public void DropObservers(PlayerNet newOwner)
    {
        _tool.view.SetActive(true);
        _tool.toolCollider.enabled = true;
        
        newOwner._player.inventory.DropToolViewObserver(_tool);
    }
}

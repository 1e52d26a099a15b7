/*
 * Handles a melee hit from a tool. It casts a short ray from the attacker's tool pivot along their
 * camera's forward and damages a different player it hits. The host applies the damage directly,
 * and a client sends it through the attacker's net identity.
 */
using PurrNet;
using UnityEngine;

public class ToolDamager : MonoBehaviour
{
    private Boot _boot;
    private Tool _tool;
    public void Init(Boot boot, Tool tool)
    {
        _boot = boot;
        _tool = tool;
    }
    
    public float hitDamage = 10f;
    public float hitImpulse = 1000f;
    public float rayDistance = 2;

    public void OnHit(Player attacker)
    {
        RaycastHit hit;
        Physics.Raycast(
            new Ray(attacker.spring.toolDropPivot.position, attacker.movement.cameraHolderTransform.forward), out hit,
            rayDistance);
        
        // The result of Raycast is not used; hit.collider stays null when nothing lies within
        // rayDistance.
        if (!hit.collider)
            return;
        
        if (!hit.collider.CompareTag("Player"))
            return;

        var p = hit.collider.GetComponentInParent<Player>();
        Debug.Log(p.netIdentity.id);
        if (p == attacker)
            return;
        
        // The push direction comes from this machine's main camera and is scaled by hitImpulse.
        var impulse = _boot.mainCameraTransform.forward * hitImpulse;
        
        if (_boot.netManager.isHost)
        {
            p.health.Damage(hitDamage, hit.point, impulse);
        }
        else
        {
            attacker.netIdentity.DelegateHit(p.netIdentity, hitDamage, hit.point, impulse);
        }
    }
}

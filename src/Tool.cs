/*
 * Base for hammer, drill and saw tools. Init gives the boot and factory to the tool and wires its
 * ToolNet and ThrowabeDamager to it. Subclasses override the use and fixed-update hooks.
 * IThrowable is satisfied by returning the assigned rigidbody, collider and damager.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class Tool : MonoBehaviour, IThrowable
{
    protected Boot _boot;
    protected ToolsFactory _toolsFactory;

    public ToolNet toolNet;
    public ThrowabeDamager throwabeDamager;

    public float cooldown = 1;
    [HideInInspector] public float lastUseTime;
    public float useTime = 0.5f;
    public float damageModifier = 1;
    public enum ToolType
    {
        hammer,
        drill,
        saw
    }
    public ToolType toolType;

    public GameObject view;

    public Rigidbody toolRigidbody;
    public Collider toolCollider;

    public virtual void Init(Boot boot, ToolsFactory toolsFactory)
    {
        _boot = boot;
        _toolsFactory = toolsFactory;
        // The boot and factory are stored first, and the damager gets this tool as its owner so
        // damage checks can reach CanDamage.
        toolNet.Init(_boot, this);
        throwabeDamager.Init(this);
    }

    // local
    public virtual void UseTool(Ray ray, int useKeyId = 0)
    {
        
    }

    // for server
    public virtual void ManualFixedUpdate(float fixedDeltaTime)
    {
        
    }

    // for local
    public virtual void UseStart(Player user, int useKeyId = 0)
    { }

    // for local
    public virtual void UseEnd(Player user, int useKeyId = 0)
    {
        // Subclass overrides should call this base method, or the player's tool animation keeps
        // playing after use ends.
        user.animator.StopToolAnimations();
    }

    public Rigidbody GetRigidbody()
    {
        return toolRigidbody;
    }

    public Collider GetCollider()
    {
        return toolCollider;
    }

    public ThrowabeDamager GetThrowabeDamager()
    {
        return throwabeDamager;
    }

    public bool CanDamage(Player player)
    {
        // Every player can be damaged by a thrown tool.
        return true;
    }
}

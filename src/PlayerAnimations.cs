/*
 * Feeds the Animator from the player's state on each fixed step: "inAir" comes from the grounded
 * flag, and "speed" from horizontal displacement since the previous call, divided by
 * movement.maxSpeed. The tool methods set or clear animator bools. OnHammerHit passes a hit to the
 * equipped hammer's damager, but only on the owner. For the local player, Init hides the
 * toDisableLocal objects.
 */
using PurrNet;
using UnityEngine;

public class PlayerAnimations : MonoBehaviour
{
    private Boot _boot;
    private Player _player;

    public Player CurrentPlayer => _player;
    
    public Animator animator;
    public float smoothDuration = 0.1f;
    private float speedBuffer;
    
    private Vector3 lastPosition;
    private float lastMoveTime;
    
    public GameObject[] toDisableLocal;
    
    public void Init(Boot boot, Player player)
    {
        _boot = boot;
        _player = player;

        if (_player == _boot.playersFactory.myPlayer)
        {
            LocalInit();
        }
        
        lastPosition = _player.transform.position;
    }

    private void LocalInit()
    {
        foreach (GameObject toDisable in toDisableLocal)
        {
            toDisable.SetActive(false);
        }
    }

    public void ManualFixedUpdate(float fixedDeltaTime)
    {
        if (!animator)
        {
            return;
        }
        
        animator.SetBool("inAir", !_player.movement.isGrounded);
        
        // Equal Time.time values give zero here, and the early return avoids dividing by zero
        // below.
        float deltaTime = Time.time - lastMoveTime;
        if (deltaTime <= 0f)
        {
            return;
        }
        
        Vector3 delta = _player.transform.position - lastPosition;
        lastPosition = _player.transform.position;
        lastMoveTime = Time.time;
        
        // Vertical motion is dropped; for example, 0.1 units along x over 0.02 s gives 5 units/s,
        // and with maxSpeed 10 that becomes 0.5.
        Vector3 velocity = new Vector3(delta.x, 0f, delta.z) / deltaTime;
        float value01 = Mathf.Clamp01(velocity.magnitude / _player.movement.maxSpeed);

        // The damped overload eases "speed" toward the target over smoothDuration instead of
        // snapping.
        animator.SetFloat("speed", value01, smoothDuration, deltaTime);
    }

    // Удары по инструментам
    public void OnHammerUse(int animationIndex)
    {
        // Index 0 selects "hammer"; any other index selects "drill".
        animator.SetBool(animationIndex == 0 ? "hammer" : "drill", true);
    }
    
    public void OnSawUse()
    {
        animator.SetBool("saw", true);
    }
    
    public void StopToolAnimations()
    {
        animator.SetBool("hammer", false);
        animator.SetBool("drill", false);
        animator.SetBool("saw", false);
    }
    
    // Вызываться должно не с Animation Event-а
    public void OnHammerHit()
    {
        if (!_player.inventory.equiptedTool)
        {
            return;
        }
        
        NailHammer hammer = _player.inventory.equiptedTool as NailHammer;
        if (hammer == null)
        {
            return;
        }
        
        if (!hammer.toolDamager)
        {
            return;
        }
        
        // Only the owning side calls the damager, so a hit is not applied once per client.
        if (!_player.netIdentity.isOwner)
        {
            return;
        }

        hammer.toolDamager.OnHit(_player);
    }
}

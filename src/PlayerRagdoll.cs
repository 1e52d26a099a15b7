/*
 * Switches a player between animated mode, driven by the main collider and rigidbody, and ragdoll
 * mode, driven by the limb rigidbodies and colliders. Init always starts in animated mode. For the
 * local player only, the head camera's priority is raised in ragdoll mode. ApplyImpulse pushes the
 * push acceptor nearest to a hit point, and OnValidate fills the limb arrays from the animator's
 * children in the editor.
 */
using Unity.Cinemachine;
using UnityEngine;
using System.Linq;

public class PlayerRagdoll : MonoBehaviour
{
    Boot _boot;
    Player _player;
    public Rigidbody[] rigidbodies;
    public Collider[] colliders;
    public Rigidbody[] ragdolPushAcceptors;
    public Collider mainCollider;
    public Animator animator;
    public Rigidbody mainRigidbody;
    public CinemachineCamera headCamera;
    public float damageImpulseMultiplier = 1f;
    public float maxImpulse = 1000f;

    public void Init(Boot boot, Player player)
    {
        _boot = boot;
        _player = player;
        UnRagdollPlayer();
    }

    [ContextMenu("Ragdoll Player")]
    public void RagdollPlayer()
    {
        mainCollider.enabled = false;
        animator.enabled = false;
        // The main rigidbody is made kinematic so it stays put while the limbs take over physics.
        mainRigidbody.isKinematic = true;

        foreach(var rigidbody in rigidbodies)
        {
            rigidbody.isKinematic = false;
        }

        foreach(var collider in colliders)
        {
            collider.enabled = true;
        }

        // Priority 1 makes the head camera take over only for the player this client controls;
        // UnRagdollPlayer sets -1 to hand the view back.
        if(_boot.playersFactory.myPlayer == _player)
            headCamera.Priority = 1;
    }

    [ContextMenu("Unragdoll Player")]
    public void UnRagdollPlayer()
    {
        mainCollider.enabled = true;
        animator.enabled = true;
        mainRigidbody.isKinematic = false;

        foreach(var rigidbody in rigidbodies)
        {
            rigidbody.isKinematic = true;
        }

        foreach(var collider in colliders)
        {
            collider.enabled = false;
        }

        if(_boot.playersFactory.myPlayer == _player)
            headCamera.Priority = -1;
    }
    
    public void ApplyImpulse(Vector3 point, Vector3 impulse)
    {
        var rb = GetClosestRigidbody(point);
        if (!rb)
            return;
        // Example: impulse of size 600 with multiplier 2 gives 1200, which is over maxImpulse
        // 1000, so it is scaled down to 1000 in the same direction.
        var finalImpulse = impulse * damageImpulseMultiplier;
        if (finalImpulse.magnitude > maxImpulse)
            finalImpulse = finalImpulse.normalized * maxImpulse;
        rb.AddForceAtPosition(finalImpulse, point, ForceMode.Impulse);
    }

    /// <summary>
    /// Compares the point with each acceptor's transform position, not its collider surface; the
    /// strict comparison keeps the first of equal distances. An empty array returns null, which
    /// ApplyImpulse skips.
    /// </summary>
    private Rigidbody GetClosestRigidbody(Vector3 point)
    {
        float minDist = float.PositiveInfinity;
        Rigidbody closestRigidbody = null;

        foreach(var rb in ragdolPushAcceptors)
        {
            var distance = Vector3.Distance(point, rb.transform.position);
            if (minDist > distance)
            {
                minDist = distance;
                closestRigidbody = rb;
            }
        }

        return closestRigidbody;
    }

    private void OnValidate()
    {
        var rigidbodies = animator.GetComponentsInChildren<Rigidbody>().ToList();
        if (rigidbodies.Contains(mainRigidbody))
            rigidbodies.Remove(mainRigidbody);
        // Arrays are only replaced when they are missing or shorter than what was found, so a
        // longer hand-edited list is kept. The main rigidbody and collider are excluded from the
        // lists.
        if(this.rigidbodies == null || this.rigidbodies.Length < rigidbodies.Count)
            this.rigidbodies = rigidbodies.ToArray();

        var colliders = animator.GetComponentsInChildren<Collider>().ToList();
        if (colliders.Contains(mainCollider))
            colliders.Remove(mainCollider);
        if(this.colliders == null || this.colliders.Length < colliders.Count)
            this.colliders = colliders.ToArray();
    }
}

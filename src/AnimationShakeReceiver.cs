/*
 * Forwards animation-driven shake requests to a CameraShakeManager. Animation events and state
 * behaviours on the same GameObject can then trigger impulses and sustained shake without knowing
 * about the camera. SmallHit passes an ownership check first, while the other calls go straight
 * through.
 */
using UnityEngine;

public class AnimationShakeReceiver : MonoBehaviour
{
    [SerializeField] private CameraShakeManager cameraShakeManager;
    [SerializeField] private PlayerAnimations playerAnimations;
    [SerializeField] private float defaultRadius = 10;
    private bool canShake;

    public void SmallHit(float force)
    {
        // True when the local peer owns the current player. Otherwise it is true only when the
        // identity has no owner at all and this peer is the host, so an unowned player shakes the
        // host's camera.
        canShake = playerAnimations.CurrentPlayer.netIdentity.isOwner
            ? playerAnimations.CurrentPlayer.netIdentity.isOwner
            : !playerAnimations.CurrentPlayer.netIdentity.hasOwner && playerAnimations.CurrentPlayer.netIdentity.isHost;


        if(canShake == false) return;
        
        cameraShakeManager.PlayImpulse(force);
        // Runs only after the gate passes, so the hammer-hit callback fires on the same peer whose
        // camera shakes.
        playerAnimations.OnHammerHit();
    }

    public void HeavyHit()
    {
        // Uses a fixed force of 0.4 and has no ownership check, unlike SmallHit.
        cameraShakeManager.PlayImpulse(0.4f);
    }

    public void StopSawShake()
    {
        cameraShakeManager.StopSustainedShake(0.18f);
    }

    public void SetSawShakeWeight(float weight)
    {
        cameraShakeManager.SetSustainedShakeWeight(weight);
    }

    public void StartCustomSustainedShake(float amplitude, float frequency, float blendIn = 0.12f)
    {
        cameraShakeManager.StartSustainedShake(amplitude, frequency, blendIn);
    }

    public void StopCustomSustainedShake(float blendOut = 0.18f)
    {
        cameraShakeManager.StopSustainedShake(blendOut);
    }
}

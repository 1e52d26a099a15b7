/*
 * Keeps a sustained camera shake running while an Animator state is active. Entering the state
 * blends in to the configured offsets and exiting blends back to base, both through the
 * AnimationShakeReceiver on the Animator's GameObject.
 */
using UnityEngine;

public class SustainedCameraShakeStateBehaviour : StateMachineBehaviour
{
    [Header("Sustained Shake")]
    [SerializeField] private float amplitude = 0.22f;
    [SerializeField] private float frequency = 2.4f;
    [SerializeField] private float blendIn = 0.12f;
    [SerializeField] private float blendOut = 0.18f;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        AnimationShakeReceiver receiver = animator.GetComponent<AnimationShakeReceiver>();
        if (receiver == null)
            return;

        // Each start replaces any running shake tweens. If states overlap, the latest entry wins,
        // and the first exit returns the camera to base.
        receiver.StartCustomSustainedShake(amplitude, frequency, blendIn);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        AnimationShakeReceiver receiver = animator.GetComponent<AnimationShakeReceiver>();
        if (receiver == null)
            return;

        receiver.StopCustomSustainedShake(blendOut);
    }
}

/*
 * Animator state behaviour that fires a one-shot camera shake through the AnimationShakeReceiver
 * on the Animator's GameObject. It can fire on state enter, on exit, or when playback passes a
 * chosen point in the clip, optionally once per loop. Normalized time is split into a whole loop
 * count and a fraction within the loop to decide when to fire.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ShakeState", menuName = "STATES", order = 1)]
public class CameraShakeStateBehaviour : StateMachineBehaviour
{

    [Header("Trigger")]
    [SerializeField] private bool triggerOnTime = true;
    [Range(0f, 1f)]
    [SerializeField] private float normalizedTriggerTime = 0.4f;
    [SerializeField] private bool triggerOnEnter = false;
    [SerializeField] private bool triggerOnExit = false;
    [SerializeField] private bool repeatEveryLoop = false;

    [Header("Shake")]
    [SerializeField] private ShakeType shakeType = ShakeType.SmallHit;
    [SerializeField] private float customForce = 1f;

    private bool hasTriggeredThisLoop;
    private int lastLoopIndex = -1;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        hasTriggeredThisLoop = false;
        // Records the loop the state entered in, so a repeat counts only after the integer part of
        // normalized time changes.
        lastLoopIndex = Mathf.FloorToInt(stateInfo.normalizedTime);

        if (triggerOnEnter)
            TriggerShake(animator);
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!triggerOnTime)
            return;

        int currentLoopIndex = Mathf.FloorToInt(stateInfo.normalizedTime);
        // For example, normalizedTime 2.45 gives loop 2 and loopTime 0.45, which fires with a
        // trigger time of 0.4.
        float loopTime = stateInfo.normalizedTime - currentLoopIndex;

        // Without repeatEveryLoop the flag is never reset during the state, so the shake fires at
        // most once per entry.
        if (repeatEveryLoop && currentLoopIndex != lastLoopIndex)
        {
            hasTriggeredThisLoop = false;
            lastLoopIndex = currentLoopIndex;
        }

        // Uses >= rather than equality, because updates land on frame times that rarely hit the
        // exact trigger point.
        if (!hasTriggeredThisLoop && loopTime >= normalizedTriggerTime)
        {
            hasTriggeredThisLoop = true;
            TriggerShake(animator);
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (triggerOnExit)
            TriggerShake(animator);

        hasTriggeredThisLoop = false;
        lastLoopIndex = -1;
    }

    private void TriggerShake(Animator animator)
    {
        // The receiver must sit on the same GameObject as the Animator; otherwise nothing happens.
        AnimationShakeReceiver receiver = animator.GetComponent<AnimationShakeReceiver>();
            
        if (receiver == null)
            return;

        switch (shakeType)
        {
            case ShakeType.SmallHit:
                // customForce applies only to SmallHit; HeavyHit uses the receiver's fixed force.
                receiver.SmallHit(customForce);
                break;

            case ShakeType.HeavyHit:
                receiver.HeavyHit();
                break;
        }
    }

    public enum ShakeType
    {
        SmallHit,
        HeavyHit
    }
}

// Stand-in for the Easy Transition asset pack: the scene's transition manager and its settings asset.
using UnityEngine;

namespace EasyTransition
{
    public class TransitionSettings : ScriptableObject
    {
        public float transitionTime = 1f;
        public bool autoAdjustTransitionTime;
        public float transitionSpeed = 1f;
    }

    public class TransitionManager : MonoBehaviour
    {
        /// <summary>The active manager in the scene, or null.</summary>
        public static TransitionManager Instance() => FindObjectOfType<TransitionManager>();

        public void TransitionExternalLoad(TransitionSettings transition, float startDelay)
        {
            Debug.Log($"[Transition] {(transition ? transition.name : "none")} after {startDelay:0.##} s, time {(transition ? transition.transitionTime : 0f):0.##} s");
        }
    }
}

// Stand-in for the engine (Unity): the animator with parameters and a small state machine set by its host.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        /// <summary>Time in the state over its length; the integer part counts finished loops.</summary>
        public float normalizedTime;
    }

    public class AnimationClip : Object
    {
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip;
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    /// <summary>A state of the host-made machine: entered while its bool parameter is set.</summary>
    [Serializable]
    public class AnimatorState
    {
        public string clipName;
        public float length = 1f;
        public string boolParameter;
        public StateMachineBehaviour[] behaviours = new StateMachineBehaviour[0];
    }

    public class Animator : Behaviour
    {
        [SerializeField] List<AnimatorState> states = new List<AnimatorState>();
        [SerializeField] AnimatorState defaultState = new AnimatorState { clipName = "Idle" };
        readonly Dictionary<string, bool> boolValues = new Dictionary<string, bool>();
        readonly Dictionary<string, float> floatValues = new Dictionary<string, float>();
        AnimatorState current;
        float timeInState;

        /// <summary>Every trigger set, in order (host readback).</summary>
        public readonly List<string> triggers = new List<string>();

        /// <summary>Host setup: a state entered while boolParameter is true; the first match wins.</summary>
        public AnimatorState AddState(string clipName, float length, string boolParameter, params StateMachineBehaviour[] behaviours)
        {
            var s = new AnimatorState { clipName = clipName, length = length, boolParameter = boolParameter, behaviours = behaviours ?? new StateMachineBehaviour[0] };
            states.Add(s);
            return s;
        }

        /// <summary>Host setup: the state played when no bool of a state is set ("Idle", length 1, by default).</summary>

        public void SetBool(string name, bool value) => boolValues[name] = value;
        public bool GetBool(string name) => boolValues.TryGetValue(name, out var v) && v;
        public void SetFloat(string name, float value) => floatValues[name] = value;
        public float GetFloat(string name) => floatValues.TryGetValue(name, out var v) ? v : 0f;

        /// <summary>Moves the value toward the target, closing about 63% of the gap per dampTime.</summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            float now = GetFloat(name);
            floatValues[name] = dampTime <= 0f ? value : now + (value - now) * (1f - MathF.Exp(-deltaTime / dampTime));
        }

        public void SetTrigger(string name) => triggers.Add(name);
        public bool GetTrigger(string name) => triggers.Contains(name);

        AnimatorState State => current ?? defaultState;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { normalizedTime = State.length > 0f ? timeInState / State.length : 0f };

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) =>
            new[] { new AnimatorClipInfo { clip = new AnimationClip { name = State.clipName } } };

        void Advance(float dt)
        {
            var want = states.FirstOrDefault(s => !string.IsNullOrEmpty(s.boolParameter) && GetBool(s.boolParameter)) ?? defaultState;
            if (want != current)
            {
                if (current != null)
                    foreach (var b in current.behaviours.Where(b => b))
                        b.OnStateExit(this, GetCurrentAnimatorStateInfo(0), 0);
                current = want;
                timeInState = 0f;
                foreach (var b in current.behaviours.Where(b => b))
                    b.OnStateEnter(this, GetCurrentAnimatorStateInfo(0), 0);
            }
            else
                timeInState += dt;
            foreach (var b in current.behaviours.Where(b => b))
                b.OnStateUpdate(this, GetCurrentAnimatorStateInfo(0), 0);
        }

        /// <summary>Advances every enabled animator of an active scene object.</summary>
        internal static void StepAll(float dt)
        {
            foreach (var a in Engine.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.Live.OfType<Animator>()).ToList())
                if (a && a.enabled && a.gameObject.activeInHierarchy)
                    a.Advance(dt);
        }
    }
}

// Stand-in for the DOTween asset pack: float tweens moved linearly over the simulated clock.
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public class Tween
    {
        internal DOSetter<float> setter;
        internal float from, to, duration, elapsed;
        internal bool active = true;

        /// <summary>Stops the tween; with complete the value jumps to its end first.</summary>
        public void Kill(bool complete = false)
        {
            if (!active)
                return;
            if (complete)
                setter(to);
            active = false;
            DOTween.tweens.Remove(this);
        }

        internal void Advance(float dt)
        {
            elapsed += dt;
            float t = duration <= 0f ? 1f : System.Math.Min(1f, elapsed / duration);
            setter(from + (to - from) * t);
            if (t >= 1f)
                Kill();
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        /// <summary>Tweens from the getter's value now to endValue over duration seconds.</summary>
        public static Tween To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            var tween = new Tween { setter = setter, from = getter(), to = endValue, duration = duration };
            tweens.Add(tween);
            return tween;
        }

        /// <summary>Number of running tweens (host readback).</summary>
        public static void KillAll(bool complete = false)
        {
            foreach (var t in tweens.ToArray())
                t.Kill(complete);
        }

        public static void Step(float dt)
        {
            foreach (var t in tweens.ToArray())
                if (t.active)
                    t.Advance(dt);
        }
    }
}

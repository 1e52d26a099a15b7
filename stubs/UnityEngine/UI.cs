// Stand-in for the engine's events and UI: UnityEvent, Button, Slider, Image and Canvas.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    /// <summary>Runtime listeners only; they are not copied by Instantiate.</summary>
    [Serializable]
    public class UnityEvent
    {
        readonly List<Action> listeners = new List<Action>();
        public void AddListener(Action call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke()
        {
            foreach (var l in listeners.ToArray())
                l();
        }
    }

    [Serializable]
    public class UnityEvent<T>
    {
        readonly List<Action<T>> listeners = new List<Action<T>>();
        public void AddListener(Action<T> call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T arg)
        {
            foreach (var l in listeners.ToArray())
                l(arg);
        }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// Press fires onClick even when the button is inactive, unlike Unity, which ignores the click
    /// then.
    /// </summary>
    public class Button : Behaviour
    {
        public UnityEvent onClick = new UnityEvent();

        /// <summary>Host input: a click on the button.</summary>
        public void Press() => onClick.Invoke();
    }

    public class Slider : Behaviour
    {
        public float minValue;
        public float maxValue = 1;
        [SerializeField] float m_Value;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        /// <summary>Clamped to min..max; a change raises onValueChanged.</summary>
        public float value
        {
            get => m_Value;
            set
            {
                var v = Mathf.Clamp(value, minValue, maxValue);
                if (v == m_Value)
                    return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Image : Behaviour
    {
        /// <summary>
        /// The value is not clamped here; Unity clamps fillAmount to 0..1.
        /// </summary>
        public float fillAmount = 1;
    }
}

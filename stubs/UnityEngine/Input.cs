// Stand-in for the engine's Input System: a keyboard and a mouse fed by the host; "this frame"
// flags last one step.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Buttons keep a down state plus pressed and released flags that Set raises and EndStep
    /// clears; the keyboard makes one button per name on first use, and the mouse's EndStep also
    /// zeroes its motion and wheel values.
    /// </summary>
    public class ButtonControl
    {
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }
        public bool wasReleasedThisFrame { get; private set; }
        public bool IsPressed() => isPressed;

        /// <summary>Host input: the button goes down or up before the next step.</summary>
        public void Set(bool down)
        {
            if (down == isPressed)
                return;
            isPressed = down;
            if (down)
                wasPressedThisFrame = true;
            else
                wasReleasedThisFrame = true;
        }

        internal void EndStep() => wasPressedThisFrame = wasReleasedThisFrame = false;
        internal void Clear() { isPressed = false; EndStep(); }
    }

    public class Vector2Control
    {
        public Vector2 value { get; set; }
    }

    public class Keyboard
    {
        /// <summary>
        /// Never null here, whereas the Input System gives null while no keyboard is connected.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();
        readonly Dictionary<string, ButtonControl> keys = new Dictionary<string, ButtonControl>();

        /// <summary>A key by its short name: w, a, space, shift, escape...</summary>
        public ButtonControl this[string name] => keys.TryGetValue(name, out var k) ? k : keys[name] = new ButtonControl();

        public ButtonControl wKey => this["w"];
        public ButtonControl aKey => this["a"];
        public ButtonControl sKey => this["s"];
        public ButtonControl dKey => this["d"];
        public ButtonControl eKey => this["e"];
        public ButtonControl qKey => this["q"];
        public ButtonControl rKey => this["r"];
        public ButtonControl fKey => this["f"];
        public ButtonControl zKey => this["z"];
        public ButtonControl xKey => this["x"];
        public ButtonControl cKey => this["c"];
        public ButtonControl vKey => this["v"];
        public ButtonControl spaceKey => this["space"];
        public ButtonControl shiftKey => this["shift"];
        public ButtonControl escapeKey => this["escape"];

        internal void EndStep() { foreach (var k in keys.Values) k.EndStep(); }
        internal void Clear() { foreach (var k in keys.Values) k.Clear(); }
    }

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public ButtonControl middleButton { get; } = new ButtonControl();
        /// <summary>Motion and wheel for the next step; both go back to zero after it.</summary>
        public Vector2Control delta { get; } = new Vector2Control();
        public Vector2Control scroll { get; } = new Vector2Control();

        internal void EndStep()
        {
            leftButton.EndStep();
            rightButton.EndStep();
            middleButton.EndStep();
            delta.value = Vector2.zero;
            scroll.value = Vector2.zero;
        }

        internal void Clear()
        {
            leftButton.Clear();
            rightButton.Clear();
            middleButton.Clear();
            EndStep();
        }
    }
}

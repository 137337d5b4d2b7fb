// Stand-in for the engine's Input System: a keyboard and a mouse whose state the host sets each
// frame. Mouse positions count from the bottom-left corner of the screen.
namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        /// <summary>
        /// Settable here, unlike the Input System, where isPressed and wasPressedThisFrame are
        /// read-only and come from device state; the host sets and clears them itself.
        /// </summary>
        public bool isPressed { get; set; }
        public bool wasPressedThisFrame { get; set; }
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control
    {
        public Vector2 value { get; set; }

        public Vector2 ReadValue() { return value; }
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public class Keyboard
    {
        public static Keyboard current { get; set; } = new Keyboard();

        public KeyControl f2Key { get; } = new KeyControl();
        public KeyControl insertKey { get; } = new KeyControl();
        public KeyControl wKey { get; } = new KeyControl();
        public KeyControl aKey { get; } = new KeyControl();
        public KeyControl sKey { get; } = new KeyControl();
        public KeyControl dKey { get; } = new KeyControl();
        public KeyControl spaceKey { get; } = new KeyControl();
        public KeyControl leftCtrlKey { get; } = new KeyControl();
        public KeyControl leftShiftKey { get; } = new KeyControl();
    }

    public class Mouse
    {
        public static Mouse current { get; set; } = new Mouse();

        public Vector2Control position { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public Vector2Control scroll { get; } = new Vector2Control();
    }
}

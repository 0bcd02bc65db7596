// Stand-in for the Unity engine (not Unity's code): the keyboard of the Input System. Engine.SetKey
// presses and releases keys; a press shows in wasPressedThisFrame for the frame that follows it.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        W,
        A,
        S,
        D,
        E,
        F,
        UpArrow,
        DownArrow,
        LeftArrow,
        RightArrow
    }

    public sealed class KeyControl
    {
        internal bool pressed;
        internal bool pressedLastFrame;

        public bool isPressed => pressed;

        public bool wasPressedThisFrame => pressed && !pressedLastFrame;
    }

    public sealed class Keyboard
    {
        private readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        private Keyboard()
        {
            foreach (Key key in System.Enum.GetValues(typeof(Key)))
            {
                keys[key] = new KeyControl();
            }
        }

        public static Keyboard current { get; } = new Keyboard();

        public KeyControl this[Key key] => keys[key];

        public KeyControl wKey => keys[Key.W];
        public KeyControl aKey => keys[Key.A];
        public KeyControl sKey => keys[Key.S];
        public KeyControl dKey => keys[Key.D];
        public KeyControl eKey => keys[Key.E];
        public KeyControl fKey => keys[Key.F];
        public KeyControl upArrowKey => keys[Key.UpArrow];
        public KeyControl downArrowKey => keys[Key.DownArrow];
        public KeyControl leftArrowKey => keys[Key.LeftArrow];
        public KeyControl rightArrowKey => keys[Key.RightArrow];

        internal void EndFrame()
        {
            foreach (KeyControl key in keys.Values)
            {
                key.pressedLastFrame = key.pressed;
            }
        }

        internal void Reset()
        {
            foreach (KeyControl key in keys.Values)
            {
                key.pressed = key.pressedLastFrame = false;
            }
        }
    }
}

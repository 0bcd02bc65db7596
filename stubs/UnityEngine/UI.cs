// Stand-in for the Unity engine (not Unity's code): UnityEvent and the uGUI controls the game uses.
// Nothing is drawn; a host clicks, drags and flips them through their own members.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        /// <summary>
        /// Removes only the first matching entry, so a listener added twice still runs once; Unity
        /// removes every entry for that target and method.
        /// </summary>
        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        public void Invoke()
        {
            foreach (UnityAction listener in listeners.ToArray())
            {
                listener();
            }
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> listener in listeners.ToArray())
            {
                listener(arg0);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public sealed class Button : MonoBehaviour
    {
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public sealed class ButtonClickedEvent : UnityEvent
        {
        }
    }

    public sealed class Slider : MonoBehaviour
    {
        private float valueField;

        public SliderEvent onValueChanged { get; } = new SliderEvent();
        /// <summary>
        /// Changing minValue or maxValue here leaves value unclamped; Unity's Slider clamps value
        /// again when the range changes.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;

        /// <summary>Kept between minValue and maxValue; a change calls onValueChanged.</summary>
        public float value
        {
            get => valueField;
            set
            {
                float clamped = System.Math.Clamp(value, minValue, maxValue);
                if (clamped != valueField)
                {
                    valueField = clamped;
                    onValueChanged.Invoke(clamped);
                }
            }
        }

        public void SetValueWithoutNotify(float input) => valueField = System.Math.Clamp(input, minValue, maxValue);

        public sealed class SliderEvent : UnityEvent<float>
        {
        }
    }

    public sealed class Toggle : MonoBehaviour
    {
        private bool isOnField;

        public ToggleEvent onValueChanged { get; } = new ToggleEvent();

        public bool isOn
        {
            get => isOnField;
            set
            {
                if (value != isOnField)
                {
                    isOnField = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public void SetIsOnWithoutNotify(bool value) => isOnField = value;

        public sealed class ToggleEvent : UnityEvent<bool>
        {
        }
    }

    public sealed class Text : MonoBehaviour
    {
        private string textValue = string.Empty;

        public string text
        {
            get => textValue;
            set
            {
                if (value != textValue)
                {
                    textValue = value;
                    Engine.Report("text " + name + ": " + value);
                }
            }
        }
    }
}

// Stand-in for the Unity engine's UI: events, buttons, input fields and texts.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveAllListeners() => _listeners.Clear();
        public void Invoke() => _listeners.ToList().ForEach(r => r());
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);
        public void RemoveAllListeners() => _listeners.Clear();
        public void Invoke(T0 arg0) => _listeners.ToList().ForEach(r => r(arg0));
    }
}

namespace UnityEngine.UI
{
    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public ButtonClickedEvent onClick { get; private set; } = new ButtonClickedEvent();

        internal override Component CloneTo(GameObject target)
        {
            var clone = (Button)base.CloneTo(target);
            // The clone starts with no listeners; Unity's Instantiate also drops listeners added
            // by code but keeps those set in the editor.
            clone.onClick = new ButtonClickedEvent();
            return clone;
        }

        public class ButtonClickedEvent : UnityEvent
        {
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour
    {
        public string text { get; set; } = "";
    }

    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        private string _text = "";

        public OnChangeEvent onValueChanged { get; private set; } = new OnChangeEvent();

        /// <summary>
        /// A change fires onValueChanged; null is "".
        /// </summary>
        public string text
        {
            get => _text;
            set
            {
                value = value ?? "";
                if (value == _text)
                    return;
                _text = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetTextWithoutNotify(string input) => _text = input ?? "";

        internal override Component CloneTo(GameObject target)
        {
            var clone = (TMP_InputField)base.CloneTo(target);
            clone.onValueChanged = new OnChangeEvent();
            return clone;
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }
    }
}

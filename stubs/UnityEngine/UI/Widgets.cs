// Stand-in for Unity's UnityEngine.UI widgets (the engine can't be had here): Selectable, Button, Toggle, Slider,
// InputField, Dropdown and ScrollRect hold their values and fire their events for real. There is no input
// module: a host or test plays a tap by calling OnPointerDown/OnPointerUp/OnPointerClick on the widget.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled
        }

        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;
        [NonSerialized] private bool isPointerDown;

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value)
                {
                    return;
                }
                m_Interactable = value;
                if (!value)
                {
                    isPointerDown = false;
                }
                DoStateTransition(currentSelectionState, false);
            }
        }

        // Falls back to the Graphic on the same object, as Unity sets it up.
        public Graphic targetGraphic
        {
            get
            {
                if (m_TargetGraphic == null)
                {
                    m_TargetGraphic = GetComponent<Graphic>();
                }
                return m_TargetGraphic;
            }
            set => m_TargetGraphic = value;
        }

        public Image image
        {
            get => targetGraphic as Image;
            set => targetGraphic = value;
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable())
                {
                    return SelectionState.Disabled;
                }
                // With no hover or selection tracking, the state here is only ever Normal, Pressed
                // or Disabled, where Unity can also report Highlighted and Selected.
                return isPointerDown ? SelectionState.Pressed : SelectionState.Normal;
            }
        }

        /// <summary>
        /// Only the interactable flag counts here; Unity also gives false when a parent CanvasGroup
        /// blocks interaction.
        /// </summary>
        public virtual bool IsInteractable()
        {
            return m_Interactable;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            isPointerDown = false;
            base.OnDisable();
        }

        // Unity tints or swaps the target graphic here; nothing is drawn, so the base does nothing.
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
        }

        /// <summary>
        /// Any pointer button presses the widget here, unlike Unity, which reacts only to the left
        /// button and may also make the widget the EventSystem's selection.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (!IsInteractable())
            {
                return;
            }
            isPointerDown = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            isPointerDown = false;
            DoStateTransition(currentSelectionState, false);
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick;
            set => m_OnClick = value;
        }

        // A tap: calls the onClick listeners when the button is active and interactable.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Any pointer button clicks here, where Unity's Button acts only on the left button.
            if (!isActiveAndEnabled || !IsInteractable())
            {
                return;
            }
            m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!isActiveAndEnabled || !IsInteractable())
            {
                return;
            }
            // There is no ToggleGroup here, so a tap always flips the value, where Unity's group
            // can keep one toggle on; any pointer button counts, not only the left.
            isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;

        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue
        {
            get => m_MinValue;
            set
            {
                m_MinValue = value;
                Set(m_Value);
            }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set
            {
                m_MaxValue = value;
                Set(m_Value);
            }
        }

        public float value
        {
            get => m_Value;
            set => Set(value);
        }

        private void Set(float input)
        {
            float clamped = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == clamped)
            {
                return;
            }
            m_Value = clamped;
            onValueChanged.Invoke(clamped);
        }
    }

    public class InputField : Selectable
    {
        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private Graphic m_Placeholder;

        // Nothing types here, so the field never holds the keyboard focus.
        public bool isFocused => false;

        public string text
        {
            get => m_Text;
            // Setting text fires no change event in this stub, unlike Unity's InputField, which
            // raises onValueChanged when the text changes.
            set => m_Text = value ?? string.Empty;
        }

        public Graphic placeholder
        {
            get => m_Placeholder;
            set => m_Placeholder = value;
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            [SerializeField] private string m_Text;

            public string text
            {
                get => m_Text;
                set => m_Text = value;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;

        public DropdownEvent onValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get => m_Options;
            set => m_Options = value;
        }

        public int value
        {
            get => m_Value;
            set
            {
                // With no options, Unity ignores the new value; here Clamp(v, 0, -1) gives 0 for a
                // negative v and -1 otherwise, so setting 2 on an empty list from value 0 stores
                // -1 and fires the event with -1.
                int clamped = Mathf.Clamp(value, 0, m_Options.Count - 1);
                if (m_Value == clamped)
                {
                    return;
                }
                m_Value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }

        public void AddOptions(List<string> options)
        {
            foreach (var option in options)
            {
                m_Options.Add(new OptionData(option));
            }
        }
    }

    // Holds the scroll position (0..1 per axis, (0,1) = top left); there is no drag or inertia to run.
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public RectTransform content
        {
            get => m_Content;
            set => m_Content = value;
        }

        public RectTransform viewport
        {
            get => m_Viewport;
            set => m_Viewport = value;
        }

        public ScrollRectEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        public Vector2 normalizedPosition
        {
            get => m_NormalizedPosition;
            set
            {
                if (m_NormalizedPosition.x == value.x && m_NormalizedPosition.y == value.y)
                {
                    return;
                }
                // No content is moved and onValueChanged fires at once in this stub; Unity moves
                // the content and reports the change from its own update.
                m_NormalizedPosition = value;
                m_OnValueChanged.Invoke(value);
            }
        }

        /// <summary>
        /// Empty here, as there is no velocity to clear; Unity's StopMovement sets the scroll
        /// velocity to zero.
        /// </summary>
        public void StopMovement()
        {
        }
    }
}

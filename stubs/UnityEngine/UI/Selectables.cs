// Stand-in of the Unity engine (UnityEngine.UI): the widgets (Button, Toggle, ToggleGroup, Slider,
// InputField, Dropdown). Setting a value fires the widget's event only when the value changes, as in
// Unity; a click (IPointerClickHandler) acts only on an active, interactable widget.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        /// <summary>
        /// Only the widget's own interactable flag counts in this stub, whereas in Unity a parent
        /// CanvasGroup with interactable off also makes the widget not interactable.
        /// </summary>
        internal bool CanAct(PointerEventData eventData) => eventData.button == PointerEventData.InputButton.Left && IsActive() && interactable;
    }

    /// <summary>
    /// Only a pointer click presses this button in this stub, whereas Unity's Button also presses
    /// on a submit event.
    /// </summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (CanAct(eventData)) m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleGroup m_Group;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn { get => m_IsOn; set => Set(value); }

        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                if (m_Group != null) m_Group.Unregister(this);
                m_Group = value;
                if (m_Group == null || !IsActive()) return;
                m_Group.Register(this);
                if (m_IsOn) m_Group.NotifyToggleOn(this);
            }
        }

        bool InActiveGroup => m_Group != null && m_Group.IsActive() && IsActive();

        void Set(bool value)
        {
            if (m_IsOn == value) return;
            // A group that may not be all off keeps its last toggle on.
            if (!value && InActiveGroup && !m_Group.allowSwitchOff && !m_Group.AnyOtherOn(this)) return;
            m_IsOn = value;
            if (value && InActiveGroup) m_Group.NotifyToggleOn(this);
            onValueChanged.Invoke(m_IsOn);
        }

        protected override void OnEnable() { if (m_Group != null) m_Group.Register(this); }
        protected override void OnDisable() { if (m_Group != null) m_Group.Unregister(this); }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (CanAct(eventData)) isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;
        readonly List<Toggle> toggles = new List<Toggle>();

        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }

        internal void Register(Toggle toggle) { if (!toggles.Contains(toggle)) toggles.Add(toggle); }
        internal void Unregister(Toggle toggle) => toggles.Remove(toggle);
        internal bool AnyOtherOn(Toggle toggle) => toggles.Any(t => t != toggle && t.isOn);

        // One toggle went on: the others of the group go off, each firing its event.
        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (var other in toggles.ToArray())
                if (other != toggle) other.isOn = false;
        }

        // As Unity does at start: a group that may not be all off gets its first toggle on, and of
        // several toggles on only the first stays on.
        void Start()
        {
            var on = toggles.Where(t => t.isOn).ToList();
            if (on.Count == 0 && !allowSwitchOff && toggles.Count > 0) toggles[0].isOn = true;
            else if (on.Count > 1) NotifyToggleOn(on[0]);
        }
    }

    /// <summary>
    /// No pointer input moves this slider in this stub, unlike Unity, which moves it on press and
    /// drag; only setting value, or changing its range or wholeNumbers, changes it.
    /// </summary>
    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float minValue { get => m_MinValue; set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { if (m_WholeNumbers == value) return; m_WholeNumbers = value; Set(m_Value); } }
        public virtual float value { get => m_Value; set => Set(value); }

        // Clamped to minValue..maxValue and rounded when wholeNumbers.
        void Set(float input)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (v == m_Value) return;
            m_Value = v;
            m_OnValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = "";
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        // Fired when editing ends (Enter or focus lost); typing is the host's: it sets text, then fires this.
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }

        public string text
        {
            get => m_Text;
            set
            {
                // The text is kept as given, whereas Unity's setter also cuts it to the character
                // limit and filters it by content type, neither of which this stub has.
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                m_OnValueChanged.Invoke(m_Text);
            }
        }
    }

    /// <summary>
    /// No list opens in this stub, as this Dropdown takes no pointer click, unlike Unity, which
    /// shows its options on click; a choice comes only from setting value.
    /// </summary>
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            [SerializeField] private Sprite m_Image;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public OptionData(Sprite image) { m_Image = image; }
            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }

            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private Text m_CaptionText;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
        public List<OptionData> options { get => m_Options; set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        // Clamped to the options; without options, or unchanged, nothing happens.
        public int value
        {
            get => m_Value;
            set
            {
                if (m_Options.Count == 0) return;
                value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                if (value == m_Value) return;
                m_Value = value;
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        // One option per text, after the ones there (CubismViewerPaletteSelector:46).
        public void AddOptions(List<string> options) { foreach (var text in options) m_Options.Add(new OptionData(text)); RefreshShownValue(); }

        // The chosen option's text goes into the caption.
        public void RefreshShownValue()
        {
            if (m_CaptionText != null)
                m_CaptionText.text = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)].text : "";
        }
    }
}

// Stand-in for Unity UI's controls (UnityEngine.UI.dll): Selectable, Button, Toggle, ToggleGroup, Slider, InputField; they hold their values and call their listeners.
using System.Collections.Generic;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Holds control state in fields and runs listeners at once: Button and Toggle act on
    /// OnPointerClick, Toggle and ToggleGroup keep one toggle on, Slider clamps its value and
    /// InputField filters its text.
    /// </summary>
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public float colorMultiplier { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        bool m_Interactable = true;
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public ColorBlock colors { get; set; }

        // Interactable unless a CanvasGroup above (up to one that ignores its parents) says otherwise.
        public virtual bool IsInteractable()
        {
            // The walk here runs on to the root, so a non-interactable CanvasGroup above one with
            // ignoreParentGroups still blocks, unlike Unity, which stops at that group.
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.interactable) return false;
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        /// <summary>
        /// The pointer button is not checked here, so any click presses, unlike Unity, which
        /// answers only the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        ToggleGroup m_Group;
        bool m_IsOn;

        public ToggleGroup group
        {
            get { return m_Group; }
            set { m_Group = value; if (m_Group != null && m_IsOn && IsActive()) m_Group.NotifyToggleOn(this); }
        }

        // In a group, turning one on turns the others off, and the last one on stays on unless the group allows none.
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                if (m_Group != null && IsActive() && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this);
                }
                onValueChanged.Invoke(m_IsOn);
            }
        }

        /// <summary>
        /// As with Button, any pointer button toggles here, where Unity answers only the left one.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff { get; set; }

        // The group's toggles: the enabled, active ones that name it.
        List<Toggle> Toggles()
        {
            List<Toggle> r = new List<Toggle>();
            foreach (Toggle t in FindObjectsOfType<Toggle>()) if (t.enabled && t.group == this) r.Add(t);
            return r;
        }
        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle t in Toggles()) if (t != toggle) t.isOn = false;
        }
        public bool AnyTogglesOn() { return Toggles().Exists(t => t.isOn); }
        public IEnumerable<Toggle> ActiveToggles() { return Toggles().FindAll(t => t.isOn); }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        float m_MinValue, m_MaxValue = 1f, m_Value;
        RectTransform m_FillRect;

        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
        public float value { get { return m_Value; } set { Set(value); } }

        // The fill bar, made as the editor's default slider has it ("Fill Area/Fill" with an Image) when none is set.
        public RectTransform fillRect
        {
            get
            {
                if (m_FillRect == null)
                {
                    GameObject area = new GameObject("Fill Area"), fill = new GameObject("Fill", typeof(Image));
                    area.transform.SetParent(transform, false);
                    fill.transform.SetParent(area.transform, false);
                    m_FillRect = (RectTransform)fill.transform;
                }
                return m_FillRect;
            }
            set { m_FillRect = value; }
        }

        void Set(float input)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == v) return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        string m_Text = "";
        public ContentType contentType { get; set; }
        public int characterLimit { get; set; }

        // As the engine sets it: one line, integer fields keep digits (and a leading minus), cut at the character limit.
        public string text
        {
            get { return m_Text; }
            set
            {
                string v = (value ?? "").Replace("\0", "").Replace("\n", "").Replace("\t", "");
                if (contentType == ContentType.IntegerNumber)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (char c in v) if (char.IsDigit(c) || (c == '-' && sb.Length == 0)) sb.Append(c);
                    v = sb.ToString();
                }
                m_Text = characterLimit > 0 && v.Length > characterLimit ? v.Substring(0, characterLimit) : v;
            }
        }
    }
}

// Stand-in for TextMesh Pro (TMPro): text components with a size estimated from the text, the
// input field (text, events, content type, selection) and the dropdown (options, value).
// Nothing is rendered: the estimate is width = longest line x fontSize x 0.5, height = lines x
// fontSize x 1.2, with rich-text tags left out.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";
        [SerializeField] float m_fontSize = 36f;

        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }

        string[] Lines => m_text.Length == 0 ? new string[0] : Regex.Replace(m_text, "<[^>]*>", "").Split('\n');
        public float preferredWidth => Lines.Select(l => l.TrimEnd('\r').Length).DefaultIfEmpty(0).Max() * m_fontSize * 0.5f;
        public float preferredHeight => Lines.Length * m_fontSize * 1.2f;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard, Password }

        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] ContentType m_ContentType;
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] SelectionEvent m_OnSelect = new SelectionEvent();

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }
        public ContentType contentType { get => m_ContentType; set => m_ContentType = value; }

        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                m_OnValueChanged.Invoke(value);
            }
        }

        /// <summary>Nothing is drawn, so there is no label to update.</summary>
        public void ForceLabelUpdate() { }

        /// <summary>Starts editing: here that means selecting the field.</summary>
        public void ActivateInputField() => Select();

        internal override void OnSelected() => m_OnSelect.Invoke(m_Text);
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public string text { get => m_Text; set => m_Text = value; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set => m_Options = value; }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        /// <summary>Clamped to the options; raises onValueChanged when it changes.</summary>
        public int value
        {
            get => m_Value;
            set
            {
                if (m_Options.Count == 0) return;
                value = Math.Max(0, Math.Min(value, m_Options.Count - 1));
                if (value == m_Value) return;
                m_Value = value;
                m_OnValueChanged.Invoke(value);
            }
        }

        public void AddOptions(List<string> options) => m_Options.AddRange(options.Select(o => new OptionData(o)));

        /// <summary>Empties the list and sets value back to 0, without raising onValueChanged.</summary>
        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }

        /// <summary>Nothing is drawn, so there is no caption to refresh.</summary>
        public void RefreshShownValue() { }
    }
}

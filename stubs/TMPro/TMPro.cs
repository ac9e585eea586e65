// Stand-in for TextMesh Pro (namespace TMPro): TMP_Text and its UI and world forms hold the text set on them;
// TMP_Dropdown holds its options and value and fires onValueChanged on a change; TMP_InputField holds its text
// and ends the edit (onEndEdit) when the player submits or leaves it.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Strikethrough = 64 }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public FontStyles fontStyle { get; set; }
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }

        public void SetText(string sourceText) => text = sourceText;
        /// <summary>Puts arg0 in place of {0} in the text.</summary>
        public void SetText(string sourceText, float arg0) => text = sourceText.Replace("{0}", arg0.ToString());
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text
    {
        public bool tintAllSprites { get; set; }
        /// <summary>The child object drawing the text's sub-mesh at index (e.g. the sprites), made when first asked for.</summary>
        public TMP_SubMesh GetSubmeshObject(int index)
        {
            var subs = GetComponentsInChildren<TMP_SubMesh>(true);
            foreach (var s in subs) if (s.index == index) return s;
            var go = new GameObject("TMP SubMesh [" + index + "]", typeof(MeshRenderer));
            go.transform.SetParent(transform, false);
            var sub = go.AddComponent<TMP_SubMesh>();
            sub.index = index;
            return sub;
        }
    }

    public class TMP_SubMesh : MonoBehaviour
    {
        internal int index;
        public Renderer renderer => GetComponent<Renderer>();
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private TMP_Text m_CaptionText;
        [SerializeField] private List<OptionData> m_Options;
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged;

        public TMP_Text captionText { get => m_CaptionText; set => m_CaptionText = value; }
        public List<OptionData> options { get => Own(ref m_Options); set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => Own(ref m_OnValueChanged); set => m_OnValueChanged = value; }
        /// <summary>The chosen option; the player picks one by setting it.</summary>
        public int value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(int input) => Set(input, false);

        void Set(int input, bool sendCallback)
        {
            if (options.Count == 0) return;
            input = Mathf.Clamp(input, 0, options.Count - 1);
            if (m_Value == input) return;
            m_Value = input;
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            if (m_CaptionText != null) m_CaptionText.text = m_Value >= 0 && m_Value < options.Count ? options[m_Value].text : "";
        }
        public void AddOptions(List<OptionData> newOptions) { options.AddRange(newOptions); RefreshShownValue(); }
        public void AddOptions(List<string> newOptions) { foreach (var o in newOptions) options.Add(new OptionData(o)); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }

        /// <summary>Closes the option list (the list itself is not drawn here).</summary>
        public void Hide() { }
    }

    public class TMP_InputField : Selectable, ISubmitHandler
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [SerializeField] private string m_Text = "";
        [SerializeField] private SubmitEvent m_OnEndEdit;
        bool focused;

        public SubmitEvent onEndEdit { get => Own(ref m_OnEndEdit); set => m_OnEndEdit = value; }
        /// <summary>What the player typed.</summary>
        public string text { get => m_Text; set => m_Text = value ?? ""; }

        public void ActivateInputField() { if (IsActive() && IsInteractable()) focused = true; }
        /// <summary>Leaving the field ends the edit.</summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!focused) return;
            focused = false;
            onEndEdit.Invoke(m_Text);
        }
        /// <summary>The player pressed Enter in the field.</summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (focused) DeactivateInputField();
            else onEndEdit.Invoke(m_Text);
        }
    }
}

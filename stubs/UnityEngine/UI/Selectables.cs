// Stand-in for UnityEngine.UI's Selectable, Button, InputField and Dropdown: selection, clicks and the dropdown's list and blocker.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        [SerializeField] bool m_Interactable = true;
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        /// <summary>
        /// Only the component's own flag counts here; in Unity, IsInteractable is also false when a
        /// parent CanvasGroup disallows interaction.
        /// </summary>
        public virtual bool IsInteractable() { return m_Interactable; }
        public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
        // Pressing a selectable selects it.
        public virtual void OnPointerDown(PointerEventData eventData) { if (IsActive() && IsInteractable()) Select(); }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) m_OnClick.Invoke();
        }
    }

    public class InputField : Selectable
    {
        [SerializeField] string m_Text = "";
        /// <summary>
        /// This setter only stores the string; Unity's InputField.text setter also applies the
        /// character limit and raises onValueChanged, neither of which happens here.
        /// </summary>
        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    public class Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable] public class OptionData
        {
            public string text;
            public Sprite image;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] RectTransform m_Template;
        [SerializeField] Text m_CaptionText;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();
        [NonSerialized] GameObject m_Dropdown, m_Blocker;

        public RectTransform template { get { return m_Template; } set { m_Template = value; } }
        public Text captionText { get { return m_CaptionText; } set { m_CaptionText = value; RefreshShownValue(); } }
        public List<OptionData> options { get { return m_Options; } set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public int value
        {
            get { return m_Value; }
            set
            {
                value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                if (value == m_Value) return;
                m_Value = value;
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        protected override void Start()
        {
            base.Start();
            if (m_Template != null) m_Template.gameObject.SetActive(false);
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            // Only the caption text is set and option images are never shown, whereas Unity's
            // RefreshShownValue also fills a caption image.
            if (m_CaptionText != null) m_CaptionText.text = m_Value < m_Options.Count ? m_Options[m_Value].text : "";
        }

        public virtual void OnPointerClick(PointerEventData eventData) { Show(); }

        // Opens the list: a child "Dropdown List" (a copy of the template) on its own canvas sorted above the
        // others, one item per option, then the blocker below it that catches clicks elsewhere.
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_Dropdown != null) return;
            var parentCanvas = GetComponentInParent<Canvas>();
            if (parentCanvas == null) return;
            m_Dropdown = m_Template != null ? Instantiate(m_Template.gameObject) : new GameObject();
            m_Dropdown.name = "Dropdown List";
            if (m_Dropdown.GetComponent<RectTransform>() == null) m_Dropdown.AddComponent<RectTransform>();
            m_Dropdown.transform.SetParent(transform, false);
            m_Dropdown.SetActive(true);
            var listCanvas = m_Dropdown.GetComponent<Canvas>() ?? m_Dropdown.AddComponent<Canvas>();
            listCanvas.overrideSorting = true;
            listCanvas.sortingOrder = 30000;
            if (m_Dropdown.GetComponent<GraphicRaycaster>() == null) m_Dropdown.AddComponent<GraphicRaycaster>();
            var size = ((RectTransform)transform).rect.size;
            // Each option becomes a bare Text with a clickable entry, sized like the dropdown and
            // placed one dropdown height lower per index (index 0 at -height, index 2 at -3 ×
            // height); Unity instead builds each item by copying the template's item toggle.
            for (int i = 0; i < m_Options.Count; i++)
            {
                var item = new GameObject("Item " + i + ": " + m_Options[i].text);
                var rt = item.AddComponent<RectTransform>();
                rt.SetParent(m_Dropdown.transform, false);
                rt.sizeDelta = size;
                rt.anchoredPosition = new Vector2(0f, -size.y * (i + 1));
                item.AddComponent<Text>().text = m_Options[i].text;
                var entry = item.AddComponent<DropdownItem>();
                entry.dropdown = this; entry.index = i;
            }
            m_Blocker = CreateBlocker(parentCanvas.rootCanvas);
        }

        protected virtual GameObject CreateBlocker(Canvas rootCanvas)
        {
            var blocker = new GameObject("Blocker");
            var rt = blocker.AddComponent<RectTransform>();
            rt.SetParent(rootCanvas.transform, false);
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.sizeDelta = Vector2.zero;
            var canvas = blocker.AddComponent<Canvas>();
            canvas.overrideSorting = true;
            var listCanvas = m_Dropdown.GetComponent<Canvas>();
            canvas.sortingLayerID = listCanvas.sortingLayerID;
            canvas.sortingOrder = listCanvas.sortingOrder - 1;
            blocker.AddComponent<GraphicRaycaster>();
            blocker.AddComponent<Image>().color = Color.clear;
            blocker.AddComponent<Button>().onClick.AddListener(Hide);
            return blocker;
        }

        protected virtual void DestroyBlocker(GameObject blocker) { Destroy(blocker); }

        public void Hide()
        {
            // The list is destroyed at once, while Unity fades it out and destroys it after a
            // short delay.
            if (m_Dropdown != null) { Destroy(m_Dropdown); m_Dropdown = null; }
            if (m_Blocker != null) DestroyBlocker(m_Blocker);
            m_Blocker = null;
            Select();
        }

        // An entry of the open list (a selectable, so the press stays on it): clicking it picks its option and closes the list.
        class DropdownItem : Selectable, IPointerClickHandler
        {
            internal Dropdown dropdown;
            internal int index;
            public void OnPointerClick(PointerEventData eventData) { dropdown.value = index; dropdown.Hide(); }
        }
    }
}

// Stand-in for UnityEngine.UI (Text, Image, Button, Toggle, InputField, ScrollRect, layout): plain data holders.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = string.Empty;
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public bool resizeTextForBestFit { get; set; }
        public float lineSpacing { get; set; } = 1f;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
        public int fillOrigin { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        Image targetImage;
        public bool interactable { get; set; } = true;
        /// <summary>Interactable, and so are the CanvasGroups above it.</summary>
        public bool IsInteractable() { return interactable && System.Array.TrueForAll(GetComponentsInParent<CanvasGroup>(), g => g.interactable); }
        /// <summary>The target graphic: the Image on the same object.</summary>
        public Image image
        {
            get { return targetImage != null ? targetImage : (targetImage = GetComponent<Image>() ?? gameObject.AddComponent<Image>()); }
            set { targetImage = value; }
        }
        public void Select() { if (EventSystem.current != null) EventSystem.current.currentSelectedGameObject = gameObject; }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) onClick.Invoke(); }
        public class ButtonClickedEvent : UnityEvent { }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        bool on;
        ToggleGroup toggleGroup;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public ToggleGroup group
        {
            get { return toggleGroup; }
            set
            {
                if (toggleGroup != null) toggleGroup.toggles.Remove(this);
                toggleGroup = value;
                if (value != null && !value.toggles.Contains(this)) value.toggles.Add(this);
            }
        }
        void OnEnable() { group = toggleGroup; }
        /// <summary>A press switches it: on inside a group, flipped alone.</summary>
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) isOn = toggleGroup != null || !isOn; }
        /// <summary>A change invokes onValueChanged; turning on inside a group turns the others off.</summary>
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                if (value && toggleGroup != null)
                    foreach (Toggle other in toggleGroup.toggles.ToArray()) if (other != this) other.isOn = false;
                onValueChanged.Invoke(value);
            }
        }
        public class ToggleEvent : UnityEvent<bool> { }
    }

    public class ToggleGroup : UIBehaviour
    {
        internal List<Toggle> toggles = new List<Toggle>();
        public bool AnyTogglesOn() { return toggles.Exists(t => t.isOn); }
    }

    public class InputField : Selectable, IPointerClickHandler
    {
        string value = string.Empty;
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        /// <summary>The Text that shows what the field holds.</summary>
        public Text textComponent { get; set; }
        public string text
        {
            get { return value; }
            set
            {
                value = value ?? string.Empty;
                if (this.value == value) return;
                this.value = value;
                if (textComponent != null) textComponent.text = value;
                onValueChanged.Invoke(value);
            }
        }
        public void ActivateInputField() { }
        /// <summary>A press opens it for typing (the host types the keys).</summary>
        public virtual void OnPointerClick(PointerEventData eventData) { ActivateInputField(); }
        public class OnChangeEvent : UnityEvent<string> { }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public Vector2 normalizedPosition { get; set; }
        public float verticalNormalizedPosition
        {
            get { return normalizedPosition.y; }
            set { normalizedPosition = new Vector2(normalizedPosition.x, value); }
        }
    }

    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
    }

    public class GridLayoutGroup : UIBehaviour
    {
        public TextAnchor childAlignment { get; set; }
        public int constraintCount { get; set; } = 2;
    }

    public class Shadow : UIBehaviour
    {
    }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
    }
}

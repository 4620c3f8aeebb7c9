// Part of a plain stand-in for the Unity engine that lets the SDK's code run outside the engine.
// It is not the engine: it keeps only what the SDK's code calls, written from those callers.
// The UI components keep their state and raise their events; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight,
    }

    public enum HorizontalWrapMode
    {
        Wrap,
        Overflow,
    }

    public sealed class CanvasGroup : Behaviour
    {
        float alphaValue = 1;
        bool interactableValue = true;
        bool blocksRaycastsValue = true;

        public float alpha
        {
            get { lock (SceneLock) return alphaValue; }
            set { lock (SceneLock) alphaValue = value < 0 ? 0 : value > 1 ? 1 : value; }
        }

        public bool interactable
        {
            get { lock (SceneLock) return interactableValue; }
            set { lock (SceneLock) interactableValue = value; }
        }

        public bool blocksRaycasts
        {
            get { lock (SceneLock) return blocksRaycastsValue; }
            set { lock (SceneLock) blocksRaycastsValue = value; }
        }

        internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            base.CopyFrom(source, map);
            var s = (CanvasGroup)source;
            alphaValue = s.alphaValue;
            interactableValue = s.interactableValue;
            blocksRaycastsValue = s.blocksRaycastsValue;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        string textValue = string.Empty;
        TextAnchor alignmentValue = TextAnchor.UpperLeft;
        float lineSpacingValue = 1;
        bool supportRichTextValue = true;
        HorizontalWrapMode horizontalOverflowValue = HorizontalWrapMode.Wrap;

        public string text
        {
            get { lock (SceneLock) return textValue; }
            set { lock (SceneLock) textValue = value ?? string.Empty; }
        }

        public TextAnchor alignment
        {
            get { lock (SceneLock) return alignmentValue; }
            set { lock (SceneLock) alignmentValue = value; }
        }

        public float lineSpacing
        {
            get { lock (SceneLock) return lineSpacingValue; }
            set { lock (SceneLock) lineSpacingValue = value; }
        }

        public bool supportRichText
        {
            get { lock (SceneLock) return supportRichTextValue; }
            set { lock (SceneLock) supportRichTextValue = value; }
        }

        public HorizontalWrapMode horizontalOverflow
        {
            get { lock (SceneLock) return horizontalOverflowValue; }
            set { lock (SceneLock) horizontalOverflowValue = value; }
        }

        internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            base.CopyFrom(source, map);
            var s = (Text)source;
            textValue = s.textValue;
            alignmentValue = s.alignmentValue;
            lineSpacingValue = s.lineSpacingValue;
            supportRichTextValue = s.supportRichTextValue;
            horizontalOverflowValue = s.horizontalOverflowValue;
        }
    }

    public class Image : MonoBehaviour
    {
        Sprite spriteValue;

        public Sprite sprite
        {
            get { lock (SceneLock) return spriteValue; }
            set { lock (SceneLock) spriteValue = value; }
        }

        internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            base.CopyFrom(source, map);
            spriteValue = ((Image)source).spriteValue;
        }
    }

    public class Selectable : MonoBehaviour
    {
        bool interactableValue = true;
        Image imageValue;

        public bool interactable
        {
            get { lock (SceneLock) return interactableValue; }
            set { lock (SceneLock) interactableValue = value; }
        }

        /// <summary>The graphic shown for the control: by default the Image on its own object.</summary>
        public Image image
        {
            get
            {
                lock (SceneLock)
                {
                    // Unity's Selectable.image only returns the assigned target graphic as an
                    // Image. This stub falls back to the Image on the same object and keeps that
                    // reference.
                    if (imageValue == null) imageValue = GetComponent<Image>();
                    return imageValue;
                }
            }
            set { lock (SceneLock) imageValue = value; }
        }

        internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            base.CopyFrom(source, map);
            var s = (Selectable)source;
            interactableValue = s.interactableValue;
            imageValue = Remap(s.imageValue, map);
        }
    }

    /// <summary>Invoke onClick to press it.</summary>
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        ButtonClickedEvent onClickValue = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { lock (SceneLock) return onClickValue; }
            set { lock (SceneLock) onClickValue = value; }
        }
    }

    /// <summary>Setting text to a new value raises onValueChanged, as typing would.</summary>
    public class InputField : Selectable
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom,
        }

        public enum InputType
        {
            Standard,
            AutoCorrect,
            Password,
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        string textValue = string.Empty;
        ContentType contentTypeValue = ContentType.Standard;
        InputType inputTypeValue = InputType.Standard;
        bool readOnlyValue;
        Text textComponentValue;
        OnChangeEvent onValueChangedValue = new OnChangeEvent();

        public string text
        {
            get { lock (SceneLock) return textValue; }
            set
            {
                lock (SceneLock)
                {
                    var newText = value ?? string.Empty;
                    if (newText == textValue) return;
                    textValue = newText;
                    onValueChangedValue.Invoke(newText);
                }
            }
        }

        public OnChangeEvent onValueChanged
        {
            get { lock (SceneLock) return onValueChangedValue; }
            set { lock (SceneLock) onValueChangedValue = value; }
        }

        public ContentType contentType
        {
            get { lock (SceneLock) return contentTypeValue; }
            set { lock (SceneLock) contentTypeValue = value; }
        }

        public InputType inputType
        {
            get { lock (SceneLock) return inputTypeValue; }
            set { lock (SceneLock) inputTypeValue = value; }
        }

        public bool readOnly
        {
            get { lock (SceneLock) return readOnlyValue; }
            set { lock (SceneLock) readOnlyValue = value; }
        }

        /// <summary>The label that shows the text: by default the Text on the child "Text".</summary>
        public Text textComponent
        {
            get
            {
                lock (SceneLock)
                {
                    // Unity's InputField returns only the text component assigned to it. This stub
                    // looks up the Text on a child named "Text" on first read and keeps it.
                    if (textComponentValue == null) textComponentValue = transform.Find("Text").GetComponent<Text>();
                    return textComponentValue;
                }
            }
            set { lock (SceneLock) textComponentValue = value; }
        }

        internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            base.CopyFrom(source, map);
            var s = (InputField)source;
            textValue = s.textValue;
            contentTypeValue = s.contentTypeValue;
            inputTypeValue = s.inputTypeValue;
            readOnlyValue = s.readOnlyValue;
            textComponentValue = Remap(s.textComponentValue, map);
        }
    }

    /// <summary>Setting isOn to a new value raises onValueChanged.</summary>
    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        bool isOnValue;
        ToggleEvent onValueChangedValue = new ToggleEvent();

        public bool isOn
        {
            get { lock (SceneLock) return isOnValue; }
            set
            {
                lock (SceneLock)
                {
                    if (isOnValue == value) return;
                    isOnValue = value;
                    onValueChangedValue.Invoke(value);
                }
            }
        }

        public ToggleEvent onValueChanged
        {
            get { lock (SceneLock) return onValueChangedValue; }
            set { lock (SceneLock) onValueChangedValue = value; }
        }

        internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            base.CopyFrom(source, map);
            isOnValue = ((Toggle)source).isOnValue;
        }
    }

    /// <summary>
    /// Options and the chosen index; setting value to another index raises onValueChanged. The
    /// item list is built from the inactive child "Template" ("Viewport/Content/Item", with a
    /// Toggle and an "Item Label" Text) when shown, one item per option, as the engine builds it.
    /// </summary>
    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }

            public Sprite image { get; set; }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        List<OptionData> optionsValue = new List<OptionData>();
        int valueValue;
        DropdownEvent onValueChangedValue = new DropdownEvent();
        GameObject shownList;

        internal override void OnAdded()
        {
            // Unity's Dropdown takes its template from an assigned field and leaves it alone when
            // the component is added. This stub finds the child named "Template" and deactivates
            // it here.
            transform.Find("Template").gameObject.SetActive(false);
        }

        public List<OptionData> options
        {
            get { lock (SceneLock) return optionsValue; }
            set
            {
                lock (SceneLock)
                {
                    optionsValue = value ?? new List<OptionData>();
                    RefreshShownValue();
                }
            }
        }

        public int value
        {
            get { lock (SceneLock) return valueValue; }
            set
            {
                lock (SceneLock)
                {
                    if (value == valueValue || optionsValue.Count == 0) return;
                    valueValue = value < 0 ? 0 : value >= optionsValue.Count ? optionsValue.Count - 1 : value;
                    RefreshShownValue();
                    onValueChangedValue.Invoke(valueValue);
                }
            }
        }

        public DropdownEvent onValueChanged
        {
            get { lock (SceneLock) return onValueChangedValue; }
            set { lock (SceneLock) onValueChangedValue = value; }
        }

        public RectTransform template
        {
            get { lock (SceneLock) return (RectTransform)transform.Find("Template"); }
        }

        public void AddOptions(List<string> options)
        {
            lock (SceneLock)
            {
                foreach (var option in options) optionsValue.Add(new OptionData(option));
                RefreshShownValue();
            }
        }

        public void ClearOptions()
        {
            lock (SceneLock)
            {
                optionsValue.Clear();
                valueValue = 0;
                RefreshShownValue();
            }
        }

        /// <summary>No caption is drawn here, so there is nothing to refresh.</summary>
        public void RefreshShownValue()
        {
        }

        public void Show()
        {
            lock (SceneLock)
            {
                if (shownList != null || !isActiveAndEnabled || !interactable) return;
                var templateObject = template.gameObject;
                templateObject.SetActive(false);
                shownList = Instantiate(templateObject, transform);
                shownList.name = "Dropdown List";
                var item = shownList.transform.Find("Viewport/Content/Item");
                item.gameObject.SetActive(false);
                shownList.SetActive(true);
                for (int i = 0; i < optionsValue.Count; i++)
                {
                    var row = Instantiate(item.gameObject, item.parent);
                    row.name = $"Item {i}: {optionsValue[i].text}";
                    row.transform.Find("Item Label").GetComponent<Text>().text = optionsValue[i].text;
                    var toggle = row.GetComponent<Toggle>();
                    toggle.isOn = i == valueValue;
                    int index = i;
                    toggle.onValueChanged.AddListener(on => OnSelectItem(index));
                    row.SetActive(true);
                }
            }
        }

        public void Hide()
        {
            lock (SceneLock)
            {
                if (shownList != null) Destroy(shownList);
                shownList = null;
            }
        }

        void OnSelectItem(int index)
        {
            value = index;
            Hide();
        }

        internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            base.CopyFrom(source, map);
            var s = (Dropdown)source;
            optionsValue = new List<OptionData>();
            foreach (var o in s.optionsValue) optionsValue.Add(new OptionData(o.text) { image = o.image });
            valueValue = s.valueValue;
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        float verticalNormalizedPositionValue = 1;

        /// <summary>1 is the top, 0 the bottom.</summary>
        public float verticalNormalizedPosition
        {
            get { lock (SceneLock) return verticalNormalizedPositionValue; }
            // The value is stored as given. Unity's ScrollRect computes this from the content's
            // position and moves the content when it is set. Nothing is laid out in this stub, so
            // the value is neither derived nor acted on.
            set { lock (SceneLock) verticalNormalizedPositionValue = value; }
        }

        internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            base.CopyFrom(source, map);
            verticalNormalizedPositionValue = ((ScrollRect)source).verticalNormalizedPosition;
        }
    }
}

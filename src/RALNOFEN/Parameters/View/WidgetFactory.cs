using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RALNOFEN.Parameters.View
{
    /// <summary>
    /// Builds the editor's widgets in code: containers, and labelled rows holding an input field, a toggle, a dropdown
    /// or a button. Each control's object is named after its title, so that it can be found by it.
    /// </summary>
    public class WidgetFactory
    {
        /// <summary>A panel (with a background) that lays out its children.</summary>
        public const int PANEL_CONTAINER = 0;

        /// <summary>
        /// Minimum layout height of the multi-line box, so it stays tall even when it holds little
        /// text.
        /// </summary>
        private const float LargeInputHeight = 300f;

        /// <summary>
        /// A container of the given type under the parent; with more than one column it lays its children out in a
        /// row, otherwise in a column.
        /// </summary>
        public GameObject GetContainerWidget(int containerType, int columns, GameObject parent)
        {
            // Only panel containers exist; any other type throws instead of returning a bare
            // object.
            if (containerType != PANEL_CONTAINER)
            {
                throw new ArgumentOutOfRangeException(nameof(containerType), containerType, "Unknown container type");
            }

            GameObject container = NewObject("Panel", parent.transform);
            container.AddComponent<Image>();
            // A column count of zero, one or less than zero all give a column.
            if (columns > 1)
            {
                container.AddComponent<HorizontalLayoutGroup>();
            }
            else
            {
                container.AddComponent<VerticalLayoutGroup>();
            }
            return container;
        }

        /// <summary>A multi-line text box filling the parent; each finished edit is handed to onSubmit.</summary>
        public InputField CreateLargeInputFieldWidget(GameObject parent, string value, Action<string> onSubmit)
        {
            // Named "Text Box", not after a title: this field has no row or label.
            InputField field = NewObject("Text Box", parent.transform).AddComponent<InputField>();
            field.lineType = InputField.LineType.MultiLineNewline;
            field.text = value ?? "";
            field.gameObject.AddComponent<LayoutElement>().minHeight = LargeInputHeight;
            // With MultiLineNewline, Enter adds a line instead of ending the edit, so onSubmit
            // runs when the field loses focus.
            field.onEndEdit.AddListener(text => onSubmit(text));
            return field;
        }

        /// <summary>
        /// The root has no parent; the caller places it. The title box holds the label and the
        /// options dropdown side by side, above the property frame.
        /// </summary>
        public PropertyGroupContainer CreatePropertyGroupContainer()
        {
            GameObject root = NewObject("Property Group", null);
            root.AddComponent<Image>();
            root.AddComponent<VerticalLayoutGroup>();

            PropertyGroupContainer container = root.AddComponent<PropertyGroupContainer>();
            container.titleBox = NewObject("Title Box", root.transform);
            container.titleBox.AddComponent<HorizontalLayoutGroup>();
            container.label = NewObject("Title", container.titleBox.transform).AddComponent<Text>();
            container.options = NewObject("Options", container.titleBox.transform).AddComponent<Dropdown>();
            container.propertyFrame = NewObject("Properties", root.transform);
            container.propertyFrame.AddComponent<VerticalLayoutGroup>();
            return container;
        }

        public InputField CreateInputFieldWidget(GameObject parent, string title, string value,
            InputField.ContentType contentType, Action<string> onSubmit)
        {
            // The row and the control both carry the title. The row is the parent's child and the
            // control is the row's child, so a lookup by title on the parent finds the row.
            InputField field = NewObject(title, CreateRow(parent, title)).AddComponent<InputField>();
            field.contentType = contentType;
            field.text = value ?? "";
            field.onEndEdit.AddListener(text => onSubmit(text));
            return field;
        }

        public Toggle CreateToggleWidget(GameObject parent, string title, bool value, Action<bool> onChanged)
        {
            Toggle toggle = NewObject(title, CreateRow(parent, title)).AddComponent<Toggle>();
            toggle.isOn = value;
            toggle.onValueChanged.AddListener(isOn => onChanged(isOn));
            return toggle;
        }

        public Dropdown CreateDropdownWidget(GameObject parent, string title, List<string> options, int value, Action<int> onChanged)
        {
            return SetupDropdown(NewObject(title, CreateRow(parent, title)).AddComponent<Dropdown>(), options, value, onChanged);
        }

        /// <summary>Fills a dropdown with the options, selects one and reports each later choice to onChanged (if given).</summary>
        public Dropdown SetupDropdown(Dropdown dropdown, List<string> options, int value, Action<int> onChanged = null)
        {
            // Old listeners go first, and the new one is added only after the value is set, so
            // neither the refill nor the initial selection is reported as a change.
            dropdown.onValueChanged.RemoveAllListeners();
            dropdown.ClearOptions();
            dropdown.AddOptions(options);
            dropdown.value = value;
            // Setting a value equal to the current one leaves the caption as it was, which after a
            // refill can show an old option; this redraws it.
            dropdown.RefreshShownValue();
            if (onChanged != null)
            {
                dropdown.onValueChanged.AddListener(index => onChanged(index));
            }
            return dropdown;
        }

        /// <summary>A button whose label (and object name) is the given text.</summary>
        public Button CreateButtonWidget(GameObject parent, string label, Action onClick)
        {
            Button button = NewObject(label, parent.transform).AddComponent<Button>();
            CreateLabelWidget(button.gameObject, label);
            button.onClick.AddListener(() => onClick());
            return button;
        }

        public Text CreateLabelWidget(GameObject parent, string text)
        {
            Text label = NewObject("Label", parent.transform).AddComponent<Text>();
            label.text = text;
            return label;
        }

        /// <summary>A row under the parent, named after the title and holding its label; the control goes beside it.</summary>
        private Transform CreateRow(GameObject parent, string title)
        {
            GameObject row = NewObject(title, parent.transform);
            row.AddComponent<HorizontalLayoutGroup>();
            CreateLabelWidget(row, title);
            return row.transform;
        }

        private static GameObject NewObject(string name, Transform parent)
        {
            // UI layout needs a RectTransform. Passing false to SetParent keeps local position and
            // scale instead of preserving the world position.
            GameObject go = new GameObject(name, typeof(RectTransform));
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            return go;
        }
    }
}

// Stand-in for the Unity engine's UI Toolkit controls that the scripts build: text, buttons, containers
// and fields.
// A field sends a ChangeEvent when its value changes; SetValueWithoutNotify sends none.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// The controls here hold only their data: a label is a plain string with no child Label,
    /// nothing is laid out or drawn, and maxLength, direction, pageSize and showInputField change
    /// nothing, unlike Unity, where they shape the built control.
    /// </summary>
    public class TextElement : VisualElement
    {
        public string text { get; set; }
    }

    public class Label : TextElement
    {
        public Label(string text = "") => this.text = text;
    }

    public class Button : TextElement
    {
        public event Action clicked;

        public Button() => RegisterCallback<ClickEvent>(_ => clicked?.Invoke());
        public Button(Action clickEvent) : this() => clicked += clickEvent;
    }

    public class Image : VisualElement
    {
        public Texture image { get; set; }
    }

    public class ScrollView : VisualElement
    {
        private readonly VisualElement _content = new();
        public ScrollView() => HierarchyInsert(0, _content);
        public override VisualElement contentContainer => _content;
    }

    public class BaseField<T> : VisualElement, INotifyValueChanged<T>
    {
        private T _value;

        public BaseField(string label) => this.label = label;

        public string label { get; set; }

        public T value
        {
            get => _value;
            set
            {
                value = Coerce(value);
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                using var evt = ChangeEvent<T>.GetPooled(_value, value);
                SetValueWithoutNotify(value);
                SendEvent(evt);
            }
        }

        public virtual void SetValueWithoutNotify(T newValue) => _value = Coerce(newValue);

        protected virtual T Coerce(T newValue) => newValue;
    }

    /// <summary>Its text is the label of its header; closed, its content is hidden.</summary>
    public class Foldout : BaseField<bool>
    {
        private readonly VisualElement _content = new();

        /// <summary>
        /// Unity's Foldout is not a BaseField and keeps its header text on an inner Toggle, while
        /// this one is a BaseField&lt;bool&gt; whose text is its label.
        /// </summary>
        public Foldout() : base(null)
        {
            HierarchyInsert(0, _content);
            SetValueWithoutNotify(true);
        }

        public override VisualElement contentContainer => _content;

        public string text { get => label; set => label = value; }

        public override void SetValueWithoutNotify(bool newValue)
        {
            base.SetValueWithoutNotify(newValue);
            _content.style.display = newValue ? DisplayStyle.Flex : DisplayStyle.None;
        }
    }

    public class TextField : BaseField<string>
    {
        public TextField(string label) : base(label) { }
    }

    public class Toggle : BaseField<bool>
    {
        public Toggle(string label) : base(label) { }
    }

    public class IntegerField : BaseField<int>
    {
        public IntegerField() : base(null) { }
        public IntegerField(string label, int maxLength) : base(label) { }
    }

    public class FloatField : BaseField<float>
    {
        public FloatField(string label, int maxLength) : base(label) { }
    }

    public class EnumField : BaseField<Enum>
    {
        public EnumField(string label, Enum defaultValue) : base(label) => SetValueWithoutNotify(defaultValue);
    }

    public class Vector2Field : BaseField<Vector2>
    {
        public Vector2Field(string label) : base(label) { }
    }

    public class Vector3Field : BaseField<Vector3>
    {
        public Vector3Field(string label) : base(label) { }
    }

    public class Vector4Field : BaseField<Vector4>
    {
        public Vector4Field(string label) : base(label) { }
    }

    public enum SliderDirection { Horizontal, Vertical }

    /// <summary>Keeps its value within lowValue..highValue.</summary>
    public abstract class BaseSlider<T> : BaseField<T> where T : IComparable<T>
    {
        private T _low, _high;

        protected BaseSlider(string label, T start, T end) : base(label) => (_low, _high) = (start, end);

        public T lowValue { get => _low; set { _low = value; SetValueWithoutNotify(this.value); } }
        public T highValue { get => _high; set { _high = value; SetValueWithoutNotify(this.value); } }
        public bool showInputField { get; set; }

        protected override T Coerce(T newValue) =>
            newValue.CompareTo(_low) < 0 ? _low : newValue.CompareTo(_high) > 0 ? _high : newValue;
    }

    public class Slider : BaseSlider<float>
    {
        public Slider(string label, float start, float end, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0)
            : base(label, start, end) { }
    }

    public class SliderInt : BaseSlider<int>
    {
        public SliderInt(string label, int start, int end, SliderDirection direction = SliderDirection.Horizontal)
            : base(label, start, end) { }
    }
}

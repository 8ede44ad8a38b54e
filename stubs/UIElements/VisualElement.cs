// Stand-in for the Unity engine's UI Toolkit (UnityEngine.UIElements): the element tree, inline styles
// and events.
// No panel draws it here; PanelRenderer prints it as text.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public class UxmlElementAttribute : Attribute { }

    public class UxmlAttributeAttribute : Attribute
    {
        public UxmlAttributeAttribute(string name) { }
    }

    public class StyleSheet : ScriptableObject { }

    public class UIDocument : MonoBehaviour
    {
        public VisualElement rootVisualElement { get; } = new VisualElement();
    }

    public class VisualElement
    {
        internal readonly List<VisualElement> HierarchyChildren = new();
        private readonly List<Action<EventBase>> _callbacks = new();
        private readonly List<string> _classes = new();

        public VisualElement parent { get; private set; }
        public virtual VisualElement contentContainer => this;
        public IStyle style { get; } = new InlineStyle();
        public List<StyleSheet> styleSheets { get; } = new();
        public bool enabledSelf { get; private set; } = true;
        public bool enabledInHierarchy => enabledSelf && (parent == null || parent.enabledInHierarchy);

        public int childCount => contentContainer.HierarchyChildren.Count;
        public IEnumerable<VisualElement> Children() => contentContainer.HierarchyChildren;

        public void Add(VisualElement child) => Insert(childCount, child);

        public void Insert(int index, VisualElement child) => contentContainer.HierarchyInsert(index, child);

        // An element that has a parent leaves it first.
        internal void HierarchyInsert(int index, VisualElement child)
        {
            if (child.parent != null)
            {
                int old = child.parent.HierarchyChildren.IndexOf(child);
                if (child.parent == this && old < index) index--;
                child.parent.HierarchyChildren.RemoveAt(old);
            }
            HierarchyChildren.Insert(index, child);
            child.parent = this;
        }

        public void Remove(VisualElement child)
        {
            if (child?.parent != contentContainer) throw new ArgumentException("This VisualElement is not my child");
            contentContainer.HierarchyChildren.Remove(child);
            child.parent = null;
        }

        public void Clear()
        {
            foreach (var child in Children().ToList()) Remove(child);
        }

        /// <summary>True when the element is a descendant of this one.</summary>
        public bool Contains(VisualElement child)
        {
            for (var e = child?.parent; e != null; e = e.parent)
                if (e == this) return true;
            return false;
        }

        public void AddToClassList(string className) => _classes.Add(className);

        public void SetEnabled(bool value) => enabledSelf = value;

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase =>
            _callbacks.Add(evt => { if (evt is TEventType typed) callback(typed); });

        // A disabled element, or one under a disabled parent, takes no click. A change goes on up to the parents.
        public void SendEvent(EventBase evt)
        {
            if (evt is ClickEvent && !enabledInHierarchy) return;
            evt.target ??= this;
            foreach (var callback in _callbacks.ToList()) callback(evt);
            if (evt.Bubbles) parent?.SendEvent(evt);
        }
    }

    public static class UQueryExtensions
    {
        public static T Q<T>(this VisualElement e) where T : VisualElement =>
            e as T ?? e.HierarchyChildren.Select(c => c.Q<T>()).FirstOrDefault(found => found != null);
    }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public abstract class EventBase : IDisposable
    {
        public VisualElement target { get; set; }
        internal virtual bool Bubbles => false;
        /// <summary>
        /// Dispose does nothing here; in Unity it returns a pooled event to its pool.
        /// </summary>
        public void Dispose() { }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        /// <summary>
        /// Each call makes a new event, whereas Unity takes one from a pool.
        /// </summary>
        public static T GetPooled() => new T();
    }

    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public T newValue { get; private set; }
        internal override bool Bubbles => true;

        /// <summary>
        /// previousValue is ignored here, unlike Unity, whose ChangeEvent keeps it and exposes it
        /// as previousValue.
        /// </summary>
        public static ChangeEvent<T> GetPooled(T previousValue, T newValue)
        {
            var evt = GetPooled();
            evt.newValue = newValue;
            return evt;
        }
    }

    public class ClickEvent : EventBase<ClickEvent> { }

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (control is not VisualElement element) return false;
            element.RegisterCallback(callback);
            return true;
        }
    }

    public interface IStyle
    {
        StyleValue<Color> backgroundColor { get; set; }
        StyleValue<DisplayStyle> display { get; set; }
        StyleValue<float> flexGrow { get; set; }
        StyleValue<FlexDirection> flexDirection { get; set; }
        StyleValue<Align> alignItems { get; set; }
    }

    internal class InlineStyle : IStyle
    {
        public StyleValue<Color> backgroundColor { get; set; }
        public StyleValue<DisplayStyle> display { get; set; }
        public StyleValue<float> flexGrow { get; set; }
        public StyleValue<FlexDirection> flexDirection { get; set; }
        public StyleValue<Align> alignItems { get; set; }
    }

    /// <summary>One type stands here for Unity's StyleColor, StyleFloat and StyleEnum.</summary>
    public readonly record struct StyleValue<T>(T value, StyleKeyword keyword)
    {
        public static implicit operator StyleValue<T>(T value) => new(value, StyleKeyword.Undefined);
        public static implicit operator StyleValue<T>(StyleKeyword keyword) => new(default, keyword);
    }

    public enum StyleKeyword { Undefined, Null }

    public enum DisplayStyle { Flex, None }

    public enum FlexDirection { Column, Row }

    public enum Align { Auto, Center }
}

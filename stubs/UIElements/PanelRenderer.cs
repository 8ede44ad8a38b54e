// Stand-in for the Unity engine's renderer, for UI Toolkit: the screen is printed as text, one element a line,
// in screen order, with its type, its text or label and its value; hidden and disabled ones are marked.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace UnityEngine.UIElements
{
    public static class PanelRenderer
    {
        public static IEnumerable<VisualElement> InScreenOrder(VisualElement root) =>
            root.HierarchyChildren.SelectMany(InScreenOrder).Prepend(root);

        public static bool IsDisplayed(VisualElement e) =>
            e == null || (e.style.display != DisplayStyle.None && IsDisplayed(e.parent));

        /// <summary>The text of a text element, the label of a field (or of its first Label).</summary>
        public static string Caption(VisualElement e) => e switch
        {
            TextElement t => t.text,
            _ when e.GetType().GetProperty("label") is { } label => (string)label.GetValue(e),
            _ when e.GetType().GetProperty("value") != null => e.Q<Label>()?.text,
            _ => null,
        };

        public static string Print(VisualElement root)
        {
            var screen = new StringBuilder();
            foreach (var e in InScreenOrder(root))
            {
                int depth = 0;
                for (var p = e.parent; p != null && p != root.parent; p = p.parent) depth++;
                screen.Append(' ', 2 * depth).Append(e.GetType().Name);
                if (Caption(e) is { } caption) screen.Append(" \"").Append(caption.Trim().Replace("\n", " / ")).Append('"');
                if (e.GetType().GetProperty("value") is { } value) screen.Append(" = ").Append(Format(value.GetValue(e)));
                if (!IsDisplayed(e)) screen.Append(" (hidden)");
                if (!e.enabledInHierarchy) screen.Append(" (disabled)");
                screen.AppendLine();
            }
            return screen.ToString();
        }

        private static string Format(object value)
        {
            if (value == null || value.GetType().IsPrimitive || value is System.Enum || value is string)
                return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            var parts = new[] { "x", "y", "z", "w" }
                .Select(n => (object)value.GetType().GetField(n) ?? value.GetType().GetProperty(n))
                .TakeWhile(m => m != null)
                .Select(m => System.Convert.ToString(m is System.Reflection.FieldInfo f ? f.GetValue(value)
                    : ((System.Reflection.PropertyInfo)m).GetValue(value), CultureInfo.InvariantCulture));
            return "(" + string.Join(", ", parts) + ")";
        }
    }
}

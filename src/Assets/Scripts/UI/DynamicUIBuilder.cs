/*
 * Builds UI Toolkit editors for an object's fields by reflection and writes each edit back into
 * that object. GetObjectUI and BuildObjectUI walk the fields the same way. They send list-like
 * fields to CreateListView and the rest to CreateSimpleField, which picks an editor by the exact
 * field type. Each list row from CreateListItemElement calls BuildObjectUI on its item, so item
 * objects get nested editors. Struct items are written back into the list after each change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;
using Button = UnityEngine.UIElements.Button;
using Label = UnityEngine.UIElements.Label;

public static class DynamicUIBuilder
{

    /// <summary>
    /// Returns a detached container with a title showing the runtime type name, plus a scroll view
    /// of editors. The caller must attach it, and target must not be null.
    /// </summary>
    public static VisualElement GetObjectUI(object target)
    {
        VisualElement container = new VisualElement();

        // Titre
        Label title = new Label(target.GetType().Name);
        title.AddToClassList("title");
        container.Add(title);
        
        //scroll view of fields
        ScrollView fieldView = new ScrollView();
        
        // Champs dynamiques
        FieldInfo[] fields = target.GetType().GetFields(BindingFlags.Public |
                                                        BindingFlags.NonPublic |
                                                        BindingFlags.Instance);
        foreach (var field in fields)
        {
            // Non-public fields appear only when marked [SerializeField], while public ones always
            // do. Arrays and List<T> both implement IList, so they take the list branch.
            if (field.IsPublic || field.GetCustomAttribute(typeof(SerializeField)) != null)
            {
                var fieldName = field.Name;
                Type fieldType = field.FieldType;

                if (typeof(IList).IsAssignableFrom(fieldType))
                {
                    CreateListView(fieldView, target, field, fieldName);
                }
                else
                {
                    CreateSimpleField(fieldView, target, field, fieldName);
                }
            }
        }
        container.Add(fieldView);
        return container;
    }
    
    /// <summary>
    /// Runs the same walk as GetObjectUI but adds the title and scroll view to an existing element.
    /// List rows use it to fill their foldouts.
    /// </summary>
    public static void BuildObjectUI(this VisualElement root, object target)
    {
        // Titre
        Label title = new Label(target.GetType().Name);
        title.AddToClassList("title");
        root.Add(title);
        
        //scroll view of fields
        ScrollView fieldView = new ScrollView();
        
        // Champs dynamiques
        FieldInfo[] fields = target.GetType().GetFields(BindingFlags.Public |
                                                        BindingFlags.NonPublic |
                                                        BindingFlags.Instance);
        foreach (var field in fields)
        {
            if (field.IsPublic || field.GetCustomAttribute(typeof(SerializeField)) != null)
            {
                var fieldName = field.Name;
                Type fieldType = field.FieldType;

                if (typeof(IList).IsAssignableFrom(fieldType))
                {
                    CreateListView(fieldView, target, field, fieldName);
                }
                else
                {
                    CreateSimpleField(fieldView, target, field, fieldName);
                }
            }
        }
        root.Add(fieldView);
    }

    /// <summary>
    /// Fills an editor with the field's current value and registers a callback that writes each new
    /// value back with SetValue. Types must match exactly, so a nullable int, a class or a custom
    /// struct ends at the Unsupported label.
    /// </summary>
    private static void CreateSimpleField(VisualElement parent, object target, FieldInfo field, string fieldName)
    {
        Type fieldType = field.FieldType;

        if (fieldType == typeof(string))
        {
            TextField textField = new TextField(fieldName) { value = (string)field.GetValue(target) };
            // When target is a boxed struct, SetValue changes the box and not the original
            // variable. CreateListItemElement copies that box back into its list.
            textField.RegisterValueChangedCallback(evt => field.SetValue(target, evt.newValue));
            parent.Add(textField);
        }
        else if (fieldType == typeof(int))
        {
            RangeAttribute range = field.GetCustomAttribute<RangeAttribute>();
            if (range == null)
            {
                // Here 1000 is the maximum text length of the input, not a limit on the value.
                IntegerField intField = new IntegerField(fieldName, 1000) { value = (int)field.GetValue(target) };
                intField.RegisterValueChangedCallback(evt => field.SetValue(target, evt.newValue));
                parent.Add(intField);
            }
            else
            {
                Debug.Log($"{fieldName}: {range.max}");
                // The initializer replaces the 0..10 range with the attribute's bounds, truncated
                // to int, so [Range(0.5f, 9.9f)] gives 0..9. showInputField adds a box for typing
                // an exact value.
                SliderInt slider = new SliderInt(fieldName, 0, 10)
                {
                    value = (int)field.GetValue(target), lowValue = (int)range.min, highValue = (int)range.max,
                    showInputField = true
                };
                slider.RegisterValueChangedCallback(evt => field.SetValue(target, evt.newValue));
                parent.Add(slider);
            }
        }
        else if (fieldType == typeof(Unity.Mathematics.int2))
        {
            Debug.Log(field);
            var drag = new Int2Field(fieldName) { value = (Unity.Mathematics.int2)field.GetValue(target) };
            drag.RegisterValueChangedCallback(evt => field.SetValue(target, evt.newValue));
            parent.Add(drag);
        }
        else if (fieldType == typeof(Unity.Mathematics.int3))
        {
            var drag = new Int3Field(fieldName) { value = (Unity.Mathematics.int3)field.GetValue(target) };
            drag.RegisterValueChangedCallback(evt => field.SetValue(target, evt.newValue));
            parent.Add(drag);
        }
        else if (fieldType == typeof(Unity.Mathematics.int4))
        {
            var drag = new Int4Field(fieldName) { value = (Unity.Mathematics.int4)field.GetValue(target) };
            drag.RegisterValueChangedCallback(evt => field.SetValue(target, evt.newValue));
            parent.Add(drag);
        }
        else if (fieldType == typeof(float))
        {
            RangeAttribute range = field.GetCustomAttribute<RangeAttribute>();
            if (range == null)
            {
                FloatField floatField = new FloatField(fieldName, 1000) { value = (float)field.GetValue(target) };
                floatField.RegisterValueChangedCallback(evt => field.SetValue(target, evt.newValue));
                parent.Add(floatField);
            }
            else
            {
                Debug.Log($"{fieldName}: {range.max}");
                Slider slider = new Slider(fieldName, 0, 10)
                {
                    value = (float)field.GetValue(target), lowValue = range.min, highValue = range.max,
                    showInputField = true
                };
                slider.RegisterValueChangedCallback(evt => field.SetValue(target, evt.newValue));
                parent.Add(slider);
            }
        }
        else if (fieldType == typeof(Unity.Mathematics.float2))
        {
            // Vector2Field works in Vector2, so the value is converted on the way in and cast back
            // to float2 in the callback. SetValue applies no conversions and would reject a boxed
            // Vector2 for a float2 field.
            Vector2Field drag = new Vector2Field(fieldName) { value = (Unity.Mathematics.float2)field.GetValue(target) };
            drag.RegisterValueChangedCallback(evt => field.SetValue(target, (Unity.Mathematics.float2)evt.newValue));
            parent.Add(drag);
        }
        else if (fieldType == typeof(Unity.Mathematics.float3))
        {
            Vector3Field drag = new Vector3Field(fieldName) { value = (Unity.Mathematics.float3)field.GetValue(target) };
            drag.RegisterValueChangedCallback(evt => field.SetValue(target, (Unity.Mathematics.float3)evt.newValue));
            parent.Add(drag);
        }
        else if (fieldType == typeof(Unity.Mathematics.float4))
        {
            Vector4Field drag = new Vector4Field(fieldName) { value = (Unity.Mathematics.float4)field.GetValue(target) };
            drag.RegisterValueChangedCallback(evt => field.SetValue(target, (Unity.Mathematics.float4)evt.newValue));
            parent.Add(drag);
        }
        else if (fieldType == typeof(bool))
        {
            Toggle toggle = new Toggle(fieldName) { value = (bool)field.GetValue(target) };
            toggle.RegisterValueChangedCallback(evt => field.SetValue(target, evt.newValue));
            parent.Add(toggle);
        }
        else if (fieldType.IsEnum)
        {
            // The initial value fixes which enum the dropdown lists. newValue comes back boxed as
            // that enum type, so SetValue accepts it.
            EnumField dropdown = new EnumField(fieldName, (Enum)field.GetValue(target));
            dropdown.RegisterValueChangedCallback(evt => field.SetValue(target, evt.newValue));
            parent.Add(dropdown);
        }
        else
        {
            Label label = new Label($"Unsupported: {fieldName} ({fieldType.Name})");
            parent.Add(label);
        }
    }

    /// <summary>
    /// Shows an IList field as an open foldout with an Add button above one row per element. Rows
    /// are rebuilt after every add, move or removal, because each row's buttons capture a fixed
    /// index.
    /// </summary>
    public static void CreateListView(VisualElement parent, object target, FieldInfo field, string fieldName)
    {
        var list = field.GetValue(target) as IList;
        // A null list gets only a warning, with no Add button to create elements.
        if (list == null)
        {
            parent.Add(new Label($"[Warning] {fieldName} list is null"));
            return;
        }

        Foldout foldout = new Foldout { text = fieldName, value = true };
        parent.Add(foldout);

        VisualElement listContainer = new VisualElement();
        Button btn = null;
        // Clears and rebuilds every row, passing itself as the row callback so moves and removals
        // redraw all rows with fresh indices. On the first call btn is still null, so the button's
        // text comes from its initializer instead.
        void RefreshList()
        {
            if (btn != null) btn.text = $"Add {fieldName} -- {list.Count}";
            listContainer.Clear();
            for (int i = 0; i < list.Count; i++)
            {
                var itemUI = CreateListItemElement(list, i, RefreshList);
                listContainer.Add(itemUI);
            }
        }

        RefreshList();

        btn = new Button(() =>
            {
                // The element type comes from the array, or from the first generic argument of
                // List<T>. CreateInstance needs a parameterless constructor, and a struct type
                // yields its default value.
                var itemType = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType.GetGenericArguments()[0];
                var newItem = Activator.CreateInstance(itemType);
                if (field.FieldType.IsArray) // an array can't grow: a copy one longer takes its place
                {
                    var grown = Array.CreateInstance(itemType, list.Count + 1);
                    list.CopyTo(grown, 0);
                    grown.SetValue(newItem, list.Count);
                    // SetValue stores the new array on the target, and assigning to list also
                    // updates the variable that RefreshList reads. For example, a 3-element array
                    // becomes 4 elements with the new item at index 3.
                    field.SetValue(target, list = grown);
                }
                else list.Add(newItem);
                RefreshList();
            })
            { text = $"Add {fieldName} -- {list.Count}" };

        foldout.Add(btn);
        foldout.Add(listContainer);
    }

    /// <summary>
    /// Builds one row: a foldout whose header holds an index label with move up, move down and
    /// remove buttons, and the item's own fields below. Each button changes the list first, then
    /// calls refreshCallback, which discards this row.
    /// </summary>
    static VisualElement CreateListItemElement(IList list, int index, Action refreshCallback)
    {
        VisualElement foldout = new Foldout();
        VisualElement header = new VisualElement { style = { flexDirection = FlexDirection.Row, alignItems = Align.Center } };

        Label label = new Label($"Item {index}")
        {
            style = { flexGrow = 1 }
        };
        header.Add(label);

        Button moveUp = new Button(() =>
        {
            // For index 2, items 1 and 2 swap places. On the first row this button does nothing.
            if (index > 0)
            {
                var temp = list[index];
                list[index] = list[index - 1];
                list[index - 1] = temp;
                refreshCallback();
            }
        })
        { text = "↑" };

        Button moveDown = new Button(() =>
        {
            if (index < list.Count - 1)
            {
                var temp = list[index];
                list[index] = list[index + 1];
                list[index + 1] = temp;
                refreshCallback();
            }
        })
        { text = "↓" };

        Button remove = new Button(() =>
        {
            // Later items shift down by one, and the rebuild relabels them because their rows held
            // the old indices.
            list.RemoveAt(index);
            refreshCallback();
        })
        { text = "✖" };

        header.Add(moveUp);
        header.Add(moveDown);
        header.Add(remove);

        foldout.Add(header);

        var item = list[index];
        foldout.BuildObjectUI(item);
        // A struct item is edited as a boxed copy: each change in its editor is written back to the list.
        if (item is ValueType)
        {
            // Change events from the editors bubble up here after the editors' own callbacks have
            // updated the boxed item, so storing item again copies the edit into the list. One
            // registration is needed per value type the editors send, and Vector2 to Vector4 cover
            // the float2 to float4 fields.
            void WriteBack<T>() => foldout.RegisterCallback<ChangeEvent<T>>(_ => list[index] = item);
            WriteBack<string>(); WriteBack<int>(); WriteBack<float>(); WriteBack<bool>(); WriteBack<Enum>();
            WriteBack<Unity.Mathematics.int2>(); WriteBack<Unity.Mathematics.int3>(); WriteBack<Unity.Mathematics.int4>();
            WriteBack<Vector2>(); WriteBack<Vector3>(); WriteBack<Vector4>();
        }

        return foldout;
    }
}

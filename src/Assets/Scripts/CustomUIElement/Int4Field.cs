/*
 * Edits an int4 where only X, Y and Z are editable. W is shown disabled with the number 1. The
 * stored w is forced to 1 whenever the children are refreshed. Edits flow from each child's
 * callback, through clamping, into value, which sends a ChangeEvent<int4> and refreshes the
 * children. SetValueWithoutNotify stores a new int4 without an event. The label, class names and
 * constructors follow the same pattern as the int2 and int3 versions.
 */
using System.Runtime.CompilerServices;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;

[UxmlElement]
public partial class Int4Field : VisualElement, INotifyValueChanged<int4>
{
    /// <summary>
    /// Inclusive clamp range for typed input in any child, including W if it were enabled.
    /// </summary>
    public int MinValue = int.MinValue;
    public int MaxValue = int.MaxValue;
    
    public IntegerField X { get; private set; }
    public IntegerField Y { get; private set; }
    public IntegerField Z { get; private set; }
    public IntegerField W { get; private set; }
    
    private int4 _value;
    private string _name;
    [UxmlAttribute("Name")]
    public string Name
    {
        get => _name;
        set
        {
            _name = value;
            // Only the label text changes; the stored name is kept even when no Label is found.
            var label = this.Q<Label>();
            if (label != null) label.text = _name;
        }
    }

    public int4 value
    {
        get => _value;
        set
        {
            if (_value.Equals(value)) return;
            
            // The event carries the value as assigned. The w component of _value is then
            // overwritten with 1 by UpdateFields, so value can differ from the event's newValue in
            // w.
            using var evt = ChangeEvent<int4>.GetPooled(_value, value);
            evt.target = this;
            _value = value;
            UpdateFields();
            
            SendEvent(evt);
        }
    }

    public Int4Field()
    {
        AddToClassList("unity-base-field");
        AddToClassList("unity-composite-field");
        AddToClassList("unity-vector3-field");
        
        Name = "Int4 Field";
        
        var label = new Label(Name);
        label.AddToClassList("unity-base-field__label");
        label.AddToClassList("unity-composite-field__label");
        label.AddToClassList("unity-vector3-field__label");
        Add(label);
        
        var fieldContainer = new VisualElement();
        fieldContainer.AddToClassList("unity-base-field__input");
        fieldContainer.AddToClassList("unity-composite-field__input");
        fieldContainer.AddToClassList("unity-vector3-field__input");
            
        X = CreateField("X", 0);
        Y = CreateField("Y", 1);
        Z = CreateField("Z", 2);
        W = CreateField("W", 3);
        // W shows 1 and is disabled so the user cannot type into it.
        W.value = 1;
        W.SetEnabled(false);
            
        fieldContainer.Add(X);
        fieldContainer.Add(Y);
        fieldContainer.Add(Z);
        fieldContainer.Add(W);
            
        Add(fieldContainer);
    }

    public Int4Field(string name)
    {
        AddToClassList("unity-base-field");
        AddToClassList("unity-composite-field");
        AddToClassList("unity-vector3-field");
        
        Name = name;
        
        var label = new Label(Name);
        label.AddToClassList("unity-base-field__label");
        label.AddToClassList("unity-composite-field__label");
        label.AddToClassList("unity-vector3-field__label");
        Add(label);
        
        var fieldContainer = new VisualElement();
        fieldContainer.AddToClassList("unity-base-field__input");
        fieldContainer.AddToClassList("unity-composite-field__input");
        fieldContainer.AddToClassList("unity-vector3-field__input");
            
        X = CreateField("X", 0);
        Y = CreateField("Y", 1);
        Z = CreateField("Z", 2);
        W = CreateField("W", 3);
        W.value = 1;
        W.SetEnabled(false);
            
        fieldContainer.Add(X);
        fieldContainer.Add(Y);
        fieldContainer.Add(Z);
        fieldContainer.Add(W);
            
        Add(fieldContainer);
    }

    private IntegerField CreateField(string label, int index)
    {
        var field = new IntegerField(label, 1000);
        
        field.RegisterValueChangedCallback(evt =>
        {
            // Index 3 belongs to W, whose field is disabled, so in practice only indices 0 to 2
            // change here.
            var newValue = _value;
            var clampedValue = Mathf.Clamp(evt.newValue, MinValue, MaxValue);
            field.SetValueWithoutNotify(clampedValue);
            newValue[index] = clampedValue;
            value = newValue;
        });
        
        return field;
    }

    private void UpdateFields()
    {
        X.SetValueWithoutNotify(_value.x);
        Y.SetValueWithoutNotify(_value.y);
        Z.SetValueWithoutNotify(_value.z);

        // Sets w after the three children are updated. As a result, after any value assignment or
        // SetValueWithoutNotify the stored w is 1, whatever was passed in.
        _value.w = 1;
    }

    public void SetValueWithoutNotify(int4 newValue)
    {
        // Stores newValue and refreshes X, Y and Z with no ChangeEvent. UpdateFields then sets w
        // to 1.
        _value = newValue;
        UpdateFields();
    }
}

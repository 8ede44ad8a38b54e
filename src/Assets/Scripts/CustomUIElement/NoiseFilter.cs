/*
 * Provides a UI Toolkit element that edits the parameters of one noise filter. BuildUI creates
 * foldouts and fields, and each field's callback writes the matching public field and marks the
 * shared NoiseData dirty. The cellular foldout is present only while the type is Cell, and the
 * power slider only while the power function is on. The Scale and Offset editors depend on
 * NoiseData.Dimensions and are rebuilt by OnUpdateDimensions. GetNoiseFilterStruct and
 * LoadFromStruct convert to and from the NoiseFilterS struct, which stores enums and flags as
 * uints.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;

using UnityEngine;
using UnityEngine.UIElements;

[UxmlElement]
public partial class NoiseFilter : VisualElement
{
    /// <summary>
    /// Every value-change callback below calls MarkDirty on this shared object.
    /// </summary>
    public NoiseData NoiseData { get; private set; }

    public ENoiseApplication ApplicationType;

    public ENoiseType NoiseType;

    [Header("Variables")]
    [Min(0)]
    public int Seed;

    [Header("Post Process")]
    public bool Ridged;

    public bool Invert;

    public bool Normalize01;

    [Range(0, 100)]
    public bool UsePowerFunction;



    //UI Containers
    private Foldout _mainVarContainer;
    private Foldout _cellularContainer;
    private Foldout _basicContainer;
    private Foldout _postProcessContainer;
    private Foldout _fbmContainer;

    //UI Elements
    public EnumField ApplicationTypeField;
    private VisualElement _offsetField;
    private VisualElement _scaleField;
    private Slider _powSlider;

    //member variables
    [Header("Celular Only")]
    public ECellReturnType CellReturnType = ECellReturnType.Distance1;
    [Range(0,2)]
    public float Jitter = 1f;

    public float4 Offset = new(0,0,0,0);
    public float4 Scale = new(1,1,1,1);

    [Range(0, 1)]
    public float Amplitude = 1;
    
    [Range(0.001f, 100)]
    public float Frequency = 1;
    
    [Range(1, 10)]
    public float PowAmount = 1;
    

    [Header("FBM Settings")]
    [Range(1, 24)]
    public int Octaves = 4;
    
    [Range(0.00f, 1.0f)]
    public float Persistance = 0.5f;
    
    [Range(0.01f, 100f)]
    public float Lacunarity = 2f;

    /// <summary>
    /// Starts visible; Show flips it.
    /// </summary>
    private bool _show = true;

    /// <summary>
    /// UxmlElement needs this parameterless constructor; it starts with a fresh NoiseData.
    /// </summary>
    public NoiseFilter() 
    {
        NoiseData = new();
        BuildUI();
    }

    public NoiseFilter(NoiseData nd) 
    {
        NoiseData = nd;
        BuildUI();
    }

    public NoiseFilter(NoiseData nd, NoiseFilterS nfs) 
    {
        NoiseData = nd;
        // Values are loaded before the UI is built because each field reads its starting value
        // only once, inside BuildUI.
        LoadFromStruct(nfs);
        BuildUI();
    }

    private void BuildUI() 
    {
        AddToClassList("filter-menu");
        _mainVarContainer = new() { text = "Type Variables" };
        _cellularContainer = new() { text = "Cellular Variables" };
        _basicContainer = new() { text = "Basic Variables" };
        _fbmContainer = new() { text = "FBM Variables" };
        _postProcessContainer = new() { text = "Post Process" };
        // Child order is main, then the optional cellular foldout, then basic, FBM and post
        // process; the Insert at index 1 below relies on the main foldout staying first.
        Add(_mainVarContainer);

        if (NoiseType == ENoiseType.Cell)
            Add(_cellularContainer);

        Add(_basicContainer);
        Add(_fbmContainer);
        Add(_postProcessContainer);

        ApplicationTypeField = new EnumField("Add/Multiply", ApplicationType);
        ApplicationTypeField.RegisterValueChangedCallback((evt) =>
        {
            ApplicationType = (ENoiseApplication)evt.newValue;
            NoiseData.MarkDirty();
        });
        _mainVarContainer.Add(ApplicationTypeField);

        EnumField noiseTypeField = new("Noise Type", NoiseType);
        noiseTypeField.RegisterValueChangedCallback((evt) =>
        {
            NoiseType = (ENoiseType)evt.newValue;
            // The checks keep the cellular foldout from being inserted twice or removed when it is
            // absent.
            if(NoiseType == ENoiseType.Cell && !this.contentContainer.Contains(_cellularContainer))
                this.Insert(1, _cellularContainer);
            if(NoiseType != ENoiseType.Cell && this.contentContainer.Contains(_cellularContainer))
                this.Remove(_cellularContainer);

            NoiseData.MarkDirty();
        });
        _mainVarContainer.Add(noiseTypeField);

        //Cellular Variables
        EnumField cellReturnTypeField = new("Cellular Type", CellReturnType);
        cellReturnTypeField.RegisterValueChangedCallback((evt) =>
        {
            CellReturnType = (ECellReturnType)evt.newValue;
            NoiseData.MarkDirty();
        });
        _cellularContainer.Add(cellReturnTypeField);
        
        // The object initializer runs after the constructor, so the slider's final range is 0 to
        // 2, not 0 to 10.
        Slider jitterField = new("Jitter", 0, 10) { value = Jitter, lowValue = 0, highValue = 2, showInputField = true };
        jitterField.RegisterValueChangedCallback((evt) =>
        {
            Jitter = evt.newValue;
            NoiseData.MarkDirty();
        });
        _cellularContainer.Add(jitterField);
        
        // The second argument is the field's maximum text length. Negative input is clamped to 0,
        // for example -5 becomes 0. SetValueWithoutNotify shows the clamped value without firing
        // this callback again.
        IntegerField seed = new("Seed", 1000) { value = Seed };
        seed.RegisterValueChangedCallback((evt) => 
        {
            int val = evt.newValue < 0 ? 0 : evt.newValue;
            seed.SetValueWithoutNotify(val);
            Seed = val;
            NoiseData.MarkDirty();
        });
        _basicContainer.Add(seed);

        // This must run after Seed is added and before Amplitude, because it inserts Scale at
        // index 1 and Offset at index 2, giving Seed, Scale, Offset, Amplitude, Frequency.
        OnUpdateDimensions();

        // As with jitter, the initializer overrides the constructor range, so the final range is 0
        // to 1.
        Slider amp = new("Amplitude", 0, 10) { value = Amplitude, lowValue = 0, highValue = 1, showInputField = true };
        amp.RegisterValueChangedCallback((evt) =>
        {
            Amplitude = evt.newValue;
            NoiseData.MarkDirty();
        });
        _basicContainer.Add(amp);

        // The final range is 0.001 to 100 after the initializer overrides the constructor values.
        Slider freq = new("Frequency", 0, 10) { value = Frequency, lowValue = 0.001f, highValue = 100, showInputField = true };
        freq.RegisterValueChangedCallback((evt) =>
        {
            Frequency = evt.newValue;
            NoiseData.MarkDirty();
        });
        _basicContainer.Add(freq);

        //FBM settings
        _fbmContainer.Add(new Label("FBM Settings"));
        SliderInt octaves = new("Octaves", 1, 24) { value = Octaves, showInputField = true };
        octaves.RegisterValueChangedCallback((evt) =>
        {
            Octaves = evt.newValue;
            NoiseData.MarkDirty();
        });
        _fbmContainer.Add(octaves);

        Slider persistance = new("Persistence", 0, 1) { value = Persistance, showInputField = true };
        persistance.RegisterValueChangedCallback((evt) =>
        {
            Persistance = evt.newValue;
            NoiseData.MarkDirty();
        });
        _fbmContainer.Add(persistance);

        Slider lacunarity = new("Lacunarity", 0.01f, 100) { value = Lacunarity, showInputField = true };
        lacunarity.RegisterValueChangedCallback((evt) =>
        {
            Lacunarity = evt.newValue;
            NoiseData.MarkDirty();
        });
        _fbmContainer.Add(lacunarity);

        //Post Process
        Toggle ridged = new("Ridged") { value = Ridged };
        ridged.RegisterValueChangedCallback((evt) =>
        {
            Ridged = evt.newValue;
            NoiseData.MarkDirty();
        });
        _postProcessContainer.Add(ridged);

        Toggle invert = new("Invert") { value = Invert };
        invert.RegisterValueChangedCallback((evt) =>
        {
            Invert = evt.newValue;
            NoiseData.MarkDirty();
        });
        _postProcessContainer.Add(invert);

        Toggle normalize = new("Normalize 0-1") { value = Normalize01 };
        normalize.RegisterValueChangedCallback((evt) =>
        {
            Normalize01 = evt.newValue;
            NoiseData.MarkDirty();
        });
        _postProcessContainer.Add(normalize);

        // This callback only runs after BuildUI returns, so _powSlider, which is created below,
        // already exists by then; when enabled it is appended as the last post-process child.
        Toggle usePow = new("Use Power Function") { value = UsePowerFunction };
        usePow.RegisterValueChangedCallback((evt) =>
        {
            UsePowerFunction = evt.newValue;
            if (UsePowerFunction)
            {
                _postProcessContainer.Add(_powSlider);
            }
            else
            {
                _postProcessContainer.Remove(_powSlider);
            }
            NoiseData.MarkDirty();
        });
        _postProcessContainer.Add(usePow);

        _powSlider = new("Pow Amount", 1, 10) { value = PowAmount, showInputField = true };
        _powSlider.RegisterValueChangedCallback((evt) =>
        {
            PowAmount = evt.newValue;
            NoiseData.MarkDirty();
        });
        // For filters loaded with the power function already on, the slider is shown from the
        // start.
        if (UsePowerFunction)
            _postProcessContainer.Add(_powSlider);
    }

    /// <summary>
    /// Rebuilds the Scale and Offset editors for the current NoiseData.Dimensions, keeping the
    /// current Scale and Offset as their starting values. It removes the old editors first so
    /// repeated calls do not stack them, and it assumes Seed is the basic foldout's first child.
    /// </summary>
    public void OnUpdateDimensions() 
    {
        if (_basicContainer.contentContainer.Contains(_scaleField))
            _basicContainer.Remove(_scaleField);

        if (_basicContainer.contentContainer.Contains(_offsetField))
            _basicContainer.Remove(_offsetField);

        _scaleField = GetFloatDimensionsField("Scale", Scale, (float4 newVal) => { Scale = newVal; NoiseData.MarkDirty(); });
        _offsetField = GetFloatDimensionsField("Offset", Offset, (float4 newVal) => { Offset = newVal; NoiseData.MarkDirty(); });

        _basicContainer.Insert(1, _scaleField);
        _basicContainer.Insert(2, _offsetField);
    }

    /// <summary>
    /// Picks a field type by dimension count (1 to 4); any other count returns null. Each callback
    /// starts from initialValue, captured when the field is built, and overwrites only the shown
    /// components. For example, with Dimensions 2 and Scale (1,1,1,1), entering (3,2) gives
    /// (3,2,1,1).
    /// </summary>
    private VisualElement GetFloatDimensionsField(string name, float4 initialValue, Action<float4> onValueChanged) 
    {
        switch (NoiseData.Dimensions) 
        {
            case 1:
                // The second argument is the maximum text length, as with the seed field.
                FloatField field1 = new(name, 1000);
                field1.SetValueWithoutNotify(initialValue.x);
                field1.RegisterValueChangedCallback((evt) => 
                {
                    float4 newVal = initialValue;
                    newVal.x = evt.newValue;
                    onValueChanged(newVal);
                });
                return field1;
            case 2:
                Vector2Field field2 = new(name);
                field2.SetValueWithoutNotify(initialValue.xy);
                field2.RegisterValueChangedCallback((evt) =>
                {
                    float4 newVal = initialValue;
                    newVal.xy = evt.newValue;
                    onValueChanged(newVal);
                });
                return field2;
            case 3:
                Vector3Field field3 = new(name);
                field3.SetValueWithoutNotify(initialValue.xyz);
                field3.RegisterValueChangedCallback((evt) =>
                {
                    float4 newVal = initialValue;
                    newVal.xyz = evt.newValue;
                    onValueChanged(newVal);
                });
                return field3;
            case 4:
                Vector4Field field4 = new(name);
                field4.SetValueWithoutNotify(initialValue);
                field4.RegisterValueChangedCallback((evt) =>
                {
                    onValueChanged(evt.newValue);
                });
                return field4;
        }

        return null;
    }

    /// <summary>
    /// Toggles visibility and returns the new state, so the first call hides the element and
    /// returns false.
    /// </summary>
    public bool Show() 
    {
        _show = !_show;
        style.display = _show ? DisplayStyle.Flex : DisplayStyle.None;
        return _show;
    }

    #region NoiseFilterJobUtilities
    /// <summary>
    /// Packs the fields into the struct the jobs use: enums become uints and bools become 1 or 0.
    /// Seed is cast to uint and is non-negative as long as it is only set through the UI clamp.
    /// </summary>
    public NoiseFilterS GetNoiseFilterStruct() 
    {
       return new()
        {
            ApplicationType = (uint)ApplicationType,
            NoiseType = (uint)NoiseType,
            CellReturnType = (uint)CellReturnType,
            Jitter = Jitter,
            Seed = (uint)Seed,
            Offset = Offset,
            Scale = Scale,
            Amplitude = Amplitude,
            Frequency = Frequency,
            Ridged = (uint)(Ridged ? 1 : 0),
            Invert = (uint)(Invert ? 1 : 0),
            Normalize01 = (uint)(Normalize01 ? 1 : 0),
            UsePowerFunction = (uint)(UsePowerFunction ? 1 : 0),
            PowAmount = PowAmount,
            Octaves = (uint)Octaves,
            Persistance = Persistance,
            Lacunarity = Lacunarity
        };
    }
    
    /// <summary>
    /// Reverses GetNoiseFilterStruct, treating any non-zero flag as true. It does not refresh
    /// existing UI fields, which read these values only in BuildUI, so the element's constructor
    /// calls it before building the UI.
    /// </summary>
    public void LoadFromStruct(NoiseFilterS nfStruct) 
    {
        ApplicationType = (ENoiseApplication)nfStruct.ApplicationType;
        NoiseType = (ENoiseType)nfStruct.NoiseType;
        CellReturnType = (ECellReturnType)nfStruct.CellReturnType;
        Jitter = nfStruct.Jitter;
        Seed = (int)nfStruct.Seed;
        Offset = nfStruct.Offset;
        Scale = nfStruct.Scale;
        Amplitude = nfStruct.Amplitude;
        Frequency = nfStruct.Frequency;
        Ridged = nfStruct.Ridged != 0;
        Invert = nfStruct.Invert != 0;
        Normalize01 = nfStruct.Normalize01 != 0;
        UsePowerFunction = nfStruct.UsePowerFunction != 0;
        PowAmount = nfStruct.PowAmount;
        Octaves = (int)nfStruct.Octaves;
        Persistance = nfStruct.Persistance;
        Lacunarity = nfStruct.Lacunarity;
    }
    #endregion
}

/*
 * Holds one noise definition and builds the UI Toolkit panel that edits it: dimensions, seed,
 * resolution, scale, offset, a noise filter list, a domain warp filter list and post-process
 * options. Each control writes its field and calls MarkDirty. MarkDirty exports everything through
 * GetNoiseDataStructs, drops disabled filters and passes the result to the NoisePreview. Changing
 * the dimension count reassigns Resolution, whose setter re-clamps it and rebuilds the
 * per-dimension fields. The panel can be shown in a target element, saved through SaveLoadSystem,
 * or filled from a stored container.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;

[UxmlElement]
public partial class NoiseData : VisualElement, IToggleablePanel
{
    public string         NoiseName = "Default";
    
    /// <summary>
    /// Backing value for Dimensions. LoadFromStruct and the dimensions slider write it directly,
    /// skipping the setter's clamp, so in the slider's case only its 1 to 4 range keeps it in
    /// bounds.
    /// </summary>
    [Range (1, 4)] private int           _dimensions = 2;
    [Min(0)] public         int           Seed;
    /// <summary>
    /// Starts at 128 on every axis. GetNoiseDataStructs exports only xyz.
    /// </summary>
    private                 int4          _resolution  = int4.zero + 128;
    /// <summary>
    /// The fields show only the first Dimensions components for editing; the rest keep their values
    /// and are still exported.
    /// </summary>
    public                  float4        Scale        = float4.zero + 1;
    public                  float4        Offset       = float4.zero;
    /// <summary>
    /// Disabled filters stay in this list but are left out of the container that MarkDirty sends to
    /// the preview.
    /// </summary>
    [Header("NoiseFilters")]
    public  List<NoiseFilter> NoiseFilters = new();
    /// <summary>
    /// Domain warp filters, trimmed and exported exactly like NoiseFilters.
    /// </summary>
    [Header("DomainWarpFilters")]
    public  List<NoiseFilter> DWFilters    = new();

    public  ENormalize Normalize = ENormalize.ZeroToOne;
    
    public bool  Ridged;
    public bool  Invert;
    
    /// <summary>
    /// Its slider is shown only while UsePowerFunction is on; the value is exported either way.
    /// </summary>
    [Range(1, 10)]
    public float PowAmount           = 1;
    public bool  UsePowerFunction;

    /// <summary>
    /// Show adds the panel to this element and Hide removes it. Both constructors default it to the
    /// UIManager's left panel.
    /// </summary>
    public VisualElement Target
    {
        get => _target;
        set => _target = value;
    }

    // Settings
    [Range (1, 4)]
    public int Dimensions
    {
        get => _dimensions;
        // Clamps to 1..4, then pushes the value into the slider. When that changes the slider, its
        // callback reassigns Resolution and the per-dimension fields are rebuilt. Needs BuildUI to
        // have created the slider first.
        set
        {
            _dimensions           = math.clamp(value, 1, 4);
            _dimensionsField.value = _dimensions;
        }
    }

    public int4 Resolution
    {
        get => _resolution;
        set
        {
            // The per-axis bound shrinks as more axes are used, capped at three. Dimensions 1
            // gives 33553919. Dimensions 2 gives about 5792 - 1 = 5791. Dimensions 3 and 4 give
            // about 322 - 1 = 321, give or take float rounding in pow.
            int maxRes = (int)math.pow(33553920f, 1f / math.min(Dimensions, 3)) - 1;
            _resolution.x = math.clamp(value.x, 1, maxRes);
            _resolution.y = math.clamp(value.y, 1, maxRes);
            _resolution.z = math.clamp(value.z, 1, maxRes);
            // w is fixed at 1 whatever the caller passed.
            _resolution.w = 1;
            
            // Rebuilds the resolution, scale and offset controls so the clamped values and the
            // current axis count show in the UI.
            OnUpdateDimensions();
            
            MarkDirty();
        }
    }

    // UI
    private VisualElement _target;

    private Label _title;
    private TextField _noiseNameField;

    private Foldout _basicFoldout; 
    private SliderInt _dimensionsField;
    private Toggle _squareResolution;
    private VisualElement _resolutionField;

    public NoisePreview NoisePreview;

    public VisualElement _bottomButtons;
    
    private VisualElement _offsetField;
    private VisualElement _scaleField;

    /// <summary>
    /// Static, so each constructor overwrites it with the current UIManager.Instance and all
    /// instances share it.
    /// </summary>
    private static UIManager _uiManager;
    
    /// <summary>
    /// Starts with one default noise filter. NoisePreview must exist before MarkDirty runs, and
    /// BuildUI before anything uses the controls. MarkDirty(true) refreshes the preview without
    /// flagging unsaved changes.
    /// </summary>
    public NoiseData()
    {
        _uiManager = UIManager.Instance;
        
        NoisePreview = new NoisePreview();
        
        NoiseFilters.Add(new NoiseFilter(this));
        
        BuildUI();
        MarkDirty(true);
        
        _target = _uiManager.LeftPanel;
    }

    /// <summary>
    /// LoadFromStruct runs before BuildUI so the controls are created from the loaded values
    /// instead of the defaults.
    /// </summary>
    public NoiseData(NoiseDataContainer ndc, string name)
    {
        _uiManager = UIManager.Instance;

        NoisePreview = new NoisePreview();
        
        LoadFromStruct(ndc, name);
        
        BuildUI();
        MarkDirty(true);
        
        _target = _uiManager.LeftPanel;
    }
    
    private bool _isDirty;
    /// <summary>
    /// Exports the state and removes disabled filters from that exported copy only; the filter
    /// lists themselves are untouched. It then updates the preview. Unless previewOnly is set, it
    /// also flags unsaved changes with an asterisk in the title.
    /// </summary>
    public void MarkDirty(bool previewOnly = false)
    {
        var ndc = GetNoiseDataStructs();
        // Index into the shrinking exported list. A removal's decrement cancels the increment, so
        // it equals the enabled filters seen so far. Example: enabled, disabled, enabled checks
        // indices 0, 1, 1, removes the middle entry and leaves NoiseFiltersCount at 2.
        int disabledRemoved = 0;
        for (int i = 0; i < NoiseFilters.Count; i++)
        {
            if (!NoiseFilters[i].enabledSelf)
            {
                ndc.Data.NoiseFiltersCount--;
                ndc.NoiseFilters.RemoveAt(disabledRemoved);
                disabledRemoved--;
            }
            disabledRemoved++;
        }
        // Reset so the same counting runs over the domain warp list.
        disabledRemoved = 0;
        for (int i = 0; i < DWFilters.Count; i++)
        {
            if (!DWFilters[i].enabledSelf)
            {
                ndc.Data.DWFiltersCount--;
                ndc.DWFilters.RemoveAt(disabledRemoved);
                disabledRemoved--;
            }
            disabledRemoved++;
        }

        NoisePreview.OnNoiseUpdate(ndc);
        
        if (previewOnly) return;
        _isDirty = true;
        _title.text = "Noise Data: " + NoiseName + "*";
    }
    
    /// <summary>
    /// Builds the controls once, in this order: title, a scrolling body (name, basic settings, both
    /// filter lists, post-process options), the Save/Load row and a Preview button.
    /// </summary>
    private void BuildUI()
    {
        AddToClassList("noise-menu");
        
        _title = new Label("Noise Data: " + NoiseName);
        _title.AddToClassList("title");
        Add(_title);

        var body = new ScrollView();
        body.AddToClassList("noise-data-body");
        Add(body);

        _noiseNameField = new TextField("Noise Name") { value = NoiseName };
        _noiseNameField.RegisterValueChangedCallback(evt =>
        {
            NoiseName = evt.newValue;
            MarkDirty();
        });
        body.Add(_noiseNameField);

        _basicFoldout = new Foldout { text = "Basic Settings", value = true};
        body.Add(_basicFoldout);

        // The 0..10 range in the constructor is overridden at once by lowValue 1 and highValue 4.
        // The callback reassigns Resolution to itself only to run its setter, which re-clamps for
        // the new axis count and rebuilds the dependent fields.
        _dimensionsField = new SliderInt("Dimensions", 0, 10, SliderDirection.Horizontal) { value = Dimensions, lowValue = 1, highValue = 4, showInputField = true};
        _dimensionsField.RegisterValueChangedCallback(evt =>
        {
            _dimensions    = evt.newValue;
            Resolution     = _resolution;
        });
        _basicFoldout.Add(_dimensionsField);
        
        var seed = new IntegerField("Seed", 1000) { value = Seed };
        seed.RegisterValueChangedCallback(evt =>
        {
            // Negative seeds become 0. The corrected value is written back without notify so the
            // field shows it without firing this callback again.
            int newSeed = Math.Max(0, evt.newValue);
            Seed = newSeed;
            seed.SetValueWithoutNotify(newSeed);
            MarkDirty();
        });
        _basicFoldout.Add(seed);

        // When on, GetResolutionField shows a single slider and copies x into all three axes.
        _squareResolution = new Toggle("Regular Length (Square, Cube, Hiper-Cube");
        _squareResolution.RegisterValueChangedCallback(_ =>
        { OnUpdateDimensions(); MarkDirty(); });
        _basicFoldout.Add(_squareResolution);

        // First build of the resolution, scale and offset controls. _squareResolution must already
        // exist, because GetResolutionField reads its value.
        OnUpdateDimensions();
        
        /* ARRAY FIELDS */
        
        // Noise Filters
        var noiseFilters = new NoiseFilterListField(NoiseFilters) {text = "Noise Filters", NoiseData = this};
        body.Add(noiseFilters);
        
        // Domain Warp Filters
        var dwFilters = new NoiseFilterListField(DWFilters) {text = "Domain Warp Filters", NoiseData = this};
        body.Add(dwFilters);

        // Post Process
        var postProcessFoldout = new Foldout { text = "Post Process", value = true};
        body.Add(postProcessFoldout);

        {
            var field = new Toggle("Ridged Noise")
            {
                value = Ridged
            };
            field.RegisterValueChangedCallback(evt =>
            {
                Ridged = evt.newValue;
                MarkDirty();
            });
            postProcessFoldout.Add(field);
        }
        
        {
            var field = new Toggle("Invert Noise")
            {
                value = Invert
            };
            field.RegisterValueChangedCallback(evt =>
            {
                Invert = evt.newValue;
                MarkDirty();
            });
            postProcessFoldout.Add(field);
        }
        
        {
            var field = new EnumField("Normalize", Normalize)
            {
                value = Normalize
            };
            field.RegisterValueChangedCallback(evt =>
            {
                Normalize = (ENormalize)evt.newValue;
                MarkDirty();
            });
            postProcessFoldout.Add(field);
        }
        
        // The toggle below adds or removes this single instance. The check after that toggle adds
        // it at build time when loaded data already has the power function on.
        var powSlider = new Slider("Pow Amount", 1f, 10, SliderDirection.Horizontal, 0.0f)
        {
            value = PowAmount,
            showInputField = true
        };
        powSlider.RegisterValueChangedCallback(evt =>
        {
            PowAmount = evt.newValue;
            MarkDirty();
        });
        
        {
            var field = new Toggle("Use Power Function")
            {
                value = UsePowerFunction
            };
            field.RegisterValueChangedCallback(evt =>
            {
                UsePowerFunction = evt.newValue;
                if (UsePowerFunction)
                {
                    postProcessFoldout.Add(powSlider);
                }
                else
                {
                    postProcessFoldout.Remove(powSlider);
                }
                MarkDirty();
            });
            postProcessFoldout.Add(field);
        }
        
        if(UsePowerFunction) postProcessFoldout.Add(powSlider);
        
        // STANDARD BUTTONS
        _bottomButtons = new VisualElement();
        _bottomButtons.AddToClassList("horizontal");
        _bottomButtons.AddToClassList("grow");
        _bottomButtons.AddToClassList("height-25");
        _bottomButtons.AddToClassList("end");
        Add(_bottomButtons);
        
        var saveButton = new Button { text = "Save" };
        saveButton.AddToClassList("grow");
        saveButton.AddToClassList("dark");
        saveButton.clicked += SaveNoise;
        _bottomButtons.Add(saveButton);
        
        var loadButton = new Button { text = "Load" };
        loadButton.AddToClassList("grow");
        loadButton.AddToClassList("dark");
        loadButton.clicked += () =>
        {
            // Load only toggles the UIManager's noise loader; this panel reads nothing itself.
            _uiManager.NoiseLoader.Toggle();
        };
        _bottomButtons.Add(loadButton);
        
        // NOISE PREVIEW
        var previewButton = new Button { text = "Preview" };
        previewButton.clicked += () =>
        {
            NoisePreview.Toggle();
        };
        Add(previewButton);
    }

    /// <summary>
    /// Replaces the resolution, scale and offset controls with ones sized to Dimensions, at
    /// positions 3, 4 and 5 of the basic foldout. The dimensions slider, seed field and square
    /// toggle must stay at 0 to 2 for those positions to line up. Each filter then rebuilds its own
    /// per-dimension parts.
    /// </summary>
    public void OnUpdateDimensions()
    {
        // The old control is removed before its replacement is made, so repeated calls don't stack
        // duplicates.
        if(_basicFoldout.contentContainer.Contains(_resolutionField)) _basicFoldout.Remove(_resolutionField);
        _resolutionField = GetResolutionField();
        _basicFoldout.Insert(3, _resolutionField);
        
        if (_basicFoldout.contentContainer.Contains(_scaleField)) _basicFoldout.Remove(_scaleField);
        if (_basicFoldout.contentContainer.Contains(_offsetField)) _basicFoldout.Remove(_offsetField);
        _scaleField  = GetFloatDimensionsField("Scale", Scale, newVal =>
            {
                Scale = newVal;
                MarkDirty();
            });
        _offsetField = GetFloatDimensionsField("Offset", Offset, newVal =>
            {
                Offset = newVal;
                MarkDirty();
            });
        _basicFoldout.Insert(4, _scaleField);
        _basicFoldout.Insert(5, _offsetField);

        foreach (var noiseFilter in NoiseFilters)
        {
            noiseFilter.OnUpdateDimensions();
        }

        foreach (var dwFilter in DWFilters)
        {
            dwFilter.OnUpdateDimensions();
        }
    }

    /// <summary>
    /// Returns a one- to four-component float field, or null for any other Dimensions. Each
    /// callback starts from initialValue, captured at build time, and overwrites only the shown
    /// components. Example: Dimensions 2 and Scale (2, 3, 5, 1), typing 4 for x gives (4, 3, 5, 1).
    /// </summary>
    private VisualElement GetFloatDimensionsField(string name, float4 initialValue, Action<float4> onValueChanged)
    {
        switch (Dimensions)
        {
            case 1:
            {
                var field = new FloatField(name, 1000)
                {
                    value = initialValue.x
                };
                field.RegisterValueChangedCallback(evt =>
                {
                    var val = initialValue;
                    val.x = evt.newValue;
                    onValueChanged(val);
                }); 
                return field;
            }
            case 2:
            {
                var field = new Vector2Field(name)
                {
                    value = initialValue.xy
                };
                field.RegisterValueChangedCallback(evt =>
                {
                    var val = initialValue;
                    val.xy = evt.newValue;
                    onValueChanged(val);
                }); 
                return field;
            }
            case 3:
            {
                var field = new Vector3Field(name)
                {
                    value = initialValue.xyz
                };
                field.RegisterValueChangedCallback(evt =>
                {
                    var val = initialValue;
                    val.xyz = evt.newValue;
                    onValueChanged(val);
                }); 
                return field;
            }
            case 4:
            {
                var field = new Vector4Field(name)
                {
                    value = initialValue
                };
                field.RegisterValueChangedCallback(evt =>
                {
                    onValueChanged(evt.newValue);
                }); 
                return field;
            }
        }

        return null;
    }

    /// <summary>
    /// The callbacks assign _resolution rather than the Resolution setter, because the setter would
    /// rebuild the very field being edited.
    /// </summary>
    private VisualElement GetResolutionField()
    {
        // Same per-axis bound as the Resolution setter.
        int maxRes = (int)math.pow(33553920f, 1f / math.min(Dimensions, 3)) - 1;

        if (_squareResolution.value)
        {
            var field = new SliderInt("Resolution", 0, 10, SliderDirection.Horizontal)
            {
                showInputField = true,
                lowValue = 1, highValue = maxRes
            };
            // Square mode takes the current x and copies it into y and z right away, so turning
            // the toggle on changes the resolution before the slider moves.
            field.SetValueWithoutNotify(Resolution.x);
            _resolution = new int4(Resolution.x, Resolution.x, Resolution.x, 1);
            field.RegisterValueChangedCallback(evt =>
            {
                _resolution = new int4(evt.newValue, evt.newValue, evt.newValue, 1);
                MarkDirty();
            });
            
            return field;
        }
        
        switch (Dimensions)
        {
            case 1:
            {
                var field = new IntegerField("Resolution", 1000)
                {
                    value = Resolution.x
                };
                field.RegisterValueChangedCallback(evt =>
                {
                    // The integer field has no bounds of its own, so the value is clamped here; y
                    // and z are kept.
                    int newVal = Math.Clamp(evt.newValue, 1, maxRes);
                    _resolution = new int4(newVal, Resolution.y, Resolution.z, 1);
                    MarkDirty();
                });
                
                return field;
            }
            case 2:
            {
                // The 1..maxRes bounds are passed to the field, and z is kept from the current
                // resolution.
                var field = new Int2Field("Resolution")
                {
                    value = Resolution.xy,
                    MinValue = 1, MaxValue = maxRes
                };
                field.RegisterValueChangedCallback(evt =>
                {
                    _resolution = new int4(evt.newValue, Resolution.z, 1);
                    MarkDirty();
                });
                
                return field;
            }
                
            case 3:
            {
                var field = new Int3Field("Resolution")
                {
                    value = Resolution.xyz,
                    MinValue = 1, MaxValue = maxRes
                };
                field.RegisterValueChangedCallback(evt =>
                {
                    _resolution = new int4(evt.newValue, 1);
                    MarkDirty();
                });
                
                return field;
            }
                
            case 4:
            {
                var field = new Int4Field("Resolution")
                {
                    value = Resolution,
                    MinValue = 1, MaxValue = maxRes
                };
                field.RegisterValueChangedCallback(evt =>
                {
                    _resolution = evt.newValue;
                    MarkDirty();
                });
                
                return field;
            }
        }
        
        return null;
    }

    /// <summary>
    /// Writes the backing fields and both filter lists straight from the container; no UI controls
    /// or preview are touched. Dimensions is copied unclamped, stored flags become true for any
    /// non-zero value, and resolution w becomes 1. The lists are cleared first, so earlier filters
    /// are dropped.
    /// </summary>
    public void LoadFromStruct(NoiseDataContainer ndc, string name)
    {
        NoiseName        = name;
        NoiseDataS noiseData = ndc.Data;
        _dimensions      = (int)noiseData.Dimensions;
        _resolution      = new int4((int3)noiseData.Resolution, 1);
        Seed             = (int)noiseData.Seed;
        Scale            = noiseData.Scale;
        Offset           = noiseData.Offset;
        Ridged           = noiseData.Ridged != 0;
        Invert           = noiseData.Invert != 0;
        Normalize        = (ENormalize)noiseData.Normalize;
        UsePowerFunction = noiseData.UsePowerFunction != 0;
        PowAmount        = noiseData.PowAmount;

        NoiseFilters.Clear();
        foreach (var noiseFilterS in ndc.NoiseFilters)
        {
            NoiseFilters.Add(new NoiseFilter(this, noiseFilterS));
        }
        
        DWFilters.Clear();
        foreach (var noiseFilterS in ndc.DWFilters)
        {
            DWFilters.Add(new NoiseFilter(this, noiseFilterS));
        }
    }
    
    /// <summary>
    /// Packs the state into a new container. Booleans become 1 or 0 and only xyz of the resolution
    /// is kept. Every filter is exported in order, disabled ones included, so the counts equal the
    /// list lengths.
    /// </summary>
    public NoiseDataContainer GetNoiseDataStructs()
    {
        NoiseDataContainer ndc = new NoiseDataContainer();
        ndc.Data = new NoiseDataS
        {
            Dimensions       = (uint)Dimensions,
            Resolution       = (uint3)Resolution.xyz,
            Seed             = (uint)Seed,
            Scale            = Scale,
            Offset           = Offset,
            NoiseFiltersCount= (uint)NoiseFilters.Count,
            DWFiltersCount   = (uint)DWFilters.Count,
            Ridged           = (uint)(Ridged ? 1 : 0),
            Invert           = (uint)(Invert ? 1 : 0),
            Normalize        = (uint)Normalize,
            UsePowerFunction = (uint)(UsePowerFunction ? 1 : 0),
            PowAmount        = PowAmount
        };
        var noiseFilters = new List<NoiseFilterS>();
        foreach (var noiseLayer in NoiseFilters)
        {
            noiseFilters.Add(noiseLayer.GetNoiseFilterStruct());
        }
        
        var dwFilters = new List<NoiseFilterS>();
        foreach (var noiseLayer in DWFilters)
        {
            dwFilters.Add(noiseLayer.GetNoiseFilterStruct());
        }
        
        ndc.NoiseFilters = noiseFilters;
        ndc.DWFilters = dwFilters;
        
        return ndc;
    }

    public void SaveNoise()
    {
        // The default name is replaced by a fixed placeholder before saving. The name field is
        // updated without notify, so no extra MarkDirty runs.
        if (NoiseName == "Default")
        {
            NoiseName = "UnnamedNoiseWompWomp";
            _noiseNameField.SetValueWithoutNotify(NoiseName);
        }

        // Clears the unsaved flag and the title's asterisk before writing.
        _isDirty = false;
        _title.text = "Noise Data: " + NoiseName;
        
        var ndc = GetNoiseDataStructs();
        SaveLoadSystem.SaveNoiseData(NoiseName, ndc);
    }
    
    public void Show()
    {
        // Clear removes whatever else the target held, leaving only this panel.
        _target.Clear();
        
        _target.Add(this);
        
        // The preview is shown again only if it was visible before.
        if (NoisePreview.Visible)
            NoisePreview.Show();
        
        MainButtons.Instance.NoiseEditorBtn.SetActiveButton();
    }
    
    public void Hide()
    {
        if (_target.Contains(this)) _target.Remove(this);
        // The preview's contents are cleared only when it sits in the right panel.
        if(NoisePreview.Target == _uiManager.RightPanel) NoisePreview.Target.Clear();

        MainButtons.Instance.NoiseEditorBtn.SetInactiveButton();
    }

    public bool Toggle()
    {
        // Returns the new visibility: true when the panel has just been shown.
        bool prevState = _target.Contains(this);
        if (prevState) Hide();
        else           Show();
        return !prevState;
    }

    /// <summary>
    /// The null-conditional skips Dispose when NoisePreview is null.
    /// </summary>
    public void OnDestroy() => NoisePreview?.Dispose();
}

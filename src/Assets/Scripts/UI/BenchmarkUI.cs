/*
 * Benchmarks noise generation as a UI Toolkit panel: the constructor builds the controls, and
 * UpdateComputeMode turns the current mode and toggles into one ComputeNoiseBase. A run starts
 * with StartBenchmark. Each later OnUpdate call computes once and records the elapsed time until
 * the run ends. EndBenchmark then records the averages and steps through resolutions, dimensions,
 * setting combinations and compute modes, saving one JSON result per setting combination. The
 * toggles hold the live settings that UpdateComputeMode, GetBenchmarkName and the switchers all
 * read and write, while _noiseData and _noiseComputer are shared by every step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UIElements;

[UxmlElement]
public partial class BenchmarkUI : VisualElement, INoiseGetter, IToggleablePanel
{
  /// <summary>
  /// Set by the constructor, which throws if it is already set; OnDestroy clears it only when it
  /// still points at this instance.
  /// </summary>
  public static BenchmarkUI Instance { get; private set; }

  private readonly UIManager _uiManager;

  private NoiseData _noiseData;
  public EComputeMode ComputeMode;
  private ComputeNoiseBase _noiseComputer;
  private bool _withReturnResult;
  private bool _benchmarkIsRunning;

  /// <summary>
  /// Base side lengths tried in order, indexed by _currentTestResolution. DimResSwitcher scales
  /// them per dimension, while the reset paths always set the raw first value.
  /// </summary>
  private readonly int[] _testResolutions = { 2, 4, 8, 16, 32, 64, 128, 256, 320 };
  private int _currentTestResolution;
  private float _frameStartTime;
  private float _startTime;
  private float _maxRunTime;
  private float _runningTime;
  private int _benchNumCalculations;
  /// <summary>
  /// Results are keyed by "1D".."4D", then the resolution's x value as a string, then metric names.
  /// Dictionary.Add throws on a repeated resolution key within one dimension, so each dimension's
  /// resolution sequence must not repeat.
  /// </summary>
  private Dictionary<string, Dictionary<string, Dictionary<string, float>>> _benchFinalResultDict = new();
  /// <summary>
  /// Per-call elapsed times in seconds, taken from Time.realtimeSinceStartup and cleared at every
  /// StartBenchmark.
  /// </summary>
  public List<float> _benchDeltaTimes = new(18000);

  private Button _noiseDataBtn;
  private VisualElement _noisePreviewTarget;
  private Toggle _withMeshUpdate;
  private Toggle _optimizedToggle;
  private VisualElement _cpuSpecificContainer;
  private Toggle _multiThreadedToggle;
  private Toggle _unityNoiseToggle;
  private Toggle _withReturnToggle;
  private Slider _benchmarkTimeSlider;
  private Button _btnSmallBench;
  private Button _toggleLongBenchmark;
  private ScrollView _benchmarkScrollbox;
  private NoiseToMaterial _noiseToMat;

  private bool _smallBenchmark;
  private bool _computeOnce;
  private bool _shadeNextResult = true;
  private EnumField _computeModeField;
  private int _currentBenchSetting;

  /// <summary>
  /// The getter always resolves to the manager's right panel, and assignments are ignored.
  /// </summary>
  public VisualElement Target
  {
    get => _uiManager.RightPanel;
    set { }
  }

  /// <summary>
  /// BuildUI must run before UpdateComputeMode, which reads the toggles, and _noiseToMat must be
  /// found first so mesh-updating computers receive it. A missing CurrentNoiseData aborts
  /// construction.
  /// </summary>
  public BenchmarkUI()
  {
    if (Instance is not null)
    {
      Debug.LogError("More than one BenchmarkUI");
      throw new InvalidOperationException("More than one BenchmarkUI instance detected.");
    }
    Instance = this;

    _uiManager = UIManager.Instance;
    _noiseData = _uiManager.CurrentNoiseData ?? throw new InvalidOperationException("CurrentNoiseData is null. Please set a valid NoiseData before using BenchmarkUI.");

    BuildUI();

    _noiseToMat = UnityEngine.Object.FindAnyObjectByType<NoiseToMaterial>();
    UpdateComputeMode();
  }

  /// <summary>
  /// Disposes the previous computer and builds a new one from the toggles. With mesh update on,
  /// _noiseToMat is passed in so results can reach the material. The computer gets the noise
  /// structs read here, and StartBenchmark pushes fresh ones before each run.
  /// </summary>
  public void UpdateComputeMode()
  {
    NoiseDataContainer noiseData = _noiseData.GetNoiseDataStructs();
    _noiseComputer?.Dispose();
    if (_withMeshUpdate.value)
    {
      switch (ComputeMode)
      {
        case EComputeMode.CPU_CSharp:
          _noiseComputer = _optimizedToggle.value
            ? new ComputeCPUNoiseDataBurst(noiseData, _noiseToMat, _optimizedToggle.value) { ComputeParallel = _multiThreadedToggle.value, UseUnityNoise = _unityNoiseToggle.value }
            : new ComputeCPUNoiseData(noiseData, _noiseToMat, _optimizedToggle.value) { ComputeParallel = _multiThreadedToggle.value, UseUnityNoise = _unityNoiseToggle.value };
          break;
        case EComputeMode.CPU_UsingJobsSystem:
          _noiseComputer = _optimizedToggle.value
            ? new ComputeCPUNoiseJobsBurst(noiseData, _noiseToMat, _optimizedToggle.value) { ComputeParallel = _multiThreadedToggle.value, UseUnityNoise = _unityNoiseToggle.value }
            : new ComputeCPUNoiseJobs(noiseData, _noiseToMat, _optimizedToggle.value) { ComputeParallel = _multiThreadedToggle.value, UseUnityNoise = _unityNoiseToggle.value };
          break;
        case EComputeMode.GPU:
          _noiseComputer = _optimizedToggle.value
            ? new ComputeGPUNoiseData(noiseData, _noiseToMat, _optimizedToggle.value)
            : new ComputeGPUNoiseDataNaive(noiseData, _noiseToMat, _optimizedToggle.value);
          break;
      }
    }
    else
    {
      switch (ComputeMode)
      {
        case EComputeMode.CPU_CSharp:
          _noiseComputer = _optimizedToggle.value
            ? new ComputeCPUNoiseDataBurst(noiseData, _optimizedToggle.value) { ComputeParallel = _multiThreadedToggle.value }
            : new ComputeCPUNoiseData(noiseData, _optimizedToggle.value) { ComputeParallel = _multiThreadedToggle.value };
          break;
        case EComputeMode.CPU_UsingJobsSystem:
          _noiseComputer = _optimizedToggle.value
            ? new ComputeCPUNoiseJobsBurst(noiseData, _optimizedToggle.value) { ComputeParallel = _multiThreadedToggle.value, UseUnityNoise = _unityNoiseToggle.value }
            : new ComputeCPUNoiseJobs(noiseData, _optimizedToggle.value) { ComputeParallel = _multiThreadedToggle.value, UseUnityNoise = _unityNoiseToggle.value };
          break;
        case EComputeMode.GPU:
          _noiseComputer = _optimizedToggle.value
            ? new ComputeGPUNoiseData(noiseData, _optimizedToggle.value)
            : new ComputeGPUNoiseDataNaive(noiseData, _optimizedToggle.value);
          break;
      }
    }
    // For CPU_CSharp the optimized toggle is relabelled and the threading and Unity-noise toggles
    // are greyed out. The label text also ends up in the file names built by GetBenchmarkName.
    if (ComputeMode == EComputeMode.CPU_CSharp)
    {
      _optimizedToggle.label = "Optimized";
      _multiThreadedToggle.SetEnabled(false);
      _unityNoiseToggle.SetEnabled(false);
    }
    else
    {
      _optimizedToggle.label = "Burst Compiled";
      _multiThreadedToggle.SetEnabled(true);
      _unityNoiseToggle.SetEnabled(true);
    }
  }

  /// <summary>
  /// Invoked when a noise is chosen. It only swaps the data and moves its preview into this panel,
  /// because the computer picks up the new data at the next StartBenchmark.
  /// </summary>
  public void GetNoise(NoiseData noiseData)
  {
    _noiseData = noiseData;
    _noiseData.NoisePreview.Target = _noisePreviewTarget;
    _noiseDataBtn.text = $"Selected Noise: {_noiseData.NoiseName}";
  }

  private void BuildUI()
  {
    AddToClassList("noise-menu");

    var title = new Label("Benchmark Noises");
    title.AddToClassList("title");
    Add(title);

    var content = new ScrollView();
    content.AddToClassList("grow");
    {
      //Noise data:
      var noiseDataFoldout = new Foldout { text = "Noise Data" };
      content.Add(noiseDataFoldout);

      _noisePreviewTarget = new VisualElement();
      noiseDataFoldout.Add(_noisePreviewTarget);

      // Makes this panel's noise the manager's current one before toggling its editor.
      _noiseDataBtn = new Button(() =>
      {
        _uiManager.CurrentNoiseData = _noiseData;
        _noiseData.Toggle();
      }) { text = $"Selected Noise: {_noiseData.NoiseName}" };
      _noiseDataBtn.AddToClassList("grow");
      noiseDataFoldout.Add(_noiseDataBtn);

      var loadNoiseBtn = new Button(() =>
      {
        _uiManager.NoiseLoader.Toggle();
      }) { text = "Load Noise" };
      loadNoiseBtn.AddToClassList("dark");
      noiseDataFoldout.Add(loadNoiseBtn);
    }

    // --COMPUTE SETTINGS-- \\
    {
      // Setting .value in code, as ToggleLongBenchmark and ComputeModeSwitcher do, raises this
      // callback only when the value actually changes, and only then is the computer rebuilt.
      _computeModeField = new EnumField("Compute mode", ComputeMode);
      _computeModeField.RegisterValueChangedCallback((evt) =>
      {
        ComputeMode = (EComputeMode)evt.newValue;
        UpdateComputeMode();
      });
      content.Add(_computeModeField);

      _cpuSpecificContainer = new Foldout { text = "CPU specific" };
      _unityNoiseToggle = new Toggle("Use Unity noise functions") { value = false };
      // Each toggle change rebuilds the computer, so ComputeSettingsSwitcher can trigger several
      // rebuilds while it sets one combination.
      _unityNoiseToggle.RegisterValueChangedCallback(evt =>
      {
        UpdateComputeMode();
      });
      _cpuSpecificContainer.Add(_unityNoiseToggle);

      _multiThreadedToggle = new Toggle("Multi-threaded") { value = true };
      _multiThreadedToggle.RegisterValueChangedCallback(evt =>
      {
        UpdateComputeMode();
      });
      _cpuSpecificContainer.Add(_multiThreadedToggle);
      content.Add(_cpuSpecificContainer);

      _optimizedToggle = new Toggle("Burst compiled") { value = true };
      _optimizedToggle.RegisterValueChangedCallback(evt =>
      {
        UpdateComputeMode();
      });
      content.Add(_optimizedToggle);

      _withMeshUpdate = new Toggle("With mesh update") { value = true };
      _withMeshUpdate.RegisterValueChangedCallback(evt =>
      {
        UpdateComputeMode();
      });
      content.Add(_withMeshUpdate);

      // Only flips the flag read by OnUpdate and GetBenchmarkName; no rebuild is needed.
      _withReturnToggle = new Toggle("With Return Results") { value = false };
      _withReturnToggle.RegisterValueChangedCallback(evt =>
      {
        _withReturnResult = evt.newValue;
      });
      content.Add(_withReturnToggle);

      // The constructor range is overridden to 1..60 seconds. The callback writes to
      // _btnSmallBench, which is created further down, so it depends on no value change firing
      // during BuildUI.
      _benchmarkTimeSlider = new Slider("Duration of benchmark", 0, 10f) { lowValue = 1, highValue = 60, showInputField = true };
      _benchmarkTimeSlider.RegisterValueChangedCallback((evt) =>
      {
        _maxRunTime = evt.newValue;
        _btnSmallBench.text = $"Start Small Benchmark ({_benchmarkTimeSlider.value}s)";
      });
      content.Add(_benchmarkTimeSlider);
    }
    Add(content);


    // --SHORT BENCHMARK-- \\

    var shortBenchmarkFoldout = new Foldout { text = "Short benchmark" };

    // Container to store both buttons
    var benchButtonsRow = new VisualElement();
    benchButtonsRow.AddToClassList("grow");
    benchButtonsRow.AddToClassList("horizontal");
    shortBenchmarkFoldout.Add(benchButtonsRow);

    content.Add(shortBenchmarkFoldout);

    // Normal BenchRun
    _btnSmallBench = new Button(() =>
    {
      _smallBenchmark = true;
      _computeOnce = false;
      ResetLongBenchmarkState();
      StartBenchmark();
    }) { text = $"Start Small Benchmark ({_benchmarkTimeSlider.value}s)" };
    _btnSmallBench.AddToClassList("grow");
    benchButtonsRow.Add(_btnSmallBench);

    // "Single" BenchRun
    var btnSingleBench = new Button(() =>
    {
      _computeOnce = true;
      _smallBenchmark = false;
      StartBenchmark();
    }) { text = "Compute Once" };

    btnSingleBench.AddToClassList("grow");
    benchButtonsRow.Add(btnSingleBench);

    // --LONG BENCHMARK-- \\
    {
      var longBenchFoldout = new Foldout { text = "Long benchmark settings" };

      _toggleLongBenchmark = new Button(() =>
      {
        _smallBenchmark = false;
        _computeOnce = false;
        ToggleLongBenchmark();
      }) { text = "Start Long Benchmark" };

      longBenchFoldout.Add(_toggleLongBenchmark);
      content.Add(longBenchFoldout);
    }
    var benchmarkResultsFoldout = new Foldout { text = "Benchmark Results", value = false };
    _benchmarkScrollbox = new ScrollView();
    benchmarkResultsFoldout.Add(_benchmarkScrollbox);
    content.Add(benchmarkResultsFoldout);
  }

  /// <summary>
  /// While a run is active, setting _computeOnce makes EndBenchmark stop after showing the result
  /// instead of advancing. Otherwise the run starts at GPU and at setting combination 0, which
  /// ComputeSettingsSwitcher reaches from -1.
  /// </summary>
  public void ToggleLongBenchmark()
  {
    if (_benchmarkIsRunning)
    {
      _computeOnce = true;
      EndBenchmark();
    }
    else
    {
      _computeModeField.value = EComputeMode.GPU;
      ResetLongBenchmarkState();
      _currentBenchSetting = -1;
      ComputeSettingsSwitcher();
      StartBenchmark();
    }
  }

  /// <summary>
  /// Returns to 1D at the smallest resolution with empty result tables for every dimension.
  /// </summary>
  private void ResetLongBenchmarkState()
  {
    _noiseData.Dimensions = 1;
    _currentTestResolution = 0;
    _noiseData.Resolution = new int4(_testResolutions[0], _testResolutions[0], _testResolutions[0], 1);
    _benchFinalResultDict = new Dictionary<string, Dictionary<string, Dictionary<string, float>>>
      {
        { "1D", new Dictionary<string, Dictionary<string, float>>() },
        { "2D", new Dictionary<string, Dictionary<string, float>>() },
        { "3D", new Dictionary<string, Dictionary<string, float>>() },
        { "4D", new Dictionary<string, Dictionary<string, float>>() },
      };
  }

  /// <summary>
  /// Requires an existing _noiseComputer. It hands the computer the current structs so dimension
  /// and resolution changes take effect, and locks noise editing for the duration of the run.
  /// </summary>
  private void StartBenchmark()
  {
    _toggleLongBenchmark.SetActiveButton();
    _toggleLongBenchmark.text = "Stop Benchmark";
    _maxRunTime = _benchmarkTimeSlider.value;
    _frameStartTime = Time.realtimeSinceStartup;
    _startTime = _frameStartTime;
    _runningTime = 0;
    _benchNumCalculations = 0;
    _benchDeltaTimes.Clear();
    _noiseData.SetEnabled(false);
    _noiseComputer.OnNoiseUpdate(_noiseData.GetNoiseDataStructs());
    _benchmarkIsRunning = true;
  }

  /// <summary>
  /// Average throws on an empty list, so at least one OnUpdate must have recorded a time before
  /// this runs.
  /// </summary>
  private void EndBenchmark()
  {
    _noiseData.SetEnabled(true);
    _toggleLongBenchmark.SetInactiveButton();
    _toggleLongBenchmark.text = "Start Benchmark";
    _benchmarkIsRunning = false;

    float avg = _benchDeltaTimes.Average();

    var result = new Dictionary<string, float>();
    result["num_renders"] = _benchNumCalculations;
    result["time_taken"] = _runningTime;
    result["avg"] = avg;

    _benchmarkScrollbox.Add(WriteBenchmarkResultsToLabel(avg));
    // Single computes and stopped runs end here, with the result only shown on screen.
    if (_computeOnce) { return; }

    // Stores this run under its dimension and resolution, then continues with the next resolution
    // or dimension while DimResSwitcher allows it.
    int res = _noiseData.Resolution.x;
    _benchFinalResultDict[$"{_noiseData.Dimensions}D"].Add($"{res}", result);
    if (DimResSwitcher(avg))
    {
      StartBenchmark();
      return;
    }

    // Saves once all dimensions for one setting combination are done, and a small benchmark
    // finishes here.
    SaveLoadSystem.SaveBenchmark(GetBenchmarkName(), _benchFinalResultDict);
    _benchFinalResultDict.Clear();

    if (_smallBenchmark) { return; }

    // A long benchmark moves to the next setting combination. When those are exhausted it moves to
    // the next mode and restarts at combination 0.
    ResetLongBenchmarkState();
    if (ComputeSettingsSwitcher())
    {
      StartBenchmark();
      return;
    }

    if (ComputeModeSwitcher())
    {
      _currentBenchSetting = -1;
      ComputeSettingsSwitcher();
      StartBenchmark();
    }
  }

  /// <summary>
  /// The elapsed time runs from the end of the previous call, so it covers everything between calls
  /// plus Compute and the optional GetResult, not Compute alone.
  /// </summary>
  public void OnUpdate()
  {
    if (!_benchmarkIsRunning) { return; }
    _noiseComputer.Compute();
    if (_withReturnResult)
    {
      _noiseComputer.GetResult();
    }

    float deltaTime = Time.realtimeSinceStartup - _frameStartTime;
    _runningTime += deltaTime;
    _benchDeltaTimes.Add(deltaTime);
    _benchNumCalculations++;
    _frameStartTime = Time.realtimeSinceStartup;

    // Both limits are in seconds; the run stops after one call in compute-once mode or once the
    // running time passes the slider duration.
    if (_computeOnce || deltaTime > 5000 || _runningTime > _maxRunTime)
    {
      EndBenchmark();
    }
  }

  /// <summary>
  /// Advances to the next resolution only while one remains and the last average was under 2
  /// seconds. Otherwise it moves up one dimension from the first resolution, and after 4D it
  /// returns false. For index 2 (base 8), 1D uses 8^3 = 512, 2D uses (int)8^1.5 = 22, and 3D and 4D
  /// use 8.
  /// </summary>
  public bool DimResSwitcher(float avg)
  {
    int dim = math.min(_noiseData.Dimensions, 3);
    _currentTestResolution++;
    if (_currentTestResolution < _testResolutions.Length && avg < 2)
    {
      int res = _testResolutions[_currentTestResolution];
      if (dim == 1) { res = (int)math.pow(res, 3); }
      if (dim == 2) { res = (int)math.pow(res, 1.5f); }
      _noiseData.Resolution = new int4(res, res, res, 1);
      return true;
    }

    if (_noiseData.Dimensions == 4)
    {
      _currentTestResolution = 0;
      return false;
    }

    _noiseData.Dimensions++;
    _currentTestResolution = 0;
    _noiseData.Resolution = new int4(_testResolutions[0], _testResolutions[0], _testResolutions[0], 1);
    return true;
  }

  /// <summary>
  /// Treats the counter as a bit mask: bit 0 is return results, bit 1 is mesh update, bit 2 is
  /// optimized, bit 3 is multi-threaded and bit 4 is Unity noise. CPU_CSharp uses only the low
  /// three bits (8 cases). For example, 13 = 0b01101 means return on, mesh off, optimized on,
  /// multi-threaded on and Unity noise off.
  /// </summary>
  bool ComputeSettingsSwitcher()
  {
    _currentBenchSetting++;
    int maxCases = ComputeMode == EComputeMode.CPU_CSharp ? 8 : 32;
    if (_currentBenchSetting >= maxCases) { return false; }
    _withReturnToggle.value = (_currentBenchSetting & 1) != 0;
    _withMeshUpdate.value = (_currentBenchSetting & 2) != 0;
    _optimizedToggle.value = (_currentBenchSetting & 4) != 0;
    if (maxCases == 8) { return true; }
    _multiThreadedToggle.value = (_currentBenchSetting & 8) != 0;
    _unityNoiseToggle.value = (_currentBenchSetting & 16) != 0;
    return true;
  }

  bool ComputeModeSwitcher()
  {
    // Stops when the mode's integer value equals the enum count minus one, so it steps by integer
    // value and assumes consecutive values from zero.
    var modes = Enum.GetValues(typeof(EComputeMode));
    if ((int)ComputeMode == modes.Length - 1) { return false; }
    int next = (int)ComputeMode + 1;
    ComputeMode = (EComputeMode)next;
    _computeModeField.value = ComputeMode;
    return true;
  }

  /// <summary>
  /// Pulls the manager's current noise into this panel, takes over the right panel and registers
  /// for noise-load notifications.
  /// </summary>
  public void Show()
  {
    GetNoise(_uiManager.CurrentNoiseData);
    Target.Clear();
    Target.Add(this);
    _uiManager.NoiseLoader.Subscribe(this);
    MainButtons.Instance.BenchmarkBtn.SetActiveButton();
  }

  /// <summary>
  /// Hands the noise preview back to the right panel, re-showing it if it was visible.
  /// </summary>
  public void Hide()
  {
    _uiManager.NoiseLoader.Unsubscribe(this);
    Target.Clear();
    _noiseData.NoisePreview.Target = _uiManager.RightPanel;
    if (_noiseData.NoisePreview.Visible) { _noiseData.NoisePreview.Show(); }
    MainButtons.Instance.BenchmarkBtn.SetInactiveButton();
  }

  /// <summary>
  /// Panel visibility is decided by whether the right panel currently contains this element; the
  /// method returns the new state.
  /// </summary>
  public bool Toggle()
  {
    bool isVisible = Target.Contains(this);
    if (isVisible) { Hide(); } else { Show(); }
    return !isVisible;
  }

  /// <summary>
  /// For example, GPU with mesh update on, optimized on (labelled "Burst Compiled") and nothing
  /// else gives "&lt;NoiseName&gt;-GPU_with_mesh_Burst Compiled.json". The optimized part is
  /// attached even when mesh update is off.
  /// </summary>
  public string GetBenchmarkName()
  {
    string withMesh = (_withMeshUpdate.value ? "_with_mesh" : "") + (_optimizedToggle.value ? "_" + _optimizedToggle.label : "");
    string withReturn = _withReturnResult ? "_with_return" : "";
    string multiThreaded = _multiThreadedToggle.value && ComputeMode != EComputeMode.CPU_CSharp ? "_multi_threaded" : "";
    string unityNoise = _unityNoiseToggle.value && ComputeMode != EComputeMode.CPU_CSharp ? "_unity_noise" : "";
    return $"{_noiseData.NoiseName}-{ComputeMode}{unityNoise}{withMesh}{withReturn}{multiThreaded}.json";
  }

  /// <summary>
  /// Alternate results are shaded for readability. An average of 0.02 s prints as 20ms and 50.00
  /// FPS.
  /// </summary>
  private Label WriteBenchmarkResultsToLabel(float avg)
  {
    Label resultsLabel = new Label();
    if (_shadeNextResult) { resultsLabel.AddToClassList("bit-darker"); }
    _shadeNextResult = !_shadeNextResult;
    resultsLabel.text += GetBenchmarkName() + "\n";
    resultsLabel.text += $"Dimensions = {_noiseData.Dimensions}D; Resolution = {_noiseData.Resolution.x}\n";
    resultsLabel.text += $"Number of renders = {_benchNumCalculations}\n";
    resultsLabel.text += $"Time taken = {_runningTime:F2} seconds;\n";
    resultsLabel.text += $"Avg deltatime = {avg * 1000:F0}ms; Avg FPS = {1 / avg:F2}\n";

    return resultsLabel;
  }

  /// <summary>
  /// Disposes the computer and the material helper, and releases the singleton slot only if this
  /// instance holds it.
  /// </summary>
  public void OnDestroy()
  {
    _noiseComputer.Dispose();
    _noiseToMat?.OnDestroy();
    if (Instance == this) Instance = null;
  }
}

/*
 * Builds the screen once as a singleton. A horizontal body holds a left and a right panel, and the
 * main buttons are added below it. Saved noises are loaded into a dictionary keyed by file name,
 * and a fresh current noise is previewed in the right panel. GetNoise swaps in another NoiseData
 * while keeping the preview settings. Update drives the benchmark UI. OnDestroy tears down the
 * loaded noises and the helper parts. The AddTo panel methods keep at most one element per panel.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public interface IToggleablePanel
{
    VisualElement Target { get; set; }
    public void Show();
    public void Hide();
    public bool Toggle();
}

public class UIManager : MonoBehaviour, INoiseGetter
{
    public static UIManager Instance;

    public StyleSheet StyleSheet;
    
    private VisualElement _root;
    public VisualElement LeftPanel;
    public VisualElement RightPanel;

    public MainButtons MainButtons { get; private set; }

    [SerializeField] public GameObject NoiseQuad;
    
    public NoiseData CurrentNoiseData { get; set; }
    public Dictionary<string, NoiseData> Noises { get; private set; } = new Dictionary<string, NoiseData>();
    
    public BenchmarkUI BenchmarkUI { get; private set; }
    
    public NoiseLoader NoiseLoader { get; private set; }

    private void Start()
    {
        // A later duplicate destroys itself and returns before it touches Instance. Its OnDestroy
        // then finds Noises empty, its parts null and Instance not itself, so it leaves the live
        // manager alone.
        if (Instance != null)
        {
            Debug.LogError("Multiple instances of UIManager detected. Destroying the new instance.");
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        
        // Needs a UIDocument on the same GameObject.
        UIDocument uiDocument = GetComponent<UIDocument>();
        _root = uiDocument.rootVisualElement;
        _root.styleSheets.Add(StyleSheet);

        var mainBody = new VisualElement();
        mainBody.AddToClassList("horizontal");
        mainBody.AddToClassList("grow");

        LeftPanel = new VisualElement();
        LeftPanel.AddToClassList("grow");
        LeftPanel.AddToClassList("size-100");
        
        RightPanel = new VisualElement();
        RightPanel.AddToClassList("grow");
        RightPanel.AddToClassList("size-100");

        mainBody.Add(LeftPanel);
        mainBody.Add(RightPanel);

        _root.Add(mainBody);
        
        MainButtons = new MainButtons();
        _root.Add(MainButtons);

        LoadNoisesFromFiles();

        // The current noise is a new NoiseData, not one of the loaded entries.
        CurrentNoiseData = new NoiseData();
        CurrentNoiseData.NoisePreview.Target = RightPanel;
        
        BenchmarkUI = new BenchmarkUI();

        NoiseLoader = new NoiseLoader();
        NoiseLoader.Subscribe(this);
        NoiseLoader.Target = _root;
    }

    private void Update()
    {
        BenchmarkUI?.OnUpdate();
    }

    private void OnDestroy()
    {
        foreach (var noiseData in Noises.Values)
        {
            noiseData.OnDestroy();
        }
        
        BenchmarkUI?.OnDestroy();
        MainButtons?.OnDestroy();
        
        if (Instance == this)
        {
            Instance = null;
        }
    }
    
    /// <summary>
    /// Calls OnDestroy on every loaded noise before clearing the dictionary. A null name list
    /// counts as empty, a null load result is skipped, and a repeated name overwrites the earlier
    /// entry.
    /// </summary>
    void LoadNoisesFromFiles()
    {
        foreach (var noiseData in Noises.Values)
        {
            noiseData.OnDestroy();
        }
        
        Noises.Clear();
        
        var fileNames = SaveLoadSystem.GetNoiseDataFileNames();
        foreach (var fileName in fileNames ?? new List<string>())
        {
            var noiseDataContainer = SaveLoadSystem.LoadNoiseData(fileName);
            if (noiseDataContainer != null)
            {
                Noises[fileName] = new NoiseData(noiseDataContainer, fileName);
            }
        }
    }

    /// <summary>
    /// Carries the preview's visibility and target over from the old current noise to nd before
    /// showing it. The old NoiseData is replaced but not destroyed here.
    /// </summary>
    public void GetNoise(NoiseData nd)
    {
        var showNoisePreview = CurrentNoiseData.NoisePreview.Visible;
        var target = CurrentNoiseData.NoisePreview.Target;
        
        CurrentNoiseData = nd;
        
        CurrentNoiseData.NoisePreview.Visible = showNoisePreview;
        CurrentNoiseData.NoisePreview.Target = target;
        
        CurrentNoiseData.Show();
    }
    
    /// <summary>
    /// If element is already a direct child, the panel is left as it is. Otherwise the panel is
    /// emptied and element added.
    /// </summary>
    public void AddToLeftPanel(VisualElement element)
    {
        if (LeftPanel.Children().Contains(element))
        {
            return;
        }
        
        if (LeftPanel.childCount > 0)
        {
            LeftPanel.Clear();
        }
        
        LeftPanel.Add(element);
    }
    
    public void AddToRightPanel(VisualElement element)
    {
        // Same single-element rule as the left panel, using Contains for the presence check.
        if (RightPanel.Contains(element))
        {
            return;
        }
        
        if (RightPanel.childCount > 0)
        {
            RightPanel.Clear();
        }
        
        RightPanel.Add(element);
    }
}

/*
 * Builds a row of two main buttons and allows only one instance at a time. The constructor
 * registers itself as the shared instance and throws if one already exists, while Instance creates
 * one on first use. Each button toggles a panel held by UIManager and starts with the inactive
 * look.
 */
using UnityEngine.UIElements;
using System;
using UnityEngine;

[UxmlElement]
public partial class MainButtons : VisualElement
{
    private static UIManager _uiManager;
    
    private static MainButtons _instance;
    public static MainButtons Instance
    {
        get
        {
            // Constructing here goes through the constructor, which stores the new object in
            // _instance itself.
            if (_instance == null)
            {
                _instance = new MainButtons();
            }

            return _instance;
        }
        private set
        {
            if (_instance != null)
            {
                Debug.LogError("More than one MainButtons instance detected.");
                throw new InvalidOperationException("More than one MainButtons instance detected.");
            }

            _instance = value;
        }
    }

    public Button NoiseEditorBtn { get; private set; }
    public Button BenchmarkBtn { get; private set; }

    public MainButtons()
    {
        // Singleton-like behaviour to ensure only one instance exists
        if (_instance != null)
        {
            Debug.LogError("More than one MainButtons instance detected.");
            throw new InvalidOperationException("More than one MainButtons instance detected.");
        }

        _instance = this;
        
        // UIManager.Instance is read once into a static field, so it must exist before the first
        // MainButtons is built. Both click handlers use this cached reference.
        _uiManager = UIManager.Instance;

        
        AddToClassList("main-buttons");
        AddToClassList("horizontal");

        NoiseEditorBtn = CreateButton("Noise Editor", () => { _uiManager.CurrentNoiseData.Toggle(); });
        NoiseEditorBtn.SetInactiveButton();
        Add(NoiseEditorBtn);

        BenchmarkBtn = CreateButton("Benchmark", () => { _uiManager.BenchmarkUI.Toggle(); });
        BenchmarkBtn.SetInactiveButton();
        Add(BenchmarkBtn);
    }

    private Button CreateButton(string label, Action onClick)
    {
        var button = new Button { text = label };
        button.clicked += onClick;
        button.AddToClassList("dark");
        button.AddToClassList("grow");
        button.AddToClassList("button-big");
        return button;
    }

    public void OnDestroy()
    {
        // Only the registered instance clears the slot. Until this runs, constructing a second
        // MainButtons throws.
        if (_instance == this) _instance = null;
    }
}

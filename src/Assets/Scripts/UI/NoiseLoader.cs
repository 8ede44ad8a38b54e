/*
 * A closable panel that lists a default noise and every entry in UIManager.Instance.Noises sorted
 * by name, then hands the chosen NoiseData to each subscribed INoiseGetter. Show, Hide and Toggle
 * attach it to Target, which must be set first. Showing the panel or setting Target rebuilds the
 * list from the current Noises. Picking a noise sends it and detaches the panel.
 */
using UnityEngine.UIElements;
using UnityEngine;
using System.Collections.Generic;

[UxmlElement]
public partial class NoiseLoader : VisualElement, IToggleablePanel
{
    private VisualElement _target;

    public VisualElement Target
    {
        get => _target;
        set
        {
            _target = value;
            Reload();
        }
    }

    ScrollView _noiseList;

    private readonly HashSet<INoiseGetter> _noiseGetters = new();

    public NoiseLoader()
    {
        // apply Uss
        AddToClassList("center-screen");


        // BuildTitle must run first because it creates the scroll view that BuildList fills.
        BuildTitle();

        BuildList();
    }

    private void BuildList()
    {
        // Default Noise button

        var ldElement = BuildNoiseButton(new NoiseData(), false);
        _noiseList.Add(ldElement);

        // fetch a list of deserialized noisedatas (sorted alphabetically)
        var sortedNames = new SortedSet<string>(UIManager.Instance.Noises.Keys);
        foreach (var noiseName in sortedNames)
        {
            var element = BuildNoiseButton(UIManager.Instance.Noises[noiseName]);
            _noiseList.Add(element);
        }

        Add(_noiseList);
    }

    private VisualElement BuildNoiseButton(NoiseData nd, bool notDefault = true)
    {
        var ldElement = new VisualElement();
        ldElement.AddToClassList("horizontal");

        // button
        Button btn = new Button(() =>
        {
            SendNoise(nd);
            // Removing from parent closes the panel wherever it is attached.
            parent.Remove(this);
        })
        { text = nd.NoiseName };
        btn.AddToClassList("w-max");
        btn.AddToClassList("grow");
        ldElement.Add(btn);

        // button delete
        Button btnDel = new Button(() =>
        {
            // Deletion updates the shared dictionary, the saved file and this row, so the entry
            // stays gone after a reload.
            nd.OnDestroy();
            UIManager.Instance.Noises.Remove(nd.NoiseName);
            SaveLoadSystem.DeleteNoiseDataFile(nd.NoiseName);
            _noiseList.Remove(ldElement);
        })
        { text = "🗑️" };
        btnDel.SetEnabled(notDefault);
        btnDel.AddToClassList("close-button");
        ldElement.Add(btnDel);

        return ldElement;
    }

    private void BuildTitle()
    {
        var titleElement = new VisualElement();
        
        titleElement.AddToClassList("title");
        titleElement.AddToClassList("horizontal");
        
        var label = new Label("Load Noises");
        label.AddToClassList("grow");

        var closeButton = new Button(() =>
        {
            parent.Remove(this);
        })
        { text = "✖" };
        closeButton.AddToClassList("close-button");

        titleElement.Add(label);
        titleElement.Add(closeButton);
        Add(titleElement);

        _noiseList = new ScrollView();
        _noiseList.AddToClassList("grow");
    }

    private void Reload()
    {
        _noiseList.Clear();
        BuildList();
    }

    public void SendNoise(NoiseData noiseData)
    {
        // The data is marked dirty before any subscriber gets it. The HashSet calls each
        // subscriber once, in no set order.
        noiseData.MarkDirty(true);

        foreach (var noiseGetter in _noiseGetters)
        {
            noiseGetter.GetNoise(noiseData);
        }
    }

    public void Subscribe(INoiseGetter noiseGetter)
    {
        _noiseGetters.Add(noiseGetter);
    }

    public void Unsubscribe(INoiseGetter noiseGetter)
    {
        if (_noiseGetters.Contains(noiseGetter))
            _noiseGetters.Remove(noiseGetter);
    }

    public void Show()
    {
        if (!_target.Contains(this))
        {
            _target.Add(this);
        }

        // Reloading on every show picks up noises added or deleted since the last build.
        Reload();
    }

    public void Hide()
    {
        if (_target.Contains(this))
        {
            _target.Remove(this);
        }
    }

    public bool Toggle()
    {
        // Returns true when this call showed the panel and false when it hid it.
        var ret = !_target.Contains(this);
        if (ret)
        {
            Show();
        }
        else
        {
            Hide();
        }

        return ret;
    }
}

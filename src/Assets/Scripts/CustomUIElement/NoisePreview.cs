/*
 * Shows a CustomRenderTexture loaded from Resources, whose material draws the noise. OnNoiseUpdate
 * turns a NoiseDataContainer into compute buffers and binds them to that material. The old buffers
 * are disposed first, so each update holds only the newest set. Show, Hide and Toggle put this
 * element into Target or empty it, with Target falling back to the UIManager's right panel.
 */
using System.Runtime.InteropServices;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;

[UxmlElement]
public partial class NoisePreview : VisualElement, IToggleablePanel
{
    private VisualElement _target;
    private Image _noiseImage;
    private Material _material;
    private ComputeBuffer _noiseDataBuffer;
    private ComputeBuffer _noiseFilterBuffer;
    private ComputeBuffer _dwFilterBuffer;

    public bool Visible { get; set; }

    public VisualElement Target
    {
        get
        {
            // The first read with no target assigns the right panel through the setter. That
            // setter at once calls Show or Hide according to Visible, so reading Target can change
            // what the panel displays.
            if (_target == null) Target = UIManager.Instance.RightPanel;
            return _target;
        }
        set
        {
            _target = value;

            if (Visible) Show();
            else Hide();
        }
    }

    public NoisePreview()
    {
        AddToClassList("noise-preview-window");
        _noiseImage = new Image();
        _noiseImage.AddToClassList("grow");
        Add(_noiseImage);

        var closeButton = new Button(() => { Hide(); });
        closeButton.text = "Close Preview";
        Add(closeButton);
        
        // If the asset is missing, the constructor logs and returns. The image stays empty and
        // _material stays null.
        CustomRenderTexture rt = Resources.Load<CustomRenderTexture>("Materials/NoisePreview");
        if (rt == null)
        {
            Debug.LogError("Could not find a RenderTexture named 'NoisePreviewRT' in Resources!");
            return;
        }

        _noiseImage.image = rt;
        _material = rt.material;
    }

    public void OnNoiseUpdate(NoiseDataContainer ndc)
    {    
        var data = ndc.Data;
        // Multiplies the scale by Resolution component-wise. The last component is multiplied by 1
        // and so stays unchanged.
        data.Scale *= new float4(data.Resolution, 1);

        // Releases the previous buffers before new ones replace the references.
        Dispose();
        
        _noiseDataBuffer = new ComputeBuffer(1, Marshal.SizeOf(typeof(NoiseDataS)));
        _noiseDataBuffer.SetData(new NoiseDataS[]{data});
        _material.SetBuffer("_noiseDataBuffer", _noiseDataBuffer);
        
        // A filter buffer is created only when its count is positive. With zero filters the field
        // stays null after the Dispose above.
        if (data.NoiseFiltersCount > 0)
        {
            _noiseFilterBuffer = new ComputeBuffer((int)data.NoiseFiltersCount, Marshal.SizeOf(typeof(NoiseFilterS)));
            _noiseFilterBuffer.SetData(ndc.NoiseFilters);
            _material.SetBuffer("_noiseFilterBuffer", _noiseFilterBuffer);
        }

        if (data.DWFiltersCount > 0)
        {
            _dwFilterBuffer = new ComputeBuffer((int)data.DWFiltersCount, Marshal.SizeOf(typeof(NoiseFilterS)));
            _dwFilterBuffer.SetData(ndc.DWFilters);
            _material.SetBuffer("_dwFilterBuffer", _dwFilterBuffer);
        }
    }

    public void Dispose()
    {
        _noiseDataBuffer?.Dispose();
        _noiseDataBuffer = null;

        _noiseFilterBuffer?.Dispose();
        _noiseFilterBuffer = null;

        _dwFilterBuffer?.Dispose();
        _dwFilterBuffer = null;
    }

    private void OnDisable()
    {
        Dispose();
    }

    private void OnDestroy()
    {
        Dispose();
    }

    public void Show()
    {
        Visible = true;
        
        // Clearing first makes this element the only child of Target.
        Target.Clear();
        Target.Add(this);
    }

    public void Hide()
    {
        Visible = false;
        // Clears all of Target's children, not only this element.
        Target.Clear();
    }

    public bool Toggle()
    {
        // Flipping Visible here is followed by Show or Hide, which set it again to the same state.
        // The return value is the new visibility.
        Visible = !Visible;
        
        if (Visible)
        {
            Show();
        }
        else
        {
            Hide();
        }

        return Visible;
    }
}

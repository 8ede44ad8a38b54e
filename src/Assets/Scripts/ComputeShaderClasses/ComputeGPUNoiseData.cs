using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Unity.Mathematics;
using UnityEngine;

using static NoiseDataContainer;

/// <summary>
/// GPU noise with one kernel per dimension count. Both filter lists share one buffer.
/// </summary>
public class ComputeGPUNoiseData : ComputeGPUNoiseBase
{
    /// <summary>
    /// Keys 1 to 4 are Dimensions values. Any other value makes the lookup in OnNoiseUpdate throw.
    /// </summary>
    protected readonly Dictionary<uint, int> _dimToKernelMap;

    public ComputeGPUNoiseData(NoiseDataContainer ndc, bool optimized = true)
        : base("ComputeShaders/ComputeNoiseOpt", ndc, optimized)
    {
        _dimToKernelMap = new Dictionary<uint, int>
        {
            {1, _computeNoiseShader.FindKernel("ComputeNoiseData1D") },
            {2, _computeNoiseShader.FindKernel("ComputeNoiseData2D") },
            {3, _computeNoiseShader.FindKernel("ComputeNoiseData3D") },
            {4, _computeNoiseShader.FindKernel("ComputeNoiseData4D") },
        };

        // Runs only after the map is built, because OnNoiseUpdate looks up the kernel.
        OnNoiseUpdate(ndc);
    }

    public ComputeGPUNoiseData(NoiseDataContainer ndc, NoiseToMaterial ntm, bool optimized = true)
        : base("ComputeShaders/ComputeNoiseOpt", ndc, ntm, optimized)
    {
        _dimToKernelMap = new Dictionary<uint, int>
        {
            {1, _computeNoiseShader.FindKernel("ComputeNoiseData1D") },
            {2, _computeNoiseShader.FindKernel("ComputeNoiseData2D") },
            {3, _computeNoiseShader.FindKernel("ComputeNoiseData3D") },
            {4, _computeNoiseShader.FindKernel("ComputeNoiseData4D") },
        };

        OnNoiseUpdate(ndc);
    }

    public override void OnNoiseUpdate(NoiseDataContainer ndc)
    {
        // Copy NoiseData struct so we can change some of the values to send to the ComputeBuffer.
        NoiseDataS noiseData = ndc.Data;
        // Scaling is applied to the local copy only. For example, Resolution (256,256,1) turns
        // Scale (2,2,1,1) into (512,512,1,1).
        noiseData.Scale *= new float4(noiseData.Resolution, 1);

        // Detect a change in dimensions.
        bool dimensionsChanged = (ndc.Data.Dimensions != _noiseDataContainer.Data.Dimensions);

        // NOTE : All code above here doesn't assume the ComputeShader has been initialised.

        // Update the kernel before updating the noise data buffer.
        // This ensures that the kernel is set before the buffer is updated.
        // While this limits everything below to only be run when the ComputeShader is initialised.
        _kernelIndex = _dimToKernelMap[noiseData.Dimensions];
        UpdateNoiseDataBuffer(noiseData);

        #region NoiseFilter ComputeBuffer

        // Buffer size comes from the counts in Data, while the uploaded array comes from the
        // lists, so the two must agree.
        uint bufferCount = ndc.Data.NoiseFiltersCount + ndc.Data.DWFiltersCount;
        // Check if the buffers need creating/updating.
        if (_noiseFilterBuffer == null || _noiseFilterBuffer.count != bufferCount)
        {
            _noiseFilterBuffer?.Dispose();
            // A ComputeBuffer cannot have zero elements, so a one-element buffer is still bound
            // when there are no filters.
            _noiseFilterBuffer = new ComputeBuffer(math.max(1, (int)bufferCount), Marshal.SizeOf(typeof(NoiseFilterS)));
        }

        // Bound on every call, since bindings belong to a kernel and _kernelIndex may have just
        // changed.
        _computeNoiseShader.SetBuffer(_kernelIndex, "_noiseFilterBuffer", _noiseFilterBuffer);

        if (bufferCount > 0)
        {
            // Domain-warp filters occupy the first DWFiltersCount slots, and noise filters the
            // rest.
            _noiseFilterBuffer.SetData(ndc.DWFilters.Concat(ndc.NoiseFilters).ToArray());
        }

        #endregion

        #region Results ComputeBuffer

        bool resultsUpdated = UpdateResultsArray(ndc);
        // Stored here because the next call compares Dimensions against it.
        _noiseDataContainer = ndc;
        // A new kernel has no _result binding, so a dimension change rebuilds and rebinds the
        // results buffer even when the size is unchanged.
        if (ResultsBuffer == null || resultsUpdated || dimensionsChanged)
            UpdateResultsBuffer();

        #endregion

        // Set resulting buffer in noise receiver.
        _noiseReceiver?.OnNoiseUpdate(ndc.Data);
    }
}

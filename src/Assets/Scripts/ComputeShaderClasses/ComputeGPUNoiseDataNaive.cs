/*
 * Fills the noise map with a single-kernel compute shader that takes the noise filters and the DW
 * filters in two separate buffers. OnNoiseUpdate uploads the scaled noise data and resizes each
 * filter buffer only when its count changes. It rebuilds the results buffer only on the first call
 * or when the size changes. Dispose also frees the extra DW buffer.
 */
using System.Runtime.InteropServices;
using Unity.Mathematics;
using UnityEngine;
using static NoiseDataContainer;

public class ComputeGPUNoiseDataNaive : ComputeGPUNoiseBase
{
    ComputeBuffer _dwFilterBuffer;

    public ComputeGPUNoiseDataNaive(NoiseDataContainer ndc, bool optimized = true)
        : base("ComputeShaders/ComputeNoise", ndc, optimized)
    {
        // The kernel is fixed here for the object's lifetime, which is why bindings made once stay
        // valid.
        _kernelIndex = _computeNoiseShader.FindKernel("ComputeNoiseData");
        OnNoiseUpdate(ndc);
    }

    public ComputeGPUNoiseDataNaive(NoiseDataContainer ndc, NoiseToMaterial ntm, bool optimized = true)
        : base("ComputeShaders/ComputeNoise", ndc, ntm, optimized)
    {
        _kernelIndex = _computeNoiseShader.FindKernel("ComputeNoiseData");
        OnNoiseUpdate(ndc);
    }

    public override void OnNoiseUpdate(NoiseDataContainer ndc)
    {
        // Copy NoiseData struct so we can change some of the values to send to the ComputeBuffer.
        NoiseDataS noiseData = ndc.Data;
        // Scale is multiplied per axis by the resolution and w by 1; only this local copy is
        // changed.
        noiseData.Scale *= new float4(noiseData.Resolution, 1);

        UpdateNoiseDataBuffer(noiseData);

        #region NoiseFilter ComputeBuffer

        // Check if the buffers need creating/updating.
        if (_noiseFilterBuffer == null || _noiseFilterBuffer.count != (int)noiseData.NoiseFiltersCount)
        {
            _noiseFilterBuffer?.Dispose();
            // Unity rejects a zero-count buffer, so with no filters a one-element buffer is bound
            // and left without data.
            _noiseFilterBuffer = new ComputeBuffer(math.max(1, (int)noiseData.NoiseFiltersCount), Marshal.SizeOf(typeof(NoiseFilterS)));
        }

        _computeNoiseShader.SetBuffer(_kernelIndex, "_noiseFilterBuffer", _noiseFilterBuffer);

        if (noiseData.NoiseFiltersCount > 0) 
        {
            _noiseFilterBuffer.SetData(ndc.NoiseFilters);
        }


        // Check if the buffers need creating/updating.
        if (_dwFilterBuffer == null || _dwFilterBuffer.count != (int)noiseData.DWFiltersCount)
        {
            _dwFilterBuffer?.Dispose();
            _dwFilterBuffer = new ComputeBuffer(math.max(1, (int)noiseData.DWFiltersCount), Marshal.SizeOf(typeof(NoiseFilterS)));
            // Binding only when the buffer is recreated is enough because the kernel never
            // changes.
            _computeNoiseShader.SetBuffer(_kernelIndex, "_dwFilterBuffer", _dwFilterBuffer);
        }

        if (noiseData.DWFiltersCount > 0)
        {
            _dwFilterBuffer.SetData(ndc.DWFilters);
        }

        #endregion

        #region Results ComputeBuffer

        // This compares against the previous container, so the assignment has to come after it.
        bool resultsUpdated = UpdateResultsArray(ndc);
        _noiseDataContainer = ndc;
        if (ResultsBuffer == null || resultsUpdated)
            UpdateResultsBuffer();

        #endregion

        // Set resulting buffer in noise receiver.
        _noiseReceiver?.OnNoiseUpdate(ndc.Data);
    }

    public override void Dispose()
    {
        base.Dispose();
        _dwFilterBuffer?.Dispose();
        _dwFilterBuffer = null;
    }
}

/*
 * Loads a compute shader from Resources and keeps a single-element noise-data buffer and a results
 * buffer bound to the current kernel. It dispatches that kernel and reads the results back into
 * the CPU array. Subclasses choose _kernelIndex and call the update helpers from OnNoiseUpdate
 * before Compute is used.
 */
using System.Runtime.InteropServices;
using Unity.Mathematics;
using UnityEngine;

public abstract class ComputeGPUNoiseBase : ComputeNoiseBase
{
    protected readonly ComputeShader _computeNoiseShader;
    protected ComputeBuffer _noiseDataBuffer;
    protected ComputeBuffer _noiseFilterBuffer;
    protected int _kernelIndex;
    public ComputeBuffer ResultsBuffer { get; private set; }

    public ComputeGPUNoiseBase(string csName, NoiseDataContainer ndc, bool optimized) 
        : base(ndc, optimized)
    {
        _computeNoiseShader = Resources.Load<ComputeShader>(csName);
    }

    public ComputeGPUNoiseBase(string csName, NoiseDataContainer ndc, NoiseToMaterial ntm, bool optimized) 
        : base(ndc, ntm, optimized)
    {
        _computeNoiseShader = Resources.Load<ComputeShader>(csName);
    }

    public override void Compute()
    {
        // One thread group covers 512 elements, rounded up, so 1000 elements give 2 groups.
        int threadGroupCount = Mathf.CeilToInt(ResultsBuffer.count / 512f);
        _computeNoiseShader.Dispatch(_kernelIndex, threadGroupCount, 1, 1);
    }

    public override float[] GetResult()
    {
        // This readback blocks until the data arrives; _result matches the buffer's length because
        // UpdateResultsBuffer sizes the buffer from it.
        ResultsBuffer.GetData(_result);
        return _result;
    }

    protected void UpdateNoiseDataBuffer(NoiseDataS nd)
    {
        if (_noiseDataBuffer == null)
        {
            _noiseDataBuffer = new ComputeBuffer(1, Marshal.SizeOf(typeof(NoiseDataS)));
        }

        // The buffer is bound on every call because the kernel index may have changed since it was
        // created.
        _computeNoiseShader.SetBuffer(_kernelIndex, "_noiseDataBuffer", _noiseDataBuffer);

        _noiseDataBuffer.SetData(new NoiseDataS[] { nd });
    }

    protected void UpdateResultsBuffer()
    {
        if (_result.Length == 0)
        {
            Debug.LogWarning("Result array is empty. Cannot update GPU buffers.");
        }

        // The old buffer is released before it is replaced, and the receiver gets the GPU buffer
        // itself rather than the array.
        ResultsBuffer?.Dispose();
        ResultsBuffer = new ComputeBuffer(_result.Length, sizeof(float));
        _computeNoiseShader.SetBuffer(_kernelIndex, "_result", ResultsBuffer);
        _computeNoiseShader.SetInt("_size", ResultsBuffer.count);

        _noiseReceiver?.UpdateResultBuffer(ResultsBuffer);
    }

    public override void Dispose()
    {
        ResultsBuffer?.Dispose();
        ResultsBuffer = null;
        _noiseDataBuffer?.Dispose();
        _noiseDataBuffer = null;
        _noiseFilterBuffer?.Dispose();
        _noiseFilterBuffer = null;
    }
}

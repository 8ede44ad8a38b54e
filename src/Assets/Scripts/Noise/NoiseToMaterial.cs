using Unity.Burst;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Feeds noise settings and per-cell results to a material. _bufferOwned records whether
/// _resultsBuffer was created here. Only such buffers are disposed here; buffers passed in from
/// outside are never disposed by this class.
/// </summary>
public class NoiseToMaterial : MonoBehaviour
{
    [SerializeField] private Material _material;
    private ComputeBuffer _resultsBuffer;
    private bool _bufferOwned = false;

    public void OnNoiseUpdate(NoiseDataS nd)
    {
        // w is fixed at 1; only xyz carry the resolution.
        _material.SetVector("_resolution", new Vector4(nd.Resolution.x, nd.Resolution.y, nd.Resolution.z, 1));
        _material.SetInt("_dimensions", (int) nd.Dimensions);
    }

    public void OnNoiseUpdate(NoiseData nd)
    {
        _material.SetVector("_resolution", new Vector4(nd.Resolution.x, nd.Resolution.y, nd.Resolution.z, 1));
        _material.SetInt("_dimensions", (int) nd.Dimensions);
    }

    /// <summary>
    /// Updates the result buffer with a new ComputeBuffer.
    /// Disposes the previous buffer if it was owned by this instance.
    /// </summary>
    /// <param name="resultsBuffer">The new ComputeBuffer to assign.</param>
    public void UpdateResultBuffer(ComputeBuffer resultsBuffer)
    {
        // The old buffer is disposed only if this instance created it, and not when the same
        // buffer is passed in again.
        if (_bufferOwned && _resultsBuffer != resultsBuffer)
        {
            _resultsBuffer?.Dispose();
        }

        _resultsBuffer = resultsBuffer;
        _bufferOwned = false; // External buffer, not owned by this instance
        _material.SetBuffer("_result", _resultsBuffer);
    }

    /// <summary>
    /// Updates the result buffer with a managed float array.
    /// If the buffer gets invalidated or when the buffer does not match the dimensions of array, we recreate the buffer, otherwise update the _results buffer with the new values
    /// </summary>
    /// <param name="resultsArray">The managed float array containing result data.</param>
    public void UpdateResultBuffer(float[] resultsArray)
    {
        // A null or empty array returns early and leaves the current buffer and binding as they
        // were.
        if (resultsArray == null || resultsArray.Length == 0)
        {
            Debug.LogWarning("Results array is null or empty. Cannot update result buffer.");
            return;
        }
        
        // !_bufferOwned forces a new buffer, so array data is never written into a buffer supplied
        // by a caller.
        if (_resultsBuffer == null || !_resultsBuffer.IsValid() || resultsArray.Length != _resultsBuffer.count || !_bufferOwned)
        {
            // Dispose existing buffer if we own it
            if (_bufferOwned)
            {
                _resultsBuffer?.Dispose();
            }

            _bufferOwned = true;
            _resultsBuffer = new ComputeBuffer(resultsArray.Length, sizeof(float));
            // Binding happens only on recreation. A reused buffer keeps its binding and just
            // receives new data.
            _material.SetBuffer("_result", _resultsBuffer);
        }

        _resultsBuffer.SetData(resultsArray);
    }

    /// <summary>
    /// Updates the result buffer with a NativeArray (low-level memory container).
    /// If the buffer gets invalidated or when the buffer does not match the dimensions of array, we recreate the buffer, otherwise update the _results buffer with the new values
    /// </summary>
    /// <param name="resultsArray">The NativeArray containing result data.</param>
    public void UpdateResultBuffer(NativeArray<float> resultsArray)
    {
        if (!resultsArray.IsCreated || resultsArray.Length == 0)
        {
            Debug.LogWarning("NativeArray aint proper!");
            return;
        }

        if (_resultsBuffer == null || !_resultsBuffer.IsValid() || resultsArray.Length != _resultsBuffer.count ||
            !_bufferOwned)
        {
            // Dispose existing buffer if we own it
            if (_bufferOwned)
            {
                _resultsBuffer?.Dispose();
            }

            _bufferOwned = true;
            _resultsBuffer = new ComputeBuffer(resultsArray.Length, sizeof(float));
            _material.SetBuffer("_result", _resultsBuffer);
        }

        _resultsBuffer.SetData(resultsArray);
    }

    public void OnDestroy()
    {
        if (_bufferOwned)
        {
            _resultsBuffer?.Dispose();
        }
    }
}

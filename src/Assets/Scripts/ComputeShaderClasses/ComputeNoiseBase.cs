/*
 * Holds the state shared by the CPU and GPU noise computers: the current noise container, the
 * result array and an optional receiver. UpdateResultsArray reallocates the array only when the
 * dimension count or resolution differs from the stored container. It reports whether it did, so
 * subclasses know when to rebuild dependent buffers.
 */
using System;
using Unity.Mathematics;

public abstract class ComputeNoiseBase
{
    public bool Optimized { get; set; }
    public bool ComputeParallel { get; set; }

    protected NoiseDataContainer _noiseDataContainer;
    protected float[] _result;
    protected NoiseToMaterial _noiseReceiver;

    public ComputeNoiseBase(NoiseDataContainer ndc, bool optimized)
    {
        Optimized = optimized;
        _noiseDataContainer = ndc;
    }

    public ComputeNoiseBase(NoiseDataContainer ndc, NoiseToMaterial ntm, bool optimized)
    {
        _noiseDataContainer = ndc;
        _noiseReceiver = ntm;
        Optimized = optimized;
    }

    public abstract void Compute();
    public abstract void OnNoiseUpdate(NoiseDataContainer ndc);

    public virtual float[] GetResult()
    {
        return _result;
    }

    protected bool UpdateResultsArray(NoiseDataContainer ndc)
    {
        // A null array forces allocation, which covers the first call even though the constructor
        // already stored the same container.
        if (_result != null && _noiseDataContainer.Data.Dimensions == ndc.Data.Dimensions &&
            _noiseDataContainer.Data.Resolution.Equals(ndc.Data.Resolution))
        {
            return false;
        }

        uint3 size = ndc.Data.Resolution;
        uint dimensions = ndc.Data.Dimensions;
        // The size follows the dimension count: resolution (64,32,8) gives 64 for 1, 2048 for 2,
        // and 16384 for 3 or any higher value.
        switch(dimensions)
        {
            case 0:
                break;
            case 1:
                _result = new float[size.x];
                break;
            case 2:
                _result = new float[size.x * size.y];
                break;
            default:
                _result = new float[size.x * size.y * size.z];
                break;
        }
        
        return true;
    }

    public abstract void Dispose();
}

/*
 * Tests the noise computers: the C#, Burst, job and GPU variants built from a NoiseData's structs,
 * and the hand-off of their results to a material. Each test sets up a NoiseData through Noise,
 * runs a computer through Compute, and compares maps between variants, checks their lengths
 * against the resolution, checks the shader buffers the GPU set-up fills, or checks the map
 * against the math of each filter setting. Exact equality is used where the variants must agree,
 * and the Near comparer is used where expected values are recomputed in floats.
 */
using System;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

public class NoiseComputationTests
{
    /// <summary>
    /// Resolution is set on x, y and z with w at 1, and Dimensions chooses how many axes the map
    /// spans.
    /// </summary>
    private static NoiseData Noise(int dimensions = 2, int resolution = 16)
    {
        // Reading Play.UI runs Play's static set-up, which points the data folder at a temp path
        // and loads the scene before any noise is built.
        _ = Play.UI;
        var noise = new NoiseData { Dimensions = dimensions };
        noise.Resolution = new int4(resolution, resolution, resolution, 1);
        return noise;
    }

    private static float[] Compute(NoiseData noise, Func<NoiseDataContainer, ComputeNoiseBase> create)
    {
        var computer = create(noise.GetNoiseDataStructs());
        computer.Compute();
        // The result is cloned so that the returned array can still be used after Dispose below.
        float[] result = (float[])computer.GetResult().Clone();
        computer.Dispose();
        return result;
    }

    private static float[] Compute(NoiseData noise, bool useUnityNoise = false) =>
        Compute(noise, ndc => new ComputeCPUNoiseData(ndc) { UseUnityNoise = useUnityNoise });

    /// <summary>
    /// The material is read from a private field through reflection, so the tests can inspect what
    /// the computers bind to it.
    /// </summary>
    private static Material QuadMaterial(NoiseToMaterial noiseToMaterial) =>
        (Material)typeof(NoiseToMaterial).GetField("_material", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .GetValue(noiseToMaterial);

    [Fact]
    public void CSharpComputesAVaryingMapTheSameSequentiallyAndInParallel()
    {
        var noise = Noise();
        float[] map = Compute(noise);

        // A 2D map at resolution 16 holds 16 × 16 = 256 values.
        Assert.Equal(16 * 16, map.Length);
        Assert.True(map.Max() - map.Min() > 0.1f);
        // The default normalisation keeps every value in [0, 1].
        Assert.All(map, v => Assert.InRange(v, 0f, 1f));
        Assert.Equal(map, Compute(noise, ndc => new ComputeCPUNoiseData(ndc) { ComputeParallel = true }));
        Assert.Equal(map, Compute(noise, ndc => new ComputeCPUNoiseDataBurst(ndc) { ComputeParallel = true }));
        // Rebuilding through OnNoiseUpdate with the same structs must give the same map.
        Assert.Equal(map, Compute(noise, ndc => { var again = new ComputeCPUNoiseData(ndc); again.OnNoiseUpdate(ndc); return again; }));
    }

    [Fact]
    public void JobsComputeTheSameMapAsCSharp()
    {
        // This is a 3D map with 8 per axis, so 512 values, using Cell noise.
        var noise = Noise(3, 8);
        noise.NoiseFilters[0].NoiseType = ENoiseType.Cell;
        float[] map = Compute(noise);

        Assert.Equal(map, Compute(noise, ndc => new ComputeCPUNoiseJobs(ndc) { UseUnityNoise = false }));
        Assert.Equal(map, Compute(noise, ndc => { var again = new ComputeCPUNoiseJobs(ndc) { UseUnityNoise = false }; again.OnNoiseUpdate(ndc); return again; }));
        Assert.Equal(map, Compute(noise, ndc => new ComputeCPUNoiseJobsBurst(ndc) { UseUnityNoise = false, ComputeParallel = true }));
        // Unity's noise functions give a different map, so they are compared with the C# computer
        // that also uses them.
        Assert.Equal(Compute(noise, true), Compute(noise, ndc => new ComputeCPUNoiseJobs(ndc) { UseUnityNoise = true, ComputeParallel = true }));
    }

    [Fact]
    public void GpuSetUpFillsTheShadersBuffersAndDispatchesOneGroupPer512Values()
    {
        // 10 per axis in 3D gives 1000 values, and 1000 / 512 rounded up is the 2 groups expected
        // below.
        var noise = Noise(3, 10);
        noise.DWFilters.Add(new NoiseFilter(noise) { Seed = 7 });
        var shader = Resources.Load<ComputeShader>("ComputeShaders/ComputeNoiseOpt");
        var gpu = new ComputeGPUNoiseData(noise.GetNoiseDataStructs());
        int kernel = shader.FindKernel("ComputeNoiseData3D");

        gpu.Compute();

        Assert.Equal((kernel, 2, 1, 1), shader.LastDispatch);
        Assert.Equal(1000, shader.GetBuffer(kernel, "_result").count);
        Assert.Equal(1000, shader.GetInt("_size"));
        var filters = new NoiseFilterS[2];
        shader.GetBuffer(kernel, "_noiseFilterBuffer").GetData(filters);
        // The optimised shader's filter buffer holds two entries, the seeded domain-warp filter
        // and the default filter, with seeds read back as 7 and then 0.
        Assert.Equal(new uint[] { 7, 0 }, filters.Select(f => f.Seed));
        var data = new NoiseDataS[1];
        shader.GetBuffer(kernel, "_noiseDataBuffer").GetData(data);
        Assert.Equal(new float4(10, 10, 10, 1), data[0].Scale);
        Assert.Equal(new float[1000], gpu.GetResult()); // no shader runs here

        var naiveShader = Resources.Load<ComputeShader>("ComputeShaders/ComputeNoise");
        var naive = new ComputeGPUNoiseDataNaive(noise.GetNoiseDataStructs());
        naive.Compute();
        int naiveKernel = naiveShader.FindKernel("ComputeNoiseData");
        Assert.Equal((naiveKernel, 2, 1, 1), naiveShader.LastDispatch);
        // The naive shader keeps the noise filter and the domain-warp filter in separate buffers
        // of one entry each.
        Assert.Equal(1, naiveShader.GetBuffer(naiveKernel, "_noiseFilterBuffer").count);
        Assert.Equal(1, naiveShader.GetBuffer(naiveKernel, "_dwFilterBuffer").count);
        gpu.Dispose();
        naive.Dispose();
    }

    [Fact]
    public void MeshUpdateHandsTheResultsToTheQuadsMaterial()
    {
        var noiseToMaterial = UnityEngine.Object.FindAnyObjectByType<NoiseToMaterial>();
        var material = QuadMaterial(noiseToMaterial);
        var noise = Noise(2, 8);
        // Given the scene's NoiseToMaterial, the computer passes its results and sizes on to the
        // quad's material.
        var cpu = new ComputeCPUNoiseJobsBurst(noise.GetNoiseDataStructs(), noiseToMaterial);
        cpu.Compute();

        // 8 × 8 = 64 values in 2D.
        var values = new float[64];
        material.GetBuffer("_result").GetData(values);
        Assert.Equal(cpu.GetResult(), values);
        // The resolution vector holds all four components even for a 2D map.
        Assert.Equal(new Vector4(8, 8, 8, 1), material.GetVector("_resolution"));
        Assert.Equal(2, material.GetInt("_dimensions"));
        cpu.Dispose();

        var gpu = new ComputeGPUNoiseData(noise.GetNoiseDataStructs(), noiseToMaterial);
        // The GPU computer binds its own results buffer to the material directly.
        Assert.Same(gpu.ResultsBuffer, material.GetBuffer("_result"));
        noiseToMaterial.OnDestroy();
        // The buffer stays valid after the material side is torn down, because the computer still
        // holds it until Dispose.
        Assert.True(gpu.ResultsBuffer.IsValid());
        gpu.Dispose();
    }

    /// <summary>
    /// The count is 9 to the power of the dimensions, but 4D also gives 729 because Noise sets w to
    /// 1, so 9 × 9 × 9 × 1 = 729.
    /// </summary>
    [Theory]
    [InlineData(1, 9)]
    [InlineData(2, 81)]
    [InlineData(3, 729)]
    [InlineData(4, 729)]
    public void TheMapHoldsAValueForEachPointOfTheResolution(int dimensions, int count)
    {
        var noise = Noise(dimensions, 9);
        Assert.Equal(count, Compute(noise).Length);
        Assert.Equal(count, Compute(noise, ndc => new ComputeCPUNoiseJobs(ndc)).Length);
        Assert.Equal(count, Compute(noise, ndc => new ComputeGPUNoiseData(ndc)).Length);
    }

    [Fact]
    public void AfterAnUpdateTheNextComputeFillsAMapOfTheNewSize()
    {
        var noise = Noise(2, 8);
        // Every computer starts from the same 2D noise at 8 and is then resized in place.
        var computers = new ComputeNoiseBase[]
        {
            new ComputeCPUNoiseData(noise.GetNoiseDataStructs()), new ComputeCPUNoiseJobs(noise.GetNoiseDataStructs()),
            new ComputeGPUNoiseData(noise.GetNoiseDataStructs()), new ComputeGPUNoiseDataNaive(noise.GetNoiseDataStructs()),
        };
        foreach (var computer in computers)
        {
            // The sizes shrink, grow and repeat, so each Compute after OnNoiseUpdate must size its
            // map to the latest structs.
            foreach (var (dimensions, resolution, count) in new[] { (3, 4, 64), (2, 8, 64), (1, 5, 5), (2, 8, 64), (2, 3, 9) })
            {
                noise.Dimensions = dimensions;
                noise.Resolution = new int4(resolution, resolution, resolution, 1);
                computer.OnNoiseUpdate(noise.GetNoiseDataStructs());
                computer.Compute();
                Assert.Equal(count, computer.GetResult().Length);
            }
            computer.Dispose();
        }
    }

    [Fact]
    public void EachFilterSettingChangesTheMap()
    {
        var noise = Noise();
        var filter = noise.NoiseFilters[0];
        // seen keeps every map so far, so each change must give a map unlike all earlier ones and
        // not only the previous one.
        var seen = new System.Collections.Generic.List<float[]> { Compute(noise) };
        void Changes(Action change, bool useUnityNoise = false)
        {
            change();
            float[] map = Compute(noise, useUnityNoise);
            Assert.DoesNotContain(seen, m => m.SequenceEqual(map));
            seen.Add(map);
        }

        Changes(() => noise.Seed = 3);
        Changes(() => noise.Offset = new float4(2, 0, 0, 0));
        Changes(() => noise.Scale = new float4(2, 2, 2, 2));
        Changes(() => filter.Seed = 5);
        Changes(() => filter.Offset = new float4(0, 1, 0, 0));
        Changes(() => filter.Scale = new float4(3, 1, 1, 1));
        Changes(() => filter.Frequency = 3);
        Changes(() => filter.Octaves = 1);
        Changes(() => filter.Octaves = 3);
        Changes(() => filter.Persistance = 0.9f);
        Changes(() => filter.Lacunarity = 3);
        Changes(() => filter.NoiseType = ENoiseType.Simplex);
        Changes(() => filter.NoiseType = ENoiseType.Cell);
        Changes(() => filter.CellReturnType = ECellReturnType.Tile);
        Changes(() => filter.CellReturnType = ECellReturnType.Distance2);
        Changes(() => filter.Jitter = 0.2f);
        // Nothing is changed here; only the switch to Unity's noise functions has to alter the
        // map.
        Changes(() => { }, useUnityNoise: true);
    }

    [Fact]
    public void FiltersAddOrMultiplyAndDomainWarpMovesThePosition()
    {
        var noise = Noise();
        // Without normalisation the raw filter outputs can be combined and compared by hand.
        noise.Normalize = ENormalize.None;
        float[] a = Compute(noise);
        noise.NoiseFilters[0].Seed = 9;
        float[] b = Compute(noise);
        noise.NoiseFilters[0].Seed = 0;
        noise.NoiseFilters.Add(new NoiseFilter(noise) { Seed = 9 });
        // An additive second filter with seed 9 makes each value the sum of the two single-filter
        // maps.
        Assert.Equal(a.Zip(b, (x, y) => x + y), Compute(noise), new Near());
        noise.NoiseFilters[1].ApplicationType = ENoiseApplication.Multiplicative;
        // When multiplicative, the second filter's value times the first is added to it, so 0.5
        // with 0.2 gives 0.5 + 0.1 = 0.6.
        Assert.Equal(a.Zip(b, (x, y) => x + x * y), Compute(noise), new Near());

        noise.NoiseFilters.RemoveAt(1);
        noise.DWFilters.Add(new NoiseFilter(noise) { Amplitude = 0 });
        // A domain warp with amplitude 0 leaves every sampled position where it was, so the map is
        // identical.
        Assert.Equal(a, Compute(noise));
        noise.DWFilters[0].Amplitude = 1;
        Assert.NotEqual(a, Compute(noise));
    }

    [Fact]
    public void PostProcessOfTheFilterAndOfTheNoise()
    {
        var noise = Noise();
        noise.Normalize = ENormalize.None;
        var filter = noise.NoiseFilters[0];
        float[] plain = Compute(noise);
        // Negative values have to be present, or the ridged and invert checks could not tell the
        // transforms apart.
        Assert.Contains(plain, v => v < 0);

        filter.Normalize01 = true;
        // Normalize01 maps [-1, 1] to [0, 1], so -0.4 becomes 0.3.
        Assert.Equal(plain.Select(v => v * .5f + .5f), Compute(noise), new Near());
        filter.Normalize01 = false;
        filter.Ridged = true;
        // Ridged gives 2|v| - 1, so -0.25 becomes -0.5, and the filter's Invert below flips that
        // to 1 - 2|v|.
        Assert.Equal(plain.Select(v => 2 * Math.Abs(v) - 1), Compute(noise), new Near());
        filter.Invert = true;
        Assert.Equal(plain.Select(v => 1 - 2 * Math.Abs(v)), Compute(noise), new Near());
        filter.Ridged = filter.Invert = false;
        filter.UsePowerFunction = true;
        filter.PowAmount = 2;
        // The filter's power is applied in [0, 1] and mapped back, so 0 becomes 2 × 0.25 - 1 =
        // -0.5.
        Assert.Equal(plain.Select(v => 2 * MathF.Pow(v * .5f + .5f, 2) - 1), Compute(noise), new Near());
        filter.UsePowerFunction = false;

        noise.Invert = true;
        // Inverting the whole noise negates the raw value, unlike the filter's invert of the
        // ridged value.
        Assert.Equal(plain.Select(v => -v), Compute(noise), new Near());
        noise.Invert = false;
        noise.Ridged = true;
        Assert.Equal(plain.Select(v => 2 * Math.Abs(v) - 1), Compute(noise), new Near());
        noise.Ridged = false;
        noise.UsePowerFunction = true;
        noise.PowAmount = 3;
        // The noise's power works on the raw value, so 3 cubes it, and -0.5 becomes -0.125.
        Assert.Equal(plain.Select(v => v * v * v), Compute(noise), new Near());
        noise.UsePowerFunction = false;
        noise.NoiseFilters[0].Amplitude = 0.5f;
        // Amplitude 0.5 on the only filter halves each value.
        Assert.Equal(plain.Select(v => v * .5f), Compute(noise), new Near());
        noise.Normalize = ENormalize.ZeroToOne;
        // With amplitude still 0.5, ZeroToOne is expected to give v × 0.5 + 0.5.
        Assert.Equal(plain.Select(v => v * .5f + .5f), Compute(noise), new Near());
    }

    /// <summary>
    /// Compares floats within 1e-4; the constant hash puts every value in one bucket, so Equals
    /// alone decides.
    /// </summary>
    private class Near : System.Collections.Generic.IEqualityComparer<float>
    {
        public bool Equals(float x, float y) => Math.Abs(x - y) < 1e-4f;
        public int GetHashCode(float obj) => 0;
    }
}

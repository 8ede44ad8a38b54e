/*
 * Tests drive the benchmark panel with typed commands and reach BenchmarkUI's private fields and
 * methods through reflection. They check which noise computer each compute mode and toggle builds,
 * and the result label and JSON file name that follow from the settings. They also cover the sweep
 * over four dimensions of nine resolutions each, the move to the next setting in a long run,
 * loading a noise for preview, and that every mode and setting combination gets its own file name.
 * Running and LastResult read state back from the printed screen and the panel's labels.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine.UIElements;
using Xunit;

public class BenchmarkTests
{
    /// <summary>
    /// Looks up the one private instance member of BenchmarkUI with this name on the live panel: a
    /// field is read, and a method is invoked with args and its return value passed back. Two
    /// members sharing the name would make Single throw.
    /// </summary>
    private static object Private(string name, params object[] args)
    {
        var member = typeof(BenchmarkUI).GetMember(name, BindingFlags.Instance | BindingFlags.NonPublic).Single();
        return member is FieldInfo field ? field.GetValue(Play.UI.BenchmarkUI) : ((MethodInfo)member).Invoke(Play.UI.BenchmarkUI, args);
    }

    /// <summary>
    /// A benchmark counts as running while the printed screen shows a Stop Benchmark button.
    /// </summary>
    private static bool Running => Play.Screen.Contains("Button \"Stop Benchmark\"");

    /// <summary>
    /// The newest result is taken to be the last Label in screen order under the benchmark panel.
    /// </summary>
    private static string LastResult(BenchmarkUI benchmark) =>
        PanelRenderer.InScreenOrder(benchmark).OfType<Label>().Last().text;

    /// <summary>
    /// Each row gives the mode, its Burst Compiled or Optimized toggle, mesh update, the computer
    /// class expected and the result name. For example, GPU with both toggles true gives
    /// Default-GPU_with_mesh_Burst Compiled.json, while CPU_CSharp with mesh and not optimized
    /// gives Default-CPU_CSharp_with_mesh.json.
    /// </summary>
    [Theory]
    [InlineData("GPU", true, true, typeof(ComputeGPUNoiseData), "Default-GPU_with_mesh_Burst Compiled.json")]
    [InlineData("GPU", false, false, typeof(ComputeGPUNoiseDataNaive), "Default-GPU.json")]
    [InlineData("CPU_UsingJobsSystem", true, false, typeof(ComputeCPUNoiseJobsBurst), "Default-CPU_UsingJobsSystem_Burst Compiled.json")]
    [InlineData("CPU_UsingJobsSystem", false, true, typeof(ComputeCPUNoiseJobs), "Default-CPU_UsingJobsSystem_with_mesh.json")]
    [InlineData("CPU_CSharp", true, false, typeof(ComputeCPUNoiseDataBurst), "Default-CPU_CSharp_Optimized.json")]
    [InlineData("CPU_CSharp", false, true, typeof(ComputeCPUNoiseData), "Default-CPU_CSharp_with_mesh.json")]
    public void ComputeOnceBuildsTheModesClassAndAddsAResult(string mode, bool optimized, bool mesh, Type computer, string name)
    {
        var benchmark = Play.ShowBenchmark();
        // CPU_CSharp labels its speed toggle Optimized and the other modes label it Burst
        // Compiled, so the command is built to match the mode.
        Play.Run($"set Compute mode = {mode}", "set Use Unity noise functions = false", "set Multi-threaded = false", "set With Return Results = false",
            $"set {(mode == "CPU_CSharp" ? "Optimized" : "Burst Compiled")} = {optimized}", $"set With mesh update = {mesh}",
            "click Compute Once");

        var built = Private("_noiseComputer");
        Assert.IsType(computer, built);
        // Only the CPU computers have UseUnityNoise; for any other computer the expression is
        // false, so the assertion still holds.
        Assert.False(built is ComputeCPUNoiseData cs ? cs.UseUnityNoise : built is ComputeCPUNoiseDataJobsBase jobs && jobs.UseUnityNoise);
        Assert.False(((ComputeNoiseBase)built).ComputeParallel);
        // One Compute Once on the default noise reports 2D at resolution 128 and a single render.
        Assert.StartsWith($"{name}\nDimensions = 2D; Resolution = 128\nNumber of renders = 1\nTime taken = ", LastResult(benchmark));
        Assert.False(Running);
    }

    [Fact]
    public void ASmallBenchmarkSweepsTheDimensionsAndResolutionsAndWritesAFile()
    {
        var benchmark = Play.ShowBenchmark();
        int labels = PanelRenderer.InScreenOrder(benchmark).OfType<Label>().Count();
        Play.Run("set Compute mode = GPU", "set With mesh update = true", "set Burst Compiled = true",
            "set With Return Results = true", "set Duration of benchmark = 1", "click Start Small Benchmark (1s)");
        Assert.False(Play.UI.CurrentNoiseData.enabledSelf);
        // Polls at most 120 times with half a second each, about a minute, until the Stop button
        // is gone.
        for (int i = 0; i < 120 && Running; i++) Scene.Wait(0.5f);

        Assert.True(Play.UI.CurrentNoiseData.enabledSelf);
        var file = Path.Combine(Play.DataFolder, "BenchmarkData", "Default-GPU_with_mesh_Burst Compiled_with_return.json");
        var results = JObject.Parse(File.ReadAllText(file));
        Assert.Equal(new[] { "1D", "2D", "3D", "4D" }, results.Properties().Select(p => p.Name));
        // Each dimension has nine resolutions, so the 1D keys run from 2 to 32768000 and 4D also
        // has 9 entries.
        Assert.Equal(new[] { "2", "64", "512", "4096", "32768", "262144", "2097152", "16777216", "32768000" },
            ((JObject)results["1D"]).Properties().Select(p => p.Name));
        Assert.Equal(9, ((JObject)results["4D"]).Count);
        // With a duration of 1, the 3D entry at 320 is expected to have taken more than 1 second.
        Assert.True((float)results["3D"]["320"]["time_taken"] > 1);
        // Four dimensions times nine resolutions adds 36 result labels to those counted before the
        // run.
        Assert.Equal(labels + 36, PanelRenderer.InScreenOrder(benchmark).OfType<Label>().Count());
    }

    [Fact]
    public void ALongBenchmarkMovesToTheNextSettingAndStops()
    {
        Play.ShowBenchmark();
        Play.Run("set Duration of benchmark = 1", "click Start Long Benchmark");
        // The long run starts from the setting without return results. Once Default-GPU.json
        // exists, the toggle has moved on to True, which is the next setting.
        Assert.Contains("Toggle \"With Return Results\" = False", Play.Screen);
        string firstSetting = Path.Combine(Play.DataFolder, "BenchmarkData", "Default-GPU.json");
        for (int i = 0; i < 120 && !File.Exists(firstSetting); i++) Scene.Wait(0.5f);

        Assert.True(File.Exists(firstSetting));
        Assert.Contains("Toggle \"With Return Results\" = True", Play.Screen);
        Assert.True(Running);
        Play.Run("click Stop Benchmark");
        Assert.False(Running);
        Assert.True(Play.UI.CurrentNoiseData.enabledSelf);
    }

    [Fact]
    public void ANoiseLoadedIntoTheBenchmarkOpensInTheEditorAndPreviewsInThePanel()
    {
        Play.ShowBenchmark();
        var before = Private("_noiseData");
        Assert.Contains("Button \"Selected Noise: Default\"", Play.Screen);
        // The Benchmark button is tinted grey while the benchmark panel is shown.
        Assert.Equal(new UnityEngine.Color(0.3f, 0.3f, 0.3f), MainButtons.Instance.BenchmarkBtn.style.backgroundColor.value);
        Play.Run("click Preview", "click Load Noise", "click Default");

        var noise = (NoiseData)Private("_noiseData");
        Assert.NotSame(before, noise);
        var section = Play.Find<Foldout>("Noise Data").Children().First();
        // The preview is placed as the only child of the foldout's first child.
        Assert.Same(noise.NoisePreview, section.Children().Single());
        Play.Run("click Noise Editor", "click Selected Noise: Default");
        Assert.Same(noise, Play.UI.CurrentNoiseData);
        Assert.True(Play.UI.LeftPanel.Contains(noise));
        Play.Run("click Close Preview", "click Benchmark");
        Assert.False(Play.UI.RightPanel.Contains(Play.UI.BenchmarkUI));
    }

    [Fact]
    public void StepsGoThroughTheResolutionsThenTheDimensions()
    {
        var benchmark = Play.ShowBenchmark();
        var noise = (NoiseData)Private("_noiseData");
        // Puts the noise back at 1D with resolution 2 before stepping.
        Private("ResetLongBenchmarkState");
        Assert.Equal((1, 2), (noise.Dimensions, noise.Resolution.x));
        // There are 36 steps because each dimension has 9 resolutions and the reset sets the
        // first. So 35 steps move and the 36th returns false. Steps 0 to 7 finish 1D at 32768000,
        // step 8 starts 2D at 2, and 3D ends on 320 at step 25.
        var steps = Enumerable.Range(0, 36).Select(_ => (benchmark.DimResSwitcher(0.1f), noise.Dimensions, noise.Resolution.x)).ToList();

        Assert.Equal((true, 1, 64), steps[0]);
        Assert.Equal((true, 1, 32768000), steps[7]);
        Assert.Equal((true, 2, 2), steps[8]);
        Assert.Equal((true, 2, 22), steps[10]);
        Assert.Equal((true, 3, 320), steps[25]);
        Assert.Equal((true, 4, 2), steps[26]);
        Assert.Equal((false, 4, 320), steps[35]);
        Private("ResetLongBenchmarkState");
        // After the reset, a step given 2.5 instead of 0.1 skips the rest of 1D and lands on 2D at
        // 2.
        Assert.True(benchmark.DimResSwitcher(2.5f));
        Assert.Equal((2, 2), (noise.Dimensions, noise.Resolution.x));
    }

    [Fact]
    public void EachSettingAndModeHasItsOwnFileName()
    {
        var benchmark = Play.ShowBenchmark();
        Play.Run("set Compute mode = GPU");
        var names = new System.Collections.Generic.List<string>();
        var setting = typeof(BenchmarkUI).GetField("_currentBenchSetting", BindingFlags.Instance | BindingFlags.NonPublic);
        do
        {
            // The setting index goes back to -1 before each mode is walked, and each switcher is
            // called until it returns false.
            setting.SetValue(benchmark, -1);
            while ((bool)Private("ComputeSettingsSwitcher")) names.Add(benchmark.GetBenchmarkName());
        } while ((bool)Private("ComputeModeSwitcher"));

        // The walk gives 72 names in all with none repeated, and it ends in CPU_CSharp, whose
        // toggle is labelled Optimized.
        Assert.Equal(32 + 32 + 8, names.Count);
        Assert.Equal(names.Count, names.Distinct().Count());
        Assert.Contains("Default-CPU_UsingJobsSystem_unity_noise_with_mesh_Burst Compiled_with_return_multi_threaded.json", names);
        Assert.Contains("Default-CPU_CSharp_with_mesh_Optimized_with_return.json", names);
        Assert.Equal(EComputeMode.CPU_CSharp, benchmark.ComputeMode);
        Assert.Contains("Toggle \"Optimized\"", Play.Screen);
    }
}

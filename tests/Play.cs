using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The program as the example starts it, on an empty data folder. UIManager, MainButtons and BenchmarkUI
/// are singletons, as in Unity where each play starts afresh, so the tests share one started program.
/// </summary>
public static class Play
{
    /// <summary>
    /// A fresh folder per run keeps saves from earlier runs out of the loader.
    /// </summary>
    public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "noisetool-tests-" + Guid.NewGuid());

    static Play()
    {
        // This must come before Scene.Load, so the program picks up this folder as its data path.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataFolder);
        Scene.Load();
    }

    public static UIManager UI => UIManager.Instance;

    public static string Screen => PanelRenderer.Print(Scene.Document.rootVisualElement);

    /// <summary>Runs typed commands, each followed by a frame, as the example does.</summary>
    public static void Run(params string[] commands)
    {
        foreach (var command in commands) Scene.Run(command);
    }

    /// <summary>A new Default noise in the editor, picked from the loader as a user would.</summary>
    public static NoiseData FreshNoise()
    {
        // The editor button is clicked only when the editor isn't already showing.
        if (!UI.LeftPanel.Contains(UI.CurrentNoiseData)) Run("click Noise Editor");
        Run("click Load", "click Default");
        return UI.CurrentNoiseData;
    }

    /// <summary>The benchmark panel, freshly shown for a new Default noise.</summary>
    public static BenchmarkUI ShowBenchmark()
    {
        // The Benchmark button toggles the panel, so an open one is closed before being reopened.
        if (UI.RightPanel.Contains(UI.BenchmarkUI)) Run("click Benchmark");
        FreshNoise();
        Run("click Benchmark");
        return UI.BenchmarkUI;
    }

    public static Material PreviewMaterial => Resources.Load<CustomRenderTexture>("Materials/NoisePreview").material;

    public static T[] Buffer<T>(Material material, string name)
    {
        var buffer = material.GetBuffer(name);
        var data = new T[buffer.count];
        buffer.GetData(data);
        return data;
    }

    /// <summary>The n-th element of this type with this text or label, on screen or under another root.</summary>
    public static T Find<T>(string caption, int n = 1, VisualElement root = null) where T : VisualElement =>
        PanelRenderer.InScreenOrder(root ?? Scene.Document.rootVisualElement).OfType<T>()
            .Where(e => PanelRenderer.Caption(e) == caption).ElementAt(n - 1);

    /// <summary>A fresh start of the example program on this data folder, fed these commands; what it printed.</summary>
    public static string Restart(string dataFolder, params string[] commands)
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            Environment = { ["UNITY_PERSISTENT_DATA_PATH"] = dataFolder },
        };
        using var example = Process.Start(start);
        // Closing input ends the command stream so the program can exit.
        example.StandardInput.Write(string.Join("\n", commands) + "\n");
        example.StandardInput.Close();
        // Output is read to the end before waiting, so a full output pipe can't block the exit.
        string output = example.StandardOutput.ReadToEnd();
        example.WaitForExit();
        Assert.Equal(0, example.ExitCode);
        return output;
    }
}

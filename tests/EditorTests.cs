/*
 * Tests edit a fresh noise through typed commands, then read the result back three ways: from the
 * printed screen, from the NoiseData and filter objects, and from the structs in the preview
 * material's buffers. They cover filter ordering, enabling and folding, and how the dimension
 * count chooses the resolution, scale and offset field types and bounds the resolution. They also
 * cover saving and reloading JSON files under the data folder across restarts, and the preview in
 * the right panel.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Unity.Mathematics;
using UnityEngine.UIElements;
using Xunit;

public class EditorTests
{
    [Fact]
    public void AChangeMarksTheTitleAndReachesThePreview()
    {
        Play.FreshNoise();
        // An @n picks the n-th enabled field with that label on screen, so the @2 commands reach a
        // field further down, such as a filter's.
        Play.Run("set Seed = 12", "set Invert Noise = true", "set Ridged Noise = true", "set Normalize = None",
            "set Use Power Function = true @2", "set Pow Amount = 3", "set Seed = -4 @2");

        Assert.Contains("Label \"Noise Data: Default*\"", Play.Screen);
        // The preview material's buffer holds one NoiseDataS for the noise being edited.
        var data = Play.Buffer<NoiseDataS>(Play.PreviewMaterial, "_noiseDataBuffer").Single();
        Assert.Equal((12u, 1u, 1u, 0u, 1u, 3f), (data.Seed, data.Invert, data.Ridged, data.Normalize, data.UsePowerFunction, data.PowAmount));
        // A -4 in the second Seed field comes out as 0 in the filter buffer. A later -3 in the
        // first Seed field leaves the noise's Seed at 0 rather than 12.
        Assert.Equal(0u, Play.Buffer<NoiseFilterS>(Play.PreviewMaterial, "_noiseFilterBuffer").Single().Seed);
        Play.Run("set Seed = -3", "set Use Power Function = false @2");
        Assert.Equal(0, Play.UI.CurrentNoiseData.Seed);
        // Turning the power function off removes the Pow Amount field from the screen.
        Assert.DoesNotContain("Pow Amount", Play.Screen);
    }

    [Fact]
    public void TheFilterListAddsDisablesReordersDeletesAndFolds()
    {
        var noise = Play.FreshNoise();
        // The fresh noise has one filter and these clicks add two more. The noise's own Seed field
        // comes first, so @3 and @4 give the second and third filters seeds 2 and 3.
        Play.Run("click Add -- 1", "click Add -- 2", "set Seed = 2 @3", "set Seed = 3 @4");
        var (first, second, third) = (noise.NoiseFilters[0], noise.NoiseFilters[1], noise.NoiseFilters[2]);

        Play.Run("set Enabled = false", "set Enabled = false @2");
        // With the first two filters disabled, only the third, with seed 3, reaches the buffer.
        Assert.Equal(new uint[] { 3 }, Play.Buffer<NoiseFilterS>(Play.PreviewMaterial, "_noiseFilterBuffer").Select(f => f.Seed));
        // The top filter's Add/Multiply field is disabled and skipped, so @2 is the third
        // filter's. ↑ @3 then moves the third filter above the second.
        Play.Run("set Enabled = true", "set Enabled = true @2", "set Add/Multiply = Multiplicative @2", "click ↑ @3");
        Assert.Equal(new[] { first, third, second }, noise.NoiseFilters);
        Assert.Equal(ENoiseApplication.Multiplicative, third.ApplicationType);
        Play.Run("click ↑ @2");
        Assert.Equal(new[] { third, first, second }, noise.NoiseFilters);
        // A filter moved to the top becomes Additive and its Add/Multiply field is disabled. The
        // filter pushed down gets its field enabled again.
        Assert.Equal(ENoiseApplication.Additive, third.ApplicationType);
        Assert.False(third.ApplicationTypeField.enabledSelf);
        Assert.True(first.ApplicationTypeField.enabledSelf);
        Play.Run("click ↓");
        Assert.Equal(new[] { first, third, second }, noise.NoiseFilters);
        Play.Run("click ✖ @2");
        Assert.Equal(new[] { first, second }, noise.NoiseFilters);
        Assert.Contains("Button \"Add -- 2\"", Play.Screen);

        // The fold button's caption flips between ▼ and ▶, and the filter's display flips between
        // None and Flex.
        Play.Run("click ▼ Filter #2");
        Assert.Equal(DisplayStyle.None, second.style.display.value);
        Assert.Contains("Label \"▶ Filter #2\"", Play.Screen);
        Play.Run("click ▶ Filter #2");
        Assert.Equal(DisplayStyle.Flex, second.style.display.value);

        Play.Run("click Add -- 0", "click Add -- 1", "set Seed = 4 @4", "set Seed = 5 @5", "set Enabled = false @3");
        // Enabled @3 disables the new filter given seed 4, so only seed 5 is in _dwFilterBuffer
        // and the noise data counts 1.
        Assert.Equal(new uint[] { 5 }, Play.Buffer<NoiseFilterS>(Play.PreviewMaterial, "_dwFilterBuffer").Select(f => f.Seed));
        Assert.Equal(1u, Play.Buffer<NoiseDataS>(Play.PreviewMaterial, "_noiseDataBuffer").Single().DWFiltersCount);
    }

    [Fact]
    public void EachFilterSettingReachesTheFilter()
    {
        var noise = Play.FreshNoise();
        Play.Run("click Add -- 1", "set Noise Type = Cell @2");
        Assert.Contains("EnumField \"Cellular Type\"", Play.Screen);
        Play.Run("set Add/Multiply = Multiplicative", "set Cellular Type = Tile", "set Jitter = 0.5", "set Seed = -6 @3",
            "set Scale = 2,3 @3", "set Offset = 4,5 @3", "set Amplitude = 0.25 @2", "set Frequency = 3 @2", "set Octaves = 6 @2",
            "set Persistence = 0.75 @2", "set Lacunarity = 2.5 @2", "set Ridged = true @2", "set Invert = true @2",
            "set Normalize 0-1 = true @2", "set Use Power Function = true @2", "set Pow Amount = 4");

        // Seed -6 is stored as 0. A Scale of 2,3 fills z and w with 1, and an Offset of 4,5 fills
        // them with 0.
        var expected = new NoiseFilterS
        {
            ApplicationType = 1, NoiseType = 2, CellReturnType = 0, Jitter = 0.5f, Seed = 0, Scale = new float4(2, 3, 1, 1),
            Offset = new float4(4, 5, 0, 0), Amplitude = 0.25f, Frequency = 3, Octaves = 6, Persistance = 0.75f, Lacunarity = 2.5f,
            Ridged = 1, Invert = 1, Normalize01 = 1, UsePowerFunction = 1, PowAmount = 4,
        };
        Assert.Equal(expected, noise.NoiseFilters[1].GetNoiseFilterStruct());
        Assert.Equal(expected, Play.Buffer<NoiseFilterS>(Play.PreviewMaterial, "_noiseFilterBuffer")[1]);

        // Pow Amount and Cellular Type show only while the power function is on and the noise type
        // is Cell.
        Play.Run("set Use Power Function = false @2", "set Noise Type = Simplex @2");
        Assert.DoesNotContain("Pow Amount", Play.Screen);
        Assert.DoesNotContain("Cellular Type", Play.Screen);
    }

    [Theory]
    [InlineData(1, "IntegerField", "FloatField", "50", 50, 1, 128)]
    [InlineData(2, "Int2Field", "Vector2Field", "50,60", 50, 60, 128)]
    [InlineData(3, "Int3Field", "Vector3Field", "50,60,70", 50, 60, 70)]
    [InlineData(4, "Int4Field", "Vector4Field", "50,60,70,80", 50, 60, 70)]
    public void DimensionsChooseTheResolutionScaleAndOffsetFields(int dimensions, string resolutionField, string vectorField,
        string resolution, int x, int y, int z)
    {
        var noise = Play.FreshNoise();
        // The 1D row expects y to be 1, which this earlier set provides; z keeps 128.
        if (dimensions == 1) Play.Run("set Resolution = 1,1");
        Play.Run($"set Dimensions = {dimensions}", $"set Resolution = {resolution}");

        Assert.Equal(resolutionField, Play.Find<VisualElement>("Resolution").GetType().Name);
        foreach (var n in new[] { 1, 2 }) // the noise's and its filter's
        {
            Assert.Equal(vectorField, Play.Find<VisualElement>("Scale", n).GetType().Name);
            Assert.Equal(vectorField, Play.Find<VisualElement>("Offset", n).GetType().Name);
        }
        var data = noise.GetNoiseDataStructs().Data;
        Assert.Equal((dimensions, new uint3((uint)x, (uint)y, (uint)z)), ((int)data.Dimensions, data.Resolution));

        // With the Regular Length toggle on, Resolution becomes one SliderInt, and 33 sets x, y
        // and z while w is 1.
        Play.Run("set Regular Length (Square, Cube, Hiper-Cube = true", "set Resolution = 33");
        Assert.Equal("SliderInt", Play.Find<VisualElement>("Resolution").GetType().Name);
        Assert.Equal(new int4(33, 33, 33, 1), noise.Resolution);
    }

    [Fact]
    public void RaisingTheDimensionsKeepsTheResolutionWithinTheNewMaximum()
    {
        var noise = Play.FreshNoise();
        // 100000 is typed in 1D; in 3D, x comes back as 321 while y and z keep 128.
        Play.Run("set Dimensions = 1", "set Resolution = 100000", "set Dimensions = 3");

        Assert.Equal(new int4(321, 128, 128, 1), noise.Resolution);
        Assert.Contains("Int3Field \"Resolution\" = (321, 128, 128)", Play.Screen);
    }

    [Fact]
    public void SaveWritesTheSettingsAsJsonUnderANameAndClearsTheStar()
    {
        Play.FreshNoise();
        // With no name typed, the file is saved as UnnamedNoiseWompWomp, and Add -- 0 adds the one
        // DW filter, which gets seed 9.
        Play.Run("set Seed = 4", "set Scale = 2,3", "click Add -- 0", "set Seed = 9 @3", "click Save");

        var json = JObject.Parse(File.ReadAllText(Path.Combine(Play.DataFolder, "NoiseData", "UnnamedNoiseWompWomp")));
        Assert.Equal(4, (int)json["Data"]["Seed"]);
        Assert.Equal(new float4(2, 3, 1, 1), json["Data"]["Scale"].ToObject<float4>());
        Assert.Equal(1, (int)json["Data"]["DWFiltersCount"]);
        Assert.Equal(9, (int)json["DWFilters"].Single()["Seed"]);
        Assert.Single(json["NoiseFilters"]);
        Assert.Contains("Label \"Noise Data: UnnamedNoiseWompWomp\"", Play.Screen);
        Assert.Contains("TextField \"Noise Name\" = UnnamedNoiseWompWomp", Play.Screen);
    }

    [Fact]
    public void AfterARestartSavedNoisesAreListedLoadedAndDeleted()
    {
        Play.FreshNoise();
        Play.Run("set Noise Name = Beta", "set Dimensions = 3", "set Noise Type = Cell", "click Add -- 0", "set Seed = 8 @3", "click Save",
            "set Noise Name = Alpha", "click Save");

        // Restart runs the commands again on the same data folder and returns what they print. The
        // loader lists Default first, then Alpha before Beta although Beta was saved first, and
        // Default's delete button is disabled.
        string list = Play.Restart(Play.DataFolder, "click Noise Editor", "click Load", "print");
        string rows = list.Substring(list.IndexOf("NoiseLoader"));
        Assert.True(rows.IndexOf("\"Default\"") < rows.IndexOf("\"Alpha\"") && rows.IndexOf("\"Alpha\"") < rows.IndexOf("\"Beta\""));
        Assert.Contains("Button \"Default\"\n          Button \"🗑️\" (disabled)", rows);

        string loaded = Play.Restart(Play.DataFolder, "click Noise Editor", "click Load", "click Beta", "print");
        Assert.DoesNotContain("NoiseLoader", loaded);
        Assert.Contains("Label \"Noise Data: Beta\"", loaded);
        Assert.Contains("SliderInt \"Dimensions\" = 3", loaded);
        Assert.Contains("EnumField \"Noise Type\" = Cell", loaded);
        Assert.Contains("IntegerField \"Seed\" = 8", loaded);

        // Default's 🗑️ is disabled and skipped, so the one clicked is Alpha's. ✖ then closes the
        // loader, and the printout ends with the Benchmark button.
        string deleted = Play.Restart(Play.DataFolder, "click Benchmark", "click Load Noise", "click 🗑️", "print", "click ✖", "print");
        Assert.False(File.Exists(Path.Combine(Play.DataFolder, "NoiseData", "Alpha")));
        Assert.DoesNotContain("\"Alpha\"", deleted);
        Assert.EndsWith("Button \"Benchmark\"\n", deleted);
    }

    [Fact]
    public void APreviewShowsInTheRightPanelAndStaysShownForAnotherNoise()
    {
        // The benchmark panel is closed first if it is open, so the right panel holds only the
        // preview and is empty after Close Preview.
        if (Play.UI.RightPanel.Contains(Play.UI.BenchmarkUI)) Play.Run("click Benchmark");
        var noise = Play.FreshNoise();
        Play.Run("click Preview");
        Assert.True(Play.UI.RightPanel.Contains(noise.NoisePreview));

        // A preview left open stays open when another fresh noise is made, and the panel then
        // shows the new noise's preview.
        var next = Play.FreshNoise();
        Assert.NotSame(noise, next);
        Assert.True(Play.UI.RightPanel.Contains(next.NoisePreview));
        Play.Run("click Close Preview");
        Assert.Equal(0, Play.UI.RightPanel.childCount);
    }

    [Fact]
    public void LoadingAMissingFileGivesNothing()
    {
        // The value is discarded; only the read of Play.UI comes before the load.
        _ = Play.UI;
        // A name with no saved file loads as null.
        Assert.Null(SaveLoadSystem.LoadNoiseData("Missing"));
    }
}

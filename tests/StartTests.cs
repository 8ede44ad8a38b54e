/*
 * Tests that the shared program starts on an empty data folder with its main buttons and panels,
 * and that a new play after quitting brings them back.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartsOnAnEmptyDataFolderWithItsMainButtons()
    {
        string screen = Play.Screen;

        Assert.NotNull(Play.UI.BenchmarkUI);
        Assert.NotNull(Play.UI.NoiseLoader);
        Assert.Contains("Button \"Noise Editor\"", screen);
        Assert.Contains("Button \"Benchmark\"", screen);
        Assert.Empty(Play.UI.Noises);

        PlayerLoop.Quit(); // play stops and the scene starts again
        // Loading the scene again must recreate the main buttons and a benchmark panel.
        Scene.Load();
        Assert.Contains("Button \"Noise Editor\"", Play.Screen);
        Assert.NotNull(Play.UI.BenchmarkUI);
    }
}

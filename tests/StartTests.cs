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
    }
}

/// <summary>
/// Lets an object receive a NoiseData chosen by another component.
/// </summary>
public interface INoiseGetter
{
    void GetNoise(NoiseData noiseData);
}

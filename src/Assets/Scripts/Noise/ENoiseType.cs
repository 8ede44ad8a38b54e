/// <summary>
/// Chooses the noise algorithm: Perlin, Simplex or Cell.
/// </summary>
public enum ENoiseType
{
    Perlin,
    Simplex,
    Cell
}

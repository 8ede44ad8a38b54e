/// <summary>
/// Names three cell noise return choices: Tile, Distance1 and Distance2.
/// </summary>
public enum ECellReturnType
{
    Tile,
    Distance1,
    Distance2,
}

/// <summary>
/// Chooses whether a noise filter is added or multiplied in.
/// </summary>
public enum ENoiseApplication
{
    Additive,
    Multiplicative,
}

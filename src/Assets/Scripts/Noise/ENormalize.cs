/// <summary>
/// Chooses the output range: unchanged, minus one to one, or zero to one.
/// </summary>
public enum ENormalize
{
    None,
    MinusOneToOne,
    ZeroToOne
}

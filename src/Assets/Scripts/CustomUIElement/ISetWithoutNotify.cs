/*
 * Lets a control take an int4 value without raising a change notification.
 */
using Unity.Mathematics;

public interface ISetWithoutNotify
{
    public void SetValueWithoutNotify(int4 value);
}

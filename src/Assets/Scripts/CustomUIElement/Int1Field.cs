/*
 * An IntegerField subclass whose constructor only calls the base constructor.
 */
using UnityEngine.UIElements;

public class Int1Field : IntegerField
{
    public Int1Field() : base()
    {

    }
}

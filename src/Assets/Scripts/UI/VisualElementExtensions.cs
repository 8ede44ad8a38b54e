/*
 * Marks a button active with an inline grey background and inactive by clearing that background.
 */
using UnityEngine;
using UnityEngine.UIElements;

public static class VisualElementExtensions
{
    static Color _active = new(0.3f, 0.3f, 0.3f);

    public static void ToggleActive(this Button button)
    {
        // Only the exact inline grey counts as active. Clearing it lets style sheets choose the
        // color.
        if (button.style.backgroundColor == _active)
        {
            SetInactiveButton(button);
        }
        else
        {
            SetActiveButton(button);
        }
    }

    public static void SetActiveButton(this Button button)
    {
        button.style.backgroundColor = _active;
    }


    public static void SetInactiveButton(this Button button)
    {
        button.style.backgroundColor = StyleKeyword.Null;
    }
}

using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// The engine's part of the scene (a UIDocument with the UIManager, and the "NoiseQuad" with NoiseToMaterial),
/// and the typed commands: click, set, wait and print.
/// </summary>
public static class Scene
{
    public static UIDocument Document { get; private set; }

    public static void Load()
    {
        var ui = new GameObject("UI");
        Document = ui.AddComponent<UIDocument>();
        var manager = ui.AddComponent<UIManager>();
        manager.StyleSheet = new StyleSheet(); // the USS is art: a blank one

        manager.NoiseQuad = new GameObject("NoiseQuad");
        var noiseToMaterial = manager.NoiseQuad.AddComponent<NoiseToMaterial>();
        typeof(NoiseToMaterial).GetField("_material", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(noiseToMaterial, new Material());

        PlayerLoop.Frame();
    }

    /// <summary>Runs one command, then one frame.</summary>
    public static void Run(string command)
    {
        var match = Regex.Match(command.Trim(), @"^(\w+)\s*(.*?)(?:\s+@(\d+))?$");
        string verb = match.Groups[1].Value, argument = match.Groups[2].Value;
        int n = match.Groups[3].Success ? int.Parse(match.Groups[3].Value) : 1;
        string[] assignment = argument.Split(" = ", 2);
        try
        {
            _ = verb switch
            {
                "click" => Click(argument, n),
                "set" when assignment.Length == 2 => Set(assignment[0], assignment[1], n),
                "wait" => Wait(float.Parse(argument, CultureInfo.InvariantCulture)),
                "print" => Print(),
                _ => Fail($"Unknown command: {command}"),
            };
        }
        catch (Exception e) // as in Unity, an exception in a callback is logged and play goes on
        {
            Debug.LogError(e is TargetInvocationException { InnerException: { } inner } ? inner : e);
        }
        PlayerLoop.Frame();
    }

    /// <summary>A click on the n-th enabled Button or Label on screen that shows this text.</summary>
    public static bool Click(string text, int n = 1)
    {
        var element = OnScreen().Where(e => e is Button || e is Label).Where(e => ((TextElement)e).text == text).ElementAtOrDefault(n - 1);
        if (element == null) return Fail($"Nothing to click: {text}");
        using var click = ClickEvent.GetPooled();
        element.SendEvent(click);
        return true;
    }

    /// <summary>Sets the value of the n-th enabled field on screen with this label.</summary>
    public static bool Set(string label, string text, int n = 1)
    {
        var field = OnScreen().Where(e => e.GetType().GetProperty("value") != null && PanelRenderer.Caption(e) == label)
            .ElementAtOrDefault(n - 1);
        if (field == null) return Fail($"No field: {label}");
        var property = field.GetType().GetProperty("value");
        try
        {
            property.SetValue(field, Parse(text, property.PropertyType, property.GetValue(field)));
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
        {
            return Fail($"Not a value for {label}: {text}");
        }
        return true;
    }

    /// <summary>Runs frames for that many seconds.</summary>
    public static bool Wait(float seconds)
    {
        for (var clock = System.Diagnostics.Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < seconds; Thread.Sleep(1))
        {
            PlayerLoop.Frame();
        }
        return true;
    }

    private static bool Print()
    {
        Console.Write(PanelRenderer.Print(Document.rootVisualElement));
        return true;
    }

    private static bool Fail(string message)
    {
        Console.WriteLine(message);
        return false;
    }

    private static System.Collections.Generic.IEnumerable<VisualElement> OnScreen() =>
        PanelRenderer.InScreenOrder(Document.rootVisualElement).Where(e => PanelRenderer.IsDisplayed(e) && e.enabledInHierarchy);

    // Text, a number, true/false, an enum's name, or a vector as x,y[,z[,w]].
    private static object Parse(string text, Type type, object current)
    {
        if (type == typeof(string)) return text;
        if (type == typeof(Enum)) return Enum.Parse(current.GetType(), text, true);
        if (type.IsPrimitive) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        object vector = Activator.CreateInstance(type);
        var parts = text.Split(',');
        var axes = new[] { "x", "y", "z", "w" };
        for (int i = 0; i < parts.Length && i < axes.Length; i++)
        {
            var field = type.GetField(axes[i]);
            var axis = (MemberInfo)field ?? type.GetProperty(axes[i]);
            var axisType = field?.FieldType ?? ((PropertyInfo)axis).PropertyType;
            object value = Convert.ChangeType(parts[i].Trim(), axisType, CultureInfo.InvariantCulture);
            if (field != null) field.SetValue(vector, value);
            else ((PropertyInfo)axis).SetValue(vector, value);
        }
        return vector;
    }
}

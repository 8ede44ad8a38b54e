/*
 * Tests the program's UI helpers: the object editor built by reflection, its list controls, the
 * clamped integer vector fields, the button highlight helpers and the frame timer. Each test
 * builds its own controls, finds them by caption, sets values or sends clicks, and then asserts on
 * the object the editor was built for. Field and Click search only under the root they are given,
 * so the count n applies to matches inside that editor and not the whole screen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

public class HelperTests
{
    public enum Kind { Plain, Fancy }

    public class Item
    {
        public string Name;
    }

    public class Sample
    {
        public string Title = "t";
        public int Count = 3;
        /// <summary>
        /// Level is given 12 in the first test, and the range makes it read back as 10.
        /// </summary>
        [Range(0, 10)] public int Level = 4;
        public int2 Size = new int2(1, 2);
        [Range(0f, 1f)] public float Weight = 0.5f;
        public float3 Position;
        public bool On;
        public Kind Kind;
        /// <summary>
        /// Two items give the list test a pair to reorder, and a third one gets added there.
        /// </summary>
        public List<Item> Items = new List<Item> { new Item { Name = "a" }, new Item { Name = "b" } };
        public Item[] Parts = { new Item { Name = "p" } };
        public List<int2> Corners = new List<int2> { new int2(1, 2) };
        /// <summary>
        /// No control exists for a double, so the editor shows a label naming the field and its
        /// type instead.
        /// </summary>
        public double Unsupported;
        [SerializeField] private int _kept = 7;
        private int _left = 1;
        /// <summary>
        /// Kept adds the serialized private field to the one without the attribute, so editing
        /// _kept to 8 reads back as 9, and only _kept gets an editor.
        /// </summary>
        public int Kept => _kept + _left;
    }

    /// <summary>
    /// n is 1-based because Play.Find takes element n - 1 of the matches in screen order.
    /// </summary>
    private static T Field<T>(VisualElement root, string caption, int n = 1) where T : VisualElement => Play.Find<T>(caption, n, root);

    /// <summary>
    /// Click sends a pooled ClickEvent to the n-th button with this text, just as a user click
    /// would.
    /// </summary>
    private static void Click(VisualElement root, string text, int n = 1) =>
        Field<Button>(root, text, n).SendEvent(ClickEvent.GetPooled());

    [Fact]
    public void TheObjectEditorWritesEachFieldBack()
    {
        var sample = new Sample();
        var editor = DynamicUIBuilder.GetObjectUI(sample);
        // Print writes the element tree as text lines such as Label "Sample", which the checks
        // below look for.
        string screen = PanelRenderer.Print(editor);

        Assert.Contains("Label \"Sample\"", screen);
        Assert.Contains("Label \"Unsupported: Unsupported (Double)\"", screen);
        Assert.DoesNotContain("_left", screen);
        Field<TextField>(editor, "Title").value = "new";
        Field<IntegerField>(editor, "Count").value = 9;
        // Setting 12 goes past Range(0, 10), so the asserted Level is 10.
        Field<SliderInt>(editor, "Level").value = 12;
        Field<Int2Field>(editor, "Size").value = new int2(5, 6);
        Field<Slider>(editor, "Weight").value = 0.25f;
        Field<Vector3Field>(editor, "Position").value = new Vector3(1, 2, 3);
        Field<Toggle>(editor, "On").value = true;
        Field<EnumField>(editor, "Kind").value = Kind.Fancy;
        // The serialized private field is found under its raw name; 8 plus _left's 1 makes Kept 9.
        Field<IntegerField>(editor, "_kept").value = 8;

        Assert.Equal(("new", 9, 10, new int2(5, 6), 0.25f), (sample.Title, sample.Count, sample.Level, sample.Size, sample.Weight));
        Assert.Equal((new float3(1, 2, 3), true, Kind.Fancy, 9), (sample.Position, sample.On, sample.Kind, sample.Kept));
    }

    [Fact]
    public void ListsAddMoveAndDeleteItemsAndEditTheirFields()
    {
        var sample = new Sample();
        var root = new VisualElement();
        root.BuildObjectUI(sample);
        var (a, b) = (sample.Items[0], sample.Items[1]);

        // The add button's caption carries the current count, which is 2 before this click.
        Click(root, "Add Items -- 2");
        Assert.Equal(3, sample.Items.Count);
        // The second ↑ belongs to item b, so b moves above a.
        Click(root, "↑", 2);
        Assert.Equal(new[] { b, a }, sample.Items.Take(2));
        // The first ↓ now belongs to b, which moves back down and restores a, b.
        Click(root, "↓");
        Assert.Equal(new[] { a, b }, sample.Items.Take(2));
        // The third ✖ removes the item added above, which leaves the original pair.
        Click(root, "✖", 3);
        Assert.Equal(new[] { a, b }, sample.Items);
        // The second Name field edits the second item, which is b again after the moves.
        Field<TextField>(root, "Name", 2).value = "c";
        Assert.Equal("c", b.Name);

        Click(root, "Add Parts -- 1"); // an array grows by a copy
        Assert.Equal(2, sample.Parts.Length);
        Field<IntegerField>(root, "x").value = 7; // a struct item is written back
        Assert.Equal(new int2(7, 2), sample.Corners[0]);
    }

    [Fact]
    public void IntFieldsKeepTheirComponentsInRangeAndNotifyChanges()
    {
        // With range 1 to 10, each component is clamped only when it is itself set.
        var field = new Int3Field("Size") { MinValue = 1, MaxValue = 10 };
        var changes = new List<int3>();
        field.RegisterValueChangedCallback(evt => changes.Add(evt.newValue));

        // 50 is clamped to 10, and the first change event reports (10, 0, 0), because Y and Z have
        // not been set yet.
        field.X.value = 50;
        // -3 is clamped to 1, which gives the second event (10, 1, 0).
        field.Y.value = -3;
        // Setting the value without notifying adds no event, but it still updates the X subfield
        // to 4.
        field.SetValueWithoutNotify(new int3(4, 5, 6));

        Assert.Equal(new[] { new int3(10, 0, 0), new int3(10, 1, 0) }, changes);
        Assert.Equal((new int3(4, 5, 6), 4), (field.value, field.X.value));
        var field4 = new Int4Field("Size");
        field4.value = new int4(1, 2, 3, 9);
        field4.SetValueWithoutNotify(new int4(1, 2, 3, 9));
        // With the default range, the fourth component of (1, 2, 3, 9) reads back as 1.
        Assert.Equal(new int4(1, 2, 3, 1), field4.value);
    }

    [Fact]
    public void ButtonsSwitchBetweenTheActiveColourAndNone()
    {
        var button = new Button();
        // This grey is the colour that marks an active button; an inactive button has its
        // background set to the Null keyword.
        var active = new Color(0.3f, 0.3f, 0.3f);

        button.SetActiveButton();
        Assert.Equal(active, button.style.backgroundColor.value);
        button.ToggleActive();
        Assert.Equal(StyleKeyword.Null, button.style.backgroundColor.keyword);
        button.ToggleActive();
        Assert.Equal(active, button.style.backgroundColor.value);
        button.SetInactiveButton();
        Assert.Equal(StyleKeyword.Null, button.style.backgroundColor.keyword);
    }

    [Fact]
    public void TheTimerFollowsTheFramesAndFiresOnceAnIntervalHasPassed()
    {
        var timer = new Timer();
        float start = Time.time, lastTrigger = start;
        int fired = 0;
        // Each pass sleeps about 20 ms and then advances a frame, so the loop covers roughly 1.5 s
        // of frames.
        while (Time.time - start < 1.5f)
        {
            Thread.Sleep(20);
            PlayerLoop.Frame();
            timer.Update();
            Assert.Equal((Time.deltaTime, Time.time), (timer.DeltaTime, timer.ElapsedTime));
            // With a 1 s interval, HasElapsed should be true once in 1.5 s, and it moves
            // lastTrigger forward when it is.
            if (timer.HasElapsed(1f, ref lastTrigger)) fired++;
        }

        Assert.Equal(1, fired);
        Assert.InRange(lastTrigger - start, 1f, 1.5f);
        // Frames of about 20 ms give well under 60 FPS, and the range allows for slow frames.
        Assert.InRange(timer.FPS, 10, 60);
    }
}

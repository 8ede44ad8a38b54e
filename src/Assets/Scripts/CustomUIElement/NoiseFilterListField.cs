/*
 * Shows an editable list of noise filters inside a foldout, with an Add button in a header and a
 * body of rows rebuilt on every change. Each row has a clickable label that shows or hides the
 * filter, an Enabled toggle, up and down buttons and a delete button. Each edit changes ItemList
 * in place and rebuilds the rows through Refresh. The handlers call MarkDirty on NoiseData, so
 * NoiseData must be set before any button is used.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

[UxmlElement]
public partial class NoiseFilterListField : Foldout
{
    /// <summary>
    /// Neither constructor sets this, yet the Add, toggle, move and delete handlers all dereference
    /// it.
    /// </summary>
    public NoiseData NoiseData;
    
    private VisualElement _header;
    private VisualElement _body;
    private Button _addButton;
    public List<NoiseFilter> ItemList = new List<NoiseFilter>();

    public NoiseFilterListField()
    {
        _header = new VisualElement();
        Add(_header);

        _body = new VisualElement();
        Add(_body);

        _addButton = new Button(() =>
        {
            ItemList.Add(new NoiseFilter(NoiseData));
            NoiseData.MarkDirty(false);
            Refresh();
        })
        {
            text = $"Add -- {ItemList.Count}"
        };
        _addButton.AddToClassList("list-add-button");
        _header.Add(_addButton);

        Refresh();
    }
    
    public NoiseFilterListField(List<NoiseFilter> items)
    {
        // Keeps the caller's list object itself, so edits here change it too, and it must not be
        // null because Refresh reads its Count.
        ItemList = items;
        
        _header = new VisualElement();
        Add(_header);

        _body = new VisualElement();
        Add(_body);

        _addButton = new Button(() =>
        {
            ItemList.Add(new NoiseFilter(NoiseData));
            NoiseData.MarkDirty(false);
            Refresh();
        })
        {
            text = $"Add -- {ItemList.Count}"
        };
        _addButton.AddToClassList("list-add-button");
        _header.Add(_addButton);

        Refresh();
    }

    /// <summary>
    /// Rebuilds every row from scratch, so the index each row's handlers captured stays equal to
    /// its item's position after a swap or removal.
    /// </summary>
    void Refresh()
    {
        _addButton.text = $"Add -- {ItemList.Count}";
        
        _body.Clear();
        
        for (int i = 0; i < ItemList.Count; i++)
        {
            if (i > 0)
            {
                ItemList[i].ApplicationTypeField.SetEnabled(true);
            }
            else
            {
                // The first filter is always forced to Additive with its selector disabled. A
                // filter moved out of first place gets its selector back but stays Additive until
                // edited.
                ItemList[i].ApplicationTypeField.SetEnabled(false);
                ItemList[i].ApplicationTypeField.SetValueWithoutNotify(ENoiseApplication.Additive);
                ItemList[i].ApplicationType = ENoiseApplication.Additive;
            }
            
            var listItemElement = CreateListItemElement(i, Refresh);
            _body.Add(listItemElement);
        }
    }

    VisualElement CreateListItemElement(int index, System.Action refreshCallback)
    {
        var container = new VisualElement();

        var listItemButtons = new VisualElement();
        listItemButtons.AddToClassList("list-item-buttons");

        var label = new Label($"▼ Filter #{index + 1}")
        {
            style =
            {
                flexGrow = 1
            }
        };
        
        listItemButtons.Add(label);
        
        // The arrow follows the bool Show returns: ▼ when true, ▶ when false.
        label.RegisterCallback<ClickEvent>(_ =>
        {
            if (ItemList[index].Show())
            {
                label.text = $"▼ Filter #{index + 1}";
            }
            else
            {
                label.text = $"▶ Filter #{index + 1}";
            }
        });
        
        // A filter already hidden with display None starts with the ▶ arrow, so the label matches
        // it.
        if (ItemList[index].style.display == DisplayStyle.None)
        {
            label.text = $"▶ Filter #{index + 1}";
        }
        
        Toggle toggle = new Toggle("Enabled")
        {
            value = ItemList[index].enabledSelf
        };
        
        toggle.RegisterValueChangedCallback(evt =>
        {
            ItemList[index].SetEnabled(evt.newValue);
            NoiseData.MarkDirty(false);
        });
        
        listItemButtons.Add(toggle);

        var upButton = new Button(() =>
        {
            // Swaps with the item above, so index 2 trades places with index 1, while index 0 does
            // nothing.
            if (index <= 0) return;
            var temp = ItemList[index];
            ItemList[index] = ItemList[index - 1];
            ItemList[index - 1] = temp;
            refreshCallback.Invoke();
            NoiseData.MarkDirty(false);
        })
        {
            text = "↑"
        };
        
        listItemButtons.Add(upButton);

        var downButton = new Button(() =>
        {
            // The last item has nothing below it, so it returns before swapping.
            if (index >= ItemList.Count - 1) return;
            var temp = ItemList[index];
            ItemList[index] = ItemList[index + 1];
            ItemList[index + 1] = temp;
            refreshCallback.Invoke();
            NoiseData.MarkDirty(false);
        })
        {
            text = "↓"
        };
        
        listItemButtons.Add(downButton);

        var deleteButton = new Button(() =>
        {
            // The captured index is only valid again because the callback rebuilds the rows right
            // after the removal.
            ItemList.RemoveAt(index);
            refreshCallback.Invoke();
            NoiseData.MarkDirty(false);
        })
        {
            text = "✖"
        };
        
        listItemButtons.Add(deleteButton);
        
        container.Add(listItemButtons);
        container.Add(ItemList[index]);
        
        upButton.AddToClassList("list-item-button");
        downButton.AddToClassList("list-item-button");
        deleteButton.AddToClassList("list-item-button");

        return container;
    }
}

using System;
using UnityEngine;

/// <summary>
/// Defines the base logic for an inventory slot
/// </summary>
[Serializable]
public class Slot
{
    public ItemData Item { get; private set; }
    public int Amount { get; private set; }
    public int GridIndex { get; private set; }

    /// <summary>
    /// Constructor for creating a empty slot
    /// </summary>
    public Slot(int gridIndex)
    {
        GridIndex = gridIndex;
        Item = null;
        Amount = 0;
    }

    public void SetItemByName(string scriptableObjectName, int amount = 1)
    {
        // Load from a 'Resources' folder
        ItemData data = Resources.Load<ItemData>(scriptableObjectName);
        if (data != null) { SetItem(data, amount); }
        else { Debug.LogError($"ItemData '{scriptableObjectName}' not found. Ensure it is inside a 'Resources' folder."); }
    }
    /// <summary>
    /// Only Material items stack; every other type is forced to 1. Example: a Material with max 20
    /// given 50 gets 20, given 0 gets 1.
    /// </summary>
    public void SetItem(ItemData itemData, int amount = 1)
    {
        Item = itemData;
        if (Item != null && Item.itemType == ItemType.Material)
        {
            Amount = Mathf.Clamp(amount, 1, Item.maxStackAmount);
        }
        else
        {
            // A null item also leaves Amount at 1, not 0, so only Clear gives an empty count.
            Amount = 1;
        }
    }

    public void Clear()
    {
        Item = null;
        Amount = 0;
    }
}

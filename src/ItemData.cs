using UnityEngine;

public enum ItemType
{
    Material,    // stacks up to maxStackAmount
    Equipment,   // one unit per slot
}

public enum ToolType
{
    None,
    Axe,
    Pickaxe,
    Hammer,
    Sword,
    Sickle,
}

/// <summary>
/// Represents the logical identity and metadata of an item. Inherits from ScriptableObject and holds static
/// properties such as item name, icon, item type, attack animation triggers, collider activation delays, stack limits, 
/// and links to dropped/equipped 3D prefabs.
/// </summary>
[CreateAssetMenu(fileName = "NewItem", menuName = "Inventory/Item Data")]
public class ItemData : ScriptableObject
{
    [Header("Basic Information")]
    public string itemName;
    public ItemType itemType;
    public Sprite itemIcon;
    public string animationTrigger;
    /// <summary>
    /// The collider activation delay value is stored here; no code shown reads it.
    /// </summary>
    public float colliderActivationDelay;

    [Header("World Representation")]
    [Tooltip("The 3D prefab spawned in the world when this item is dropped.")]
    public GameObject dropPrefab;
    [Header("Equipped Model")]
    [Tooltip("The 3D prefab used when this item is equipped.")]
    public GameObject equippedPrefab;

    [Header("Tool Routing (Equipment only)")]
    [Tooltip("Tool category for resource routing. None falls back to the legacy slot-0 + 'stone' tag check.")]
    public ToolType toolType;

    [Header("Inventory Settings")]
    [Tooltip("Maximum stack size. Only applicable if ItemType is Material.")]
    [Min(1)]
    public int maxStackAmount = 1;
}

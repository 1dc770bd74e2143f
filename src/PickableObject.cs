using System;
using UnityEngine;

/// <summary>
/// Attach to any physical item in the world.
/// Handles picking up the item and adding it to inventory.
/// </summary>
[RequireComponent(typeof(Collider))]
public class PickableObject : MonoBehaviour
{
    [Tooltip("The ScriptableObject defining this item.")]
    public ItemData itemData;

    [Tooltip("Amount added when picked up (for stackable materials).")]
    public int amount = 1;

    [Tooltip("Verbose log around each PickUp call.")]
    public bool debugPickupLogs = false;

    private bool hasBeenPickedUp = false;

    /// <summary>
    /// Global observer hook -- called once per actually-picked instance with the
    /// ItemData and the amount that fit in the inventory.
    /// </summary>
    public static event Action<ItemData, int> OnAnyItemPickedUp;

    /// <summary>
    /// Adds this item to the inventory once; repeated calls are ignored even if the first call
    /// failed on missing ItemData.
    /// </summary>
    public void PickUp()
    {
        if (debugPickupLogs)
        {
            string iconDesc = (itemData != null && itemData.itemIcon != null) ? itemData.itemIcon.name : "<null>";
            bool iconAssigned = (itemData != null && itemData.itemIcon != null);
            Debug.Log($"[PickableObject] PickUp() entered on instance '{name}' (InstanceID={GetInstanceID()}) " +
                      $"hasBeenPickedUp={hasBeenPickedUp} " +
                      $"amount={amount} " +
                      $"itemName='{(itemData != null ? itemData.itemName : "<null>")}' " +
                      $"itemIcon='{iconDesc}' iconAssigned={iconAssigned}", this);
        }

        if (hasBeenPickedUp)
        {
            if (debugPickupLogs)
                Debug.Log($"[PickableObject] '{name}' duplicate PickUp ignored.", this);
            return;
        }
        // Marked before the ItemData check, so a broken pickup cannot be retried.
        hasBeenPickedUp = true;

        if (itemData == null)
        {
            Debug.LogError("PickableObject is missing ItemData reference!", this);
            return;
        }

        // Disable nested collider hierarchy first so the prefab root no longer
        // participates in trigger/raycast interaction when we destroy it.
        Collider[] cols = GetComponentsInChildren<Collider>();
        for (int i = 0; i < cols.Length; i++)
        {
            if (cols[i] != null)
                cols[i].enabled = false;
        }

        // AddItem returns what did not fit; for amount 5 and leftover 2, listeners get 3.
        int leftover = InventoryManager.Instance.AddItem(itemData, amount);
        // A negative leftover is treated as zero, so added never exceeds amount.
        int added = amount - Mathf.Max(0, leftover);

        if (leftover > 0)
            Debug.LogWarning($"[PickableObject] Inventory full -- {leftover}/{amount} '{itemData.itemName}' lost.", this);
        else if (debugPickupLogs)
            Debug.Log($"[PickableObject] Added {amount} '{itemData.itemName}' to inventory.", this);

        // Notify observers only with the amount the inventory actually accepted.
        if (added > 0)
            OnAnyItemPickedUp?.Invoke(itemData, added);

        // Disable the object (removes from world)
        gameObject.SetActive(false);

        // Destroy it
        Destroy(gameObject);
    }
}

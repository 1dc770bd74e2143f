/*
 * Holds a build's material cost list and checks or deducts it against an InventoryManager's slots.
 * CanAfford totals every positive entry per material and compares that total with what the slots
 * hold. TryConsume calls CanAfford first, then removes each entry in list order and refreshes the
 * matching UI slots. The manager's backendSlots and uiSlots fields are read by reflection, looked
 * up on first use and cached in static fields shared by every recipe.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Defines a building blueprint: a name, icon, the prefab to place in the world
/// when completed, and the material cost. Create assets via
/// Assets/Create/Slavic-Builder/Building Recipe.
///
/// Call TryConsume(inventory) on confirm to deduct the materials.
/// </summary>
[CreateAssetMenu(fileName = "NewBuildingRecipe",
                 menuName  = "Slavic-Builder/Building Recipe")]
public class BuildingRecipe : ScriptableObject
{
    [Header("Identity")]
    public string displayName;

    [TextArea(2, 4)]
    public string description;

    public Sprite menuIcon;

    [Header("Buildable")]
    [Tooltip("Prefab placed in the world when the player confirms the build.")]
    public GameObject buildingPrefab;

    [Header("Resource Cost")]
    public List<Cost> costs = new List<Cost>();

    [System.Serializable]
    public struct Cost
    {
        public ItemData material;
        /// <summary>
        /// Entries with zero amount are skipped by both CanAfford and TryConsume, so they cost
        /// nothing.
        /// </summary>
        [Min(0)] public int amount;
    }

    // ---------------------------------------------------------------------
    // API
    // ---------------------------------------------------------------------
    public bool CanAfford(InventoryManager inventory)
    {
        // A null inventory can afford nothing, which also makes TryConsume return false without
        // changing anything.
        if (inventory == null) return false;
        foreach (var c in costs)
        {
            // This is the same skip rule TryConsume uses, so every entry that is checked here is
            // the one later charged.
            if (c.material == null || c.amount <= 0) continue;
            // Entries for the same material are summed, as TryConsume removes each of them.
            int needed = 0;
            // Example: for costs Wood 3, Stone 2, Wood 4, each Wood entry computes needed = 7, so
            // 5 Wood in the slots fails even though each entry alone would pass.
            foreach (var d in costs) if (d.material == c.material && d.amount > 0) needed += d.amount;
            if (CountInInventory(inventory, c.material) < needed) return false;
        }
        // An empty or fully skipped cost list counts as affordable.
        return true;
    }

    public bool TryConsume(InventoryManager inventory)
    {
        // Checking first makes removal all-or-nothing: no slot changes unless every material is
        // present in full.
        if (!CanAfford(inventory)) return false;
        foreach (var c in costs)
        {
            if (c.material == null || c.amount <= 0) continue;
            // Removal draws from slots in index order, so stacks at lower indices are emptied
            // first.
            RemoveFromInventory(inventory, c.material, c.amount);
        }
        return true;
    }

    // ---------------------------------------------------------------------
    // Reflection helpers
    // ---------------------------------------------------------------------
    static FieldInfo  s_backendSlotsField;
    static MethodInfo s_slotSetItem;
    static MethodInfo s_slotClear;
    static FieldInfo  s_uiSlotsField;

    /// <summary>
    /// Sums Amount over every slot holding the same ItemData reference; returns 0 when the slot
    /// array can't be read, which makes any positive cost unaffordable.
    /// </summary>
    static int CountInInventory(InventoryManager inv, ItemData item)
    {
        EnsureReflection();
        // The as-cast yields null when the field wasn't found or holds a different type.
        var slots = s_backendSlotsField?.GetValue(inv) as Slot[];
        if (slots == null) return 0;
        int total = 0;
        for (int i = 0; i < slots.Length; i++)
        {
            var s = slots[i];
            if (s == null) continue;
            if (s.Item != item) continue;
            total += s.Amount;
        }
        return total;
    }

    static void RemoveFromInventory(InventoryManager inv, ItemData item, int amount)
    {
        EnsureReflection();
        var slots = s_backendSlotsField?.GetValue(inv) as Slot[];
        if (slots == null) return;
        // The UI array is optional; without it only the data slots change.
        var uiSlots = s_uiSlotsField?.GetValue(inv) as InventorySlot[];

        int remaining = amount;
        for (int i = 0; i < slots.Length && remaining > 0; i++)
        {
            var s = slots[i];
            if (s == null || s.Item != item) continue;

            // Example: remaining 7 with slots of 5 and 4 takes 5 and clears the first slot
            // (remaining 2), then takes 2 and sets the second to 2, and the loop stops.
            int take  = Mathf.Min(s.Amount, remaining);
            int left  = s.Amount - take;
            // A slot drained to zero is cleared rather than set to an amount of zero.
            if (left <= 0) s.Clear();
            else           s.SetItem(item, left);

            remaining -= take;

            // UI slot i is refreshed with data slot i, pairing the two arrays by index.
            if (uiSlots != null && i < uiSlots.Length && uiSlots[i] != null)
                uiSlots[i].UpdateVisuals(s);
        }
    }

    /// <summary>
    /// Looks each member up once by name, public or not, and keeps it; a failed lookup stays null
    /// and is retried on the next call.
    /// </summary>
    static void EnsureReflection()
    {
        if (s_backendSlotsField == null)
            s_backendSlotsField = typeof(InventoryManager).GetField(
                "backendSlots",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        if (s_uiSlotsField == null)
            s_uiSlotsField = typeof(InventoryManager).GetField(
                "uiSlots",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        if (s_slotSetItem == null)
            s_slotSetItem = typeof(Slot).GetMethod(
                "SetItem",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        if (s_slotClear == null)
            s_slotClear = typeof(Slot).GetMethod(
                "Clear",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
    }
}

using UnityEngine;

/// <summary>
/// Debug-only inventory hotkeys for pre-procedural playtests. Drops freely onto
/// any GameObject in the gameplay scene; assign the ItemData references and
/// flip <see cref="enableDebugInventoryCheats"/> on. Everything goes through
/// <see cref="InventoryManager.AddItem"/>, so the cheat path is identical to a
/// normal pickup -- no special-case backend logic.
///
/// SAFETY
/// ------
/// All cheats are GUARDED by <see cref="enableDebugInventoryCheats"/>. Leave it
/// off in shipping builds / normal gameplay scenes; the hotkey check in
/// <see cref="Update"/> early-outs before polling input, so the cost is one
/// bool read per frame.
///
/// HOTKEYS
/// -------
///   F8  -- Add 10x Wood
///   F9  -- Add 10x Stone
///   F10 -- Add 50x all materials (Wood / Stone / ExtraMaterial1 / ExtraMaterial2)
///   F11 -- Add one of each equipment (Axe / Pickaxe / Hammer / Sword / Sickle)
///
/// CONTEXT MENU
/// ------------
/// Every cheat is also exposed as a Component ContextMenu item. Right-click
/// the component header in the Inspector to trigger.
/// </summary>
public class InventoryDebugCheats : MonoBehaviour
{
    [Header("Master toggle")]
    [Tooltip("Master switch. When OFF, all cheat methods become no-ops AND the hotkey poll is skipped. Default: OFF (production-safe).")]
    public bool enableDebugInventoryCheats = false;

    [Header("ItemData references")]
    [Tooltip("Drag Wood.asset (or whatever Wood ItemData you use) here.")]
    public ItemData woodItem;
    [Tooltip("Drag Stone.asset here.")]
    public ItemData stoneItem;
    [Tooltip("Optional extra material to top up via 'Add All Building Resources'.")]
    public ItemData extraMaterial1;
    [Tooltip("Optional extra material slot.")]
    public ItemData extraMaterial2;

    [Header("Equipment references (optional)")]
    public ItemData axeItem;
    public ItemData pickaxeItem;
    public ItemData hammerItem;
    public ItemData swordItem;
    public ItemData sickleItem;

    [Header("Amounts")]
    [Tooltip("How much of each material is granted by a hotkey or context-menu add.")][Min(1)]
    public int defaultMaterialAmount = 10;
    [Tooltip("How much of each material is granted by 'Add All Building Resources'.")][Min(1)]
    public int allResourcesAmount = 50;

    [Header("Hotkeys (only active when cheats are enabled)")]
    public KeyCode addWoodKey        = KeyCode.F8;
    public KeyCode addStoneKey       = KeyCode.F9;
    public KeyCode addAllResourcesKey = KeyCode.F10;
    public KeyCode addAllToolsKey     = KeyCode.F11;

    [Header("Debug")]
    [Tooltip("Verbose log for every cheat add. Independent of the master flag's value.")]
    public bool debugLogs = true;

    /// <summary>
    /// The master flag is checked before any key is polled, so with cheats off the frame cost is a
    /// single bool read.
    /// </summary>
    void Update()
    {
        if (!enableDebugInventoryCheats) return;

        // Each key is checked independently, so pressing two bound keys in the same frame fires
        // both cheats.
        if (Input.GetKeyDown(addWoodKey))         AddWood();
        if (Input.GetKeyDown(addStoneKey))        AddStone();
        if (Input.GetKeyDown(addAllResourcesKey)) AddAllBuildingResources();
        if (Input.GetKeyDown(addAllToolsKey))     AddAllTools();
    }

    [ContextMenu("Cheat: Add Wood")]
    public void AddWood() => Cheat_AddOne(woodItem, defaultMaterialAmount, "AddWood");

    [ContextMenu("Cheat: Add Stone")]
    public void AddStone() => Cheat_AddOne(stoneItem, defaultMaterialAmount, "AddStone");

    [ContextMenu("Cheat: Add Axe")]
    public void AddAxe() => Cheat_AddOne(axeItem, 1, "AddAxe");

    [ContextMenu("Cheat: Add Pickaxe")]
    public void AddPickaxe() => Cheat_AddOne(pickaxeItem, 1, "AddPickaxe");

    [ContextMenu("Cheat: Add Hammer")]
    public void AddHammer() => Cheat_AddOne(hammerItem, 1, "AddHammer");

    [ContextMenu("Cheat: Add Sword")]
    public void AddSword() => Cheat_AddOne(swordItem, 1, "AddSword");

    [ContextMenu("Cheat: Add Sickle")]
    public void AddSickle() => Cheat_AddOne(sickleItem, 1, "AddSickle");

    [ContextMenu("Cheat: Add All Building Resources")]
    public void AddAllBuildingResources()
    {
        Cheat_AddOne(woodItem,          allResourcesAmount, "AddAll/Wood");
        Cheat_AddOne(stoneItem,         allResourcesAmount, "AddAll/Stone");
        Cheat_AddOne(extraMaterial1,    allResourcesAmount, "AddAll/Extra1");
        Cheat_AddOne(extraMaterial2,    allResourcesAmount, "AddAll/Extra2");
    }

    [ContextMenu("Cheat: Add All Tools")]
    public void AddAllTools()
    {
        Cheat_AddOne(axeItem,     1, "AddAllTools/Axe");
        Cheat_AddOne(pickaxeItem, 1, "AddAllTools/Pickaxe");
        Cheat_AddOne(hammerItem,  1, "AddAllTools/Hammer");
        Cheat_AddOne(swordItem,   1, "AddAllTools/Sword");
        Cheat_AddOne(sickleItem,  1, "AddAllTools/Sickle");
    }

    // ------------------------------------------------------------------
    // Internal -- single add path. Every cheat method funnels through here
    // so the master-flag check + safety guards live in one place.
    // ------------------------------------------------------------------
    private void Cheat_AddOne(ItemData item, int amount, string label)
    {
        // The flag is checked again here because context-menu calls bypass the guard in Update.
        if (!enableDebugInventoryCheats)
        {
            if (debugLogs) Debug.LogWarning($"[InvCheats] {label} blocked: cheats disabled.", this);
            return;
        }
        // A null item is skipped without a log even when debugLogs is on.
        if (item == null) return; // silent early-out for unset references
        if (InventoryManager.Instance == null)
        {
            if (debugLogs) Debug.LogWarning($"[InvCheats] {label}: InventoryManager.Instance is null.", this);
            return;
        }

        // AddItem returns the amount that did not fit; it is only logged, never retried or dropped
        // into the world.
        int leftover = InventoryManager.Instance.AddItem(item, amount);
        if (debugLogs)
            Debug.Log($"[InvCheats] {label}: +{amount} '{item.itemName}' (leftover={leftover})", this);
    }
}

/*
 * Tests the inventory: grid layout, seeding with stack limits, AddItem stacking and overflow,
 * swapping by drag, and dropping a stack into the world with a right click. It also covers amount
 * clamping in Slot.SetItem, loading items by resource path, and debug cheat keys gated by a flag.
 * Count sums one item over the backend slots, walking indices until GetBackendSlot returns null.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Scenes;

public class InventoryTests : WorldTest
{
    static bool Near(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 1e-3f;
    static Image Icon(Component slot) => slot.transform.Find("Icon").GetComponent<Image>();
    static int Count(InventoryManager inv, ItemData item)
    {
        int n = 0;
        for (int i = 0; inv.GetBackendSlot(i) != null; i++)
            if (inv.GetBackendSlot(i).Item == item) n += inv.GetBackendSlot(i).Amount;
        return n;
    }

    [Fact]
    public void Inventory()
    {
        ItemData wood = Item("Wood", ItemType.Material, 20), sword = Item("Sword", ItemType.Equipment);
        wood.dropPrefab = PickupPrefab("WoodPickup");
        // cam and drop are passed to the inventory, and drop's position is where dropped items are
        // expected to appear.
        Transform cam = Build("Cam", null).transform, drop = Build("Drop", g => g.transform.position = new Vector3(0f, 1f, 2f)).transform;
        Transform canvas = Canvas().transform;
        // Seeding with 25 wood gives 20 in slot 0 and 5 in slot 1. The null entry and the
        // zero-wood entry add nothing.
        InventoryManager inv = Scenes.Inventory(2, 2, canvas, cam, drop, (wood, 25), (null, 3), (wood, 0));
        Transform panel = canvas.Find("InventoryPanel");
        Host.Frame();

        // 2 x 2 slots of 100 px, edge to edge, centred on the panel at (0, 200).
        var slots = Enumerable.Range(0, 4).Select(i => panel.GetChild(i).GetComponent<InventorySlot>()).ToArray();
        Assert.True(Near(new Vector3(-50f, 250f, 0f), slots[0].transform.position));
        Assert.True(Near(new Vector3(50f, 250f, 0f), slots[1].transform.position));
        Assert.True(Near(new Vector3(-50f, 150f, 0f), slots[2].transform.position));
        Assert.True(Near(new Vector3(50f, 150f, 0f), slots[3].transform.position));
        Assert.False(panel.gameObject.activeSelf);
        Assert.Equal(new[] { 20, 5, 0, 0 }, Enumerable.Range(0, 4).Select(i => inv.GetBackendSlot(i).Amount));
        Assert.Equal("20", slots[0].transform.Find("Amount").GetComponent<TextMeshProUGUI>().text);
        // AddItem returns what did not fit. The sword goes to the first empty slot, index 2.
        Assert.Equal(0, inv.AddItem(sword, 1));
        Assert.Equal(sword, inv.GetBackendSlot(2).Item);

        // Drag slot 1 (5 wood) onto slot 2 (sword).
        var drag = new PointerEventData { button = PointerEventData.InputButton.Left, pointerDrag = slots[1].gameObject };
        slots[1].OnBeginDrag(drag);
        slots[2].OnDrop(drag);
        slots[1].OnEndDrag(drag);
        Assert.Equal(sword, inv.GetBackendSlot(1).Item);
        Assert.Equal((wood, 5), (inv.GetBackendSlot(2).Item, inv.GetBackendSlot(2).Amount));
        Assert.Equal("SwordIcon", Icon(slots[1]).sprite.name);
        Assert.Equal("WoodIcon", Icon(slots[2]).sprite.name);

        var right = new PointerEventData { button = PointerEventData.InputButton.Right };
        // A right click drops the whole stack. A pickup holding 5 wood appears at the drop point,
        // moving forward and up, and the slot and its icon are emptied.
        slots[2].OnPointerClick(right);
        PickableObject dropped = Object.FindObjectOfType<PickableObject>();
        Assert.Equal((wood, 5), (dropped.itemData, dropped.amount));
        Assert.True(Near(drop.position, dropped.transform.position));
        Vector3 v = dropped.GetComponent<Rigidbody>().linearVelocity;
        Assert.True(v.z > 0f && v.y > 0f);
        Assert.Null(inv.GetBackendSlot(2).Item);
        Assert.False(Icon(slots[2]).gameObject.activeSelf);

        // Check: no dropPrefab -> warning, the sword stays.
        slots[1].OnPointerClick(right);
        Assert.Contains("Cannot drop 'Sword': No Drop Prefab assigned in the ScriptableObject!", Logs);
        Assert.Equal(sword, inv.GetBackendSlot(1).Item);
    }

    [Fact]
    public void AddItemStacksSpillsAndReturnsLeftover()
    {
        ItemData wood = Item("Wood", ItemType.Material, 10), sword = Item("Sword", ItemType.Equipment);
        InventoryManager inv = Scenes.Inventory(1, 3, Canvas().transform);
        Host.Frame();
        Assert.Equal(0, inv.AddItem(wood, 4));
        Assert.Equal(0, inv.AddItem(sword, 1));
        Assert.Equal(0, inv.AddItem(wood, 15)); // 6 top up slot 0, 9 spill into slot 2
        Assert.Equal(new[] { 10, 1, 9 }, Enumerable.Range(0, 3).Select(i => inv.GetBackendSlot(i).Amount));
        // Slot 2 has room for 1 more, so 2 of the 3 wood come back. The sword needs an empty slot
        // and none is left, so both are returned with a warning.
        Assert.Equal(2, inv.AddItem(wood, 3));
        Assert.Equal(10, inv.GetBackendSlot(2).Amount);
        Assert.Equal(2, inv.AddItem(sword, 2));
        Assert.Contains("Inventory is full!", Logs);
    }

    [Fact]
    public void SetItemClampsAmount()
    {
        ItemData wood = Item("Wood", ItemType.Material, 20);
        var slot = new Slot(0);
        // The amount is clamped to the stack max (50 → 20) and raised to at least 1 (0 → 1).
        // Equipment is held at 1 (5 → 1).
        slot.SetItem(wood, 50);
        Assert.Equal(20, slot.Amount);
        slot.SetItem(wood, 0);
        Assert.Equal(1, slot.Amount);
        slot.SetItem(wood, 7);
        Assert.Equal(7, slot.Amount);
        slot.SetItem(Item("Sword", ItemType.Equipment), 5);
        Assert.Equal(1, slot.Amount);
    }

    [Fact]
    public void DebugCheats()
    {
        ItemData wood = Item("Wood", ItemType.Material, 100), stone = Item("Stone", ItemType.Material, 100),
            clay = Item("Clay", ItemType.Material, 100), axe = Item("Axe", ItemType.Equipment), pick = Item("Pickaxe", ItemType.Equipment);
        InventoryManager inv = Scenes.Inventory(2, 3, Canvas().transform);
        InventoryDebugCheats cheats = Build("Cheats", g =>
        {
            var c = g.AddComponent<InventoryDebugCheats>();
            (c.woodItem, c.stoneItem, c.extraMaterial1, c.axeItem, c.pickaxeItem) = (wood, stone, clay, axe, pick);
        }).GetComponent<InventoryDebugCheats>();
        Host.Frame();

        // Check: cheats off -> keys and the context menu add nothing; the menu warns.
        Host.Tap(KeyCode.F8);
        cheats.AddWood();
        Assert.Equal(0, Count(inv, wood));
        Assert.Contains("[InvCheats] AddWood blocked: cheats disabled.", Logs);

        cheats.enableDebugInventoryCheats = true;
        // Expected amounts: F8 adds 10 wood, F9 adds 10 stone, F10 adds 50 each of wood, stone and
        // the extra material, and F11 adds one axe and one pickaxe. The 2 × 3 grid with 100-item
        // stacks holds all of it in five slots.
        Host.Tap(KeyCode.F8);
        Host.Tap(KeyCode.F9);
        Assert.Equal((10, 10), (Count(inv, wood), Count(inv, stone)));
        Host.Tap(KeyCode.F10);
        Assert.Equal((60, 60, 50), (Count(inv, wood), Count(inv, stone), Count(inv, clay)));
        Host.Tap(KeyCode.F11);
        Assert.Equal((1, 1), (Count(inv, axe), Count(inv, pick)));
        cheats.AddStone();
        Assert.Equal(70, Count(inv, stone));
    }

    [Fact]
    public void ItemByName()
    {
        ItemData wood = Item("Wood", ItemType.Material, 20);
        // Registers wood under the path that SetItemByName loads from.
        Host.RegisterAsset("Items/Wood", wood);
        var slot = new Slot(0);
        slot.SetItemByName("Items/Wood", 5);
        Assert.Equal((wood, 5), (slot.Item, slot.Amount));

        // An unknown path logs an error instead of setting an item.
        new Slot(1).SetItemByName("Items/Nothing");
        Assert.Contains("ItemData 'Items/Nothing' not found. Ensure it is inside a 'Resources' folder.", Logs);
    }
}

/*
 * Tests the hotbar: its layout, number-key selection, resizing by dragging the end arrows and by
 * keys, dropping inventory items into slots, swapping slots, and clearing a slot by dragging it
 * off the bar. It also checks that the selected index follows when slots are added or erased on
 * the left. Drag builds left-button pointer events with a drag source, a horizontal delta and an
 * optional hovered object.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Scenes;

public class HotbarTests : WorldTest
{
    // The bar's slots, left to right.
    static HotbarSlot[] Slots(Transform bar) =>
        bar.GetComponentsInChildren<HotbarSlot>().OrderBy(s => s.transform.position.x).ToArray();
    /// <summary>
    /// A slot counts as selected when its Selection child is active.
    /// </summary>
    static bool Selected(HotbarSlot s) => s.transform.Find("Selection").gameObject.activeSelf;
    static PointerEventData Drag(Component from, float dx = 0f, GameObject over = null) => new PointerEventData
    { button = PointerEventData.InputButton.Left, pointerDrag = from.gameObject, delta = new Vector2(dx, 0f), pointerCurrentRaycast = new RaycastResult { gameObject = over } };

    [Fact]
    public void Hotbar()
    {
        ItemData wood = Item("Wood", ItemType.Material, 20), stone = Item("Stone", ItemType.Material, 20), sword = Item("Sword", ItemType.Equipment);
        Transform canvas = Canvas().transform;
        Scenes.Inventory(1, 3, canvas, null, null, (wood, 7), (stone, 4), (sword, 1));
        HotbarManager bar = Scenes.Hotbar(3, 5, canvas);
        Build("Tester", g => g.AddComponent<HotbarTester>());
        HotbarResizeArrow leftArrow = canvas.Find("LeftArrow").GetComponent<HotbarResizeArrow>();
        HotbarResizeArrow rightArrow = canvas.Find("RightArrow").GetComponent<HotbarResizeArrow>();
        Transform parent = canvas.Find("HotbarSlots");
        // Count runs a frame before reading childCount so that changes made in the step are
        // reflected.
        int Count() { Host.Frame(); return parent.childCount; }
        Host.Frame();

        HotbarSlot[] s = Slots(parent);
        // Three slots sit 100 px apart, centred on the bar's origin.
        Assert.Equal(new[] { -100f, 0f, 100f }, s.Select(x => x.transform.localPosition.x));
        Assert.Equal(new[] { true, false, false }, s.Select(Selected));
        Host.Tap(KeyCode.Alpha3);
        // Alpha9 points past the three slots and leaves index 2 selected.
        Host.Tap(KeyCode.Alpha9); // Check: past the slot count
        Assert.Equal(2, bar.GetSelectedIndex());
        Assert.Equal(new[] { false, false, true }, s.Select(Selected));

        // Arrows: one slot per 50 px, within 3..5 slots.
        rightArrow.OnBeginDrag(Drag(rightArrow));
        rightArrow.OnDrag(Drag(rightArrow, 120f));
        rightArrow.OnDrag(Drag(rightArrow, 60f));
        Assert.Equal(5, Count());
        Assert.Equal(350f, canvas.Find("RightArrow").localPosition.x, 3);
        rightArrow.OnBeginDrag(Drag(rightArrow));
        // A new drag of -100 px is two steps back, from 5 slots to 3.
        rightArrow.OnDrag(Drag(rightArrow, -100f));
        Assert.Equal(3, Count());
        leftArrow.OnBeginDrag(Drag(leftArrow));
        // Dragging the left arrow outward (negative x) adds a slot: 3 → 4.
        leftArrow.OnDrag(Drag(leftArrow, -50f));
        Assert.Equal(4, Count());
        leftArrow.OnDrag(Drag(leftArrow, 100f)); // erases one, then the initial slots stay
        Assert.Equal(3, Count());

        // O and P each add a slot and L erases one. The second K finds the bar at its 3-slot
        // minimum and is refused.
        Host.Tap(KeyCode.O);
        Assert.Equal(4, Count());
        Host.Tap(KeyCode.K);
        Host.Tap(KeyCode.K);
        Assert.Equal(3, Count());
        Host.Tap(KeyCode.P);
        Assert.Equal(4, Count());
        Host.Tap(KeyCode.L);
        Assert.Equal(3, Count());

        s = Slots(parent);
        // Inventory slots are ordered by gridIndex so that 0 to 2 hold the seeded wood, stone and
        // sword.
        InventorySlot[] inv = canvas.Find("InventoryPanel").GetComponentsInChildren<InventorySlot>(true).OrderBy(x => x.gridIndex).ToArray();
        s[0].OnDrop(Drag(inv[0]));
        s[1].OnDrop(Drag(inv[1]));
        s[2].OnDrop(Drag(inv[2])); // Check: equipment refused
        Assert.Equal((wood, 7), (s[0].backendSlot.Item, s[0].backendSlot.Amount));
        // Inventory slot 0 still holds the wood after the drop into the hotbar.
        Assert.Equal(wood, InventoryManager.Instance.GetBackendSlot(0).Item);
        Assert.Null(s[2].backendSlot.Item);
        Assert.True(s[0].transform.Find("Icon").gameObject.activeSelf);

        // Swap hotbar slots 0 and 1.
        s[0].OnBeginDrag(Drag(s[0]));
        s[1].OnDrop(Drag(s[0]));
        s[0].OnEndDrag(Drag(s[0], 0f, s[1].gameObject));
        Assert.Equal((stone, 4), (s[0].backendSlot.Item, s[0].backendSlot.Amount));
        Assert.Equal((wood, 7), (s[1].backendSlot.Item, s[1].backendSlot.Amount));

        // Drag slot 1 out of the bar.
        s[1].OnBeginDrag(Drag(s[1]));
        s[1].OnEndDrag(Drag(s[1]));
        Assert.Null(s[1].backendSlot.Item);
        Assert.False(s[1].transform.Find("Icon").gameObject.activeSelf);
    }

    [Fact]
    public void SelectionFollowsLeftSideChanges()
    {
        Transform canvas = Canvas().transform;
        HotbarManager bar = Scenes.Hotbar(1, 5, canvas);
        Host.Frame();
        HotbarSlot first = Slots(canvas.Find("HotbarSlots"))[0];
        // Adding on the right leaves the index alone. Adding on the left moves the index up by one
        // so the same slot stays selected, and erasing on the left moves it back.
        bar.AddSlotRight();
        Assert.Equal(0, bar.GetSelectedIndex());
        bar.AddSlotLeft();
        Assert.Equal(1, bar.GetSelectedIndex());
        Assert.True(Selected(first));
        bar.EraseSlotLeft();
        Assert.Equal(0, bar.GetSelectedIndex());
        Assert.True(Selected(first));

        // Erasing the selected slot, on either side, clears the selection.
        bar.AddSlotLeft();
        // Alpha1 selects the new leftmost slot, which the left erase then removes.
        Host.Tap(KeyCode.Alpha1);
        bar.EraseSlotLeft();
        Assert.Equal(-1, bar.GetSelectedIndex());
        Assert.Null(bar.GetSelectedSlot());
        Assert.False(Selected(first));
        Host.Tap(KeyCode.Alpha2);
        Assert.Equal(1, bar.GetSelectedIndex());
        bar.EraseSlotRight();
        Assert.Equal(-1, bar.GetSelectedIndex());
    }
}

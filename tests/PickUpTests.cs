/*
 * Checks PickableObject.PickUp against a one-row, two-slot inventory and the static
 * OnAnyItemPickedUp event, including a second PickUp call and a missing ItemData.
 */
using UnityEngine;
using Xunit;
using static Scenes;

public class PickUpTests : WorldTest
{
    [Fact]
    public void PickUp()
    {
        ItemData wood = Item("Wood", ItemType.Material, 4);
        InventoryManager inventory = Inventory(1, 2, Canvas().transform);
        Host.Frame();
        var reported = new System.Collections.Generic.List<int>();
        System.Action<ItemData, int> onPicked = (item, amount) => reported.Add(amount);
        // The event is static, so the finally block removes this handler and it cannot fire in
        // later tests.
        PickableObject.OnAnyItemPickedUp += onPicked;
        try
        {
            // 10 wood into two slots of 4 each: 8 fit, so the event reports 8 and slot 1 holds 4.
            PickableObject pickup = Pickup(wood, 10, Vector3.zero);
            pickup.PickUp();
            // The second call adds nothing; reported keeps one entry.
            pickup.PickUp();
            Assert.False(pickup.GetComponent<Collider>().enabled);
            // The collider is off at once, but the object is only gone after a frame.
            Host.Frame();

            Assert.True(pickup == null);
            Assert.Equal(new[] { 8 }, reported);
            Assert.Equal(4, inventory.GetBackendSlot(1).Amount);
        }
        finally { PickableObject.OnAnyItemPickedUp -= onPicked; }
    }

    [Fact]
    public void PickUpWithoutItemDataLogsAnError()
    {
        Inventory(1, 1, Canvas().transform);
        Host.Frame();
        // itemData is cleared after the pickup is made, so PickUp runs without it and logs the
        // error.
        Pickup(Item("Wood", ItemType.Material), 1, Vector3.zero).itemData = null;
        Object.FindObjectOfType<PickableObject>().PickUp();
        Assert.Contains("PickableObject is missing ItemData reference!", Logs);
    }
}

/*
 * Checks which crosshair targets get outlined, seen as the Model child's layer changing to 7 and
 * back to 0, and checks the pickup indicator and popup. World builds the ground, action manager,
 * hotbar and a player with an inventory. Box makes a collider target with a Model renderer and an
 * optional OutlineHighlighter. Turn feeds Mouse X for one frame and clears it. Each default Turn
 * of 45 yaws the player 90 degrees, so CrosshairOutline places targets at +z, +x, -z and -x and
 * visits them in that order.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Xunit;
using static Scenes;

public class OutlineTests : WorldTest
{
    // A player on the ground, looking along +z at eye height 1.6, with a hotbar and an inventory.
    static void World(GameObject canvas, System.Action<GameObject> wire)
    {
        Ground();
        Build("ActionManager", g => g.AddComponent<ActionManager>());
        Hotbar(3, 9, canvas.transform);
        Player(new Vector3(0f, 1f, 0f), Inventory(1, 2, canvas.transform), wire);
    }

    static GameObject Box(string name, Vector3 pos, bool highlighter = true) => Build(name, g =>
    {
        g.transform.position = pos;
        g.AddComponent<BoxCollider>();
        Child(g, "Model").AddComponent<MeshRenderer>();
        if (highlighter) g.AddComponent<OutlineHighlighter>();
    });

    /// <summary>
    /// Reads the layer from the child named "Model", which the outline changes on both boxes and
    /// pickups.
    /// </summary>
    static int Layer(GameObject g) => g.transform.Find("Model").gameObject.layer;

    // Turns the player 90 degrees to the right through the mouse.
    static void Turn(float x = 45f)
    {
        Host.SetAxis("Mouse X", x);
        Host.Frame();
        Host.SetAxis("Mouse X", 0f);
        Host.Frame();
    }

    [Fact]
    public void CrosshairOutline()
    {
        // The driver casts from the player's PlayerCamera child.
        World(Canvas(), g => g.AddComponent<CrosshairOutlineDriver>().playerCamera = g.transform.Find("PlayerCamera"));
        GameObject crate = Box("Crate", new Vector3(0f, 1.6f, 3f));
        PickableObject pickup = Pickup(Item("Wood", ItemType.Material), 1, new Vector3(3f, 1.6f, 0f));
        pickup.gameObject.AddComponent<OutlineHighlighter>();
        GameObject node = Box("Node", new Vector3(0f, 1.6f, -3f));
        Stone3DMeshChanger stone = node.AddComponent<Stone3DMeshChanger>();
        stone.stoneMeshes = new[] { Cube(1f), Cube(0.8f), Cube(0.6f) };
        stone.requiredToolType = ToolType.Pickaxe;
        GameObject plain = Box("Plain", new Vector3(-3f, 1.6f, 0f), highlighter: false);
        Host.Frame();
        HotbarManager bar = HotbarManager.Instance;
        bar.SelectSlot(1);
        bar.GetSelectedSlot().SetItem(Item("Pickaxe", ItemType.Equipment, 1, ToolType.Pickaxe));
        // Slot 1 holds the pickaxe and slot 0 is left empty and selected, so the node is first
        // seen with an empty hand.
        bar.SelectSlot(0);
        Host.Frame();
        // The crate straight ahead along +z is outlined.
        Assert.Equal(7, Layer(crate));

        Turn(); // the pick-up: never outlined
        Assert.Equal(0, Layer(crate));
        Assert.Equal(0, Layer(pickup.gameObject));

        Turn(); // the node wants a pickaxe; slot 0 is empty
        Assert.Equal(0, Layer(node));
        // Alpha2 selects slot 1, the pickaxe, and a frame later the node is outlined.
        Host.Tap(KeyCode.Alpha2);
        Host.Frame();
        Assert.Equal(7, Layer(node));

        Turn(); // no highlighter: ignored
        // Turning away from the node clears its outline.
        Assert.Equal(0, Layer(node));
        Assert.Equal(0, Layer(plain));
    }

    [Fact]
    public void IndicatorAndPickupPopup()
    {
        GameObject canvas = Canvas();
        IndicatorController ic = Indicator(canvas);
        InventoryManager inventory = null;
        World(canvas, g =>
        {
            g.GetComponent<FirstPersonController>().indicatorController = ic;
            inventory = g.GetComponent<FirstPersonController>().inventoryManager;
        });
        ItemData wood = Item("Wood", ItemType.Material, 20);
        // The pickup sits 2 ahead at eye height 1.6, under the crosshair.
        PickableObject pickup = Pickup(wood, 3, new Vector3(0f, 1.6f, 2f));
        Host.Frame();
        // Two frames pass before the indicator is checked.
        Host.Frame();
        Assert.True(ic.indicatorVisual.activeSelf);
        // The indicator sits 0.5 above the pickup: y 1.6 + 0.5 = 2.1.
        Assert.Equal(new Vector3(0f, 2.1f, 2f), ic.transform.position);
        Assert.Equal(7, Layer(pickup.gameObject));

        pickup.transform.position = new Vector3(0.2f, 1.6f, 2f);
        Host.Frame();
        // It follows the pickup as it moves: x goes from 0 to 0.2.
        Assert.Equal(new Vector3(0.2f, 2.1f, 2f), ic.transform.position);

        Turn(); // looking away hides the indicator and restores the layer
        Assert.False(ic.indicatorVisual.activeSelf);
        Assert.Equal(0, Layer(pickup.gameObject));

        Turn(-45f);
        Assert.True(ic.indicatorVisual.activeSelf);
        // E picks up all 3 into slot 0 and shows "+3 Wood" with the item's icon.
        Host.Tap(KeyCode.E);
        Assert.Equal(3, inventory.GetBackendSlot(0).Amount);
        Assert.True(ic.pickupFeedbackVisual.activeSelf);
        Assert.Equal("+3 Wood", ic.pickupFeedbackText.text);
        Assert.Same(wood.itemIcon, ic.pickupFeedbackIcon.sprite);
        Assert.True(ic.pickupFeedbackIcon.enabled);

        Host.Seconds(1.9f);
        Assert.True(ic.pickupFeedbackVisual.activeSelf);
        Host.Seconds(0.2f);
        // The popup is still visible at 1.9 s and gone by 2.1 s.
        Assert.False(ic.pickupFeedbackVisual.activeSelf);

        // A null item leaves the popup hidden and its text unchanged.
        ic.ShowPickupFeedback(null, 5);
        Assert.False(ic.pickupFeedbackVisual.activeSelf);
        Assert.Equal("+3 Wood", ic.pickupFeedbackText.text);
    }
}

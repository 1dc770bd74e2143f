/*
 * Drives a stone node through its mesh stages using a player, hotbar and tools built in code.
 * World builds the scene, sets the bar and mount fields and returns the stone, so it must run
 * before Tool or Hold. Tool makes an equippable item whose prefab carries a kinematic trigger
 * collider and a ToolCollisionHandler. Hold puts an item in a hotbar slot, and Swing clicks the
 * left button and then lets time pass. Mining checks the tool-type rule, the mesh stages,
 * destruction and drops; MiningLegacyRoute checks the path taken with ToolType.None or with
 * useNewRouting off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Scenes;

public class MiningTests : WorldTest
{
    HotbarManager bar;
    Transform mount;
    /// <summary>
    /// The three stage meshes in order. The assertions use Assert.Same, so the stone must show
    /// these exact instances, not copies.
    /// </summary>
    readonly Mesh[] meshes = { Cube(1f), Cube(0.8f), Cube(0.6f) };

    // Player on the ground with hotbar, ActionManager and WeaponHandler; a stone in the tool's reach.
    Stone3DMeshChanger World(string tag, System.Action<GameObject> wire = null)
    {
        Ground();
        Build("ActionManager", g => g.AddComponent<ActionManager>());
        bar = Hotbar(3, 9, Canvas().transform);
        mount = Player(new Vector3(0f, 1f, 0f)).playerCamera.Find("WeaponMount");
        Build("WeaponHandler", g => g.AddComponent<WeaponHandler>().weaponMountPoint = mount);
        // The stone sits 0.9 ahead of the player at y 1.6, inside the swung tool's reach.
        return Build("Stone", g =>
        {
            g.tag = tag;
            g.transform.position = new Vector3(0f, 1.6f, 0.9f);
            g.AddComponent<BoxCollider>();
            Stone3DMeshChanger s = g.AddComponent<Stone3DMeshChanger>();
            s.stoneMeshes = meshes;
            s.requiredToolType = ToolType.Pickaxe;
            // wire runs after the stone's own setup, so a test can add components such as
            // ResourceDropper to the finished node.
            wire?.Invoke(g);
        }).GetComponent<Stone3DMeshChanger>();
    }

    ItemData Tool(string name, ToolType type, bool routing = true)
    {
        ItemData item = Item(name, ItemType.Equipment, 1, type);
        item.animationTrigger = "Swing";
        // Swing waits 1.2 s after release, which is longer than this 0.3 s delay, so each swing
        // ends before the next begins.
        item.colliderActivationDelay = 0.3f;
        GameObject model = item.equippedPrefab = Host.Prefab(name);
        model.AddComponent<BoxCollider>().isTrigger = true;
        model.AddComponent<Rigidbody>().isKinematic = true;
        model.AddComponent<ToolCollisionHandler>().useNewRouting = routing;
        // Also adds a child named after the tool under the weapon mount.
        Child(mount.gameObject, name);
        return item;
    }

    void Hold(int slot, ItemData item)
    {
        bar.SelectSlot(slot);
        bar.GetSelectedSlot().SetItem(item);
        // One frame passes after the item is set, so the selection is in place before the next
        // Swing.
        Host.Frame();
    }

    void Swing()
    {
        Host.PressMouse(0);
        Host.Frame();
        Host.ReleaseMouse(0);
        Host.Seconds(1.2f);
    }

    /// <summary>
    /// Reads the MeshFilter's sharedMesh, which the assertions compare against the meshes array by
    /// reference.
    /// </summary>
    Mesh Shown(Component stone) => stone.GetComponent<MeshFilter>().sharedMesh;

    [Fact]
    public void Mining()
    {
        ItemData ore = Item("Ore", ItemType.Material, 20);
        ore.dropPrefab = PickupPrefab("OrePickup");
        Stone3DMeshChanger stone = World("Untagged", g =>
        {
            ResourceDropper d = g.AddComponent<ResourceDropper>();
            Host.Wire(d, "dropItem", ore);
            Host.Wire(d, "dropsPerNode", 3);
            Host.Wire(d, "amountMin", 2);
            Host.Wire(d, "amountMax", 4);
        });
        // A node given only two meshes should log the three-mesh warning on the next frame.
        Build("Pebble", g => g.AddComponent<Stone3DMeshChanger>().stoneMeshes = new[] { Cube(1f), Cube(0.5f) });
        Host.Frame();
        Assert.Contains("Assign at least 3 meshes!", Logs);

        // The axe does not match the stone's requiredToolType of Pickaxe, so the stone stays at
        // mesh 0.
        Hold(0, Tool("Axe", ToolType.Axe));
        Swing();
        Assert.Same(meshes[0], Shown(stone));

        Hold(0, Tool("Pickaxe", ToolType.Pickaxe));
        Swing();
        Assert.Same(meshes[1], Shown(stone));
        // Once a swing has finished, the tool's collider is expected to be off again.
        Assert.False(Object.FindObjectOfType<ToolCollisionHandler>().GetComponent<Collider>().enabled);
        Swing();
        Assert.Same(meshes[2], Shown(stone));
        Swing();
        // After the third pickaxe hit the stone is destroyed; Unity's overloaded == reports a
        // destroyed object as null.
        Assert.True(stone == null);

        var amounts = new List<int>();
        // FindObjectOfType skips inactive objects, so deactivating each pickup after reading it
        // lets the loop reach the next one and stop when none remain.
        for (PickableObject p; (p = Object.FindObjectOfType<PickableObject>()) != null; p.gameObject.SetActive(false))
        {
            Assert.Same(ore, p.itemData);
            amounts.Add(p.amount);
        }
        Assert.Equal(3, amounts.Count);
        // dropsPerNode 3 gives three pickups, each with an amount in the inclusive range 2 to 4
        // set by amountMin and amountMax.
        Assert.All(amounts, a => Assert.InRange(a, 2, 4));

        // Leaving the scene destroys a node without dropping into the next one.
        Build("Boulder", g => Host.Wire(g.AddComponent<ResourceDropper>(), "dropItem", ore));
        Host.RegisterScene("Cave", () => { });
        SceneManager.LoadScene("Cave");
        Host.Frame();
        // The Cave scene builds nothing, so any pickup found here would have come from the
        // unloaded Boulder.
        Assert.True(Object.FindObjectOfType<PickableObject>() == null);
    }

    [Fact]
    public void MiningLegacyRoute()
    {
        // Unlike Mining, the stone here is tagged "stone".
        Stone3DMeshChanger stone = World("stone");
        Host.Frame();
        // A tool of ToolType.None takes the legacy route, which needs hotbar slot 0.
        ItemData stick = Tool("Stick", ToolType.None);
        Hold(0, stick);
        // Hold selects slot 1 last, so the first swing comes from slot 1 and leaves mesh 0.
        Hold(1, stick);
        Swing();
        Assert.Same(meshes[0], Shown(stone));
        // Alpha1 selects slot 0, the slot the legacy route mines from.
        Host.Tap(KeyCode.Alpha1);
        Swing();
        Assert.Same(meshes[1], Shown(stone));

        // With useNewRouting off, even a tool the stone does not accept mines it.
        Hold(0, Tool("Axe", ToolType.Axe, routing: false));
        Swing();
        Assert.Same(meshes[2], Shown(stone));
    }
}

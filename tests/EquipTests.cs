/*
 * Checks equipping from the hotbar and the timed attack that follows. Selecting the axe slot
 * clones its prefab under the mount child that carries the item's name. A click then sets the
 * animator trigger and starts an action through ActionManager, and the clone's collider turns on
 * only after colliderActivationDelay and is off again when the action ends. The torch slot covers
 * an item with no matching container and no animation trigger.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Scenes;

public class EquipTests : WorldTest
{
    [Fact]
    public void EquipAndAct()
    {
        GameObject model = Host.Prefab("AxeModel");
        model.AddComponent<BoxCollider>().isTrigger = true;
        ItemData axe = Item("Axe", ItemType.Equipment, 1, ToolType.Axe);
        (axe.equippedPrefab, axe.animationTrigger, axe.colliderActivationDelay) = (model, "Chop", 0.3f);
        ItemData torch = Item("Torch", ItemType.Equipment); // no trigger, no container
        torch.equippedPrefab = Host.Prefab("TorchModel");

        Transform canvas = Canvas().transform;
        Scenes.Hotbar(3, 9, canvas);
        Build("ActionManager", g => g.AddComponent<ActionManager>());
        Ground();
        FirstPersonController player = Player(new Vector3(0f, 1f, 0f));
        Transform mount = player.playerCamera.Find("WeaponMount");
        // Only the Axe container exists under the mount, which the torch warning check relies on.
        Transform container = Child(mount.gameObject, "Axe").transform;
        Build("WeaponHandler", g => g.AddComponent<WeaponHandler>().weaponMountPoint = mount);
        Host.Frame();
        // Slots are sorted by x so that index 1 is the second slot from the left, the one Alpha2
        // selects.
        HotbarSlot[] slots = canvas.Find("HotbarSlots").GetComponentsInChildren<HotbarSlot>().OrderBy(s => s.transform.position.x).ToArray();
        slots[1].backendSlot.SetItem(axe);
        slots[2].backendSlot.SetItem(torch);

        Host.Tap(KeyCode.Alpha2);
        Host.Frame();
        Assert.Equal(1, container.childCount);
        Assert.Equal("AxeModel(Clone)", container.GetChild(0).name);
        Collider weapon = container.GetChild(0).GetComponent<Collider>();
        Assert.False(weapon.enabled);

        Host.PressMouse(0);
        Host.Frame();
        Host.ReleaseMouse(0);
        Assert.True(player.animator.GetBool("Chop"));
        Assert.True(ActionManager.Instance.IsActionInProgress());
        // 0.26 s is before the 0.3 s delay, so the collider is still off. Another 0.1 s brings the
        // total to 0.36 s, past the delay.
        Host.Seconds(0.26f);
        Assert.False(weapon.enabled);
        Host.Seconds(0.1f); // on at 0.3 s (+1 frame), before FirstPersonController's 0.4 s default
        Assert.True(weapon.enabled);
        Host.PressMouse(0); // ignored: the action started at 0 still ends at the clip's 1 s
        Host.Frame();
        Host.ReleaseMouse(0);
        Host.Seconds(0.5f);
        Assert.True(ActionManager.Instance.IsActionInProgress());
        // 0.26 + 0.1 + 0.5 = 0.86 s is still inside the 1 s clip. Another 0.2 s reaches 1.06 s,
        // which is past its end.
        Host.Seconds(0.2f);
        Assert.False(ActionManager.Instance.IsActionInProgress());
        Assert.False(weapon.enabled); // the swing hit nothing; the collider is off again

        // Check: no container -> warning; no animationTrigger -> the click starts nothing.
        Host.Tap(KeyCode.Alpha3);
        Host.Frame();
        Assert.Contains("[WeaponHandler] No child object named 'Torch' found under WeaponMount", Logs);
        // Switching to the torch leaves the Axe container empty, so the axe clone is removed.
        Assert.Equal(0, container.childCount);
        Host.PressMouse(0);
        Host.Frame();
        Assert.False(ActionManager.Instance.IsActionInProgress());
    }
}

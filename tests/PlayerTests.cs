/*
 * Walks one first-person player through landing, walking, opening and closing the inventory,
 * picking up, swinging and looking around. Every step reuses the same scene, so the order matters.
 * The inventory must be closed again before E picks up and the click swings, and the swing needs
 * WeaponHandler.Instance.
 */
using UnityEngine;
using Xunit;
using static Scenes;

public class PlayerTests : WorldTest
{
    [Fact]
    public void FirstPersonPlayer()
    {
        Ground();
        ActionManager actions = Build("ActionManager", g => g.AddComponent<ActionManager>()).GetComponent<ActionManager>();
        GameObject canvas = Canvas();
        InventoryManager inventory = Inventory(2, 2, canvas.transform);
        HotbarManager hotbar = Hotbar(3, 9, canvas.transform);
        FirstPersonController player = Player(new Vector3(0f, 3f, 0f), inventory, g =>
        {
            var fpc = g.GetComponent<FirstPersonController>();
            fpc.walkingLoopSound = new AudioClip { name = "Steps", length = 1f };
            // A 60-degree vertical limit means the clamped camera forward has y = sin 60°, about
            // 0.866, which the pitch assertion checks.
            fpc.verticalLookLimit = 60f;
        });
        // As in the village; ActionManager.PerformAction needs WeaponHandler.Instance.
        Build("WeaponHandler", g => g.AddComponent<WeaponHandler>().weaponMountPoint = player.playerCamera.Find("WeaponMount"));
        var cc = player.GetComponent<CharacterController>();
        Animator animator = player.animator;
        Host.Seconds(1f);
        Assert.True(cc.isGrounded);
        Assert.Equal(1f, player.transform.position.y, 3); // feet on the ground top
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        AudioSource steps = player.GetComponent<AudioSource>();
        Assert.False(steps.isPlaying);

        // Forward for 0.2 s at moveSpeed 5.
        Host.SetAxis("Vertical", 1f);
        Host.Frames(10);
        // Speed 5 for 0.2 s gives 5 × 0.2 = 1 unit along z.
        Assert.Equal(1f, player.transform.position.z, 3);
        Assert.True(cc.isGrounded);
        Assert.True(animator.GetBool("isRunningForward"));
        Assert.False(animator.GetBool("isIdle"));
        Assert.True(steps.isPlaying);
        Host.SetAxis("Vertical", 0f);
        Host.Frame();
        Assert.True(animator.GetBool("isIdle"));
        Assert.False(animator.GetBool("isRunningForward"));
        Assert.False(steps.isPlaying);

        // A sword in the selected slot; wood under the crosshair.
        ItemData sword = Item("Sword", ItemType.Equipment);
        sword.animationTrigger = "Swing";
        hotbar.GetSelectedSlot().SetItem(sword);
        ItemData wood = Item("Wood", ItemType.Material, 20);
        // The wood is placed 2 ahead of the camera, under the crosshair.
        PickableObject pickup = Pickup(wood, 3, player.playerCamera.position + Vector3.forward * 2f);

        GameObject panel = canvas.transform.Find("InventoryPanel").gameObject;
        Assert.False(panel.activeSelf);
        Host.Tap(KeyCode.Tab);
        Assert.True(panel.activeSelf);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
        // Check: E and a click do nothing while the inventory is open.
        Host.Tap(KeyCode.E);
        Host.PressMouse(0);
        Host.Frame();
        Host.ReleaseMouse(0);
        Host.Frame();
        // While the inventory is open, the pickup remains, slot 0 stays empty, and no action or
        // Swing trigger starts.
        Assert.False(pickup == null);
        Assert.Null(inventory.GetBackendSlot(0).Item);
        Assert.False(actions.IsActionInProgress());
        Assert.False(animator.GetBool("Swing"));

        Host.Tap(KeyCode.Tab);
        Assert.False(panel.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);

        Host.Tap(KeyCode.E);
        // Once the inventory is closed, E picks up all 3 wood into slot 0.
        Assert.True(pickup == null);
        Assert.Equal(3, inventory.GetBackendSlot(0).Amount);

        Host.PressMouse(0);
        Host.Frame();
        Host.ReleaseMouse(0);
        Assert.True(animator.GetBool("Swing"));
        // The click sets the sword's Swing trigger and starts an action.
        Assert.True(actions.IsActionInProgress());

        // Pitch clamps at the limit (mouse up looks up); yaw turns the body.
        Host.SetAxis("Mouse Y", 100f);
        Host.SetAxis("Mouse X", 45f);
        Host.Frame();
        Host.SetAxis("Mouse Y", 0f);
        Host.SetAxis("Mouse X", 0f);
        Assert.Equal((float)System.Math.Sin(System.Math.PI / 3), player.playerCamera.forward.y, 3);
        // Mouse X 45 yaws the body to 90 degrees, so it faces +x.
        Assert.Equal(1f, player.transform.forward.x, 3);
        Assert.Equal(90f, player.transform.eulerAngles.y, 2);
        Assert.DoesNotContain(Logs, l => l.Contains("Exception"));
    }
}

/*
 * Checks RadialMenu in two setups. The first is a paged menu: a root page and a Segments page of
 * RadialSlice buttons. The second is a legacy layout that picks a segment by mouse angle while the
 * right button is held. Slice adds a RadialSlice and sets its fields through Host.Wire, choosing
 * the recipe or submenu field by the target's runtime type. World builds the camera, placement and
 * paged menu, fills the sub, off and hut fields, and locks the cursor, so each test starts with
 * the menu closed and the cursor locked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Scenes;

public class RadialMenuTests : WorldTest
{
    RadialMenu menu;
    RadialSlice sub, off, hut;

    static RadialSlice Slice(GameObject root, string name, RadialSlice.SliceAction action, object target = null)
    {
        RadialSlice s = UiChild(root, name).AddComponent<RadialSlice>();
        Host.Wire(s, "action", action);
        // A target that is neither a recipe nor a MenuState is ignored; with no target, only
        // action is set.
        if (target is BuildingRecipe r) Host.Wire(s, "recipe", r);
        if (target is RadialMenu.MenuState m) Host.Wire(s, "submenuTarget", m);
        return s;
    }

    // Root holds a submenu slice and a disabled one; Segments holds the hut recipe.
    void World()
    {
        Build("Camera", g => { g.tag = "MainCamera"; g.AddComponent<Camera>(); });
        GameObject prefab = Host.Prefab("Hut");
        prefab.AddComponent<MeshFilter>().sharedMesh = Cube(2f);
        var recipe = ScriptableObject.CreateInstance<BuildingRecipe>();
        recipe.buildingPrefab = prefab;
        BuildingPlacement placement = Build("Placement", g => g.AddComponent<BuildingPlacement>()).GetComponent<BuildingPlacement>();
        menu = Build("Menu", g =>
        {
            RadialMenu m = g.AddComponent<RadialMenu>();
            m.placement = placement;
            m.menuVisualsRoot = UiChild(g, "Root");
            m.segmentsRoot = UiChild(g, "Segments");
            sub = Slice(m.menuVisualsRoot, "Build", RadialSlice.SliceAction.OpenSubmenu, RadialMenu.MenuState.Segments);
            off = Slice(m.menuVisualsRoot, "Off", RadialSlice.SliceAction.OpenSubmenu, RadialMenu.MenuState.Segments);
            // off is marked disabled: it hovers in a faint grey with alpha 0.2, and clicking it
            // does not change pages.
            Host.Wire(off, "disabled", true);
            hut = Slice(m.segmentsRoot, "Hut", RadialSlice.SliceAction.BuildRecipe, recipe);
        }).GetComponent<RadialMenu>();
        Host.Frame();
        Cursor.lockState = CursorLockMode.Locked; // as the player's controller holds it
    }

    static void Click(RadialSlice s, PointerEventData.InputButton b = PointerEventData.InputButton.Left) =>
        s.OnPointerClick(new PointerEventData { button = b });

    static Color Tint(RadialSlice s) => s.GetComponent<Image>().color;

    [Fact]
    public void RadialBuildMenu()
    {
        World();
        // Q opens the root page only, then unlocks and shows the cursor.
        Host.Tap(KeyCode.Q);
        Assert.True(menu.menuVisualsRoot.activeSelf && !menu.segmentsRoot.activeSelf);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);

        Color normal = Tint(sub);
        sub.OnPointerEnter(new PointerEventData());
        // Hovering an enabled slice tints it, and leaving restores the tint it had before.
        Assert.Equal(new Color(1f, 0.85f, 0.4f, 1f), Tint(sub));
        sub.OnPointerExit(new PointerEventData());
        Assert.Equal(normal, Tint(sub));
        off.OnPointerEnter(new PointerEventData());
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 0.2f), Tint(off));

        Click(off);
        // Neither the disabled slice nor a right click moves the menu off Root.
        Click(sub, PointerEventData.InputButton.Right);
        Assert.Equal(RadialMenu.MenuState.Root, menu.CurrentState);
        Click(sub);
        Assert.True(menu.segmentsRoot.activeSelf && !menu.menuVisualsRoot.activeSelf);

        hut.OnPointerEnter(new PointerEventData());
        Assert.Equal(new Color(0.35f, 1f, 0.45f, 1f), Tint(hut));
        // Clicking a recipe slice closes the menu, relocks the cursor and leaves a
        // GhostTriggerSink in the scene.
        Click(hut);
        Assert.False(menu.IsOpen || menu.segmentsRoot.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.NotNull(Object.FindObjectOfType<GhostTriggerSink>());

        // Legacy mode: hold the right button, point right of and below centre (112 degrees: segment 1 of 4), release.
        var images = new System.Collections.Generic.List<Image>();
        Build("Legacy", g =>
        {
            RadialMenu m = g.AddComponent<RadialMenu>();
            m.menuVisuals = Child(g, "Visuals");
            foreach (string text in new[] { "North", "East", "South", "West" })
            {
                GameObject seg = UiChild(m.menuVisuals, text);
                images.Add(seg.AddComponent<Image>());
                Text<TextMeshProUGUI>(seg, "Label").text = text;
            }
            m.segmentImages = images;
        });
        Host.Frame();
        Host.PressMouse(1);
        Host.SetMousePosition(new Vector3(1060f, 500f, 0f));
        // Six frames pass with the button held; then segment 1 is fully opaque and segment 0 is
        // transparent.
        Host.Frames(6);
        Assert.Equal(1f, images[1].color.a, 3);
        Assert.Equal(0f, images[0].color.a);
        Host.ReleaseMouse(1);
        Host.Frame();
        // Releasing the button logs the selected segment's label and relocks the cursor.
        Assert.Contains("Selection Released: East", Logs);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void CancelGoesBackToRootThenCloses()
    {
        World();
        Host.Tap(KeyCode.Q);
        Click(sub);
        // The first Escape goes back from Segments to Root, the second closes the menu, and a
        // third leaves it closed.
        Host.Tap(KeyCode.Escape);
        Assert.True(menu.IsOpen && menu.menuVisualsRoot.activeSelf && !menu.segmentsRoot.activeSelf);
        Assert.Equal(RadialMenu.MenuState.Root, menu.CurrentState);
        Host.Tap(KeyCode.Escape);
        Assert.False(menu.IsOpen || menu.menuVisualsRoot.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Host.Tap(KeyCode.Escape);
        Assert.False(menu.IsOpen);
    }
}

using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;

/// <summary>
/// The host part of the game's scenes: objects, prefabs and assets built as the Unity scenes, the
/// Inspector and the asset folders hold them, with blank art. Each object is built inactive, wired,
/// then activated, so its scripts see their fields from Awake on, as after a scene load.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The player's interactable mask is built from this same number (1 &lt;&lt; 6 = 64), so
    /// pick-ups and mask must change together.
    /// </summary>
    public const int InteractableLayer = 6;

    /// <summary>
    /// Builds the object inactive, parents it, lets wire add and fill components, then activates
    /// it, so Awake sees the filled fields.
    /// </summary>
    public static GameObject Build(string name, Action<GameObject> wire, Transform parent = null)
    {
        var go = new GameObject(name);
        // While inactive, added scripts are not woken. Activating first would run their Awake with
        // empty fields.
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        wire?.Invoke(go);
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// The child is not activated on its own. It follows its parent's active state, and
    /// localPosition is relative to that parent.
    /// </summary>
    public static GameObject Child(GameObject parent, string name, Vector3 localPosition = default)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    public static GameObject UiChild(GameObject parent, string name, float x = 0f, float y = 0f)
    {
        GameObject go = Child(parent, name);
        // Adding a RectTransform replaces the plain Transform. The offset is from the parent's
        // anchor.
        go.AddComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
        return go;
    }

    public static T Text<T>(GameObject parent, string name) where T : TMP_Text => UiChild(parent, name).AddComponent<T>();

    public static ItemData Item(string name, ItemType type, int maxStack = 1, ToolType tool = ToolType.None)
    {
        var item = ScriptableObject.CreateInstance<ItemData>();
        // Both the asset name and the in-game itemName come from one string, so lookups by either
        // agree.
        item.name = item.itemName = name;
        item.itemType = type;
        item.maxStackAmount = maxStack;
        item.toolType = tool;
        item.itemIcon = new Sprite { name = name + "Icon" };
        return item;
    }

    /// <summary>
    /// Only the bounds are set, giving a box of the given size with no vertices.
    /// </summary>
    public static Mesh Cube(float size) => new Mesh { bounds = new Bounds(Vector3.zero, Vector3.one * size) };

    /// <summary>A world pick-up of item: a box on the interactable layer carrying a PickableObject, its
    /// model a child, as the outline moves the model's layer.</summary>
    public static PickableObject Pickup(ItemData item, int amount, Vector3 position)
    {
        GameObject go = Build(item.itemName, g =>
        {
            g.layer = InteractableLayer;
            g.transform.position = position;
            // The collider matches the 0.5 model cube, so the pick-up rests half a unit tall.
            g.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
            g.AddComponent<Rigidbody>();
            GameObject model = Child(g, "Model");
            model.AddComponent<MeshFilter>().sharedMesh = Cube(0.5f);
            model.AddComponent<MeshRenderer>();
            PickableObject p = g.AddComponent<PickableObject>();
            p.itemData = item;
            p.amount = amount;
        });
        return go.GetComponent<PickableObject>();
    }

    /// <summary>A pick-up prefab, the dropPrefab of an item.</summary>
    public static GameObject PickupPrefab(string name)
    {
        GameObject prefab = Host.Prefab(name);
        prefab.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
        prefab.AddComponent<Rigidbody>();
        prefab.AddComponent<PickableObject>();
        return prefab;
    }

    /// <summary>
    /// Edges sit 50 from the centre, which gives the 100 x 100 slot. The hotbar passes false, as it
    /// has only side edges.
    /// </summary>
    static void SlotParts(Component slot, GameObject root, bool verticalEdges)
    {
        Host.Wire(slot, "backgroundSprite", UiChild(root, "Background").AddComponent<Image>());
        Host.Wire(slot, "boundingBoxSprite", UiChild(root, "BoundingBox").AddComponent<Image>());
        Host.Wire(slot, "itemSprite", UiChild(root, "Icon").AddComponent<Image>());
        Host.Wire(slot, "amountText", Text<TextMeshProUGUI>(root, "Amount"));
        Host.Wire(slot, "rightEdge", UiChild(root, "RightEdge", 50f).transform);
        Host.Wire(slot, "leftEdge", UiChild(root, "LeftEdge", -50f).transform);
        if (!verticalEdges) return;
        Host.Wire(slot, "topEdge", UiChild(root, "TopEdge", 0f, 50f).transform);
        Host.Wire(slot, "bottomEdge", UiChild(root, "BottomEdge", 0f, -50f).transform);
    }

    /// <summary>A 100 x 100 inventory slot prefab with its item image, amount text and four edges.</summary>
    public static InventorySlot InventorySlotPrefab()
    {
        GameObject prefab = Host.Prefab("InventorySlot");
        prefab.AddComponent<RectTransform>();
        InventorySlot slot = prefab.AddComponent<InventorySlot>();
        SlotParts(slot, prefab, true);
        return slot;
    }

    /// <summary>A 100 x 100 hotbar slot prefab with its item image, amount text, side edges and selection square.</summary>
    public static HotbarSlot HotbarSlotPrefab()
    {
        GameObject prefab = Host.Prefab("HotbarSlot");
        prefab.AddComponent<RectTransform>();
        HotbarSlot slot = prefab.AddComponent<HotbarSlot>();
        SlotParts(slot, prefab, false);
        Host.Wire(slot, "selectionSquare", UiChild(prefab, "Selection"));
        return slot;
    }

    public static GameObject Canvas() => Build("Canvas", c => c.AddComponent<RectTransform>());

    /// <summary>
    /// playerCamera and dropPoint may be null here. Village sets them once the player exists.
    /// </summary>
    public static InventoryManager Inventory(int rows, int columns, Transform canvas, Transform playerCamera = null,
        Transform dropPoint = null, params (ItemData item, int amount)[] startingItems)
    {
        GameObject go = Build("InventoryManager", g =>
        {
            InventoryManager inv = g.AddComponent<InventoryManager>();
            GameObject panel = UiChild(canvas.gameObject, "InventoryPanel", 0f, 200f);
            Host.Wire(inv, "inventoryPanel", panel.transform);
            Host.Wire(inv, "slotPrefab", InventorySlotPrefab());
            Host.Wire(inv, "numberOfRows", rows);
            Host.Wire(inv, "numberOfColumns", columns);
            Host.Wire(inv, "playerCamera", playerCamera);
            Host.Wire(inv, "dropPoint", dropPoint);
            // Starting items are added before activation, so the inventory finds them when it
            // wakes.
            foreach (var (item, amount) in startingItems)
                inv.startingInventory.Add(new InventoryManager.StartingItemEntry { item = item, amount = amount });
        });
        return go.GetComponent<InventoryManager>();
    }

    public static HotbarManager Hotbar(int minSlots, int maxSlots, Transform canvas)
    {
        GameObject go = Build("HotbarManager", g =>
        {
            HotbarManager bar = g.AddComponent<HotbarManager>();
            Host.Wire(bar, "slotPrefab", HotbarSlotPrefab());
            Host.Wire(bar, "slotParent", UiChild(canvas.gameObject, "HotbarSlots", 0f, -400f).transform);
            // The field names leftResizeArrow and rightResizeArrow are built from the side, so the
            // strings must stay in step with those fields.
            foreach (string side in new[] { "left", "right" })
            {
                GameObject arrow = UiChild(canvas.gameObject, side == "left" ? "LeftArrow" : "RightArrow");
                Host.Wire(arrow.AddComponent<HotbarResizeArrow>(), "isLeftArrow", side == "left");
                Host.Wire(bar, side + "ResizeArrow", arrow.transform);
            }
            Host.Wire(bar, "dragParent", canvas);
            Host.Wire(bar, "minNumOfSlots", minSlots);
            Host.Wire(bar, "maxNumOfSlots", maxSlots);
        });
        return go.GetComponent<HotbarManager>();
    }

    /// <summary>
    /// A 1-unit-thick box centred at -0.5 puts the walkable top at y = 0 over 100 x 100.
    /// </summary>
    public static GameObject Ground() => Build("Ground", g =>
    {
        BoxCollider box = g.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, -0.5f, 0f);
        box.size = new Vector3(100f, 1f, 100f);
    });

    /// <summary>The first-person player at position: CharacterController, Animator, a camera child
    /// tagged MainCamera with a weapon mount, HealthSystem and PlayerDeathRespawn. wire adds the rest.</summary>
    public static FirstPersonController Player(Vector3 position, InventoryManager inventory = null, Action<GameObject> wire = null)
    {
        GameObject go = Build("Player", g =>
        {
            g.tag = "Player";
            g.transform.position = position;
            g.AddComponent<CharacterController>();
            Animator animator = g.AddComponent<Animator>();
            Host.SetClipLength(animator, 1f);
            // The camera sits 0.6 above the body, so at a body y of 1 the eye is at y = 1.6.
            GameObject cam = Child(g, "PlayerCamera", new Vector3(0f, 0.6f, 0f));
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            Child(cam, "WeaponMount");
            FirstPersonController fpc = g.AddComponent<FirstPersonController>();
            fpc.playerCamera = cam.transform;
            fpc.animator = animator;
            fpc.inventoryManager = inventory;
            // Layer mask bit for InteractableLayer: 1 << 6 = 64.
            fpc.interactableLayer = 1 << InteractableLayer;
            g.AddComponent<HealthSystem>();
            g.AddComponent<PlayerDeathRespawn>();
            // Runs before activation, so components added here also see their fields from Awake
            // on.
            wire?.Invoke(g);
        });
        return go.GetComponent<FirstPersonController>();
    }

    /// <summary>A quest panel with its name, description, objective, progress and completion texts.</summary>
    public static QuestPanelUI QuestPanel(Action<QuestPanelUI> wire = null) => Build("QuestPanel", g =>
    {
        QuestPanelUI panel = g.AddComponent<QuestPanelUI>();
        panel.panelRoot = UiChild(g, "Root");
        panel.questNameText = Text<TextMeshProUGUI>(panel.panelRoot, "QuestName");
        panel.questDescriptionText = Text<TextMeshProUGUI>(panel.panelRoot, "Description");
        panel.objectiveLabelText = Text<TextMeshProUGUI>(panel.panelRoot, "Objective");
        panel.objectiveProgressText = Text<TextMeshProUGUI>(panel.panelRoot, "Progress");
        panel.completionText = Text<TextMeshProUGUI>(panel.panelRoot, "Completion");
        wire?.Invoke(panel);
    }).GetComponent<QuestPanelUI>();

    /// <summary>The pick-up indicator with its marker, and its popup on the canvas.</summary>
    public static IndicatorController Indicator(GameObject canvas) => Build("Indicator", g =>
    {
        IndicatorController ic = g.AddComponent<IndicatorController>();
        ic.indicatorVisual = UiChild(g, "Marker");
        ic.pickupFeedbackVisual = UiChild(canvas, "PickupPopup");
        ic.pickupFeedbackIcon = UiChild(ic.pickupFeedbackVisual, "Icon").AddComponent<Image>();
        ic.pickupFeedbackText = Text<TextMeshProUGUI>(ic.pickupFeedbackVisual, "Label");
    }).GetComponent<IndicatorController>();

    /// <summary>Build settings: the two scenes that the game loads by name.</summary>
    public static void Register()
    {
        // These names must match the strings passed to SceneManager.LoadScene, including
        // "Main_Menu" and the lowercase "village".
        Host.RegisterScene("Main_Menu", MainMenu);
        Host.RegisterScene("village", Village);
    }

    public static void MainMenu() => Build("MainMenu", g =>
    {
        // The menu layout is read from a file beside the program, so MainMenu.uxml must be copied
        // to the output folder.
        g.AddComponent<UIDocument>().visualTreeAsset = Host.LoadVisualTree(Path.Combine(AppContext.BaseDirectory, "MainMenu.uxml"));
        MainMenuController menu = g.AddComponent<MainMenuController>();
        // Four buttons by three states give twelve textures, each wired to a field named like
        // playNormal.
        foreach (string button in new[] { "play", "codex", "options", "exit" })
            foreach (string state in new[] { "Normal", "Hover", "Pressed" })
                Host.Wire(menu, button + state, new Texture2D { name = button + state });
    });

    /// <summary>
    /// Static items are built once and shared by every load of the village. Their dropPrefab is set
    /// again on each load.
    /// </summary>
    public static readonly ItemData Wood = Item("Wood", ItemType.Material, 20);
    public static readonly ItemData Stone = Item("Stone", ItemType.Material, 20);

    public static void Village()
    {
        Wood.dropPrefab = PickupPrefab("WoodPickup");
        Stone.dropPrefab = PickupPrefab("StonePickup");

        var quest = ScriptableObject.CreateInstance<QuestData>();
        quest.id = "village_wood";
        quest.displayName = "Firewood";
        quest.description = "Gather wood for the hearth.";
        // Three wood are required, the same amount the single wood pick-up carries, so one pick-up
        // completes the objective.
        quest.objectives.Add(new QuestObjective { type = ObjectiveType.Collect, itemTarget = Wood, displayLabel = "Collect 3 Wood", requiredAmount = 3 });

        GameObject canvas = Canvas();
        Ground();
        Build("QuestManager", g => g.AddComponent<QuestManager>());
        Build("ActionManager", g => g.AddComponent<ActionManager>());
        // Built before the player so the player can hold it. Camera and drop point are set after
        // the player is built.
        InventoryManager inventory = Inventory(3, 5, canvas.transform);
        Hotbar(3, 9, canvas.transform);

        QuestPanel();
        Build("LevelQuestRunner", g => g.AddComponent<LevelQuestRunner>().quests.Add(quest));

        IndicatorController indicator = Indicator(canvas);

        FirstPersonController player = Player(new Vector3(0f, 1f, 0f), inventory, g =>
        {
            g.GetComponent<FirstPersonController>().indicatorController = indicator;
            Transform cam = g.transform.Find("PlayerCamera");
            g.AddComponent<CrosshairOutlineDriver>().playerCamera = cam;
        });
        Transform playerCamera = player.playerCamera;
        // The inventory was activated with no camera or drop point. They are filled in now that
        // the player exists.
        Host.Wire(inventory, "playerCamera", playerCamera);
        // The drop point is 0.5 up and 1 ahead of the player.
        Host.Wire(inventory, "dropPoint", Child(player.gameObject, "DropPoint", new Vector3(0f, 0.5f, 1f)).transform);

        // The mount is found by the name "WeaponMount" given in Player, so a rename there breaks
        // this lookup.
        Build("WeaponHandler", g => g.AddComponent<WeaponHandler>().weaponMountPoint = playerCamera.Find("WeaponMount"));

        GameObject hut = Host.Prefab("Hut");
        hut.AddComponent<MeshFilter>().sharedMesh = Cube(2f);
        hut.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material { name = "Thatch" } };
        Host.Wire(hut.AddComponent<BuildingQuestId>(), "buildingId", "hut");
        var recipe = ScriptableObject.CreateInstance<BuildingRecipe>();
        recipe.name = recipe.displayName = "Hut";
        recipe.buildingPrefab = hut;
        recipe.costs.Add(new BuildingRecipe.Cost { material = Wood, amount = 3 });
        BuildingPlacement placement = Build("BuildingPlacement", g => g.AddComponent<BuildingPlacement>().placementCamera = playerCamera.GetComponent<Camera>())
            .GetComponent<BuildingPlacement>();
        Build("RadialMenu", g =>
        {
            RadialMenu menu = g.AddComponent<RadialMenu>();
            menu.placement = placement;
            menu.menuVisualsRoot = UiChild(canvas, "RadialRoot");
            RadialSlice slice = UiChild(menu.menuVisualsRoot, "HutSlice").AddComponent<RadialSlice>();
            Host.Wire(slice, "action", RadialSlice.SliceAction.BuildRecipe);
            Host.Wire(slice, "recipe", recipe);
        });

        // The wood lies to the player's right, below eye level; the stone ahead.
        Pickup(Wood, 3, new Vector3(2f, 0.25f, 0f));
        Build("Stone", g =>
        {
            // Lowercase "stone", distinct from the item name "Stone".
            g.tag = "stone";
            g.transform.position = new Vector3(0f, 0.5f, 4f);
            g.AddComponent<BoxCollider>();
            g.AddComponent<MeshRenderer>();
            Stone3DMeshChanger node = g.AddComponent<Stone3DMeshChanger>();
            // Three meshes shrink from 1 to 0.6, one size per stage.
            node.stoneMeshes = new[] { Cube(1f), Cube(0.8f), Cube(0.6f) };
            node.requiredToolType = ToolType.Pickaxe;
            g.AddComponent<OutlineHighlighter>();
            // Drops Stone, whose dropPrefab is set at the start of this method.
            Host.Wire(g.AddComponent<ResourceDropper>(), "dropItem", Stone);
        });
    }
}

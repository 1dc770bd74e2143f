using System.Linq;
using UnityEngine;
using Xunit;
using static Scenes;

public class BuildingTests : WorldTest
{
    static ItemData Wood(int max) => Item("Wood", ItemType.Material, max);

    static BuildingRecipe Recipe(GameObject prefab, params (ItemData, int)[] costs)
    {
        var recipe = ScriptableObject.CreateInstance<BuildingRecipe>();
        recipe.name = "Hut";
        recipe.buildingPrefab = prefab;
        foreach (var (item, amount) in costs) recipe.costs.Add(new BuildingRecipe.Cost { material = item, amount = amount });
        return recipe;
    }

    static Color Tint() =>
        Object.FindObjectOfType<GhostTriggerSink>().GetComponent<Renderer>().sharedMaterials[0].GetColor("_BaseColor");

    [Fact]
    public void BuildingPlacement()
    {
        ItemData wood = Wood(20);
        InventoryManager inventory = Inventory(1, 2, Canvas().transform, null, null, (wood, 2));
        Ground();
        Build("Rock", g => g.AddComponent<BoxCollider>().center = new Vector3(1.2f, 0.5f, 5.5f));
        Build("Roof", g =>
        {
            g.transform.position = new Vector3(0f, 4f, 5f);
            g.AddComponent<BoxCollider>().size = new Vector3(12f, 0.5f, 12f);
        });
        GameObject cam = Build("Camera", g =>
        {
            g.tag = "MainCamera";
            g.transform.position = new Vector3(0f, 2f, 0f);
            g.transform.rotation = Quaternion.Euler(20f, 0f, 0f);
            g.AddComponent<Camera>();
        });
        GameObject hut = Host.Prefab("Hut");
        hut.AddComponent<MeshFilter>().sharedMesh = Cube(2f);
        var thatch = new Material();
        thatch.SetColor("_BaseColor", Color.white);
        hut.AddComponent<MeshRenderer>().sharedMaterials = new[] { thatch };
        hut.AddComponent<BoxCollider>().size = Vector3.one * 2f;
        hut.AddComponent<BoxCollider>().enabled = false;
        hut.AddComponent<Rigidbody>().isKinematic = true;
        Host.Wire(hut.AddComponent<BuildingQuestId>(), "buildingId", "hut");
        BuildingRecipe recipe = Recipe(hut, (wood, 3));
        var quest = ScriptableObject.CreateInstance<QuestData>();
        quest.objectives.Add(new QuestObjective { type = ObjectiveType.Build, targetId = "hut" });
        QuestManager quests = Build("Quests", g => g.AddComponent<QuestManager>()).GetComponent<QuestManager>();
        BuildingPlacement placement = Build("Placement", g => g.AddComponent<BuildingPlacement>().placeablePrefab = hut)
            .GetComponent<BuildingPlacement>();
        Host.Frame();
        quests.StartQuest(quest);

        // B: the ghost stands on the ground where the crosshair meets it, under the roof, over the rock.
        Host.Tap(KeyCode.B);
        Host.Frame();
        Transform ghost = Object.FindObjectOfType<GhostTriggerSink>().transform;
        Assert.Equal(new Vector3(0f, 1.01f, 2f / (float)System.Math.Tan(20 * System.Math.PI / 180)), ghost.position);
        Assert.Equal(placement.blockedBaseColor, Tint());
        Host.Tap(KeyCode.Space);
        Assert.True(ghost != null);

        cam.transform.position = new Vector3(-3f, 2f, 0f);
        Host.Frames(2);
        Assert.Equal(-3f, ghost.position.x, 3);
        Assert.Equal(placement.okBaseColor, Tint());
        Host.Tap(KeyCode.Escape);
        Assert.True(ghost == null);

        // A recipe the inventory cannot pay is tinted blocked and cannot be placed; one without a
        // prefab builds the current prefab at its cost.
        placement.BeginPlacement(Recipe(null, (wood, 3)));
        Host.Frame();
        Assert.Equal(placement.blockedBaseColor, Tint());
        Host.Tap(KeyCode.Space);
        Assert.Equal(2, inventory.GetBackendSlot(0).Amount);
        inventory.AddItem(wood, 2);
        Host.Frame();
        Assert.Equal(placement.okBaseColor, Tint());
        Host.Tap(KeyCode.Escape);
        Assert.Equal(4, inventory.GetBackendSlot(0).Amount);

        placement.BeginPlacement(recipe);
        Host.Tap(KeyCode.X);
        Host.Tap(KeyCode.Z);
        Host.Tap(KeyCode.X);
        ghost = Object.FindObjectOfType<GhostTriggerSink>().transform;
        Assert.Equal(15f, ghost.parent.localRotation.eulerAngles.x, 3);
        Host.Tap(KeyCode.R);
        Assert.Equal(15f + 120f * 0.02f, ghost.parent.parent.localRotation.eulerAngles.y, 2);
        Host.Tap(KeyCode.Space);
        Host.Frame();

        Assert.True(ghost.parent == null && ghost.GetComponent<GhostTriggerSink>() == null);
        Assert.True(ghost.GetComponent<MeshCollider>() == null);
        Assert.Equal(new[] { true, false }, ghost.GetComponents<BoxCollider>().Select(c => c.enabled));
        Assert.True(ghost.GetComponent<Rigidbody>().isKinematic);
        Assert.Same(thatch, ghost.GetComponent<Renderer>().sharedMaterials[0]);
        Assert.Equal(1, inventory.GetBackendSlot(0).Amount);
        Assert.True(quests.IsCompleted(quest));
    }

    [Fact]
    public void TryConsumeTakesFromStacksInOrderOrNothing()
    {
        ItemData wood = Wood(4), stone = Item("Stone", ItemType.Material, 4);
        InventoryManager inv = Inventory(1, 4, Canvas().transform, null, null, (wood, 10), (stone, 1));
        Host.Frame();
        int[] Amounts() => new[] { 0, 1, 2, 3 }.Select(i => inv.GetBackendSlot(i).Amount).ToArray();

        // Refused when any one cost is short, even if the others could be paid.
        Assert.False(Recipe(null, (wood, 6), (stone, 2)).TryConsume(inv));
        Assert.False(Recipe(null, (wood, 11)).TryConsume(inv));
        Assert.Equal(new[] { 4, 4, 2, 1 }, Amounts());

        // Paid across stacks in index order; entries with no material or amount 0 are skipped.
        Assert.True(Recipe(null, (wood, 6), (null, 5), (stone, 1)).TryConsume(inv));
        Assert.Equal(new[] { 0, 2, 2, 0 }, Amounts());
        Assert.True(inv.GetBackendSlot(0).Item == null && inv.GetBackendSlot(3).Item == null);
    }
}

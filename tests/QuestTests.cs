/*
 * Exercises QuestManager: starting and tracking quests, per-objective progress, completion and its
 * events, and how objectivesInOrder gates objectives. It also covers LevelQuestRunner chaining
 * quests across scene loads, and the scene components that report areas, kills, talks and builds.
 * Events hooks the three static events in its constructor and unhooks them in Dispose, so each
 * test holds it in a using and no handler leaks into later tests. Quest and Obj build quest data
 * in code, and Manager adds a QuestManager to the scene.
 */
using TMPro;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Scenes;

public class QuestTests : WorldTest
{
    /// <summary>Records the QuestManager's static events while in use.</summary>
    sealed class Events : IDisposable
    {
        public readonly List<string> Log = new List<string>();
        public Events()
        {
            QuestManager.OnQuestStarted += Started;
            QuestManager.OnObjectiveProgressed += Progressed;
            QuestManager.OnQuestCompleted += Completed;
        }
        void Started(QuestData q) => Log.Add(q.id + " start");
        /// <summary>
        /// i is the objective index, so an entry reads like "q 0 2/3".
        /// </summary>
        void Progressed(QuestData q, int i, int current, int target) => Log.Add($"{q.id} {i} {current}/{target}");
        void Completed(QuestData q) => Log.Add(q.id + " done");
        public void Dispose()
        {
            QuestManager.OnQuestStarted -= Started;
            QuestManager.OnObjectiveProgressed -= Progressed;
            QuestManager.OnQuestCompleted -= Completed;
        }
    }

    static QuestData Quest(string id, bool inOrder, params QuestObjective[] objectives)
    {
        var q = ScriptableObject.CreateInstance<QuestData>();
        // name, id and displayName share one string, so log entries carry the short id.
        q.name = q.id = q.displayName = id;
        q.objectivesInOrder = inOrder;
        q.objectives.AddRange(objectives);
        return q;
    }

    static QuestObjective Obj(ObjectiveType type, string id, int amount = 1, ItemData item = null) =>
        new QuestObjective { type = type, targetId = id, requiredAmount = amount, itemTarget = item };

    static QuestManager Manager() => Build("QuestManager", g => g.AddComponent<QuestManager>()).GetComponent<QuestManager>();

    [Fact]
    public void Quests()
    {
        QuestManager qm = Manager();
        Inventory(1, 2, Canvas().transform);
        Host.Frame();
        ItemData wood = Item("Wood", ItemType.Material, 10);
        // The Collect objective matches by itemTarget and leaves targetId empty; the other three
        // match by id.
        QuestData q = Quest("q", true, Obj(ObjectiveType.Collect, "", 3, wood), Obj(ObjectiveType.Reach, "gate"),
            Obj(ObjectiveType.Kill, "wolf"), Obj(ObjectiveType.Build, "hut"));
        int onCompleted = 0;
        q.onCompleted.AddListener(() => onCompleted++);
        using var ev = new Events();

        // A null quest is logged and is not tracked.
        qm.StartQuest(null);
        Assert.Contains("[QuestManager] StartQuest called with null quest.", Logs);
        qm.StartQuest(q);
        Assert.True(qm.IsActive(q));
        Assert.Equal(new[] { q }, qm.GetActiveQuests());
        // A stone pickup does not advance the wood objective. Each wood pickup of 2 does: 2 gives
        // 2/3, and the next 2 gives 3/3, because progress stops at requiredAmount instead of
        // reaching 4.
        Pickup(Item("Stone", ItemType.Material, 10), 1, Vector3.zero).PickUp();
        Pickup(wood, 2, Vector3.zero).PickUp();
        Pickup(wood, 2, Vector3.zero).PickUp();
        qm.ReportArea("cave");
        qm.ReportArea("gate");
        // Non-matching ids (cave, bear, well) add no log entries, as the expected log shows.
        qm.ReportKill("bear");
        qm.ReportKill("wolf");
        qm.ReportBuild("well", null);
        Assert.False(qm.IsCompleted(q));
        qm.ReportBuild("hut", null);

        Assert.Equal(new[] { "q start", "q 0 2/3", "q 0 3/3", "q 1 1/1", "q 2 1/1", "q 3 1/1", "q done" }, ev.Log);
        // The quest's own onCompleted UnityEvent runs once, together with the static
        // OnQuestCompleted.
        Assert.Equal(1, onCompleted);
        Assert.True(qm.IsCompleted(q));
        Assert.False(qm.IsActive(q));
        // A completed quest leaves the active list, so GetActiveQuests comes back empty.
        Assert.Empty(qm.GetActiveQuests());
    }

    [Fact]
    public void InOrderAgainstAnyOrderAndOneTimeCompletion()
    {
        QuestManager qm = Manager();
        QuestData inOrder = Quest("a", true, Obj(ObjectiveType.Reach, "x"), Obj(ObjectiveType.Reach, "y"));
        QuestData anyOrder = Quest("b", false, Obj(ObjectiveType.Reach, "x"), Obj(ObjectiveType.Reach, "y"));
        int onCompleted = 0;
        inOrder.onCompleted.AddListener(() => onCompleted++);
        anyOrder.onCompleted.AddListener(() => onCompleted++);
        using var ev = new Events();

        qm.StartQuest(inOrder);
        qm.StartQuest(anyOrder);
        qm.ReportArea("y"); // only the any-order quest takes a later objective
        qm.ReportArea("x");
        qm.ReportArea("y");
        qm.StartQuest(inOrder); // already tracked: no restart
        // By now both quests are done. These reports add no entries, and onCompleted has run once
        // per quest, for a total of 2.
        qm.ReportArea("x");
        qm.ReportArea("y");

        Assert.Equal(new[] { "a start", "b start", "b 1 1/1", "a 0 1/1", "b 0 1/1", "b done", "a 1 1/1", "a done" }, ev.Log);
        Assert.Equal(2, onCompleted);
    }

    [Fact]
    public void RequiredAmountZeroNeedsOne()
    {
        QuestManager qm = Manager();
        // requiredAmount 0 is treated as 1: the objective is not complete at start, and one kill
        // logs "1/1".
        QuestData q = Quest("z", true, Obj(ObjectiveType.Kill, "wolf", 0));
        using var ev = new Events();
        qm.StartQuest(q);
        QuestState state = qm.GetState(q);
        Assert.False(state.IsObjectiveCompleted(0));
        Assert.False(state.AreAllObjectivesCompleted());
        qm.ReportKill("wolf");
        Assert.True(state.IsObjectiveCompleted(0));
        Assert.Equal(new[] { "z start", "z 0 1/1", "z done" }, ev.Log);
    }

    [Fact]
    public void LevelQuests()
    {
        QuestManager qm = Manager();
        Build("SceneFlowManager", g => g.AddComponent<SceneFlowManager>());
        // A runner with no quests logs a warning on the first frame and does nothing else.
        Build("Empty", g => g.AddComponent<LevelQuestRunner>());
        QuestData q0 = Quest("q0", true, Obj(ObjectiveType.Reach, "a0"));
        QuestData q1 = Quest("q1", true, Obj(ObjectiveType.Reach, "a1"));
        QuestData q2 = Quest("q2", true, Obj(ObjectiveType.Reach, "a2"));
        qm.StartQuest(q0);
        // q0 is already complete before the level loads, so the runner skips it and activates q1.
        qm.ReportArea("a0"); // done on an earlier visit
        int endLoads = 0, levelDone = 0;
        Host.RegisterScene("Level", () => Build("LevelQuestRunner", g =>
        {
            LevelQuestRunner runner = g.AddComponent<LevelQuestRunner>();
            runner.quests.AddRange(new[] { q0, q1, q2 });
            runner.loadSceneOnComplete = true;
            runner.targetSceneName = "End";
            runner.onLevelCompleted.AddListener(() => levelDone++);
        }));
        Host.RegisterScene("Away", () => { });
        Host.RegisterScene("End", () => endLoads++);
        Host.Frame();
        Assert.Contains("[LevelQuestRunner] 'Empty' has an empty quests list -- level will not auto-progress.", Logs);

        SceneManager.LoadScene("Level");
        // Two frames after the load, the runner has started the first unfinished quest, q1, and
        // not yet q2.
        Host.Frames(2);
        Assert.True(qm.IsActive(q1));
        Assert.False(qm.IsActive(q2));
        qm.ReportArea("a1");
        // Finishing q1 starts q2 at once, with no frame in between.
        Assert.True(qm.IsActive(q2));

        // Leaves part-way and comes back: q2 resumes.
        SceneManager.LoadScene("Away");
        Host.Frames(2);
        SceneManager.LoadScene("Level");
        Host.Frames(2);
        // On return the runner finds q0 and q1 complete and q2 still active.
        Assert.True(qm.IsActive(q2));
        qm.ReportArea("a2");
        Assert.Equal(1, levelDone);
        // levelDone fires as soon as q2 completes; loading End takes the following frames.
        Host.Frames(2);
        Assert.Equal(1, endLoads);

        // Check: re-entering the finished level fires nothing.
        SceneManager.LoadScene("Level");
        Host.Frames(3);
        Assert.Equal(1, levelDone);
        Assert.Equal(1, endLoads);
    }

    [Fact]
    public void QuestReporters()
    {
        QuestManager qm = Manager();
        // Any-order quest. Reach "gate" needs 2, but the fireOnce trigger only ever gives 1, so
        // the final progress for that objective stays 1.
        QuestData q = Quest("r", false, Obj(ObjectiveType.Reach, "gate", 2), Obj(ObjectiveType.Kill, "wolf"),
            Obj(ObjectiveType.Build, "hut"), Obj(ObjectiveType.Talk, "elder"));
        qm.StartQuest(q);
        // An area with an empty areaId logs that its ReportArea call was skipped instead of
        // reporting.
        foreach (string id in new[] { "gate", "" })
            Build(id == "" ? "Blank" : "Gate", g =>
            {
                g.AddComponent<BoxCollider>().isTrigger = true;
                g.AddComponent<QuestAreaTrigger>().areaId = id;
            });
        GameObject player = Build("Player", g =>
        {
            g.tag = "Player";
            // The player starts at x 5, outside the default one-unit trigger boxes at the origin;
            // moving to the origin enters them.
            g.transform.position = new Vector3(5f, 0f, 0f);
            g.AddComponent<CharacterController>();
        });
        HealthSystem wolf = Build("Wolf", g =>
        {
            g.AddComponent<HealthSystem>();
            g.AddComponent<QuestKillReporter>().enemyId = "wolf";
        }).GetComponent<HealthSystem>();
        GameObject canvas = Canvas();
        GameObject dialoguePanel = UiChild(canvas, "DialoguePanel");
        dialoguePanel.SetActive(false);
        Build("DialogueManager", g =>
        {
            DialogueManager m = g.AddComponent<DialogueManager>();
            m.dialoguePanel = dialoguePanel;
            m.dialogueText = Text<TextMeshProUGUI>(dialoguePanel, "Line");
        });
        foreach (string id in new[] { "", "elder" })
            Build(id == "" ? "Villager" : "Elder", g =>
            {
                // The Villager at z -10 has no talkId and the Elder at z 10 has "elder", so only
                // the Elder's dialogue counts.
                g.transform.position = new Vector3(0f, 0f, id == "" ? -10f : 10f);
                g.AddComponent<BoxCollider>().isTrigger = true;
                DialogueTrigger t = g.AddComponent<DialogueTrigger>();
                t.dialogue.sentences = new[] { "Hi" };
                t.talkId = id;
            });
        GameObject hut = Host.Prefab("Hut");
        hut.AddComponent<MeshFilter>().sharedMesh = Cube(2f);
        hut.AddComponent<MeshRenderer>();
        Host.Wire(hut.AddComponent<BuildingQuestId>(), "buildingId", "hut");
        // The placement camera is placed at x 50, away from the other objects.
        Camera cam = Build("Camera", g => g.transform.position = new Vector3(50f, 1f, 0f)).AddComponent<Camera>();
        Build("BuildingPlacement", g =>
        {
            BuildingPlacement placement = g.AddComponent<BuildingPlacement>();
            placement.placeablePrefab = hut;
            placement.placementCamera = cam;
        });
        Host.Frame();
        QuestState state = qm.GetState(q);

        for (int i = 0; i < 2; i++) // walks in twice: the fireOnce area reports once
        {
            player.transform.position = Vector3.zero;
            Host.Frame();
            player.transform.position = new Vector3(5f, 0f, 0f);
            Host.Frame();
        }
        Assert.Equal(1, state.GetProgress(0));
        Assert.Contains("[QuestAreaTrigger] 'Blank' has empty areaId; ReportArea call skipped.", Logs);

        // TakeDamage(100) is expected to kill the wolf and report its "wolf" id.
        wolf.TakeDamage(100f);
        Assert.Equal(1, state.GetProgress(1));

        // Talks each NPC's dialogue to its end: the first Space completes the line, the second ends it.
        foreach (float z in new[] { -10f, 10f })
        {
            player.transform.position = new Vector3(0f, 0f, z);
            Host.Frame();
            Host.Tap(KeyCode.E);
            Host.Tap(KeyCode.Space);
            Assert.True(dialoguePanel.activeSelf);
            Assert.Equal(0, state.GetProgress(3)); // Check: only once the dialogue has ended
            Host.Tap(KeyCode.Space);
            Assert.False(dialoguePanel.activeSelf);
        }
        Assert.Equal(1, state.GetProgress(3)); // Check: the Villager has no talkId

        // B and then Space place the hut, whose BuildingQuestId reports "hut"; all four objectives
        // now show progress 1.
        Host.Tap(KeyCode.B);
        Host.Tap(KeyCode.Space);
        Assert.Equal(new[] { 1, 1, 1, 1 }, state.ProgressPerObjective);
    }
}

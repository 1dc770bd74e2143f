using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Central quest progression service. Attach to a dedicated manager GameObject in the
/// main menu / persistent scene — keeps itself in DDOL.
///
/// Event-driven backbone: ReportItemAdded, ReportArea, ReportKill, ReportTalk, ReportBuild.
/// Auto-wires in OnEnable to PickableObject.OnAnyItemPickedUp — no manual integration
/// with InventoryManager required.
/// </summary>
public class QuestManager : MonoBehaviour
{
    [Header("Debug")]
    [Tooltip("Verbose log for StartQuest, completion, and progress events.")]
    public bool debugLogs = false;

    /// <summary>Singleton accessor — setter is private.</summary>
    public static QuestManager Instance { get; private set; }

    /// <summary>Fires once when a quest is started (player picked it up / triggered it).</summary>
    public static event Action<QuestData> OnQuestStarted;

    /// <summary>Fires once when all objectives are done. Args: the completed QuestData.</summary>
    public static event Action<QuestData> OnQuestCompleted;

    /// <summary>Fires every time an objective's progress increments.</summary>
    public static event Action<QuestData, int, int, int> OnObjectiveProgressed;

    /// <summary>
    /// Keyed by asset reference, not QuestData.id, and held in memory only. Entries are never
    /// removed, so a quest can be started at most once per manager lifetime.
    /// </summary>
    private readonly Dictionary<QuestData, QuestState> states = new Dictionary<QuestData, QuestState>();

    // --------- Lifecycle ---------

    private void Awake()
    {
        // A second manager, for example from reloading the scene that holds it, destroys itself
        // and leaves the existing state untouched.
        if (Instance != null && Instance != this)
        {
            if (debugLogs)
                Debug.Log("[QuestManager] Duplicate instance destroyed.", this);
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    /// <summary>
    /// Awake runs before OnEnable on the same component, so Instance is already set here. Destroy
    /// is deferred to the end of the frame, so a duplicate still receives this call.
    /// </summary>
    private void OnEnable()
    {
        // Only the singleton wires the event; duplicates destroyed in Awake skip it,
        // so they never double-subscribe.
        if (Instance != this) return;
        PickableObject.OnAnyItemPickedUp += ReportItemAdded;
    }

    private void OnDisable()
    {
        // OnDisable runs before OnDestroy, so Instance still equals this and the handler is
        // removed before Instance is cleared.
        if (Instance != this) return;
        PickableObject.OnAnyItemPickedUp -= ReportItemAdded;
    }

    // --------- Public API (designer / NPC calls) ---------

    /// <summary>
    /// Start tracking a quest. No-op if already tracked (use IsActive to guard re-entry).
    /// Call from NPC dialogue or a level-entry trigger.
    /// </summary>
    public void StartQuest(QuestData quest)
    {
        if (quest == null)
        {
            Debug.LogWarning("[QuestManager] StartQuest called with null quest.", this);
            return;
        }
        // Completed quests stay tracked, so restarting one is ignored as well.
        if (states.ContainsKey(quest))
        {
            if (debugLogs)
                Debug.Log($"[QuestManager] StartQuest ignored, already tracked: '{quest.displayName}'.", this);
            return;
        }

        var state = new QuestState(quest);
        // Stored before OnQuestStarted fires, so handlers already see IsActive return true.
        states[quest] = state;

        if (debugLogs)
        {
            int objCount = quest.objectives != null ? quest.objectives.Count : 0;
            Debug.Log($"[QuestManager] StartQuest -> '{quest.displayName}' (id='{quest.id}', " +
                $"objectives={objCount}).", this);
        }
        OnQuestStarted?.Invoke(quest);
    }

    /// <summary>True if quest is tracked and not yet completed.</summary>
    public bool IsActive(QuestData quest)
    {
        if (quest == null) return false;
        return states.TryGetValue(quest, out var s) && !s.IsCompleted;
    }

    /// <summary>True only if quest was completed in this session.</summary>
    public bool IsCompleted(QuestData quest)
    {
        if (quest == null) return false;
        return states.TryGetValue(quest, out var s) && s.IsCompleted;
    }

    /// <summary>Returns current per-objective state, or null if quest not tracked.</summary>
    public QuestState GetState(QuestData quest)
    {
        if (quest == null) return null;
        return states.TryGetValue(quest, out var s) ? s : null;
    }

    /// <summary>
    /// Returns a new list of quests currently tracked and NOT completed.
    /// </summary>
    public IReadOnlyList<QuestData> GetActiveQuests()
    {
        // Order follows dictionary enumeration, which is not guaranteed to match start order.
        var list = new List<QuestData>();
        foreach (var kv in states)
        {
            if (!kv.Value.IsCompleted)
                list.Add(kv.Key);
        }
        return list;
    }

    // --------- Event receivers (called by other scripts) ---------

    /// <summary>
    /// Collect progress: item pickup. Wired automatically in OnEnable to
    /// PickableObject.OnAnyItemPickedUp; kept public for tests / scripted rewards.
    /// </summary>
    public void ReportItemAdded(ItemData item, int amount)
    {
        // Zero or negative amounts are ignored, so a pickup never lowers progress.
        if (item == null || amount <= 0) return;
        DispatchProgress((q, s, i) => TryApplyCollect(q, s, i, item, amount));
    }

    /// <summary>
    /// Reach progress: player stepped into a QuestAreaTrigger. Increments the first
    /// incomplete in-order Reach objective whose targetId matches areaId.
    /// </summary>
    public void ReportArea(string areaId)
    {
        // Empty ids are rejected here, so an objective with an empty targetId can never match.
        if (string.IsNullOrEmpty(areaId)) return;
        DispatchProgress((q, s, i) => TryApplyReach(q, s, i, areaId));
    }

    /// <summary>
    /// Kill progress: an enemy's QuestKillReporter saw its HealthSystem die. Increments the first
    /// incomplete in-order Kill objective whose targetId matches enemyId.
    /// </summary>
    public void ReportKill(string enemyId)
    {
        if (string.IsNullOrEmpty(enemyId)) return;
        DispatchProgress((q, s, i) => TryApplyKillOrTalk(q, s, i, ObjectiveType.Kill, enemyId));
    }

    /// <summary>
    /// Talk progress: a DialogueTrigger's dialogue ran to its end. Increments the first
    /// incomplete in-order Talk objective whose targetId matches talkId.
    /// </summary>
    public void ReportTalk(string talkId)
    {
        if (string.IsNullOrEmpty(talkId)) return;
        DispatchProgress((q, s, i) => TryApplyKillOrTalk(q, s, i, ObjectiveType.Talk, talkId));
    }

    /// <summary>
    /// Build progress: BuildingPlacement committed a building. Increments the first
    /// incomplete in-order Build objective whose targetId matches buildingId
    /// (= BuildingQuestId.BuildingId on the committed building). placedObject reserved
    /// for future param-typed objectives (specific building variant, scale, etc.) — current
    /// signature ignores it inside TryApplyBuild.
    /// </summary>
    public void ReportBuild(string buildingId, GameObject placedObject)
    {
        if (string.IsNullOrEmpty(buildingId)) return;
        DispatchProgress((q, s, i) => TryApplyBuild(q, s, i, buildingId));
    }

    // --------- Internal helpers ---------

    private void DispatchProgress(Func<QuestData, QuestState, int, bool> tryApply)
    {
        // Snapshot of the keys. Completion handlers can call StartQuest and add entries, which
        // would break enumeration of the dictionary itself. A quest started during this pass does
        // not receive the current report.
        var keys = new List<QuestData>(states.Keys);
        for (int k = 0; k < keys.Count; k++)
        {
            var q = keys[k];
            // Re-checked because a handler run by an earlier completion in this pass can report
            // again and complete a later quest first.
            if (!states.TryGetValue(q, out var s) || s.IsCompleted) continue;
            if (q.objectives == null || q.objectives.Count == 0) continue;

            bool anyApplied;
            // Once CurrentObjectiveIndex reaches the objective count, the bounds check in each
            // TryApply rejects every report.
            if (q.objectivesInOrder)
            {
                // Strict order: only the current index is eligible.
                anyApplied = tryApply(q, s, s.CurrentObjectiveIndex);
            }
            else
            {
                // Parallel: every incomplete objective gets a chance this report.
                anyApplied = false;
                for (int i = 0; i < q.objectives.Count; i++)
                {
                    if (s.IsObjectiveCompleted(i)) continue;
                    // One report can advance several objectives. For example, two Collect
                    // objectives for the same item both receive the full amount.
                    if (tryApply(q, s, i)) anyApplied = true;
                }
            }

            // An OnObjectiveProgressed handler can report again and complete this quest in a
            // nested pass. The IsCompleted check keeps CompleteQuest from running twice.
            if (anyApplied && !s.IsCompleted && s.AreAllObjectivesCompleted())
                CompleteQuest(q, s);
        }
    }

    private bool TryApplyCollect(QuestData quest, QuestState state, int objIndex, ItemData item, int amount)
    {
        if (objIndex < 0 || objIndex >= quest.objectives.Count) return false;
        var obj = quest.objectives[objIndex];
        if (obj == null) return false;
        if (obj.type != ObjectiveType.Collect) return false;
        if (obj.itemTarget != item) return false;
        if (state.IsObjectiveCompleted(objIndex)) return false;

        // A serialized value below 1 counts as 1.
        int required = Mathf.Max(1, obj.requiredAmount);
        int prev = state.GetProgress(objIndex);
        // Clamped to the target. For example, required 3, prev 2 and amount 5 give next 3; the
        // surplus is discarded, not carried to another objective.
        int next = Mathf.Min(required, prev + amount);
        // Already at the target, so no event is raised and the report counts as not applied.
        if (next == prev) return false;

        state.SetProgress(objIndex, next);

        if (debugLogs)
            Debug.Log($"[QuestManager] '{quest.displayName}' obj[{objIndex}] '{obj.displayLabel}' " +
                $"{next}/{required} (+{next - prev} {item.itemName}).", this);
        RaiseObjectiveProgressed(quest, objIndex, next, required);

        // Moves CurrentObjectiveIndex past every consecutive completed objective, ending at the
        // first incomplete one or at the objective count. In parallel mode the index is left
        // alone.
        if (quest.objectivesInOrder && state.IsObjectiveCompleted(objIndex))
        {
            while (state.CurrentObjectiveIndex < quest.objectives.Count
                   && state.IsObjectiveCompleted(state.CurrentObjectiveIndex))
            {
                state.CurrentObjectiveIndex++;
            }
        }
        return true;
    }

    private bool TryApplyReach(QuestData quest, QuestState state, int objIndex, string areaId)
    {
        if (objIndex < 0 || objIndex >= quest.objectives.Count) return false;
        var obj = quest.objectives[objIndex];
        if (obj == null) return false;
        if (obj.type != ObjectiveType.Reach) return false;
        if (obj.targetId != areaId) return false;
        if (state.IsObjectiveCompleted(objIndex)) return false;

        int required = Mathf.Max(1, obj.requiredAmount);
        int prev = state.GetProgress(objIndex);
        // Each report adds 1, so requiredAmount counts separate entries.
        int next = Mathf.Min(required, prev + 1);
        if (next == prev) return false;

        state.SetProgress(objIndex, next);

        if (debugLogs)
            Debug.Log($"[QuestManager] '{quest.displayName}' obj[{objIndex}] '{obj.displayLabel}' " +
                $"{next}/{required} (reached area '{areaId}').", this);
        RaiseObjectiveProgressed(quest, objIndex, next, required);

        if (quest.objectivesInOrder && state.IsObjectiveCompleted(objIndex))
        {
            while (state.CurrentObjectiveIndex < quest.objectives.Count
                   && state.IsObjectiveCompleted(state.CurrentObjectiveIndex))
            {
                state.CurrentObjectiveIndex++;
            }
        }
        return true;
    }

    // Shared by Kill and Talk: both count one report against a targetId.
    private bool TryApplyKillOrTalk(QuestData quest, QuestState state, int objIndex, ObjectiveType type, string targetId)
    {
        if (objIndex < 0 || objIndex >= quest.objectives.Count) return false;
        var obj = quest.objectives[objIndex];
        if (obj == null) return false;
        if (obj.type != type) return false;
        if (obj.targetId != targetId) return false;
        if (state.IsObjectiveCompleted(objIndex)) return false;

        int required = Mathf.Max(1, obj.requiredAmount);
        int prev = state.GetProgress(objIndex);
        int next = Mathf.Min(required, prev + 1);
        if (next == prev) return false;

        state.SetProgress(objIndex, next);

        if (debugLogs)
            Debug.Log($"[QuestManager] '{quest.displayName}' obj[{objIndex}] '{obj.displayLabel}' " +
                $"{next}/{required} ({type} '{targetId}').", this);
        RaiseObjectiveProgressed(quest, objIndex, next, required);

        if (quest.objectivesInOrder && state.IsObjectiveCompleted(objIndex))
        {
            while (state.CurrentObjectiveIndex < quest.objectives.Count
                   && state.IsObjectiveCompleted(state.CurrentObjectiveIndex))
            {
                state.CurrentObjectiveIndex++;
            }
        }
        return true;
    }

    private bool TryApplyBuild(QuestData quest, QuestState state, int objIndex, string buildingId)
    {
        if (objIndex < 0 || objIndex >= quest.objectives.Count) return false;
        var obj = quest.objectives[objIndex];
        if (obj == null) return false;
        if (obj.type != ObjectiveType.Build) return false;
        if (obj.targetId != buildingId) return false;
        if (state.IsObjectiveCompleted(objIndex)) return false;

        int required = Mathf.Max(1, obj.requiredAmount);
        int prev = state.GetProgress(objIndex);
        int next = Mathf.Min(required, prev + 1);
        if (next == prev) return false;

        state.SetProgress(objIndex, next);

        if (debugLogs)
            Debug.Log($"[QuestManager] '{quest.displayName}' obj[{objIndex}] '{obj.displayLabel}' " +
                $"{next}/{required} (built '{buildingId}').", this);
        RaiseObjectiveProgressed(quest, objIndex, next, required);

        if (quest.objectivesInOrder && state.IsObjectiveCompleted(objIndex))
        {
            while (state.CurrentObjectiveIndex < quest.objectives.Count
                   && state.IsObjectiveCompleted(state.CurrentObjectiveIndex))
            {
                state.CurrentObjectiveIndex++;
            }
        }
        return true;
    }

    private void CompleteQuest(QuestData quest, QuestState state)
    {
        // Set before any event fires, so handlers see IsCompleted as true and re-entrant reports
        // skip this quest.
        state.IsCompleted = true;
        if (debugLogs)
            Debug.Log($"[QuestManager] Quest completed: '{quest.displayName}' (id='{quest.id}').", this);

        // The static event runs first, so LevelQuestRunner advances before the asset's onCompleted
        // listeners run.
        OnQuestCompleted?.Invoke(quest);
        if (quest.onCompleted != null)
            quest.onCompleted.Invoke();
    }

    private void RaiseObjectiveProgressed(QuestData quest, int objectiveIndex, int current, int target)
    {
        OnObjectiveProgressed?.Invoke(quest, objectiveIndex, current, target);
    }

    // --------- Debug / inspector helpers ---------

    [ContextMenu("Debug: Log All Quest States")]
    private void Debug_LogStates()
    {
        Debug.Log($"[QuestManager] {states.Count} quest(s) tracked.", this);
        foreach (var kv in states)
        {
            var q = kv.Key;
            var s = kv.Value;
            int objCount = q.objectives != null ? q.objectives.Count : 0;
            Debug.Log($"  - '{q.displayName}' (id='{q.id}') completed={s.IsCompleted} " +
                $"currentObjIdx={s.CurrentObjectiveIndex} objCount={objCount}", this);
        }
    }
}

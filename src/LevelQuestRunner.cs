/*
 * Drives one level's ordered list of QuestData assets through the global QuestManager singleton,
 * starting one quest at a time and moving on when each finishes. On Start it either scans for
 * where the player left off or starts the first non-null entry. It then listens to the static
 * QuestManager.OnQuestCompleted event and starts the next uncompleted entry after the one that
 * finished. Once nothing is left, it fires onLevelCompleted and can then ask SceneFlowManager to
 * load targetSceneName. Completion state lives only in QuestManager's dictionary, so the runner
 * keeps no progress of its own.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Drop-in component for a level / scene that walks an ordered list of QuestData
/// assets, auto-starts the first incomplete one, and advances when each quest fires.
/// Designers extend behaviour with the reusable onCompleted UnityEvent on each QuestData --
/// LevelQuestRunner stays generic: it does NOT know about scenes, doors, or music.
/// </summary>
public class LevelQuestRunner : MonoBehaviour
{
    [Header("Level Quests (in order)")]
    [Tooltip("Ordered list of QuestData assets for this level. Use unique QuestData assets " +
             "per level -- a quest reused across levels stays completed globally and will be " +
             "skipped on later visits.")]
    public List<QuestData> quests = new List<QuestData>();

    [Header("Behaviour")]
    [Tooltip("If ON, Start() automatically picks up where the player left off.")]
    public bool autoStart = true;

    [Tooltip("If ON, walks the list on scene load and resumes the active or first-not-started quest. " +
             "If OFF, only the first non-null quest is started (use OFF only when you're sure the " +
             "level always begins from a clean slate).")]
    public bool autoResumeMidLevel = true;

    /// <summary>
    /// Read only by ResumeScan; when autoResumeMidLevel is OFF, a fully completed list never
    /// reaches this check.
    /// </summary>
    [Tooltip("If ON and every quest in the list is already completed when the scene loads, do NOT " +
             "auto-fire onLevelCompleted. Prevents instant scene bouncing when re-entering a finished level.")]
    public bool suppressCompletedLevelAutoFire = true;

    /// <summary>
    /// Read only by FireLevelCompletion, after onLevelCompleted has run.
    /// </summary>
    [Tooltip("Scene name to load. Must be added to File > Build Settings. Used only when " +
             "Load Scene On Complete is ON.")]
    public string targetSceneName = "";

    [Header("On Level Completed")]
    [Tooltip("Designer-wired side effects when the last quest finishes. Wire SceneFlowManager.LoadNextScene " +
             "(or a scene-local bridge), GameObject.SetActive, PlayableDirector.Play, etc. Fires before the " +
             "optional convenience scene load below.")]
    public UnityEvent onLevelCompleted;

    [Header("Load Scene On Complete (optional convenience)")]
    [Tooltip("If ON, when the last quest in the list finishes (after the onLevelCompleted UnityEvent above " +
             "runs), this runner asks SceneFlowManager.LoadSceneByName(targetSceneName). Designer shortcut for " +
             "the common case -- equivalent to wiring SceneFlowManager.LoadSceneByName into the UnityEvent above. " +
             "Leave OFF for levels that should not change scenes.")]
    public bool loadSceneOnComplete = false;

    [Header("Debug")]
    [Tooltip("Verbose log for resume + advance decisions.")]
    public bool debugLogs = false;

    // --------- Lifecycle ---------

    private void OnEnable()
    {
        // The event is static, so every enabled runner hears every quest completion;
        // HandleQuestCompleted ignores quests that are not in its own list.
        QuestManager.OnQuestCompleted += HandleQuestCompleted;
    }

    private void OnDisable()
    {
        QuestManager.OnQuestCompleted -= HandleQuestCompleted;
    }

    private void Start()
    {
        // Runs before the empty-list and autoStart checks, so duplicates are reported even when
        // the runner will not start anything.
        WarnIfDuplicates();

        if (quests == null || quests.Count == 0)
        {
            Debug.LogWarning($"[LevelQuestRunner] '{name}' has an empty quests list -- " +
                $"level will not auto-progress.", this);
            return;
        }
        if (!autoStart) return;
        if (QuestManager.Instance == null)
        {
            // Unlike the warnings in FireLevelCompletion, this one only appears with debugLogs ON.
            if (debugLogs)
                Debug.LogWarning($"[LevelQuestRunner] '{name}': QuestManager.Instance is null; " +
                    $"cannot start level. Place a QuestManager in an earlier scene (DDOL).", this);
            return;
        }

        if (autoResumeMidLevel)
            ResumeScan();
        else
            StartFromFirst();
    }

    // --------- Resume / advance ---------

    private void ResumeScan()
    {
        for (int i = 0; i < quests.Count; i++)
        {
            QuestData q = quests[i];
            if (q == null) continue;

            if (QuestManager.Instance.IsCompleted(q))
            {
                if (debugLogs)
                    Debug.Log($"[LevelQuestRunner] quests[{i}] '{q.displayName}' already completed; skipping.", this);
                continue;
            }

            // Returns without starting anything: the active quest keeps its progress in
            // QuestManager, and the runner advances only when that quest's completion event
            // arrives. For [A done, B active, C] the scan stops at B; for [A done, B untracked, C]
            // it calls StartQuest(B).
            if (QuestManager.Instance.IsActive(q))
            {
                if (debugLogs)
                    Debug.Log($"[LevelQuestRunner] quests[{i}] '{q.displayName}' already active; resuming.", this);
                return;
            }

            // First not-active, not-completed quest.
            if (debugLogs)
                Debug.Log($"[LevelQuestRunner] Starting quests[{i}] '{q.displayName}'.", this);
            QuestManager.Instance.StartQuest(q);
            return;
        }

        // Every quest already done -- likely a re-entry into a finished level.
        if (suppressCompletedLevelAutoFire)
        {
            if (debugLogs)
                Debug.Log($"[LevelQuestRunner] All quests already completed; suppressed " +
                    $"onLevelCompleted (re-entry guard).", this);
            return;
        }

        if (debugLogs)
            Debug.Log($"[LevelQuestRunner] All quests already completed; firing onLevelCompleted.", this);
        FireLevelCompletion();
    }

    private void StartFromFirst()
    {
        // Ignores completion state. StartQuest does nothing for an already tracked quest, so if
        // the first entry is already done, nothing starts and no level completion fires from here.
        for (int i = 0; i < quests.Count; i++)
        {
            QuestData q = quests[i];
            if (q == null) continue;
            if (debugLogs)
                Debug.Log($"[LevelQuestRunner] autoResumeMidLevel=OFF: starting quests[{i}] '{q.displayName}'.", this);
            QuestManager.Instance.StartQuest(q);
            return;
        }
    }

    private void HandleQuestCompleted(QuestData completed)
    {
        if (completed == null || quests == null) return;

        // IndexOf returns the first occurrence, so the forward walk always starts after the first
        // copy of a quest.
        int idx = quests.IndexOf(completed);
        if (idx < 0) return;     // not our quest

        if (debugLogs)
            Debug.Log($"[LevelQuestRunner] '{completed.displayName}' completed (index {idx}).", this);

        // Walk forward to the next un-completed quest in the list (skip ones already
        // done, e.g. quests reused across levels from earlier visits).
        for (int i = idx + 1; i < quests.Count; i++)
        {
            QuestData next = quests[i];
            if (next == null) continue;

            // If QuestManager.Instance is null, the completion check is skipped and the StartQuest
            // call does nothing. The first non-null later entry then ends the walk, with nothing
            // started and no level completion.
            if (QuestManager.Instance != null && QuestManager.Instance.IsCompleted(next))
            {
                if (debugLogs)
                    Debug.Log($"[LevelQuestRunner] quests[{i}] '{next.displayName}' already completed; skipping.", this);
                continue;
            }
            if (debugLogs)
                Debug.Log($"[LevelQuestRunner] Advancing to quests[{i}] '{next.displayName}'.", this);
            QuestManager.Instance?.StartQuest(next);
            return;
        }

        // Reached only when no non-null, uncompleted entry follows idx, for example when the last
        // entry finishes.
        if (debugLogs)
            Debug.Log($"[LevelQuestRunner] Level completed; firing onLevelCompleted.", this);
        FireLevelCompletion();
    }

    // --------- Level completion + optional scene load ---------

    private void FireLevelCompletion()
    {
        // The designer event runs before the optional scene load, so its side effects happen while
        // the current scene is still loaded.
        onLevelCompleted?.Invoke();

        if (!loadSceneOnComplete) return;
        if (string.IsNullOrEmpty(targetSceneName))
        {
            // This and the next warning log whether or not debugLogs is ON, because a missing
            // target stops the load.
            Debug.LogWarning($"[LevelQuestRunner] '{name}': loadSceneOnComplete is ON but " +
                $"targetSceneName is empty -- no scene loaded.", this);
            return;
        }
        if (SceneFlowManager.Instance == null)
        {
            Debug.LogWarning($"[LevelQuestRunner] '{name}': SceneFlowManager.Instance is null; " +
                $"cannot load '{targetSceneName}'. Place a SceneFlowManager in an earlier scene (DDOL).", this);
            return;
        }

        if (debugLogs)
            Debug.Log($"[LevelQuestRunner] '{name}': loading scene '{targetSceneName}' via SceneFlowManager.", this);
        SceneFlowManager.Instance.LoadSceneByName(targetSceneName);
    }

    // --------- Authoring helpers ---------

    private void WarnIfDuplicates()
    {
        if (quests == null) return;
        // HashSet.Add returns false on a duplicate -- single pass, no nested loops.
        var seen = new HashSet<QuestData>();
        for (int i = 0; i < quests.Count; i++)
        {
            QuestData q = quests[i];
            if (q == null) continue;
            // HashSet.Add returns false for every repeat after the first copy, so [A, B, A] warns
            // once, at index 2; null entries are never counted.
            if (!seen.Add(q))
            {
                Debug.LogWarning($"[LevelQuestRunner] '{name}' has duplicate QuestData " +
                    $"'{q.displayName}' at index {i}. " +
                    $"Each quest should appear once -- duplicates can stall level progression.", this);
            }
        }
    }
}

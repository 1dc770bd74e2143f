using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections.Generic;

/// <summary>
/// Unity serializes enum fields by their integer value, so changing these numbers remaps objectives
/// in existing assets.
/// </summary>
public enum ObjectiveType
{
    Collect = 0,   // pick up items via PickableObject
    Kill = 1,      // enemy killed
    Reach = 2,     // enter a QuestAreaTrigger
    Talk = 3,      // talk via a DialogueTrigger
    Build = 4,     // building placed -- BuildingPlacement hook
}

/// <summary>
/// One step in a quest. Designers configure the matching field for each Type:
/// - Collect → itemTarget + requiredAmount
/// - Kill    → targetId + requiredAmount
/// - Reach   → targetId                    (matches QuestAreaTrigger.areaId)
/// - Talk    → targetId                    (matches a DialogueTrigger id)
/// - Build   → targetId + requiredAmount   (matches BuildingQuestId.BuildingId on BuildingPlacement confirm)
/// </summary>
[Serializable]
public class QuestObjective
{
    [Tooltip("Which Report* call advances this objective. Collect = item pickup, Kill = enemy death, " +
             "Reach = area enter, Talk = dialogue.")]
    public ObjectiveType type;

    [Header("Collect")]
    [Tooltip("Item the player must pick up. Used only when Type = Collect.")]
    public ItemData itemTarget;

    [Tooltip("Short text shown in the quest UI, e.g. \"Collect 3 Wood\".")]
    public string displayLabel = "";

    /// <summary>
    /// Min is an Inspector limit only; QuestManager also treats values below 1 as 1. Reach, Talk
    /// and Build add 1 per report, so a Reach objective set to 3 needs three entries and a trigger
    /// with fireOnce off.
    /// </summary>
    [Tooltip("Pickups or kills needed to complete. Reach and Talk usually leave this at 1.")]
    [Min(1)] public int requiredAmount = 1;

    /// <summary>
    /// Compared with case-sensitive ordinal equality. An empty id never matches, because every
    /// id-based Report call ignores an empty id.
    /// </summary>
    [Header("Kill / Reach / Talk")]
    [Tooltip("String id matched against ReportKill / ReportArea / ReportTalk. Set on the " +
             "enemy's QuestKillReporter, the QuestAreaTrigger, or the DialogueTrigger. Leave empty " +
             "for Collect objectives.")]
    public string targetId = "";
}

/// <summary>
/// Author quests as ScriptableObject assets. A quest is an ordered list of objectives;
/// completing all objectives fires UnityEvent onCompleted (designer wires the reward /
/// next quest / flag in the Inspector).
/// </summary>
[CreateAssetMenu(fileName = "NewQuest", menuName = "Slavic-Builder/Quest")]
public class QuestData : ScriptableObject
{
    [Header("Identity")]
    [Tooltip("Stable string key (e.g. \"village_intro\"). Useful for debug logs and future save/load.")]
    public string id = "";

    [Tooltip("Name shown in the UI when the quest starts.")]
    public string displayName = "";

    [TextArea(2, 6)]
    [Tooltip("Optional flavour / instructions, shown in the UI.")]
    public string description = "";

    [Header("Objectives")]
    [Tooltip("Ordered list of steps. With Objectives In Order = ON they advance one at a time; " +
             "with it OFF the player can finish them in any order.")]
    public List<QuestObjective> objectives = new List<QuestObjective>();

    [Tooltip("Default ON: sequential, step-by-step progression. Turn OFF for parallel quests.")]
    public bool objectivesInOrder = true;

    /// <summary>
    /// Invoked after the static OnQuestCompleted event, so LevelQuestRunner has already started its
    /// next quest when these listeners run.
    /// </summary>
    [Header("On Completed")]
    [Tooltip("Designer-wired side effects when the quest finishes. Wire reusable actions here: " +
             "SceneFlowManager.LoadNextScene, GameObject.SetActive, DoorInteract methods, " +
             "QuestManager.StartQuest (next quest), PlayableDirector.Play, etc. QuestManager " +
             "invokes this on completion -- it never needs to know what it does.")]
    public UnityEvent onCompleted;
}

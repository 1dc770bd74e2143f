using UnityEngine;

/// <summary>
/// Place on a level exit / destination area. When the player (or any object with a
/// matching tag) enters, fires QuestManager.ReportArea(areaId). The trigger does
/// not know which quest it serves -- designers wire the same areaId string into a
/// Reach-type QuestObjective.targetId on the target QuestData.
/// </summary>
[RequireComponent(typeof(Collider))]
public class QuestAreaTrigger : MonoBehaviour
{
    [Header("Area")]
    [Tooltip("String key matched against Reach-type QuestObjective.targetId. Set the same string " +
             "on the matching objective in your QuestData asset.")]
    public string areaId;

    [Tooltip("Only colliders with this tag fire the trigger. Default: \"Player\".")]
    public string requiredTag = "Player";

    [Tooltip("If ON, the trigger fires exactly once per session. If OFF, every entry reports " +
             "again (useful for multi-visit objectives).")]
    public bool fireOnce = true;

    [Header("Debug")]
    [Tooltip("Log a line on each fired entry.")]
    public bool debugLogs = false;

    /// <summary>
    /// Held on this instance only; a newly loaded copy of the trigger starts unfired.
    /// </summary>
    private bool hasFired;

    private void Reset()
    {
        // Auto-stamp isTrigger = true when the component is first added so
        // designers can drop the script on an existing BoxCollider in one step.
        var col = GetComponent<Collider>();
        if (col != null) col.isTrigger = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (hasFired && fireOnce) return;
        // An empty requiredTag lets any collider fire the trigger.
        if (!string.IsNullOrEmpty(requiredTag) && !other.CompareTag(requiredTag)) return;
        // An empty areaId leaves hasFired false, so the warning repeats on every entry.
        if (string.IsNullOrEmpty(areaId))
        {
            Debug.LogWarning($"[QuestAreaTrigger] '{name}' has empty areaId; ReportArea call skipped.", this);
            return;
        }

        // Set before the report and even when QuestManager.Instance is null, so with fireOnce an
        // entry made while no manager exists is still consumed.
        hasFired = true;
        if (debugLogs)
            Debug.Log($"[QuestAreaTrigger] '{name}' fired by '{other.name}' (tag='{other.tag}') " +
                $"-> ReportArea(\"{areaId}\").", this);
        QuestManager.Instance?.ReportArea(areaId);
    }
}

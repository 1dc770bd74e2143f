using UnityEngine;

/// <summary>
/// Tag a building root with a string id so a Build objective can be matched
/// against it via BuildingId.
/// </summary>
public class BuildingQuestId : MonoBehaviour
{
    [Tooltip("String id matched against QuestObjective.targetId for Build objectives. " +
             "Example: \"bridge\", \"house\", \"well\", \"campfire\". Set the same string " +
             "on the matching objective in your QuestData asset.")]
    [SerializeField] string buildingId;
    /// <summary>
    /// Read-only so the id is set only in the Inspector; matching uses the exact string.
    /// </summary>
    public string BuildingId => buildingId;
}

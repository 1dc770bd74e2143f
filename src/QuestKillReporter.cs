using UnityEngine;

/// <summary>
/// Place on an enemy beside its HealthSystem. When that HealthSystem's onDeath fires, reports
/// QuestManager.ReportKill(enemyId) -- designers wire the same string into a Kill-type
/// QuestObjective.targetId on the target QuestData.
/// </summary>
public class QuestKillReporter : MonoBehaviour
{
    [Tooltip("String key matched against Kill-type QuestObjective.targetId. Set the same string " +
             "on the matching objective in your QuestData asset.")]
    public string enemyId;

    private HealthSystem healthSystem;

    void Awake()
    {
        // Only this GameObject is searched; without a HealthSystem here the reporter stays silent.
        healthSystem = GetComponent<HealthSystem>();
    }

    void Start()
    {
        if (healthSystem != null)
            healthSystem.onDeath.AddListener(ReportKill);
    }

    void OnDestroy()
    {
        if (healthSystem != null)
            healthSystem.onDeath.RemoveListener(ReportKill);
    }

    private void ReportKill()
    {
        // Kills reported while no QuestManager exists are dropped, not queued.
        QuestManager.Instance?.ReportKill(enemyId);
    }
}

/*
 * Holds one quest's runtime progress: a counter per objective, sized from the definition when
 * constructed, plus the current objective index and a completion flag. Out-of-range indices make
 * reads return 0 and writes do nothing, and the completion checks compare each counter with that
 * objective's required amount.
 */
using System;
using UnityEngine;

/// <summary>
/// Runtime state for a single <see cref="QuestData"/> instance. Lives only for as
/// long as the <see cref="QuestManager"/> tracks the quest -- nothing here ever
/// touches a ScriptableObject asset.
/// </summary>
public class QuestState
{
    public QuestData Definition { get; }
    public int CurrentObjectiveIndex { get; set; }
    public int[] ProgressPerObjective { get; }
    public bool IsCompleted { get; set; }

    public QuestState(QuestData definition)
    {
        Definition = definition;
        int count = definition != null && definition.objectives != null ? definition.objectives.Count : 0;
        // The length is fixed here, so objectives added to the definition later read as 0 and
        // ignore writes.
        ProgressPerObjective = new int[count];
        CurrentObjectiveIndex = 0;
        IsCompleted = false;
    }

    public int GetProgress(int index)
    {
        if (index < 0 || index >= ProgressPerObjective.Length) return 0;
        return ProgressPerObjective[index];
    }

    public void SetProgress(int index, int value)
    {
        if (index < 0 || index >= ProgressPerObjective.Length) return;
        // Negative values are stored as 0.
        ProgressPerObjective[index] = Math.Max(0, value);
    }

    public bool IsObjectiveCompleted(int index)
    {
        if (Definition == null || Definition.objectives == null) return false;
        if (index < 0 || index >= Definition.objectives.Count) return false;

        QuestObjective obj = Definition.objectives[index];
        if (obj == null) return false;

        // A required amount of 0 or less counts as 1, so no objective completes with zero
        // progress.
        int required = Math.Max(1, obj.requiredAmount);
        return GetProgress(index) >= required;
    }

    public bool AreAllObjectivesCompleted()
    {
        // A null definition or list gives false, but an empty objective list skips the loop and
        // gives true.
        if (Definition == null || Definition.objectives == null) return false;
        for (int i = 0; i < Definition.objectives.Count; i++)
        {
            if (!IsObjectiveCompleted(i)) return false;
        }
        return true;
    }
}

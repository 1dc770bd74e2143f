using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Reusable TextMeshPro UI for quests. Subscribes to the QuestManager
/// events and writes the active quest's displayName / description / current
/// objective label / "current / required" progress into the assigned TMP_Text
/// slots.
///
/// Scene requirements:
///   - QuestManager in the scene and wired (see QuestManager.cs).
///   - At least one TMP_Text assigned to questNameText / objectiveLabelText /
///     objectiveProgressText. completionText is optional.
///
/// Visibility:
///   The panel root is hidden on enable and shown when a quest starts, unless
///   the current scene is suppressed.
///
/// Scene suppression (cinematic / intro / outro):
///   Use hideQuestUIInScenes for exact scene names (case-insensitive), or enable
///   hideQuestUIInCinematicScenes to hide the UI in any scene whose name contains
///   cinematicSceneKeyword. QuestManager and quest state are unaffected.
/// </summary>
public class QuestPanelUI : MonoBehaviour
{
    [Header("Optional Root")]
    [Tooltip("Panel root toggled on when a quest starts. Leave empty to leave visibility to you.")]
    public GameObject panelRoot;

    [Header("Text Targets (assign whichever you want shown)")]
    [Tooltip("Shows QuestData.displayName.")]
    public TMP_Text questNameText;

    [Tooltip("Shows QuestData.description.")]
    public TMP_Text questDescriptionText;

    [Tooltip("Shows the current objective's displayLabel.")]
    public TMP_Text objectiveLabelText;

    [Tooltip("Shows progress as \"current / required\" (e.g. \"2 / 3\").")]
    public TMP_Text objectiveProgressText;

    [Tooltip("Shown when the quest finishes. Stays visible until the next quest starts.")]
    public TMP_Text completionText;

    [Header("Strings")]
    [Tooltip("Format used by objectiveProgressText. {0} = current, {1} = required.")]
    public string progressFormat = "{0} / {1}";

    [Tooltip("Text written into completionText when a quest finishes.")]
    public string completionMessage = "Quest Complete";

    [Header("Scene Suppression (hide UI in cinematic scenes)")]
    [Tooltip("If ON, the quest UI is hidden in any scene whose name contains the keyword below (case-insensitive). QuestManager and quest state are NOT affected -- only this UI.")]
    public bool hideQuestUIInCinematicScenes = true;

    [Tooltip("Case-insensitive substring used by the cinematic check above. Defaults to 'cinematic'.")]
    public string cinematicSceneKeyword = "cinematic";

    [Tooltip("Exact scene names where the quest UI must always be hidden, regardless of the keyword. Add 'Main_Menu', 'Intro', etc. as needed.")]
    public List<string> hideQuestUIInScenes = new List<string>();

    private QuestData displayedQuest;

    /// <summary>
    /// True when the active scene is one where the quest UI must stay hidden.
    /// Re-evaluated on every scene load.
    /// </summary>
    private bool uiSuppressed;

    /// <summary>
    /// Subscribes to the static QuestManager events here and unsubscribes in OnDisable, so a
    /// disabled or destroyed panel never receives quest events.
    /// </summary>
    private void OnEnable()
    {
        QuestManager.OnQuestStarted += HandleQuestStarted;
        QuestManager.OnObjectiveProgressed += HandleObjectiveProgressed;
        QuestManager.OnQuestCompleted += HandleQuestCompleted;
        SceneManager.sceneLoaded += HandleSceneLoaded;

        // Suppression has to be known before any quest event arrives, because HandleQuestStarted
        // reads uiSuppressed rather than checking the scene again.
        RefreshSuppressionForActiveScene();

        // Panel visibility is content-driven: start it hidden, and only show it
        // when a quest actually starts.
        SetPanelActive(false);
        SetText(completionText, "");
    }

    private void OnDisable()
    {
        QuestManager.OnQuestStarted -= HandleQuestStarted;
        QuestManager.OnObjectiveProgressed -= HandleObjectiveProgressed;
        QuestManager.OnQuestCompleted -= HandleQuestCompleted;
        SceneManager.sceneLoaded -= HandleSceneLoaded;
    }

    /// <summary>
    /// Only the active scene is checked, not the loaded one, so an additive load that leaves the
    /// active scene unchanged keeps the earlier result.
    /// </summary>
    private void HandleSceneLoaded(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode)
    {
        RefreshSuppressionForActiveScene();
        // Leaving a suppressed scene does not show the panel again; it stays hidden until the next
        // quest starts.
        if (uiSuppressed)
        {
            SetPanelActive(false);
            SetText(completionText, "");
        }
    }

    private void RefreshSuppressionForActiveScene()
    {
        string active = SceneManager.GetActiveScene().name;
        uiSuppressed = ShouldSuppressForScene(active);
    }

    private bool ShouldSuppressForScene(string sceneName)
    {
        // An unnamed scene is never suppressed.
        if (string.IsNullOrEmpty(sceneName)) return false;

        if (hideQuestUIInScenes != null)
        {
            for (int i = 0; i < hideQuestUIInScenes.Count; i++)
            {
                // An exact match on the list wins before the keyword test, so listed scenes are
                // hidden even while hideQuestUIInCinematicScenes is off.
                if (string.Equals(hideQuestUIInScenes[i], sceneName, StringComparison.OrdinalIgnoreCase)) return true;
            }
        }

        // An empty keyword disables the substring test; without this check IndexOf would match
        // every scene name.
        if (hideQuestUIInCinematicScenes
            && !string.IsNullOrEmpty(cinematicSceneKeyword)
            && sceneName.IndexOf(cinematicSceneKeyword, StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return true;
        }

        return false;
    }

    private void HandleQuestStarted(QuestData quest)
    {
        if (quest == null) return;
        // The quest is recorded even while suppressed, so its later progress and completion events
        // still pass the displayedQuest check.
        displayedQuest = quest;

        if (uiSuppressed)
        {
            SetPanelActive(false);
            SetText(completionText, "");
            return;
        }

        // Panel becomes visible on quest start (see OnEnable note).
        SetPanelActive(true);
        SetText(completionText, "");
        SetText(questNameText, quest.displayName);
        SetText(questDescriptionText, quest.description);
        RefreshObjectiveLineFromState(quest);
    }

    private void HandleObjectiveProgressed(QuestData quest, int objectiveIndex, int current, int target)
    {
        // Events for quests other than the one last started are ignored. While suppressed, the
        // hidden texts are still updated.
        if (quest == null || quest != displayedQuest) return;

        if (quest.objectives != null && objectiveIndex >= 0 && objectiveIndex < quest.objectives.Count)
        {
            var obj = quest.objectives[objectiveIndex];
            if (obj != null) SetText(objectiveLabelText, obj.displayLabel);
        }
        // The numbers go through unchanged, with no Max(1, ...) on the target as in
        // RefreshObjectiveLineFromState. A progressFormat with placeholders beyond {1} makes
        // string.Format throw.
        SetText(objectiveProgressText, string.Format(progressFormat, current, target));
    }

    private void HandleQuestCompleted(QuestData quest)
    {
        if (quest == null || quest != displayedQuest) return;

        // Clears the message so a completion from a cinematic scene is not left behind for the
        // next scene.
        if (uiSuppressed)
        {
            SetText(completionText, "");
            SetPanelActive(false);
            return;
        }

        // The panel is not hidden here; the message stays until the next quest start clears it.
        SetText(completionText, completionMessage);
    }

    /// <summary>Populate the objective line without an event (e.g. on activation).</summary>
    private void RefreshObjectiveLineFromState(QuestData quest)
    {
        if (quest.objectives == null || quest.objectives.Count == 0)
        {
            SetText(objectiveLabelText, "");
            SetText(objectiveProgressText, "");
            return;
        }

        // With no QuestManager or no state, the first objective is shown at 0 progress.
        int idx = 0;
        int current = 0;
        if (QuestManager.Instance != null)
        {
            var state = QuestManager.Instance.GetState(quest);
            if (state != null)
            {
                // Clamped because the stored index can go past the last objective once a quest
                // completes. For example, an index of 3 with 3 objectives shows objective 2.
                idx = Mathf.Clamp(state.CurrentObjectiveIndex, 0, quest.objectives.Count - 1);
                current = state.GetProgress(idx);
            }
        }

        var obj = quest.objectives[idx];
        // The target is at least 1, matching QuestState.IsObjectiveCompleted, so a requiredAmount
        // of 0 shows as "0 / 1".
        int target = obj != null ? Mathf.Max(1, obj.requiredAmount) : 1;
        string label = obj != null ? obj.displayLabel : "";

        SetText(objectiveLabelText, label);
        SetText(objectiveProgressText, string.Format(progressFormat, current, target));
    }

    private void SetPanelActive(bool state)
    {
        if (panelRoot != null) panelRoot.SetActive(state);
    }

    private static void SetText(TMP_Text target, string value)
    {
        // A null value is written as an empty string, so the text never holds null.
        if (target != null) target.text = value ?? "";
    }
}

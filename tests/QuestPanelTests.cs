/*
 * Checks that QuestPanelUI mirrors QuestManager. The panel is hidden until a quest starts, then
 * shows the name, description, objective label, "current / required" progress and completion text.
 * The second test loads a scene whose name contains "CINEMATIC" and builds five panels with
 * different hide settings, to show which ones the scene name hides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Scenes;

public class QuestPanelTests : WorldTest
{

    static QuestData WolfQuest(int amount)
    {
        var q = ScriptableObject.CreateInstance<QuestData>();
        q.displayName = "Wolves";
        q.description = "Thin the pack.";
        q.objectives.Add(new QuestObjective { type = ObjectiveType.Kill, targetId = "wolf", displayLabel = "Kill wolves", requiredAmount = amount });
        return q;
    }

    static QuestManager Manager() => Build("QuestManager", g => g.AddComponent<QuestManager>()).GetComponent<QuestManager>();

    [Fact]
    public void QuestPanel()
    {
        QuestManager qm = Manager();
        // completionMessage replaces the "Quest Complete" text that the second test shows for
        // panels without it.
        QuestPanelUI p = Scenes.QuestPanel(x => x.completionMessage = "Well done!");
        Host.Frame();
        Assert.False(p.panelRoot.activeSelf);

        qm.StartQuest(WolfQuest(3));
        Assert.True(p.panelRoot.activeSelf);
        Assert.Equal(new[] { "Wolves", "Thin the pack.", "Kill wolves", "0 / 3", "" },
            new[] { p.questNameText, p.questDescriptionText, p.objectiveLabelText, p.objectiveProgressText, p.completionText }.Select(t => t.text));
        qm.ReportKill("wolf");
        qm.ReportKill("wolf");
        Assert.Equal("2 / 3", p.objectiveProgressText.text);
        qm.ReportKill("wolf");
        Assert.Equal("Well done!", p.completionText.text);
        // The panel stays visible after the quest completes.
        Assert.True(p.panelRoot.activeSelf);
    }

    [Fact]
    public void SuppressionBySceneListAndKeyword()
    {
        QuestManager qm = Manager();
        var panels = new List<QuestPanelUI>();
        Host.RegisterScene("Cave_CINEMATIC", () =>
        {
            panels.Add(Scenes.QuestPanel()); // keyword, any case: hidden
            panels.Add(Scenes.QuestPanel(p => p.hideQuestUIInCinematicScenes = false)); // keyword test off: shown
            panels.Add(Scenes.QuestPanel(p => { p.hideQuestUIInCinematicScenes = false; p.hideQuestUIInScenes.Add("cave_cinematic"); })); // listed: hidden
            panels.Add(Scenes.QuestPanel(p => { p.hideQuestUIInCinematicScenes = false; p.hideQuestUIInScenes.Add("Cave"); })); // exact names only: shown
            panels.Add(Scenes.QuestPanel(p => p.cinematicSceneKeyword = "")); // an empty keyword matches nothing: shown
        });
        SceneManager.LoadScene("Cave_CINEMATIC");
        Host.Frame();

        qm.StartQuest(WolfQuest(1));
        // Hidden panels stay hidden and their completion text stays empty, even after the quest
        // completes.
        Assert.Equal(new[] { false, true, false, true, true }, panels.Select(p => p.panelRoot.activeSelf));
        qm.ReportKill("wolf");
        Assert.Equal(new[] { "", "Quest Complete", "", "Quest Complete", "Quest Complete" }, panels.Select(p => p.completionText.text));
        Assert.False(panels[0].panelRoot.activeSelf);
    }
}

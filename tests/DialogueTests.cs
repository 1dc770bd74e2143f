/*
 * Drives the dialogue flow from start to end. An NPC's trigger box shows a prompt when the
 * Player-tagged body is inside it. E opens the panel, sentences type out, and Space either
 * completes the current sentence or moves on, with a finished event at the end. The first half has
 * no DialogueManager and expects only a log. Host.Reset then clears that world, and the manager,
 * panel and text are built before the NPC is met again.
 */
using TMPro;
using UnityEngine;
using Xunit;
using static Scenes;

public class DialogueTests : WorldTest
{
    // An NPC with a trigger zone and a hidden "Press E" prompt, and a player body outside it.
    static (DialogueTrigger npc, GameObject player) Meet(params string[] sentences)
    {
        // The trigger box is 3 units wide and centred at z = 5, so it spans z 3.5 to 6.5. The
        // player starts at z = 0, which is outside, and z = 4 is inside.
        DialogueTrigger npc = Build("Npc", g =>
        {
            g.transform.position = new Vector3(0f, 1f, 5f);
            BoxCollider zone = g.AddComponent<BoxCollider>();
            zone.isTrigger = true;
            zone.size = Vector3.one * 3f;
            DialogueTrigger t = g.AddComponent<DialogueTrigger>();
            t.dialogue.sentences = sentences;
            t.pressEText = Child(g, "PressE");
        }).GetComponent<DialogueTrigger>();
        GameObject player = Build("Player", g =>
        {
            g.tag = "Player";
            g.transform.position = new Vector3(0f, 1f, 0f);
            g.AddComponent<CharacterController>();
        });
        // One frame lets the new components run their start-up before the caller moves the player
        // or taps keys.
        Host.Frame();
        return (npc, player);
    }

    [Fact]
    public void Dialogue()
    {
        // Check: no DialogueManager in the scene.
        var (_, body) = Meet("Hello");
        body.transform.position = new Vector3(0f, 1f, 5f);
        Host.Frame();
        Host.Tap(KeyCode.E);
        Assert.Contains("DialogueManager NOT FOUND", Logs);

        Host.Reset();
        GameObject canvas = Canvas();
        GameObject panel = UiChild(canvas, "DialoguePanel");
        panel.SetActive(false);
        TMP_Text text = Text<TextMeshProUGUI>(panel, "Line");
        Build("DialogueManager", g =>
        {
            DialogueManager m = g.AddComponent<DialogueManager>();
            m.dialoguePanel = panel;
            m.dialogueText = text;
            m.typingSpeed = 0.05f;
        });
        var (npc, player) = Meet("Hello", "Bye");
        int finished = 0;
        npc.onDialogueFinished.AddListener(() => finished++);
        GameObject prompt = npc.pressEText;
        Assert.False(prompt.activeSelf);

        // Check: E outside the trigger does nothing.
        Host.Tap(KeyCode.E);
        Assert.False(panel.activeSelf);

        player.transform.position = new Vector3(0f, 1f, 4f);
        Host.Frame();
        Assert.True(prompt.activeSelf);

        Host.Tap(KeyCode.E);
        Assert.True(panel.activeSelf);
        Assert.Equal("H", text.text);
        // Going by the 0.4 s note for 20 frames in the health tests, a frame is 0.02 s. Three
        // frames are then 0.06 s, just over the 0.05 s typing step, so one more letter appears.
        Host.Frames(3);
        Assert.Equal("He", text.text);
        // Space during typing completes the sentence at once. Space on a complete sentence starts
        // the next one, whose first letter shows immediately.
        Host.Tap(KeyCode.Space);
        Assert.Equal("Hello", text.text);
        Host.Tap(KeyCode.Space);
        Assert.Equal("B", text.text);
        Host.Seconds(0.5f);
        Assert.Equal("Bye", text.text);
        Host.Tap(KeyCode.Space);
        Assert.False(panel.activeSelf);
        // This Space comes after the panel has closed, and finished staying at 1 shows the event
        // fired once and is not fired again.
        Host.Tap(KeyCode.Space);
        Assert.Equal(1, finished);
    }
}

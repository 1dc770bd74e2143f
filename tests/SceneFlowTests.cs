/*
 * Drives the scene-loading scripts through a frame-stepped world and checks which registered
 * scenes get built and which one ends up active. Each registered scene adds its name to a shared
 * list when it is built, so the final list shows how many times each loader fired. Objects marked
 * DontDestroyOnLoad survive scene switches, which lets the gate and the timeline act again after
 * later loads. The steps must run in order, because each assertion depends on the scene the step
 * before it left active.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using Xunit;
using static Scenes;

public class SceneFlowTests : WorldTest
{
    /// <summary>
    /// Read fresh on each use, so it reports whatever scene the last frame or tap switched to.
    /// </summary>
    static string Active => SceneManager.GetActiveScene().name;

    /// <summary>
    /// The tag decides whether the trigger scripts treat the body as the player.
    /// </summary>
    static GameObject Body(string tag, Vector3 position) => Build("Body", g =>
    {
        g.tag = tag;
        g.transform.position = position;
        g.AddComponent<CharacterController>();
    });

    /// <summary>
    /// Builds a trigger box and lets the caller attach and configure the loader script on it.
    /// </summary>
    static GameObject Zone(Vector3 position, System.Action<GameObject> wire) => Build("Zone", g =>
    {
        g.transform.position = position;
        g.AddComponent<BoxCollider>().isTrigger = true;
        wire(g);
    });

    [Fact]
    public void SceneTriggers()
    {
        var built = new List<string>();
        Vector3 gateAt = new Vector3(0f, 0f, 10f);
        Host.RegisterScene("town", () => built.Add("town"));
        Host.RegisterScene("end", () => built.Add("end"));
        // The cave's own player stands in the kept gate's trigger.
        Host.RegisterScene("cave", () => { built.Add("cave"); Body("Player", gateAt); });

        // Only an untagged body is placed on the gate at first, and it must not start the cave
        // load.
        GameObject gate = Zone(gateAt, g => g.AddComponent<SceneTriggerLoader>().sceneToLoad = "cave");
        // Kept across loads so it is still in place when a player is placed on it after the switch
        // to town.
        Object.DontDestroyOnLoad(gate);
        // This zone sits under the player's starting spot at x 10 and has an empty scene name, so
        // it must log an error instead of loading.
        Zone(new Vector3(10f, 0f, 0f), g => g.AddComponent<SceneTriggerLoader>().sceneToLoad = "");
        // Captured from inside the lambda so the test can watch the prompt's active state and
        // text.
        TextMeshPro prompt = null;
        Zone(new Vector3(20f, 0f, 0f), g =>
        {
            var door = g.AddComponent<SceneInteractionLoader>();
            door.sceneToLoad = "town";
            door.interactText = prompt = Child(g, "Prompt").AddComponent<TextMeshPro>();
        });
        PlayableDirector director = Build("Timeline", g =>
        {
            g.AddComponent<PlayableDirector>().duration = 0.5;
            g.AddComponent<TimelineSceneLoader>().nextSceneName = "end";
        }).GetComponent<PlayableDirector>();
        // Kept alive so it can still be played after the town and cave loads.
        Object.DontDestroyOnLoad(director.gameObject);
        GameObject player = Body("Player", new Vector3(10f, 0f, 0f));
        Body("Untagged", gateAt);
        Host.Frame();
        Assert.Empty(built); // Check: untagged body; empty sceneToLoad
        Assert.Contains("SceneTriggerLoader: sceneToLoad is empty!", Logs);
        Assert.False(prompt.gameObject.activeSelf);

        player.transform.position = new Vector3(20f, 0f, 0f);
        Host.Frame();
        Assert.True(prompt.gameObject.activeSelf);
        Assert.Equal("E to Enter", prompt.text);
        // At x 30 the player is outside the door zone, which hides the prompt again.
        player.transform.position = new Vector3(30f, 0f, 0f);
        Host.Frame();
        Assert.False(prompt.gameObject.activeSelf);
        player.transform.position = new Vector3(20f, 0f, 0f);
        Host.Frame();
        // E loads town only because the player has stepped back into the door zone.
        Host.Tap(KeyCode.E);
        Assert.Equal("town", Active);

        // A new player on the kept gate starts the cave load, and the cave then puts its own
        // player in the gate; the built list at the end shows cave was still built only once.
        Body("Player", gateAt);
        Host.Frames(3);
        Assert.Equal("cave", Active);

        director.Play();
        // 0.4 s is short of the timeline's 0.5 s duration, so the scene must not have changed yet;
        // 0.2 s more passes the end.
        Host.Seconds(0.4f);
        Assert.Equal("cave", Active);
        Host.Seconds(0.2f);
        Assert.Equal("end", Active);
        // Replaying for a full second must not build end a second time.
        director.Play();
        Host.Seconds(1f);
        Assert.Equal(new[] { "town", "cave", "end" }, built); // each loader loaded once
    }

    [Fact]
    public void SceneFlow()
    {
        var built = new List<string>();
        SceneFlowManager duplicate = null;
        // Local factory for a manager with three entries: an intro cutscene, a story cutscene that
        // auto-advances after 1 s, and an ordinary village scene. Building village also builds a
        // second manager.
        SceneFlowManager Manager() => Build("SceneFlow", g =>
        {
            var m = g.AddComponent<SceneFlowManager>();
            m.sceneSequence.Add(new SceneFlowManager.SceneEntry { sceneName = "intro", isCutscene = true });
            m.sceneSequence.Add(new SceneFlowManager.SceneEntry { sceneName = "story", isCutscene = true, autoAdvanceDelay = 1f });
            m.sceneSequence.Add(new SceneFlowManager.SceneEntry { sceneName = "village" });
        }).GetComponent<SceneFlowManager>();
        // Each lambda captures its own iteration's name, so each scene records its own name.
        foreach (string name in new[] { "intro", "story", "Main_Menu" })
            Host.RegisterScene(name, () => built.Add(name));
        Host.RegisterScene("village", () => { built.Add("village"); duplicate = Manager(); });

        SceneFlowManager flow = Manager();
        Host.Frame();
        flow.StartGame();
        Host.Frame();
        Assert.Equal("intro", Active);
        // Space skips the intro, which has no auto-advance delay.
        Host.Tap(KeyCode.Space);
        Assert.Equal("story", Active);
        // 0.9 s is under the story's 1 s delay; 0.2 s more crosses it and advances to village.
        Host.Seconds(0.9f);
        Assert.Equal("story", Active);
        Host.Seconds(0.2f);
        Assert.Equal("village", Active);
        Host.Frame();
        // Unity's overloaded == reports a destroyed object as null, so this shows the second
        // manager was removed and the first kept as Instance.
        Assert.True(duplicate == null);
        Assert.Same(flow, SceneFlowManager.Instance);

        // Village is the last entry, so advancing adds nothing to the built list.
        flow.LoadNextScene(); // Check: the end of the sequence
        flow.LoadSceneByName(""); // Check
        Assert.Contains("[SceneFlow] LoadSceneByName called with null/empty name.", Logs);
        Host.Frame();
        // Reloading builds village a second time, as the expected list shows.
        flow.ReloadCurrentScene();
        Host.Frame();
        flow.LoadSceneByName("Main_Menu");
        Host.Frame();
        Assert.Equal(new[] { "intro", "story", "village", "village", "Main_Menu" }, built);
        Assert.True(flow != null);
    }
}

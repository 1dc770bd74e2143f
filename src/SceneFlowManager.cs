/*
 * Runs the game's scene order as a persistent singleton: a list of entries gives the sequence, and
 * every scene load, whatever started it, is matched back to a list position by name in the
 * sceneLoaded callback. That position drives the rest: Update lets the skip key advance only while
 * the current entry is a cutscene, and each load may arm a coroutine that advances after the
 * entry's delay. All loads go through LoadSceneByName, and the callback stops any pending
 * auto-advance before arming a new one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Central scene flow controller. Loads scenes in order, handles cutscenes
/// (auto-advance + manual skip), and persists across scene loads via DontDestroyOnLoad.
/// Singleton — automatically destroys duplicate instances.
///
/// Cutscene scenes may auto-advance after a delay and/or be skipped by pressing
/// the configured skipKey. Non-cutscene scenes ignore the skip input.
/// </summary>
public class SceneFlowManager : MonoBehaviour
{
    /// <summary>
    /// Serialized so the list can be edited in the inspector; entries are matched by sceneName, so
    /// with duplicate names the first one wins.
    /// </summary>
    [System.Serializable]
    public struct SceneEntry
    {
        [Tooltip("Exact name of the scene file. Must also be added to File > Build Settings.")]
        public string sceneName;

        [Tooltip("If enabled, this scene can auto-advance and be skipped with the Skip Key.")]
        public bool isCutscene;

        [Tooltip("How many seconds before automatically loading the next scene. 0 = wait for player skip or external trigger.")]
        [Min(0f)]
        public float autoAdvanceDelay;
    }

    public static SceneFlowManager Instance { get; private set; }

    [Header("Scene Sequence")]
    [Tooltip("Order of scenes in the game. Cutscenes can auto-advance or be skipped with Space.")]
    public List<SceneEntry> sceneSequence = new List<SceneEntry>();

    [Header("Cutscene Skip Input")]
    [Tooltip("Key used to skip cutscenes. Only works on scenes marked Is Cutscene.")]
    public KeyCode skipKey = KeyCode.Space;

    [Header("Persistence")]
    [Tooltip("Keeps SceneFlowManager alive between scene loads.")]
    public bool dontDestroyOnLoad = true;

    [Header("Debug")]
    [Tooltip("Turn on to see log messages when scenes load, skip, or auto-advance. Turn off for shipping builds.")]
    public bool debugLogs = true;

    /// <summary>
    /// -1 means no sequence scene is known yet, which makes Update ignore input and makes
    /// LoadNextScene start at entry 0.
    /// </summary>
    private int currentIndex = -1;
    /// <summary>
    /// Holds the pending auto-advance so that the next scene load can cancel it; it is null when
    /// none is armed.
    /// </summary>
    private Coroutine autoAdvanceRoutine;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            if (debugLogs) Debug.Log("[SceneFlow] Duplicate instance destroyed.", this);
            Destroy(gameObject);
            return;
        }

        Instance = this;

        if (dontDestroyOnLoad)
        {
            DontDestroyOnLoad(gameObject);
        }
    }

    private void OnDestroy()
    {
        // Clears the static only when this is the registered instance, so a destroyed duplicate
        // cannot null out the live one.
        if (Instance == this) Instance = null;
    }

    private void OnEnable()
    {
        SceneManager.sceneLoaded += HandleSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= HandleSceneLoaded;
    }

    private void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        int newIndex = FindSceneIndex(scene.name);
        // A scene outside the sequence keeps the previous index, so the previous entry's cutscene
        // settings and the LoadNextScene position still apply.
        if (newIndex >= 0) currentIndex = newIndex;

        // Stopping first keeps a single timer; without it, a timer from the previous scene could
        // fire and skip ahead in the new one.
        if (autoAdvanceRoutine != null)
        {
            StopCoroutine(autoAdvanceRoutine);
            autoAdvanceRoutine = null;
        }

        // GetEntry returns a zeroed entry for -1 or an out-of-range index (not a cutscene, delay
        // 0), so nothing is armed then.
        SceneEntry current = GetEntry(currentIndex);
        if (current.isCutscene && current.autoAdvanceDelay > 0f)
        {
            autoAdvanceRoutine = StartCoroutine(AutoAdvanceAfterDelay(current.autoAdvanceDelay));
        }

        if (debugLogs) Debug.Log($"[SceneFlow] Loaded '{scene.name}' (index={currentIndex}, " +
                                 $"isCutscene={current.isCutscene}, autoAdvanceDelay={current.autoAdvanceDelay})", this);
    }

    private void Update()
    {
        if (currentIndex < 0 || currentIndex >= sceneSequence.Count) return;
        if (!sceneSequence[currentIndex].isCutscene) return;

        if (Input.GetKeyDown(skipKey))
        {
            if (debugLogs) Debug.Log($"[SceneFlow] Skip key ({skipKey}) pressed during cutscene " +
                                     $"'{sceneSequence[currentIndex].sceneName}'.", this);
            LoadNextScene();
        }
    }

    private IEnumerator AutoAdvanceAfterDelay(float seconds)
    {
        if (debugLogs) Debug.Log($"[SceneFlow] Auto-advance armed: {seconds}s.", this);
        yield return new WaitForSeconds(seconds);
        autoAdvanceRoutine = null;
        LoadNextScene();
    }

    /// <summary>Resets to the start of the sequence and begins the game.</summary>
    public void StartGame()
    {
        if (sceneSequence.Count == 0)
        {
            Debug.LogError("[SceneFlow] StartGame called but the Scene Sequence list is empty. " +
                           "Populate it on the SceneFlowManager component.", this);
            return;
        }
        currentIndex = -1;
        LoadSceneByName(sceneSequence[0].sceneName);
    }

    /// <summary>Loads the next scene in the sequence. Safely no-ops if already at the end.</summary>
    public void LoadNextScene()
    {
        // Example: with three entries and currentIndex 2, next is 3 and the call is ignored; from
        // -1, next is 0 and the first scene loads.
        int next = currentIndex + 1;
        if (next < 0 || next >= sceneSequence.Count)
        {
            if (debugLogs) Debug.Log($"[SceneFlow] LoadNextScene: no scene at index {next} " +
                                     $"(sequence has {sceneSequence.Count} entries). Ignored.", this);
            return;
        }
        LoadSceneByName(sceneSequence[next].sceneName);
    }

    /// <summary>Reloads the currently active scene.</summary>
    public void ReloadCurrentScene()
    {
        // Uses the active scene rather than the sequence, so it also reloads scenes that are not
        // in the list.
        Scene active = SceneManager.GetActiveScene();
        LoadSceneByName(active.name);
    }

    /// <summary>Loads any scene by name. Useful for Main_Menu buttons or special cases.</summary>
    public void LoadSceneByName(string sceneName)
    {
        if (string.IsNullOrEmpty(sceneName))
        {
            Debug.LogError("[SceneFlow] LoadSceneByName called with null/empty name.", this);
            return;
        }
        if (debugLogs) Debug.Log($"[SceneFlow] Loading '{sceneName}'...", this);
        // The load completes on a later frame, and currentIndex changes only when sceneLoaded
        // fires, so calls made in between still see the old index.
        SceneManager.LoadScene(sceneName);
    }

    private int FindSceneIndex(string name)
    {
        for (int i = 0; i < sceneSequence.Count; i++)
        {
            if (sceneSequence[i].sceneName == name) return i;
        }
        return -1;
    }

    private SceneEntry GetEntry(int index)
    {
        if (index < 0 || index >= sceneSequence.Count) return default;
        return sceneSequence[index];
    }
}

using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Listens to HealthSystem.onDeath and either reloads the current scene or teleports
// the player back to its scene-start pose and revives it.
//
// Attach as a sibling component to HealthSystem on the same Player GameObject.
//
// DEATH SCREEN UI:
// Set 'showDeathScreenOnDeath' ON and assign 'deathScreenRoot' + 'retryButton' to
// pause the scene reload until the player presses Retry. respawnInProgress is set
// when the death screen is shown, so further deaths are ignored until Retry.
// Time.timeScale = 1f lives in RetryReloadCurrentScene.
using UnityEngine.Events;
/// <summary>
/// One per player so a death does not start two respawn or reload paths.
/// </summary>
[DisallowMultipleComponent]
public class PlayerDeathRespawn : MonoBehaviour
{
    [Header("References")]
    [Tooltip("HealthSystem to listen to. Auto-found on this GameObject if left null.")]
    public HealthSystem healthSystem;

    [Tooltip("If ON, the current scene is reloaded from scratch instead of just teleporting the player. " +
             "Takes precedence over 'Respawn On Death' when both are ON.")]
    public bool reloadSceneOnDeath = false;

    [Header("Death Screen UI")]
    [Tooltip("Optional. Root GameObject of the death screen panel. Hidden at Start(). " +
             "Shown on death when 'Show Death Screen On Death' is ON and 'Reload Scene On Death' is ON.")]
    public GameObject deathScreenRoot;

    [Tooltip("Optional. Retry Button inside the death screen. Wired at runtime in Start() so the " +
             "button always points at THIS (current scene's) PlayerDeathRespawn -- works around " +
             "the Inspector OnClick going stale when the original target lives on a destroyed/" +
             "DontDestroyOnLoad-shadowed scene instance. If left null, the script tries " +
             "GetComponentInChildren<Button>(true) on deathScreenRoot.")]
    public Button retryButton;

    [Tooltip("If ON together with 'Reload Scene On Death', the death screen is shown and the " +
             "scene reload waits for the Retry button instead of the auto-timer.")]
    public bool showDeathScreenOnDeath = true;

    [Header("Respawn behavior")]
    [Tooltip("If ON, the player is teleported back to its scene-start position when health reaches 0.")]
    public bool respawnOnDeath = true;

    [Tooltip("Seconds to wait after death before the respawn/reload runs. 0 = immediate.")]
    [Min(0f)]
    public float respawnDelay = 1.5f;

    [Header("Health restoration")]
    [Tooltip("If ON, the HealthSystem is Revived after respawn (only relevant when reloadSceneOnDeath is OFF).")]
    public bool restoreHealthOnRespawn = true;

    [Tooltip("Fraction of max health to grant on respawn. 1.0 = full health.")]
    [Range(0f, 1f)]
    public float respawnHealthPercent = 1f;

    [Header("Debug")]
    [Tooltip("Verbose log for respawn lifecycle. Off by default.")]
    public bool debugRespawnLogs = false;

    // Cached at Start -- these are the "scene start" values to teleport back to.
    private Vector3 startPosition;
    private Quaternion startRotation;
    private bool startCaptured;

    // The player's root is assumed to carry exactly one of these, depending on the
    // controller style used in the scene.
    CharacterController characterController;
    Rigidbody attachedRigidbody;

    // Prevents a second death from starting another respawn while one is running.
    bool respawnInProgress;

    void Awake()
    {
        // Assigned references win; lookups only fill what is missing on this GameObject.
        if (healthSystem == null)
            healthSystem = GetComponent<HealthSystem>();
        characterController = GetComponent<CharacterController>();
        attachedRigidbody = GetComponent<Rigidbody>();
    }

    void Start()
    {
        // Keep the death screen hidden until we need it.
        if (deathScreenRoot != null)
            deathScreenRoot.SetActive(false);

        // The pose is captured before the HealthSystem checks, so teleport works even when death
        // events are not subscribed.
        startPosition = transform.position;
        startRotation = transform.rotation;
        startCaptured = true;

        if (debugRespawnLogs)
            Debug.Log($"[PlayerDeathRespawn] Captured start pose. pos={startPosition} rot={startRotation.eulerAngles}", this);

        if (healthSystem == null)
        {
            Debug.LogWarning("[PlayerDeathRespawn] No HealthSystem found -- death/respawn won't fire. " +
                             "Assign 'Health System' in the Inspector.", this);
            return;
        }

        if (healthSystem.onDeath == null)
        {
            Debug.LogWarning("[PlayerDeathRespawn] HealthSystem.onDeath is null -- cannot subscribe.", this);
            return;
        }

        // Wire the Retry button to THIS instance at runtime, so a stale Inspector
        // OnClick target can't be used.
        Button resolvedRetryButton = retryButton;
        if (resolvedRetryButton == null && deathScreenRoot != null)
            resolvedRetryButton = deathScreenRoot.GetComponentInChildren<Button>(true);

        if (resolvedRetryButton != null)
        {
            // Removing first keeps the listener single if Start wiring runs against a button that
            // already holds it.
            resolvedRetryButton.onClick.RemoveListener(RetryReloadCurrentScene);
            resolvedRetryButton.onClick.AddListener(RetryReloadCurrentScene);
        }

        // Subscribed in Start but removed only in OnDestroy, so a disabled component still reacts
        // to death.
        healthSystem.onDeath.AddListener(OnPlayerDeath);

        Debug.Log($"[TEMP DEBUG] Start: scene='{gameObject.scene.name}' go='{name}' " +
                  $"instanceID={GetInstanceID()} respawnInProgress={respawnInProgress} " +
                  $"deathScreenRoot='{(deathScreenRoot != null ? deathScreenRoot.name : "<null>")}' " +
                  $"retryButton='{(resolvedRetryButton != null ? resolvedRetryButton.name : "<null>")}'", this);
    }

    void OnDestroy()
    {
        if (healthSystem != null && healthSystem.onDeath != null)
            healthSystem.onDeath.RemoveListener(OnPlayerDeath);
    }

    // Called by HealthSystem.onDeath when the player dies.
    public void OnPlayerDeath()
    {
        Debug.Log($"[TEMP DEBUG] OnPlayerDeath fired. instanceID={GetInstanceID()} " +
                  $"respawnInProgress(before)={respawnInProgress} " +
                  $"reloadSceneOnDeath={reloadSceneOnDeath} showDeathScreenOnDeath={showDeathScreenOnDeath}", this);

        if (debugRespawnLogs)
            Debug.Log($"[PlayerDeathRespawn] OnPlayerDeath. respawnOnDeath={respawnOnDeath} " +
                      $"reloadSceneOnDeath={reloadSceneOnDeath} delay={respawnDelay}s", this);

        if (deathScreenRoot != null)
        {
            var sc = deathScreenRoot.scene;
            Debug.Log($"[TEMP DEBUG] deathScreenRoot='{deathScreenRoot.name}' " +
                      $"scene.name='{sc.name}' scene.IsValid={sc.IsValid()} " +
                      $"activeSelf={deathScreenRoot.activeSelf} activeInHierarchy={deathScreenRoot.activeInHierarchy}", this);
        }
        else
        {
            Debug.Log("[TEMP DEBUG] deathScreenRoot is NULL on this scene instance.", this);
        }

        // A death during a running respawn, or while the death screen is up, is dropped.
        if (respawnInProgress)
        {
            if (debugRespawnLogs)
                Debug.Log("[PlayerDeathRespawn] Already respawning -- ignored duplicate death.", this);
            return;
        }

        // The death screen path needs all three conditions; without the panel, a reload falls back
        // to the timed reload.
        if (reloadSceneOnDeath && showDeathScreenOnDeath && deathScreenRoot != null)
        {
            // Set the flag before showing the screen, so later deaths are ignored
            // until Retry reloads the scene.
            respawnInProgress = true;
            deathScreenRoot.SetActive(true);
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            if (debugRespawnLogs)
                Debug.Log("[PlayerDeathRespawn] Death screen shown -- waiting for Retry button.", this);
            return;
        }

        // Reload takes precedence over teleport respawn when both options are on.
        if (reloadSceneOnDeath)
        {
            StartCoroutine(ReloadSceneAfterDelay());
            return;
        }

        if (respawnOnDeath)
            StartCoroutine(RespawnAfterDelay());
    }

    IEnumerator ReloadSceneAfterDelay()
    {
        // Never cleared on this path; the scene reload creates a fresh instance.
        respawnInProgress = true;
        if (respawnDelay > 0f)
            yield return new WaitForSeconds(respawnDelay);

        var scene = SceneManager.GetActiveScene();
        if (debugRespawnLogs)
            Debug.Log($"[PlayerDeathRespawn] Reloading scene '{scene.name}'.", this);
        // Reloads by name, so two scenes in the build sharing a name load the first match.
        SceneManager.LoadScene(scene.name);
    }

    // Hooked to the Retry button's OnClick. Clears the respawn flag, restores the
    // time scale and reloads the active scene.
    public void RetryReloadCurrentScene()
    {
        // Time scale is reset before loading so a paused game does not start frozen after the
        // reload.
        respawnInProgress = false;
        Time.timeScale = 1f;

        var scene = SceneManager.GetActiveScene();
        Debug.Log($"[TEMP DEBUG] RetryReloadCurrentScene: instanceID={GetInstanceID()} " +
                  $"activeScene='{scene.name}' timeScale={Time.timeScale}", this);
        SceneManager.LoadScene(scene.name);
    }

    IEnumerator RespawnAfterDelay()
    {
        respawnInProgress = true;
        // WaitForSeconds uses scaled time, so with time scale 0 the respawn never continues.
        if (respawnDelay > 0f)
            yield return new WaitForSeconds(respawnDelay);

        TeleportToStart();

        if (restoreHealthOnRespawn)
            RestoreHealth();

        // Cleared only after teleport and revive, so deaths during the delay are ignored.
        respawnInProgress = false;
    }

    public void TeleportToStart()
    {
        if (!startCaptured)
        {
            if (debugRespawnLogs)
                Debug.LogWarning("[PlayerDeathRespawn] Start pose never captured -- teleport skipped.", this);
            return;
        }

        // CharacterController has to be disabled while we directly write transform
        // position, otherwise it fights the write on the next Move/SimpleMove call.
        if (characterController != null)
        {
            bool wasEnabled = characterController.enabled;
            // Prior enabled state is restored afterwards, so an already disabled controller stays
            // disabled.
            characterController.enabled = false;
            transform.SetPositionAndRotation(startPosition, startRotation);
            characterController.enabled = wasEnabled;
        }
        // For Rigidbody: clear velocities then teleport.
        else if (attachedRigidbody != null)
        {
            // Velocities are cleared first so the body does not keep falling or spinning after
            // arriving.
            attachedRigidbody.linearVelocity  = Vector3.zero;
            attachedRigidbody.angularVelocity = Vector3.zero;
            attachedRigidbody.position = startPosition;
            attachedRigidbody.rotation = startRotation;
            // Transform is also written so the new pose is visible this frame, before the next
            // physics step.
            transform.SetPositionAndRotation(startPosition, startRotation);
        }
        else
        {
            // No physics/controller -- just write the transform.
            transform.SetPositionAndRotation(startPosition, startRotation);
        }

        if (debugRespawnLogs)
            Debug.Log($"[PlayerDeathRespawn] Teleported to start pos={startPosition} rot={startRotation.eulerAngles}", this);
    }

    public void RestoreHealth()
    {
        if (healthSystem == null) return;
        // Percent is clamped to 0..1; with MaxHealth 100 and 0.5, revives at 50.
        float amount = healthSystem.MaxHealth * Mathf.Clamp01(respawnHealthPercent);
        healthSystem.Revive(amount);

        if (debugRespawnLogs)
            Debug.Log($"[PlayerDeathRespawn] Revived with {amount}/{healthSystem.MaxHealth} HP " +
                      $"({respawnHealthPercent * 100f:F0}%).", this);
    }

    // ---------- Editor-only test hooks ----------
    [ContextMenu("Test: Force Death Now")]
    void Debug_ForceDeath()
    {
        if (healthSystem == null) { Debug.LogWarning("No HealthSystem reference.", this); return; }
        // Twice max health guarantees the damage is lethal from any current health.
        healthSystem.TakeDamage(healthSystem.MaxHealth * 2f);
    }

    [ContextMenu("Test: Teleport To Start Now")]
    void Debug_TeleportNow() { TeleportToStart(); }

    [ContextMenu("Test: Restore Health Now")]
    void Debug_RestoreHealthNow() { RestoreHealth(); }
}

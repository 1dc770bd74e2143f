using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Generic "drop a pickup on destruction" component.
///
/// Use this on the MODEL VISUAL GameObject (the mesh holder), NOT on the
/// PickableObject itself.
///
/// How destruction is detected: OnDestroy() fires when Unity destroys this
/// GameObject (e.g. via Stone3DMeshChanger.MineStone's final
/// Destroy(gameObject) call). With dropOnDestroy enabled (default), the
/// auto-drop fires automatically.
///
/// Drop() instantiates dropItem.dropPrefab (which is expected to be a
/// complete pickup prefab with PickableObject + collider + optional visual)
/// at transform.position + dropOffset, scattering micro-positions,
/// optionally nudging its Rigidbody, and assigning amount via
/// Random.Range(amountMin, amountMax + 1) (so amountMax is inclusive).
///
/// Safety guards (all required to drop):
///   - "dropped" flag is NOT already set (prevents double-drops if both
///     OnDisable and OnDestroy might fire, or Drop() is called twice)
///   - this GameObject is NOT inside a PickableObject hierarchy on the
///     same Transform chain (defends against any code path that would
///     ever add the component to a pickup, or to a child of one)
/// </summary>
public class ResourceDropper : MonoBehaviour
{
    /// <summary>
    /// With no item, or an item with no dropPrefab, the node is still marked as dropped and spawns
    /// nothing.
    /// </summary>
    [Header("What to drop")]
    [Tooltip("ItemData whose dropPrefab will be instantiated. The dropPrefab is expected to have a PickableObject component (existing pickup system).")]
    [SerializeField] private ItemData dropItem;

    [Header("How much")]
    [Tooltip("Number of separate pickup objects to spawn.")]
    [Min(0)]
    [SerializeField] private int dropsPerNode = 1;
    [Tooltip("Inclusive minimum amount per pickup (uses ItemData stacking rules).")]
    [Min(1)]
    [SerializeField] private int amountMin = 1;
    [Tooltip("Inclusive maximum amount per pickup.")]
    [Min(1)]
    [SerializeField] private int amountMax = 1;

    [Header("Where")]
    [SerializeField] private Vector3 dropOffset = new Vector3(0f, 0.5f, 0f);
    [Tooltip("Random scatter radius around the drop position (XZ plane).")]
    [Min(0f)]
    [SerializeField] private float scatterRadius = 0.4f;

    [Header("Physics nudge")]
    [Tooltip("Upward impulse applied to the spawned pickup's Rigidbody (if any).")]
    [SerializeField] private float upwardImpulse = 1.5f;
    [Tooltip("Random horizontal impulse magnitude added to the spawned pickup.")]
    [SerializeField] private float horizontalImpulse = 0.6f;

    [Header("Trigger mode")]
    [Tooltip("If true, automatically drops when this GameObject is destroyed during play. Set to false to only drop when something else calls Drop() explicitly.")]
    [SerializeField] private bool dropOnDestroy = true;
    [Tooltip("If true, also drops when the GameObject is merely disabled. Off by default.")]
    [SerializeField] private bool dropOnDisable = false;

    [Header("Debug")]
    [FormerlySerializedAs("logEvents")]
    [SerializeField] private bool debugMiningLogs = false;

    // Static so destruction during OnApplicationQuit / Scene unload doesn't
    // trigger drops on objects whose scene is already being torn down.
    private static bool s_appQuitting;

    // Prevents the drop from happening more than once on the same GameObject.
    private bool dropped;

    /// <summary>
    /// Quit runs before the OnDestroy calls made during shutdown, so the flag is already set when
    /// they check it.
    /// </summary>
    void OnApplicationQuit() { s_appQuitting = true; }

    void OnDestroy()
    {
        // Auto-drop on destroy is turned off.
        if (!dropOnDestroy)            return;
        // Application is shutting down.
        if (s_appQuitting)             return;
        // Destroyed outside of play mode.
        if (!Application.isPlaying)   return;
        // Outer scene is unloading (e.g. switching scenes); their drops
        // would land in the new scene at a stale world position.
        if (!gameObject.scene.isLoaded) return;

        Drop();
    }

    void OnDisable()
    {
        // Both hooks can fire on one object, disable and then destroy; the dropped flag keeps it
        // to a single drop.
        if (!dropOnDisable) return;
        if (s_appQuitting || !Application.isPlaying || !gameObject.scene.isLoaded) return;
        Drop();
    }

    // ---- public API ----

    /// <summary>
    /// Instantiate dropped pickups at (transform.position + dropOffset).
    ///
    /// Idempotent: a second call (or an automatic destroy after a manual call)
    /// exits without spawning anything. Also exits when this MonoBehaviour
    /// is currently parented under a PickableObject hierarchy.
    ///
    /// Each spawned pickup has its PickableObject.itemData and .amount
    /// assigned explicitly. amountMax is inclusive via Mathf.Max guard +
    /// +1 in Random.Range.
    /// </summary>
    public void Drop()
    {
        if (debugMiningLogs)
        {
            string rootName = transform.root != null ? transform.root.name : name;
            Debug.Log($"[ResourceDropper] Drop() entered. self='{name}' root='{rootName}' " +
                      $"dropped={dropped} activeSelf={gameObject.activeSelf}", this);
        }
        // Checked before the hierarchy guard so a repeat call returns straight away.
        if (dropped) return;

        // Hierarchy guard: if any ancestor (or this GameObject itself) already
        // carries a PickableObject, refuse to drop.
        var foundRoot = GetComponentInParent<PickableObject>(true);
        if (foundRoot != null)
        {
            if (debugMiningLogs)
            {
                Debug.LogWarning($"[ResourceDropper] {name}: Drop() blocked -- inside " +
                                 $"PickableObject hierarchy (owning pickup: '{foundRoot.name}').", this);
            }
            // The block returns before the dropped flag is set, so a later Drop from outside that
            // hierarchy can still spawn.
            return;
        }
        // Set before the null checks, so a misconfigured dropper fails only once and stays silent
        // afterwards.
        dropped = true;

        if (dropItem == null)
        {
            if (debugMiningLogs) Debug.LogWarning($"[ResourceDropper] {name}: dropItem is null.", this);
            return;
        }
        if (dropItem.dropPrefab == null)
        {
            if (debugMiningLogs) Debug.LogWarning($"[ResourceDropper] {name}: dropItem '{dropItem.itemName}' has no dropPrefab assigned.", this);
            return;
        }

        Vector3 basePos = transform.position + dropOffset;

        // Each pickup gets its own scatter and random amount; scatter is on XZ only, so every
        // spawn keeps basePos.y.
        for (int i = 0; i < dropsPerNode; i++)
        {
            Vector2 scatter = scatterRadius > 0f
                ? Random.insideUnitCircle * scatterRadius
                : Vector2.zero;
            Vector3 spawn = new Vector3(basePos.x + scatter.x, basePos.y, basePos.z + scatter.y);

            var go = Object.Instantiate(dropItem.dropPrefab, spawn, Random.rotationUniform);

            // Explicit amount assignment — overrides whatever the prefab had.
            // amountMax is inclusive via the Mathf.Max guard + the +1 in
            // Random.Range.
            if (go.TryGetComponent<PickableObject>(out var pickable))
            {
                pickable.itemData = dropItem;
                // Random.Range on ints excludes its upper bound, hence the +1. Example: min 2, max
                // 4 gives Range(2, 5), so 2, 3 or 4.
                pickable.amount   = Random.Range(amountMin, Mathf.Max(amountMin, amountMax) + 1);
            }

            if (go.TryGetComponent<Rigidbody>(out var rb))
            {
                Vector2 hRandom = horizontalImpulse > 0f
                    ? Random.insideUnitCircle * horizontalImpulse
                    : Vector2.zero;
                Vector3 impulse = new Vector3(hRandom.x, upwardImpulse, hRandom.y);
                // The impulse is independent of mass, so heavier pickup prefabs are thrown less
                // far.
                rb.AddForce(impulse, ForceMode.Impulse);
            }

            if (debugMiningLogs)
            {
                int loggedAmount = go.TryGetComponent<PickableObject>(out var p) ? p.amount : -1;
                Debug.Log($"[ResourceDropper] Spawned pickup prefab='{go.name}' " +
                          $"itemName='{dropItem.itemName}' amount={loggedAmount} at {spawn}", go);
            }
        }
    }
}

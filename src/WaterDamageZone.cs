using UnityEngine;

/// <summary>
/// Attach to any GameObject with a Collider (assumed to be marked Is Trigger).
/// Drains HealthSystem on whatever enters. Kept standalone so the same zone
/// script can be reused anywhere (bathhouse tubs, toxic pools, lava patches).
///
/// Damage flow: OnTriggerEnter applies entryDamage (an initial strike as the player
/// crosses the rim), then OnTriggerStay applies damagePerTick at the configured
/// cadence. OnTriggerExit clears the active target so re-entry is back to full
/// behavior.
/// </summary>
[RequireComponent(typeof(Collider))]
public class WaterDamageZone : MonoBehaviour
{
    [Header("Damage")]
    [Tooltip("Damage applied each tick.")]
    [SerializeField] private float damagePerTick = 5f;

    [Tooltip("Seconds between ticks while the player is inside the trigger.")]
    [SerializeField] private float tickInterval = 1f;

    [Tooltip("Damage applied immediately on entering the water (before the first tick).")]
    [SerializeField] private float entryDamage = 0f;

    [Header("Targeting")]
    [Tooltip("Only consider colliders with this tag (leave blank to skip the tag check).")]
    [SerializeField] private string targetTag = "Player";

    [Tooltip("If true, only look for the HealthSystem on the same GameObject as the collider that entered.")]
    [SerializeField] private bool requireHealthSystemOnRoot = false;

    [Header("Debug")]
    [SerializeField] private bool logEvents = false;

    private float nextTickTime;
    /// <summary>
    /// Only one target is tracked. A second matching body entering replaces it, and any matching
    /// exit clears it for everyone still inside.
    /// </summary>
    private HealthSystem activeTarget;

    private void Reset()
    {
        // Convenience: new zones get a trigger automatically on first attach.
        Collider col = GetComponent<Collider>();
        if (col != null) col.isTrigger = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!Matches(other)) return;
        HealthSystem hp = FindHealth(other);
        if (hp == null) return;

        activeTarget = hp;
        // The first tick lands one full interval after entry. For example, entering at 10.0 s with
        // an interval of 1 gives ticks at 11.0, 12.0 and so on.
        nextTickTime = Time.time + tickInterval;

        if (entryDamage > 0f)
        {
            hp.TakeDamage(entryDamage);
        }

        if (logEvents)
        {
            Debug.Log($"[WaterDamageZone] Enter: {other.name}", this);
        }
    }

    private void OnTriggerStay(Collider other)
    {
        // Null until a matching entry found a HealthSystem, so bodies without one take no tick
        // damage.
        if (activeTarget == null || !Matches(other)) return;
        if (Time.time < nextTickTime) return;

        activeTarget.TakeDamage(damagePerTick);
        // Rescheduled from the current time rather than the due time, so each tick can land up to
        // one physics step late.
        nextTickTime = Time.time + tickInterval;

        if (logEvents)
        {
            Debug.Log($"[WaterDamageZone] Tick {damagePerTick} -> {other.name}", this);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!Matches(other)) return;
        if (logEvents)
        {
            Debug.Log($"[WaterDamageZone] Exit: {other.name}", this);
        }
        activeTarget = null;
    }

    private bool Matches(Collider other)
    {
        if (other == null) return false;
        // A null or empty targetTag accepts every collider.
        if (!string.IsNullOrEmpty(targetTag) && !other.CompareTag(targetTag))
            return false;
        return true;
    }

    private HealthSystem FindHealth(Collider other)
    {
        // When set, a HealthSystem on a parent object is ignored.
        if (requireHealthSystemOnRoot)
            return other.GetComponent<HealthSystem>();
        return other.GetComponentInParent<HealthSystem>();
    }
}

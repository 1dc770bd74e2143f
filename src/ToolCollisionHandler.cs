using UnityEngine;
using UnityEngine.Serialization;

// Wires the tool's trigger collider to harvestable objects.
// Routing:
//   Path 1: if useNewRouting AND the equipped item defines a ToolType, and the
//   entered object carries a Stone3DMeshChanger that accepts that
//   ToolType, harvest via Stone3DMeshChanger.MineStone().
//   Path 2 (legacy): with useNewRouting OFF or an equipped ToolType.None, an
//   object tagged "stone" entered while hotbar slot 0 is selected is
//   harvested via its Stone3DMeshChanger.MineStone().
// On a successful hit, latch toolCollider.enabled = false so a single swing
// damages once.
[RequireComponent(typeof(Collider))]
public class ToolCollisionHandler : MonoBehaviour
{
    [Header("Tool Collider")]
    public Collider toolCollider;

    [Header("Routing")]
    [Tooltip("If ON and the equipped item has a ToolType, gates MineStone() through " +
             "Stone3DMeshChanger.AcceptsToolType. OFF or ToolType.None falls back to the " +
             "legacy 'stone' tag + slot-0 check.")]
    public bool useNewRouting = true;

    [Header("Debug")]
    [FormerlySerializedAs("debugLogs")]
    [Tooltip("Verbose log for trigger entry / routing decisions.")]
    public bool debugMiningLogs = false;

    private WeaponHandler weaponHandler;

    void Start()
    {
        if (toolCollider == null)
        {
            toolCollider = GetComponent<Collider>();
        }

        weaponHandler = WeaponHandler.Instance;
    }

    void OnTriggerEnter(Collider other)
    {
        if (debugMiningLogs)
        {
            Debug.Log($"[ToolCol] OnTriggerEnter '{other.name}' tag='{other.tag}' " +
                      $"layer={LayerMask.LayerToName(other.gameObject.layer)} " +
                      $"colliderEnabled={toolCollider != null && toolCollider.enabled}", this);
        }

        // A disabled collider means this swing already hit, so later entries are ignored.
        if (toolCollider == null || !toolCollider.enabled) return;

        HotbarManager hm = HotbarManager.Instance;
        ItemData equipped = hm != null ? hm.GetSelectedItem() : null;
        // An empty slot and an item without a tool class both become ToolType.None, which skips
        // routing.
        ToolType equippedType = equipped != null ? equipped.toolType : ToolType.None;

        // ---- Routing Path 1: tool-class match -------------------------
        if (useNewRouting && equippedType != ToolType.None)
        {
            // Searched upward so a child collider of the stone still reaches its changer.
            Stone3DMeshChanger stone = other.GetComponentInParent<Stone3DMeshChanger>();
            if (stone != null && stone.AcceptsToolType(equippedType))
            {
                if (debugMiningLogs)
                {
                    Debug.Log($"[ToolCol] -> MineStone() on '{stone.name}'", stone);
                }
                stone.MineStone();
                // Stays off until something re-enables it, so one swing mines at most once.
                toolCollider.enabled = false;
                return;
            }
            if (debugMiningLogs && stone != null)
            {
                Debug.Log($"[ToolCol] Routing rejected: {equippedType} cannot harvest " +
                          $"requiredToolType={stone.requiredToolType}", this);
            }
            // A rejected or non-stone entry leaves the collider enabled, so the same swing can
            // still hit a stone afterwards.
            return;
        }

        // ---- Routing Path 2: legacy 'stone' tag + slot-0 check --------
        if (other.CompareTag("stone") && hm != null && hm.GetSelectedIndex() == 0)
        {
            Stone3DMeshChanger stone = other.GetComponentInParent<Stone3DMeshChanger>();
            if (stone != null)
            {
                if (debugMiningLogs)
                {
                    Debug.Log($"[ToolCol] Legacy -> MineStone() on '{stone.name}'", stone);
                }
                stone.MineStone();
                toolCollider.enabled = false;
            }
        }
    }
}

using UnityEngine;

/// <summary>
/// Drives OutlineHighlighter based on what the player is *looking at* (crosshair),
/// instead of on mouse cursor position. Attach to the player GameObject (the same
/// one that has FirstPersonController) and wire in the player camera.
///
/// Tool/Resource rule:
///   - If the object under the crosshair has a PickableObject (= item), it is
///     not outlined.
///   - If the object has a Stone3DMeshChanger (= resource node), it is highlighted
///     ONLY when the currently selected item's toolType matches the resource's
///     requiredToolType. Otherwise it stays unhighlighted.
///   - Any other object with an OutlineHighlighter is highlighted.
///
/// Only one object can be outlined at a time. Objects without an OutlineHighlighter
/// component are simply ignored (no crash).
/// </summary>
public class CrosshairOutlineDriver : MonoBehaviour
{
    [Header("References")]
    [Tooltip("Camera whose forward direction defines the crosshair ray. If left null, Camera.main is used.")]
    public Transform playerCamera;

    [Header("Raycast")]
    [Tooltip("Maximum distance (world units) at which an object is detected.")]
    [Min(0.1f)]
    public float maxDistance = 5f;

    [Tooltip("Layer mask used by the crosshair raycast. Default is 'Everything'.")]
    public LayerMask hitMask = ~0;

    [Tooltip("If true, trigger colliders are also valid raycast hits.")]
    public bool includeTriggers = false;

    [Header("Tool / resource matching")]
    [Tooltip("If ON, a Stone3DMeshChanger node only outlines when the equipped tool's " +
             "ToolType matches the node's requiredToolType.")]
    public bool requireToolMatchForResources = true;

    [Tooltip("If ON and no tool is equipped, resource nodes whose requiredToolType is " +
             "also None are highlighted.")]
    public bool allowNoneToolOnNoneRequired = true;

    [Header("Debug")]
    public bool debugLogs = false;

    public PickableObject CurrentPickable => currentPickable;
    public Transform     CurrentHitTransform => currentHitTransform;

    OutlineHighlighter currentlyHighlighted;
    PickableObject     currentPickable;
    Transform          currentHitTransform;

    void Awake()
    {
        if (playerCamera == null && Camera.main != null)
            playerCamera = Camera.main.transform;
    }

    void OnDisable()
    {
        if (currentlyHighlighted != null)
        {
            currentlyHighlighted.SetExternalHighlight(false);
            currentlyHighlighted = null;
        }
    }

    /// <summary>
    /// The previous target's highlight is turned off before the new one is turned on, which keeps
    /// at most one object outlined.
    /// </summary>
    void Update()
    {
        if (playerCamera == null) return;

        var newTarget = ResolveTargetUnderCrosshair();

        if (newTarget != currentlyHighlighted)
        {
            if (currentlyHighlighted != null)
            {
                currentlyHighlighted.SetExternalHighlight(false);
                if (debugLogs) Debug.Log($"[CrosshairOutline] OFF: {currentlyHighlighted.name}", this);
            }
            currentlyHighlighted = newTarget;
            if (currentlyHighlighted != null)
            {
                currentlyHighlighted.SetExternalHighlight(true);
                if (debugLogs) Debug.Log($"[CrosshairOutline] ON : {currentlyHighlighted.name}", this);
            }
        }
    }

    /// <summary>
    /// Performs the crosshair raycast, records whether the hit is a PickableObject,
    /// and checks the Stone3DMeshChanger / tool-match rule. Returns the
    /// OutlineHighlighter to outline, or null if nothing applicable is under the crosshair.
    /// </summary>
    OutlineHighlighter ResolveTargetUnderCrosshair()
    {
        // The pickable and hit transform are reset every frame, so a miss leaves both null rather
        // than holding the last hit.
        currentPickable     = null;
        currentHitTransform = null;

        // Triggers are ignored unless includeTriggers is on, which keeps trigger volumes from
        // blocking the crosshair ray.
        var triggerMode = includeTriggers ? QueryTriggerInteraction.Collide : QueryTriggerInteraction.Ignore;
        if (!Physics.Raycast(playerCamera.position, playerCamera.forward,
                             out var hit, maxDistance, hitMask, triggerMode))
            return null;

        // Parents are searched because the collider hit is often a child of the object that
        // carries the component.
        currentPickable     = hit.collider.GetComponentInParent<PickableObject>();
        currentHitTransform = hit.collider.transform;

        // The pickable and hit transform are recorded before this check, so CurrentPickable stays
        // valid even for objects that have no highlighter.
        var highlighter = hit.collider.GetComponentInParent<OutlineHighlighter>();
        if (highlighter == null) return null;          // nothing to outline in this hierarchy

        // Items are not outlined.
        if (currentPickable != null) return null;

        // Resource-specific check (Stone, etc.)
        if (requireToolMatchForResources)
        {
            var node = hit.collider.GetComponentInParent<Stone3DMeshChanger>();
            if (node != null)
            {
                // Equipped item (ItemData in the current hotbar slot)
                var selected = HotbarManager.Instance != null
                               ? HotbarManager.Instance.GetSelectedItem()
                               : null;
                // Without a hotbar instance or a selected item, the player counts as holding
                // ToolType.None.
                ToolType playerTool = selected != null ? selected.toolType : ToolType.None;

                bool match = node.AcceptsToolType(playerTool);
                // This only narrows the node's own answer: None on None is refused when the flag
                // is off, and it never makes a mismatch highlight.
                if (playerTool == ToolType.None && node.requiredToolType == ToolType.None && !allowNoneToolOnNoneRequired)
                    match = false;

                return match ? highlighter : null;
            }
        }

        // Objects that are neither items nor resource nodes, or any node when tool matching is
        // off, are always outlined.
        return highlighter;
    }
}

using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Rendering;
using System.Collections.Generic;

/// <summary>
/// Drives a build preview: the prefab is cloned under a root, a yaw pivot and a tilt pivot, and its
/// pose follows the camera every frame. Placement is refused while any blocker overlaps the clone's
/// trigger colliders or the recipe cannot be afforded.
/// </summary>
public class BuildingPlacement : MonoBehaviour
{
    [Header("Assign prefab and the active camera")]
    public GameObject placeablePrefab;
    public Camera placementCamera;

    [Header("Ray + Ground")]
    public LayerMask groundMask;
    /// <summary>
    /// Forward distance from the camera when no surface is hit by the placement raycast.
    /// </summary>
    [Tooltip("Forward distance from the camera when no surface is hit by the placement raycast.")]
    public float previewDistance = 8f;
    /// <summary>
    /// Minimum forward distance for the ghost (closer hits get clamped up to this).
    /// </summary>
    [FormerlySerializedAs("minPreviewDistance")]
    [Tooltip("Minimum forward distance for the ghost (closer hits get clamped up to this).")]
    [Min(0f)] public float minPlacementDistance = 2.5f;
    /// <summary>
    /// Maximum forward distance for the ghost and the reach of the placement raycast.
    /// </summary>
    [Tooltip("Maximum forward distance for the ghost and the reach of the placement raycast.")]
    [Min(0.1f)] public float maxPlacementDistance = 12f;
    /// <summary>
    /// If ON, a downward raycast corrects the ghost's Y against Ground Mask.
    /// </summary>
    [Tooltip("If ON, a downward raycast corrects the ghost's Y against Ground Mask.")]
    public bool snapToGround = true;
    /// <summary>
    /// If ON, snap aligns the BOTTOM of the ghost's bounds to the ground.
    /// If OFF, the legacy path uses a child named "Ground" as the bottom marker.
    /// </summary>
    [Tooltip("If ON, snap aligns the BOTTOM of the ghost's bounds to the ground. If OFF, the legacy path uses a child named 'Ground' as the bottom marker.")]
    public bool autoGroundBottom = true;
    /// <summary>
    /// Used by the downward raycast when Ground Mask is empty.
    /// </summary>
    [Tooltip("Used by the downward raycast when Ground Mask is empty.")]
    public LayerMask groundFallbackMask = ~0;
    /// <summary>
    /// If ON, the ghost snaps to whatever surface the forward raycast hits (clamped to min/max).
    /// </summary>
    [Tooltip("If ON, the ghost snaps to whatever surface the forward raycast hits (clamped to min/max).")]
    public bool snapIfCloser = true;
    /// <summary>
    /// Extra Y offset applied after the ground snap. 0 = sit flush.
    /// </summary>
    [Tooltip("Extra Y offset applied after the ground snap. 0 = sit flush.")]
    public float verticalOffset = 0f;
    /// <summary>
    /// Tiny upward nudge after the snap to avoid z-fighting with the ground.
    /// </summary>
    [Tooltip("Tiny upward nudge after the snap to avoid z-fighting with the ground.")]
    public float groundNudge = 0.01f;
    /// <summary>
    /// Which bounds to use for auto-grounding. Renderer matches visuals, Collider matches physics.
    /// </summary>
    [Tooltip("Which bounds to use for auto-grounding. Renderer matches visuals, Collider matches physics.")]
    public GroundBoundsSource boundsSource = GroundBoundsSource.Renderer;
    public enum GroundBoundsSource { Renderer, Collider }

    [Header("Controls")]
    public KeyCode startKey = KeyCode.B;
    /// <summary>
    /// Key to cancel an active placement preview. Removes the ghost and clears the recipe
    /// without consuming resources.
    /// </summary>
    [Tooltip("Key to cancel an active placement preview. Removes the ghost and clears the recipe without consuming resources.")]
    public KeyCode cancelPlacementKey = KeyCode.Escape;
    /// <summary>
    /// Legacy continuous yaw (hold to rotate at rotateSpeedDeg deg/sec). Set to None if you
    /// want only the step-based path below.
    /// </summary>
    [Tooltip("Legacy continuous yaw (hold to rotate at rotateSpeedDeg deg/sec). Set to None if you want only the step-based path below.")]
    public KeyCode rotateLeftKey  = KeyCode.Comma;
    public KeyCode rotateRightKey = KeyCode.R;
    public KeyCode placeKey       = KeyCode.Space;
    /// <summary>
    /// Degrees per second for the legacy continuous yaw rotation.
    /// </summary>
    [Tooltip("Degrees per second for the legacy continuous yaw rotation.")]
    public float rotateSpeedDeg   = 120f;

    [Header("Rotation (step-based)")]
    /// <summary>
    /// Step yaw left: -yawRotationStep degrees per key press.
    /// </summary>
    [Tooltip("Step yaw left: -yawRotationStep degrees per key press.")]
    public KeyCode rotateYawLeftKey = KeyCode.Comma;
    /// <summary>
    /// Step yaw right: +yawRotationStep degrees per key press.
    /// </summary>
    [Tooltip("Step yaw right: +yawRotationStep degrees per key press.")]
    public KeyCode rotateYawRightKey = KeyCode.R;
    /// <summary>
    /// Step tilt toward player: rotates around the horizontal camera-to-ghost axis by
    /// -tiltRotationStep degrees per press. Useful for fences/platforms on slopes.
    /// </summary>
    [FormerlySerializedAs("rotateRollLeftKey")]
    [Tooltip("Step tilt toward player: rotates around the horizontal camera-to-ghost axis by -tiltRotationStep degrees per press. Useful for fences/platforms on slopes.")]
    public KeyCode rotateTiltTowardKey = KeyCode.Z;
    /// <summary>
    /// Step tilt away from player: +tiltRotationStep degrees per press around the same axis.
    /// </summary>
    [FormerlySerializedAs("rotateRollRightKey")]
    [Tooltip("Step tilt away from player: +tiltRotationStep degrees per press around the same axis.")]
    public KeyCode rotateTiltAwayKey = KeyCode.X;
    /// <summary>
    /// Degrees added/subtracted per yaw key PRESS (step-based).
    /// 15 -> nice 24-way snap, 45 -> 8-way snap, 90 -> cardinal-only.
    /// </summary>
    [Tooltip("Degrees added/subtracted per yaw key PRESS (step-based). 15 -> nice 24-way snap, 45 -> 8-way snap, 90 -> cardinal-only.")]
    public float yawRotationStep = 15f;
    /// <summary>
    /// Degrees added/subtracted per tilt key PRESS (step-based).
    /// 5-15 is typical for fine slope-matching; larger values for dramatic tilts.
    /// </summary>
    [FormerlySerializedAs("rollRotationStep")]
    [Tooltip("Degrees added/subtracted per tilt key PRESS (step-based). 5-15 is typical for fine slope-matching; larger values for dramatic tilts.")]
    public float tiltRotationStep = 15f;

    [Header("Placement validation")]
    public LayerMask placementCollisionMask = ~0;

    [Header("Placement validation -- filters")]
    /// <summary>
    /// If ON, trigger colliders (damage zones, interactables, area triggers) never block
    /// placement. Recommended for most projects.
    /// </summary>
    [Tooltip("If ON, trigger colliders (damage zones, interactables, area triggers) never block placement.")]
    public bool ignoreTriggersAsBlockers = true;
    /// <summary>
    /// Colliders on GameObjects with this tag are skipped as blockers. Empty disables tag skipping.
    /// </summary>
    [Tooltip("Colliders on GameObjects with this tag are skipped as blockers. Empty disables tag skipping.")]
    public string ignoreByTag = "Player";

    [Header("Placement validation -- debug")]
    /// <summary>
    /// Verbose log on every IsValidBlocking decision. No gameplay effect.
    /// </summary>
    [Tooltip("Verbose log on every IsValidBlocking decision. No gameplay effect.")]
    public bool debugPlacementLogs = false;
    /// <summary>
    /// Scene-view: red wire around blockers, green/red around ghost bounds. Editor-only.
    /// </summary>
    [Tooltip("Scene-view: red wire around blockers, green/red around ghost bounds. Editor-only.")]
    public bool drawDebugGizmos = false;

    [Header("Tint Colors (BaseColor)")]
    public Color okBaseColor      = new Color(0.6f, 1.0f, 0.6f, 0.35f);
    public Color blockedBaseColor = new Color(1.0f, 0.6f, 0.6f, 0.35f);
    public bool  forceTransparentForGhost = true;

    [Header("Inventory (recipe gating)")]
    /// <summary>
    /// Optional explicit InventoryManager. Falls back to InventoryManager.Instance.
    /// </summary>
    [Tooltip("Optional explicit InventoryManager. Falls back to InventoryManager.Instance.")]
    public InventoryManager inventoryOverride;
    /// <summary>
    /// Null means a free build: no affordability tint and no resources spent on placement.
    /// </summary>
    private BuildingRecipe currentRecipe;
    private InventoryManager Inventory => inventoryOverride != null ? inventoryOverride : InventoryManager.Instance;

    // ---- Runtime ----
    GameObject ghostRoot;
    /// <summary>
    /// The pivots nest root -&gt; yaw -&gt; tilt -&gt; model, so tilt is applied in the
    /// already-yawed frame.
    /// </summary>
    Transform  yawPivot;
    Transform  tiltPivot;
    GameObject ghostModel;
    Transform  groundMarker;
    bool       isPlacing;
    float      userYawDeg;
    float      userTiltDeg;

    /// <summary>
    /// These three lists are index-aligned: entry i of each belongs to the same renderer, so they
    /// must be filled and cleared together.
    /// </summary>
    List<Renderer> renderers = new List<Renderer>();
    List<Material[]> originalMats = new List<Material[]>();
    List<Material[]> instancedMats = new List<Material[]>();

    List<MeshCollider> ghostMeshCols = new List<MeshCollider>();
    List<GhostTriggerSink> sinks     = new List<GhostTriggerSink>();
    HashSet<Collider> overlaps       = new HashSet<Collider>();

    Rigidbody ghostRB;
    /// <summary>
    /// The prefab's colliders that were already disabled and bodies that were already kinematic,
    /// so placement restores them as they were.
    /// </summary>
    HashSet<Component> offInPrefab = new HashSet<Component>();
    /// <summary>
    /// Blocked while at least one collider that passed IsValidBlocking is still in the overlap set.
    /// </summary>
    bool IsBlocked => overlaps.Count > 0;

    void Awake()
    {
        // Runs once, so a camera assigned later must be set on the field directly.
        if (!placementCamera) placementCamera = Camera.main;
    }

    void Update()
    {
        // With no prefab or camera nothing happens, including cancel and place.
        if (!placeablePrefab || !placementCamera) return;

        if (!isPlacing && Input.GetKeyDown(startKey))
        {
            BeginPlacement();
        }

        // Reached in the same frame BeginPlacement ran, so the new ghost is posed and tinted at
        // once.
        if (!isPlacing) return;

        if (Input.GetKeyDown(cancelPlacementKey))
        {
            CancelPlacement();
            return;
        }

        HandleRotation();
        UpdateGhostPose();

        // A blocker destroyed while overlapping sends no exit event, so it is dropped here.
        overlaps.RemoveWhere(c => !c);

        // With no inventory at all the preview is not marked as lacking; FinalizePlacement then
        // aborts instead.
        bool lackingResources = currentRecipe != null
            && Inventory != null
            && !currentRecipe.CanAfford(Inventory);
        bool invalid = IsBlocked || lackingResources;
        SetAllBaseColors(invalid ? blockedBaseColor : okBaseColor);

        if (Input.GetKeyDown(placeKey))
        {
            // Pressing place while invalid does nothing and keeps the ghost.
            if (invalid) return;
            FinalizePlacement();
        }
    }

    /// <summary>
    /// Switching recipe mid-preview cancels the old ghost first. A recipe without a prefab keeps
    /// the current placeablePrefab.
    /// </summary>
    public void BeginPlacement(BuildingRecipe recipe)
    {
        if (recipe == null) return;
        if (isPlacing)
        {
            if (debugPlacementLogs)
                Debug.Log($"[BuildingPlacement] BeginPlacement(recipe='{recipe.name}') called during an active preview -- cancelling current ghost before switching. No resources consumed.", this);
            CancelPlacement();
        }
        if (recipe.buildingPrefab != null)
        {
            placeablePrefab = recipe.buildingPrefab;
        }
        currentRecipe = recipe;
        BeginPlacement();
    }

    public void CancelPlacement()
    {
        // Safe to call when idle; it returns without touching any state.
        if (!isPlacing) return;

        DestroyGhostMeshTriggers();

        for (int i = 0; i < renderers.Count; i++)
        {
            // Puts the shared materials back before the ghost is destroyed, so the per-ghost
            // material copies are no longer referenced and can be destroyed.
            if (renderers[i] != null) renderers[i].sharedMaterials = originalMats[i];
        }
        renderers.Clear();
        originalMats.Clear();
        foreach (var mats in instancedMats) foreach (var m in mats) Destroy(m);
        instancedMats.Clear();

        if (ghostRoot != null) Destroy(ghostRoot);

        ghostRoot = null;
        yawPivot = null;
        tiltPivot = null;
        groundMarker = null;
        ghostModel = null;
        ghostRB = null;
        overlaps.Clear();
        isPlacing = false;
        currentRecipe = null;

        if (debugPlacementLogs)
            Debug.Log("[BuildingPlacement] CancelPlacement: ghost destroyed, recipe cleared.", this);
    }

    /// <summary>
    /// Builds the ghost hierarchy. The order matters: the model has to be recentred before the
    /// pivots are reset, and its physics disabled before the trigger copies are added.
    /// </summary>
    void BeginPlacement()
    {
        // Clear stale recipe only when the ghost prefab has changed; a recipe without a prefab
        // builds the current one.
        if (!isPlacing && currentRecipe != null && currentRecipe.buildingPrefab != null
            && currentRecipe.buildingPrefab != placeablePrefab)
        {
            currentRecipe = null;
        }

        GetCenterRayBase(out Vector3 pos, out Quaternion rot);

        ghostRoot = new GameObject("BuildingPlacement_GhostRoot");
        ghostRoot.transform.position = pos;
        // A kinematic Rigidbody on the root lets the child trigger colliders receive trigger
        // events without the ghost being moved by physics.
        ghostRB = ghostRoot.AddComponent<Rigidbody>();
        ghostRB.isKinematic = true;
        ghostRB.useGravity = false;

        GameObject yawGO = new GameObject("YawPivot");
        yawGO.transform.SetParent(ghostRoot.transform, false);
        yawPivot = yawGO.transform;

        GameObject tiltGO = new GameObject("TiltPivot");
        tiltGO.transform.SetParent(yawPivot, false);
        tiltPivot = tiltGO.transform;
        tiltPivot.localPosition = Vector3.zero;
        tiltPivot.localRotation = Quaternion.identity;

        ghostModel = Instantiate(placeablePrefab, tiltPivot);
        ghostModel.transform.localPosition = Vector3.zero;
        ghostModel.transform.localRotation = Quaternion.identity;

        groundMarker = FindChildRecursive(ghostModel.transform, "Ground");

        // Moves the model so its renderer-bounds centre sits on the pivot, and yaw and tilt then
        // turn it about its visual centre. Example: a bounds centre at local (0, 1.5, 0.2) shifts
        // the model by (0, -1.5, -0.2).
        RecenterModelToPivot();

        userYawDeg = 0f;
        userTiltDeg = 0f;
        yawPivot.localRotation = Quaternion.identity;
        tiltPivot.localRotation = Quaternion.identity;

        // The prefab's own colliders are switched off so they are never reported as blockers of
        // the ghost itself and do not push into the scene.
        DisableOriginalPhysicsForGhost();
        BuildGhostMeshTriggers();

        CaptureAndInstanceMaterials();
        if (forceTransparentForGhost) ForceTransparent(instancedMats);

        SetAllBaseColors(okBaseColor);
        isPlacing = true;
    }

    void UpdateGhostPose()
    {
        GetCenterRayBase(out Vector3 pos, out Quaternion baseRot);
        ghostRoot.transform.position = pos;
        // Tilt is applied about the yaw pivot's local X axis. The camera-axis tilt in
        // ApplyTiltAroundCameraAxis is not called here.
        yawPivot.localRotation = Quaternion.AngleAxis(userYawDeg, Vector3.up);
        tiltPivot.localRotation = Quaternion.AngleAxis(userTiltDeg, Vector3.right);

        if (snapToGround)
        {
            if (autoGroundBottom) SnapBottomToGround();
            else                  SnapYToGroundUnderMarker();
        }

        // Added after the snap so the offset also holds when snapping is off. The 0.0001 threshold
        // skips the write when the offset is zero.
        if (Mathf.Abs(verticalOffset) > 0.0001f)
        {
            Vector3 pos2 = ghostRoot.transform.position;
            pos2.y += verticalOffset;
            ghostRoot.transform.position = pos2;
        }
    }

    void HandleRotation()
    {
        float dir = 0f;
        if (Input.GetKey(rotateLeftKey))  dir -= 1f;
        if (Input.GetKey(rotateRightKey)) dir += 1f;
        // Hold-to-rotate scales with frame time: at 120 deg/s over 0.5 s the yaw grows by 60
        // degrees. The default keys are the same as the step keys, so one press gives a step plus
        // a small continuous delta.
        if (dir != 0f) userYawDeg += dir * rotateSpeedDeg * Time.deltaTime;

        if (Input.GetKeyDown(rotateYawLeftKey))
            userYawDeg -= yawRotationStep;
        if (Input.GetKeyDown(rotateYawRightKey))
            userYawDeg += yawRotationStep;

        if (Input.GetKeyDown(rotateTiltTowardKey))
            userTiltDeg -= tiltRotationStep;
        if (Input.GetKeyDown(rotateTiltAwayKey))
            userTiltDeg += tiltRotationStep;
    }

    /// <summary>
    /// Tilts about the horizontal camera-to-ghost direction. Zero tilt, or a ghost almost straight
    /// below or above the camera (horizontal distance under 0.01), falls back to no tilt.
    /// </summary>
    void ApplyTiltAroundCameraAxis()
    {
        if (tiltPivot == null) return;

        if (Mathf.Abs(userTiltDeg) < 0.0001f)
        {
            tiltPivot.localRotation = Quaternion.identity;
            return;
        }

        if (placementCamera == null || yawPivot == null) return;

        Vector3 toGhost = (ghostRoot.transform.position - placementCamera.transform.position);
        toGhost.y = 0f;
        if (toGhost.sqrMagnitude < 1e-4f)
        {
            tiltPivot.localRotation = Quaternion.identity;
            return;
        }
        Vector3 axis = toGhost.normalized;

        Quaternion tiltRotWorld = Quaternion.AngleAxis(userTiltDeg, axis);
        tiltPivot.rotation = tiltRotWorld * yawPivot.rotation;
    }

    void FinalizePlacement()
    {
        // Resources are spent before anything is changed, so a failed consume leaves the preview
        // fully intact.
        if (currentRecipe != null)
        {
            InventoryManager inv = Inventory;
            if (inv == null)
            {
                Debug.LogWarning("[BuildingPlacement] FinalizePlacement: no InventoryManager. Build aborted.", this);
                return;
            }
            if (!currentRecipe.TryConsume(inv))
            {
                Debug.LogWarning("[BuildingPlacement] FinalizePlacement: insufficient resources. Build aborted, ghost preserved.", this);
                return;
            }
        }

        DestroyGhostMeshTriggers();

        for (int i = 0; i < renderers.Count; i++)
        {
            if (renderers[i]) renderers[i].sharedMaterials = originalMats[i];
        }
        renderers.Clear();
        originalMats.Clear();
        foreach (var mats in instancedMats) foreach (var m in mats) Destroy(m);
        instancedMats.Clear();

        // Detaching with worldPositionStays keeps the final pose, so destroying the root does not
        // take the placed model with it.
        ghostModel.transform.SetParent(null, true);

        EnablePhysicsOnPlaced(ghostModel);

        GameObject placed = ghostModel;

        Destroy(ghostRoot);
        ghostRoot = null;
        yawPivot = null;
        tiltPivot = null;
        groundMarker = null;
        ghostModel = null;
        ghostRB = null;
        overlaps.Clear();
        isPlacing = false;
        currentRecipe = null;

        if (placed != null)
        {
            // The quest report is sent only after the placing state is reset, and only for models
            // that carry a non-empty building id, including one on an inactive child.
            BuildingQuestId buildingQuestId = placed.GetComponentInChildren<BuildingQuestId>(true);
            if (buildingQuestId != null && !string.IsNullOrEmpty(buildingQuestId.BuildingId))
            {
                QuestManager.Instance?.ReportBuild(buildingQuestId.BuildingId, placed);
            }
        }
    }

    /// <summary>
    /// Aims at the viewport centre. Without a hit, or with snapIfCloser off, the point is
    /// previewDistance along the camera forward. A hit moves it to the hit distance, clamped into
    /// [min, max], but still along the forward axis. Example: a hit at 1 m with min 2.5 places the
    /// ghost 2.5 m ahead.
    /// </summary>
    void GetCenterRayBase(out Vector3 pos, out Quaternion rot)
    {
        Ray ray = placementCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        Vector3 origin = placementCamera.transform.position;
        Vector3 direction = placementCamera.transform.forward;
        Vector3 fallback = origin + direction * previewDistance;

        if (snapIfCloser &&
            Physics.Raycast(ray, out RaycastHit hit, maxPlacementDistance, ~0, QueryTriggerInteraction.Ignore))
        {
            float d = Mathf.Clamp(hit.distance, minPlacementDistance, maxPlacementDistance);
            fallback = origin + direction * d;
        }

        pos = fallback;
        // rot keeps only the camera heading. None of the callers apply it.
        rot = Quaternion.Euler(0f, placementCamera.transform.eulerAngles.y, 0f);
    }

    void SnapBottomToGround()
    {
        if (ghostRoot == null || ghostModel == null) return;

        // An empty ground mask falls back to groundFallbackMask, which by default hits every
        // layer.
        LayerMask usedMask = (groundMask.value == 0) ? groundFallbackMask : groundMask;

        Vector3 p = ghostRoot.transform.position;
        Bounds b = ComputeGhostBounds();
        // The ray starts at the ghost's top or the camera's height, whichever is higher, so it
        // still finds ground when the ghost is sunk below the surface but passes under a roof
        // above both. 5000 units of reach covers ground far below as well.
        Vector3 from = new Vector3(p.x, Mathf.Max(b.max.y, placementCamera.transform.position.y), p.z);
        if (!Physics.Raycast(from, Vector3.down, out RaycastHit hit, 5000f, usedMask.value, QueryTriggerInteraction.Ignore))
        {
            if (debugPlacementLogs)
                Debug.Log($"[BuildingPlacement] SnapBottomToGround: NO GROUND HIT under XZ=({p.x:F2},{p.z:F2}). " +
                          $"effectiveMask={usedMask.value}. Ghost stays at y={p.y:F2}.", this);
            return;
        }

        // A zero-size bounds means nothing to align, so the height is left unchanged.
        if (b.size.sqrMagnitude < 0.0001f) return;

        float groundY = hit.point.y + groundNudge;
        float bottomY = b.min.y;
        // Example: ground at y=2.0 with a nudge of 0.01 and the ghost bottom at 1.4 gives a delta
        // of 0.61, so the root moves up 0.61.
        float delta   = groundY - bottomY;

        Vector3 pos2 = ghostRoot.transform.position;
        pos2.y += delta;
        ghostRoot.transform.position = pos2;

        if (debugPlacementLogs)
            Debug.Log($"[BuildingPlacement] SnapBottomToGround: hit '{hit.collider.name}' (layer='{LayerMask.LayerToName(hit.collider.gameObject.layer)}') " +
                      $"at y={hit.point.y:F3}, ghostBottomY={bottomY:F3} -> deltaY={delta:F3} (nudge={groundNudge}). " +
                      $"Final ghostRoot.y={ghostRoot.transform.position.y:F3}", this);
    }

    Bounds ComputeGhostBounds()
    {
        // An empty hierarchy gives a zero-size bounds at the model position, and the snap then
        // skips it.
        Vector3 fallback = ghostModel != null ? ghostModel.transform.position : Vector3.zero;
        if (boundsSource == GroundBoundsSource.Renderer)
        {
            Renderer[] rs = ghostModel.GetComponentsInChildren<Renderer>(true);
            if (rs.Length == 0) return new Bounds(fallback, Vector3.zero);
            Bounds b = rs[0].bounds;
            for (int i = 1; i < rs.Length; i++) b.Encapsulate(rs[i].bounds);
            return b;
        }
        else
        {
            Collider[] cs = ghostModel.GetComponentsInChildren<Collider>(true);
            if (cs.Length == 0) return new Bounds(fallback, Vector3.zero);
            Bounds b = cs[0].bounds;
            for (int i = 1; i < cs.Length; i++) b.Encapsulate(cs[i].bounds);
            return b;
        }
    }

    void SnapYToGroundUnderMarker()
    {
        if (!groundMarker) return;
        Vector3 p = groundMarker.position;
        Vector3 from = new Vector3(p.x, p.y + 1000f, p.z);
        // Unlike SnapBottomToGround, this path does not fall back when groundMask is empty, so no
        // ground is found and the height stays as it is.
        if (Physics.Raycast(from, Vector3.down, out RaycastHit hit, 5000f, groundMask.value, QueryTriggerInteraction.Ignore))
        {
            float deltaY = (hit.point.y + groundNudge) - groundMarker.position.y;
            Vector3 pos = ghostRoot.transform.position;
            pos.y += deltaY;
            ghostRoot.transform.position = pos;
        }
    }

    void RecenterModelToPivot()
    {
        Renderer[] rs = ghostModel.GetComponentsInChildren<Renderer>(true);
        if (rs.Length == 0) return;

        Bounds b = rs[0].bounds;
        for (int i = 1; i < rs.Length; i++) b.Encapsulate(rs[i].bounds);

        Vector3 localCenter = yawPivot.InverseTransformPoint(b.center);
        ghostModel.transform.localPosition -= localCenter;
    }

    Transform FindChildRecursive(Transform root, string name)
    {
        // Depth-first and includes the root itself. The first match in child order wins.
        if (root.name == name) return root;
        for (int i = 0; i < root.childCount; i++)
        {
            Transform hit = FindChildRecursive(root.GetChild(i), name);
            if (hit) return hit;
        }
        return null;
    }
    /// <summary>
    /// A prefab body keeps detecting collisions: the ghost's trigger copies attach to it.
    /// </summary>
    void DisableOriginalPhysicsForGhost()
    {
        offInPrefab.Clear();
        foreach (var col in ghostModel.GetComponentsInChildren<Collider>(true))
        {
            if (!col.enabled) offInPrefab.Add(col);
            col.enabled = false;
        }
        foreach (var rb in ghostModel.GetComponentsInChildren<Rigidbody>(true))
        {
            if (rb.isKinematic) offInPrefab.Add(rb);
            rb.isKinematic = true;
            rb.linearVelocity = Vector3.zero;
        }
    }

    void EnablePhysicsOnPlaced(GameObject go)
    {
        foreach (var col in go.GetComponentsInChildren<Collider>(true)) col.enabled = !offInPrefab.Contains(col);
        foreach (var rb in go.GetComponentsInChildren<Rigidbody>(true)) rb.isKinematic = offInPrefab.Contains(rb);
    }

    /// <summary>
    /// Each mesh gets a convex trigger copy, because Unity only reports trigger events for convex
    /// mesh colliders. Meshes without a sharedMesh are skipped and cannot block placement.
    /// </summary>
    void BuildGhostMeshTriggers()
    {
        ghostMeshCols.Clear();
        sinks.Clear();
        overlaps.Clear();

        MeshFilter[] mfs = ghostModel.GetComponentsInChildren<MeshFilter>(true);
        foreach (var mf in mfs)
        {
            if (!mf.sharedMesh) continue;
            var mc = mf.gameObject.AddComponent<MeshCollider>();
            mc.sharedMesh = mf.sharedMesh;
            mc.convex = true;
            mc.isTrigger = true;

            var sink = mf.gameObject.AddComponent<GhostTriggerSink>();
            sink.owner = this;

            ghostMeshCols.Add(mc);
            sinks.Add(sink);
        }
    }

    void DestroyGhostMeshTriggers()
    {
        for (int i = 0; i < sinks.Count; i++) if (sinks[i]) Destroy(sinks[i]);
        sinks.Clear();

        for (int i = 0; i < ghostMeshCols.Count; i++) if (ghostMeshCols[i]) Destroy(ghostMeshCols[i]);
        ghostMeshCols.Clear();

        // The root Rigidbody is removed together with the triggers, so the placed model no longer
        // sits under a kinematic body.
        if (ghostRB) Destroy(ghostRB);
    }

    internal void NotifyTriggerEnter(Collider other)
    {
        if (IsValidBlocking(other))
        {
            overlaps.Add(other);
        }
    }

    internal void NotifyTriggerExit(Collider other)
    {
        // Removing an entry that was never added is harmless. Colliders destroyed while
        // overlapping send no exit event; Update drops them from the set.
        bool removed = overlaps.Remove(other);
        if (debugPlacementLogs && removed && other != null)
            Debug.Log($"[BuildingPlacement] Overlap CLEARED: '{other.name}' (overlaps={overlaps.Count})", this);
    }

    /// <summary>
    /// Re-evaluated every physics step, so changing the tag, layer or trigger filters while
    /// overlapping takes effect without leaving and re-entering.
    /// </summary>
    internal void NotifyTriggerStay(Collider other)
    {
        if (IsValidBlocking(other))
        {
            overlaps.Add(other);
        }
        else
        {
            overlaps.Remove(other);
        }
    }

    bool IsValidBlocking(Collider other)
    {
        if (!other) return false;
        // Parts of the ghost itself never count as blockers.
        if (ghostModel && other.transform.IsChildOf(ghostModel.transform)) return false;

        if (!string.IsNullOrEmpty(ignoreByTag) && other.CompareTag(ignoreByTag))
        {
            if (debugPlacementLogs)
                Debug.Log($"[BuildingPlacement] IGNORED by tag: '{other.name}' tag='{other.tag}'", this);
            return false;
        }
        if (ignoreTriggersAsBlockers && other.isTrigger)
        {
            if (debugPlacementLogs)
                Debug.Log($"[BuildingPlacement] IGNORED trigger: '{other.name}' layer='{LayerMask.LayerToName(other.gameObject.layer)}'", this);
            return false;
        }
        // Tests the collider's layer bit against the mask. Example: layer 8 checks bit 256.
        if ((placementCollisionMask.value & (1 << other.gameObject.layer)) == 0)
        {
            if (debugPlacementLogs)
                Debug.Log($"[BuildingPlacement] IGNORED by layer mask: '{other.name}' layer='{LayerMask.LayerToName(other.gameObject.layer)}'", this);
            return false;
        }

        if (debugPlacementLogs)
            Debug.Log($"[BuildingPlacement] BLOCKING: '{other.name}' layer='{LayerMask.LayerToName(other.gameObject.layer)}'", other);

        return true;
    }

    void CaptureAndInstanceMaterials()
    {
        renderers.Clear();
        originalMats.Clear();
        instancedMats.Clear();

        Renderer[] rs = ghostModel.GetComponentsInChildren<Renderer>(true);
        foreach (var r in rs)
        {
            renderers.Add(r);
            var sh = r.sharedMaterials;
            originalMats.Add(sh);

            var inst = new Material[sh.Length];
            // Each renderer gets its own copies so that tinting the ghost does not recolour every
            // object that shares these materials.
            for (int i = 0; i < sh.Length; i++) inst[i] = new Material(sh[i]);
            r.sharedMaterials = inst;
            instancedMats.Add(inst);
        }
    }

    void SetAllBaseColors(Color c)
    {
        for (int r = 0; r < instancedMats.Count; r++)
        {
            var mats = instancedMats[r];
            foreach (var m in mats)
            {
                if (!m) continue;
                // Sets both the URP-style _BaseColor and the legacy _Color, so tinting works on
                // either kind of shader; the alpha of the tint colour supplies the transparency.
                if (m.HasProperty("_BaseColor"))       m.SetColor("_BaseColor", c);
                if (m.HasProperty("_Color"))           m.SetColor("_Color", c);
                if (m.HasProperty("_BaseColorWeight")) m.SetFloat("_BaseColorWeight", 1f);
            }
        }
    }

    void ForceTransparent(List<Material[]> matsList)
    {
        for (int r = 0; r < matsList.Count; r++)
        {
            foreach (var m in matsList[r])
            {
                if (!m) continue;
                if (m.HasProperty("_Surface"))     m.SetFloat("_Surface", 1f);
                if (m.HasProperty("_SurfaceType")) m.SetFloat("_SurfaceType", 1f);
                if (m.HasProperty("_AlphaClip"))   m.SetFloat("_AlphaClip", 0f);
                // The blend and depth state follow the surface type only in the material editor,
                // so they are set here: premultiplied alpha, no depth write.
                if (m.HasProperty("_SrcBlend"))    m.SetFloat("_SrcBlend", (float)BlendMode.One);
                if (m.HasProperty("_DstBlend"))    m.SetFloat("_DstBlend", (float)BlendMode.OneMinusSrcAlpha);
                if (m.HasProperty("_ZWrite"))      m.SetFloat("_ZWrite", 0f);
                m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
                // The Transparent render queue draws the ghost after opaque geometry.
                m.renderQueue = (int)RenderQueue.Transparent;
                m.EnableKeyword("_ALPHAPREMULTIPLY_ON");
            }
        }
    }
}

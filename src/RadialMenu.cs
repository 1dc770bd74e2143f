/*
 * Drives a radial build menu in one of two modes chosen in Start. The key-driven mode binds every
 * slice found under three canvases in Awake, shows one canvas at a time, saves and unlocks the
 * cursor while open, and turns a slice click into a submenu switch or a build placement. The
 * right-mouse-hold mode shows one visuals object while the button is held, picks a segment from
 * the mouse angle, fades the images toward that pick, and logs the picked segment's text on
 * release. Update sends each frame to exactly one of the two paths.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

/// <summary>
/// Radial build menu + legacy hold-gesture menu on one GameObject.
///
/// NEW FLOW
/// --------
/// Press toggleKey (default Q) to open the menu, or hold it when holdToOpen is set.
/// This script switches between three canvases (Root / Segments / Utilities):
///   - Root      = top-level menu.
///   - Segments  = building recipes.
///   - Utilities = further tools.
///
/// Selecting a BuildRecipe slice calls BuildingPlacement.BeginPlacement(recipe).
/// cancelKey returns to Root from a submenu and closes at Root; a second
/// toggleKey press closes.
///
/// LEGACY FLOW
/// -----------
/// If menuVisualsRoot / segmentsRoot / utilitiesRoot are empty but the legacy
/// menuVisuals reference is wired, Start() auto-flips to the old RMB-hold +
/// TextMeshProUGUI-child demo. You can also force it by toggling
/// useLegacyGestureMode true.
/// </summary>
public class RadialMenu : MonoBehaviour
{
    public enum MenuState { Root, Segments, Utilities }

    [Header("State Roots (assign in Editor)")]
    [Tooltip("Root menu canvas (QMenu/MenuVisuals).")]
    public GameObject menuVisualsRoot;
    [Tooltip("Segments submenu canvas.")]
    public GameObject segmentsRoot;
    [Tooltip("Utilities submenu canvas.")]
    public GameObject utilitiesRoot;

    [Header("Open / Close")]
    [Tooltip("Toggles the menu (default Q).")]
    public KeyCode toggleKey = KeyCode.Q;
    [Tooltip("In submenus, returns to Root. At Root, closes the menu.")]
    public KeyCode cancelKey = KeyCode.Escape;
    [Tooltip("If true, menu is open only while toggleKey is held (Skyrim-style).")]
    public bool holdToOpen = false;
    [Tooltip("Re-lock and hide the cursor when the menu closes.")]
    public bool restoreCursorOnClose = true;

    [Header("Placement")]
    [Tooltip("BuildingPlacement that receives the chosen recipe.")]
    public BuildingPlacement placement;

    [Header("Behaviour")]
    public bool startOpen = false;
    public bool logEvents = false;

    [Header("Legacy (RMB hold-gesture mode)")]
    [Tooltip("If ON, the original RMB-hold + release-to-select flow runs and the Q path is disabled. Auto-enabled in Start() when only the legacy menuVisuals reference is wired.")]
    public bool useLegacyGestureMode = false;

    [Header("Legacy settings")]
    public float fadeSpeed = 10f;
    [Tooltip("How far the mouse must move from center to register a selection.")]
    public float deadzoneRadius = 30f;

    [Header("Legacy UI references")]
    [Tooltip("Parent object holding the legacy menu images.")]
    public GameObject menuVisuals;
    [Tooltip("Segment Images in clockwise order starting from the top.")]
    public List<Image> segmentImages;

    /// <summary>
    /// Starts at Root; Open always resets it to Root, so reopening never lands in the last submenu.
    /// </summary>
    private MenuState currentState = MenuState.Root;
    private bool isOpen = false;
    /// <summary>
    /// Index into segmentImages, or -1 when the mouse is inside the deadzone or the button is not
    /// held.
    /// </summary>
    private int selectedSegment = -1;

    /// <summary>
    /// Snapshot taken in Open and restored by Close only when restoreCursorOnClose is off.
    /// </summary>
    private CursorLockMode cursorLockBeforeOpen;
    private bool cursorVisibleBeforeOpen;

    private readonly List<RadialSlice> allSlices = new List<RadialSlice>();

    public MenuState CurrentState => currentState;
    public bool IsOpen => isOpen;

    // ---------------------------------------------------------- Unity hooks

    void Awake()
    {
        // Binding runs in Awake, before Start picks a mode, so slices are bound even when the
        // legacy mode ends up in use.
        CollectAndBindSlices(menuVisualsRoot);
        CollectAndBindSlices(segmentsRoot);
        CollectAndBindSlices(utilitiesRoot);
    }

    void Start()
    {
        // Migration safety net: if the new roots are empty but legacy refs are
        // wired, flip to the old flow automatically (no Editor click required).
        if (!useLegacyGestureMode
            && menuVisualsRoot == null && segmentsRoot == null && utilitiesRoot == null
            && menuVisuals != null)
        {
            // The switch sticks for the rest of this component's life, because Update reads this
            // field every frame.
            useLegacyGestureMode = true;
            if (logEvents) Debug.Log("[RadialMenu] Auto-fallback to legacy gesture mode.", this);
        }

        if (useLegacyGestureMode)
        {
            if (menuVisuals != null) menuVisuals.SetActive(false);
            ResetAllAlphas();
            return;
        }

        // Every canvas starts hidden so the first Open shows only Root.
        SetAllStatesActive(false);
        isOpen = false;
        if (startOpen) Open();
    }

    void Update()
    {
        if (useLegacyGestureMode)
        {
            UpdateLegacyPath();
            return;
        }

        UpdateNewPath();
    }

    // ---------------------------------------------------------- New path

    private void UpdateNewPath()
    {
        if (holdToOpen)
        {
            // In hold mode, a key press opens and a release closes; Open and Close return early
            // when already in that state, so repeated events do nothing.
            if (Input.GetKeyDown(toggleKey)) Open();
            if (Input.GetKeyUp(toggleKey)) Close();
        }
        else
        {
            if (Input.GetKeyDown(toggleKey))
            {
                if (isOpen) Close();
                else Open();
            }
        }

        // JRPG-style back: submenu -> Root, Root -> close.
        if (isOpen && Input.GetKeyDown(cancelKey))
        {
            if (currentState != MenuState.Root) SwitchState(MenuState.Root);
            else Close();
        }
    }

    /// <summary>Show the menu at the root state and unlock the cursor.</summary>
    public void Open()
    {
        if (isOpen) return;
        isOpen = true;

        // Captured before the cursor is changed, so Close can restore the state from before the
        // menu opened.
        cursorLockBeforeOpen = Cursor.lockState;
        cursorVisibleBeforeOpen = Cursor.visible;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        // SwitchState also activates the Root canvas; without it an open menu would show nothing,
        // since Start and Close hide all canvases.
        SwitchState(MenuState.Root);
        if (logEvents) Debug.Log("[RadialMenu] Open", this);
    }

    public void Close()
    {
        if (!isOpen) return;
        isOpen = false;
        // All canvases are hidden regardless of currentState, which keeps its last value until the
        // next Open.
        SetAllStatesActive(false);

        if (restoreCursorOnClose)
        {
            // With this option on, the cursor always ends locked and hidden, even if it was free
            // before Open.
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
        else
        {
            Cursor.lockState = cursorLockBeforeOpen;
            Cursor.visible = cursorVisibleBeforeOpen;
        }

        if (logEvents) Debug.Log("[RadialMenu] Close", this);
    }

    /// <summary>
    /// Activate only the canvas that belongs to <paramref name="newState"/> and
    /// deactivate the other two.
    /// </summary>
    public void SwitchState(MenuState newState)
    {
        // Only the canvases that are assigned are toggled; isOpen is not checked, so calling this
        // while closed still shows a canvas.
        currentState = newState;
        if (menuVisualsRoot != null) menuVisualsRoot.SetActive(newState == MenuState.Root);
        if (segmentsRoot != null) segmentsRoot.SetActive(newState == MenuState.Segments);
        if (utilitiesRoot != null) utilitiesRoot.SetActive(newState == MenuState.Utilities);

        if (logEvents) Debug.Log($"[RadialMenu] SwitchState -> {newState}", this);
    }

    /// <summary>Called by a RadialSlice when it is clicked.</summary>
    public void OnSliceClicked(RadialSlice slice)
    {
        if (logEvents)
        {
            Debug.Log(
                $"[RadialMenu] OnSliceClicked '{(slice != null ? slice.name : "<null>")}' " +
                $"action={(slice != null ? slice.Action.ToString() : "<n/a>")} " +
                $"isOpen={isOpen} currentState={currentState}", this);
        }

        if (slice == null)
        {
            Debug.LogWarning("[RadialMenu] OnSliceClicked received a null slice -- dropping.", this);
            return;
        }

        // A slice can still receive a click after Close, so clicks that arrive while closed are
        // dropped instead of switching canvases or starting a build.
        if (!isOpen)
        {
            Debug.LogWarning(
                $"[RadialMenu] '{slice.name}' click dropped: menu reports isOpen=false. " +
                "Close() ran before the click was dispatched.", this);
            return;
        }

        switch (slice.Action)
        {
            case RadialSlice.SliceAction.OpenSubmenu:
                if (logEvents) Debug.Log($"[RadialMenu] '{slice.name}' -> SwitchState({slice.SubmenuTarget})", this);
                SwitchState(slice.SubmenuTarget);
                break;

            case RadialSlice.SliceAction.BuildRecipe:
                if (logEvents) Debug.Log($"[RadialMenu] '{slice.name}' -> StartBuild(recipe='{(slice.Recipe != null ? slice.Recipe.name : "<null>")}')", this);
                StartBuild(slice.Recipe);
                break;

            case RadialSlice.SliceAction.None:
            default:
                if (logEvents) Debug.Log($"[RadialMenu] '{slice.name}' has Action=None -- no-op.", slice);
                break;
        }
    }

    /// <summary>
    /// Both guards leave the menu open. On success, Close runs before BeginPlacement, so the
    /// canvases are hidden and the cursor is reset before placement starts.
    /// </summary>
    private void StartBuild(BuildingRecipe recipe)
    {
        if (recipe == null)
        {
            if (logEvents) Debug.LogWarning("[RadialMenu] StartBuild called with null recipe.", this);
            return;
        }

        if (placement == null)
        {
            Debug.LogError("[RadialMenu] 'placement' not assigned -- cannot start build.", this);
            return;
        }

        Close();
        placement.BeginPlacement(recipe);
    }

    private void SetAllStatesActive(bool active)
    {
        if (menuVisualsRoot != null) menuVisualsRoot.SetActive(active);
        if (segmentsRoot != null) segmentsRoot.SetActive(active);
        if (utilitiesRoot != null) utilitiesRoot.SetActive(active);
    }

    /// <summary>
    /// Sweep every RadialSlice under <paramref name="root"/> (inactive ones too), bind
    /// it back to us, and add it to <c>allSlices</c>. We do not disable the root
    /// here -- SwitchState handles activation per-state.
    /// </summary>
    private void CollectAndBindSlices(GameObject root)
    {
        if (root == null) return;
        // Passing true includes inactive children, so slices under canvases that are currently
        // hidden are still bound.
        RadialSlice[] slices = root.GetComponentsInChildren<RadialSlice>(true);
        for (int i = 0; i < slices.Length; i++)
        {
            slices[i].Bind(this);
            // A slice under more than one assigned root is bound and added once per root.
            allSlices.Add(slices[i]);
        }
    }

    // --------------------------------------------------- Legacy gesture path

    private void UpdateLegacyPath()
    {
        // Mouse button 1 is the right button: press shows the visuals, hold updates the selection,
        // and release runs the selection and locks the cursor again.
        if (Input.GetMouseButtonDown(1))
        {
            if (menuVisuals != null) menuVisuals.SetActive(true);
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        if (Input.GetMouseButton(1) && menuVisuals != null && menuVisuals.activeInHierarchy)
        {
            DetermineSelectedSegment();
            UpdateFades();
        }

        if (Input.GetMouseButtonUp(1))
        {
            ExecuteSelection();

            if (menuVisuals != null) menuVisuals.SetActive(false);
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;

            // Resetting here keeps a stale index from being run on the next release if the mouse
            // then stays inside the deadzone.
            selectedSegment = -1;
            ResetAllAlphas();
        }
    }

    private void DetermineSelectedSegment()
    {
        Vector2 mousePos = Input.mousePosition;
        Vector2 center = new Vector2(Screen.width / 2f, Screen.height / 2f);
        Vector2 rawDirection = mousePos - center;

        if (rawDirection.magnitude < deadzoneRadius)
        {
            selectedSegment = -1;
            return;
        }

        // Atan2 takes x first, so 0 degrees points straight up and angles grow clockwise, matching
        // the order of segmentImages. Example with 4 images: the mouse straight right gives 90,
        // divided by a size of 90 and floored gives segment 1; up-left gives -45, which wraps to
        // 315 and gives segment 3.
        float angle = Mathf.Atan2(rawDirection.x, rawDirection.y) * Mathf.Rad2Deg;
        if (angle < 0) angle += 360f;

        // With no images, selectedSegment keeps its earlier value instead of becoming -1.
        if (segmentImages == null || segmentImages.Count == 0) return;
        float segmentSize = 360f / segmentImages.Count;
        selectedSegment = Mathf.FloorToInt(angle / segmentSize);
    }

    private void UpdateFades()
    {
        if (segmentImages == null) return;
        for (int i = 0; i < segmentImages.Count; i++)
        {
            float targetAlpha = (i == selectedSegment) ? 1f : 0f;
            float currentAlpha = segmentImages[i].color.a;

            if (!Mathf.Approximately(currentAlpha, targetAlpha))
            {
                Color c = segmentImages[i].color;
                // Alpha moves at fadeSpeed per second; at the default of 10, a full fade from 0 to
                // 1 takes about a tenth of a second.
                c.a = Mathf.MoveTowards(currentAlpha, targetAlpha, fadeSpeed * Time.deltaTime);
                segmentImages[i].color = c;
            }
        }
    }

    private void ExecuteSelection()
    {
        // Only the upper bound needs checking, because -1 is the only negative value that
        // DetermineSelectedSegment assigns.
        if (selectedSegment != -1 && segmentImages != null && selectedSegment < segmentImages.Count)
        {
            TextMeshProUGUI buttonText = segmentImages[selectedSegment].GetComponentInChildren<TextMeshProUGUI>();
            if (buttonText != null)
            {
                Debug.Log($"Selection Released: {buttonText.text}");
            }
            else
            {
                Debug.LogWarning($"Segment {selectedSegment} does not have a TextMeshProUGUI child.");
            }
        }
    }

    private void ResetAllAlphas()
    {
        if (segmentImages == null) return;
        foreach (Image img in segmentImages)
        {
            Color c = img.color;
            c.a = 0f;
            img.color = c;
        }
    }
}

/*
 * Drives one wedge of a radial menu: it colors its own Image by hover and disabled state, fills
 * its label and icon children, and forwards left clicks to the RadialMenu that bound it. Awake
 * finds the child label and icon, applies the display overrides and resting color, then optionally
 * turns on alpha hit testing; OnEnable repeats the visual reset each time the slice is shown. A
 * click reaches the owner only when the slice is enabled, the button is left and Bind has been
 * called. OnValidate mirrors the setup in the editor.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class RadialSlice : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    /// <summary>
    /// The slice reads its own action only to pick a hover color; acting on it is left to the
    /// owner, which reads the Action, Recipe and SubmenuTarget properties.
    /// </summary>
    public enum SliceAction { None, OpenSubmenu, BuildRecipe }

    [Header("Action")]
    [SerializeField] private SliceAction action = SliceAction.None;

    [Header("Submenu target (used when action == OpenSubmenu)")]
    [SerializeField] private RadialMenu.MenuState submenuTarget;

    [Header("Recipe (used when action == BuildRecipe)")]
    [SerializeField] private BuildingRecipe recipe;

    [Header("Display (optional overrides)")]
    [Tooltip("If set, overrides the child TMP_Text's content on enable.")]
    [SerializeField] private string labelText;
    [Tooltip("If true, the icon Image is hidden whenever iconSprite is null. If false, the icon Image is left alone (keep prefab-authored placeholder).")]
    [SerializeField] private bool  hideIconWhenSpriteMissing = true;
    [Tooltip("If set, drives the icon Image's sprite. The icon Image is the first child Image whose GameObject name contains 'icon' (case-insensitive). When null, the icon Image is hidden.")]
    [SerializeField] private Sprite iconSprite;

    [Header("Explicit child references (optional)")]
    [Tooltip("If set, this label is updated instead of auto-finding a TMP_Text child.")]
    [SerializeField] private TMP_Text labelTextField;
    [Tooltip("If set, this Image is treated as the icon. Otherwise auto-find by name.")]
    [SerializeField] private Image iconImage;

    [Header("Behaviour")]
    [Tooltip("If true, the slice ignores clicks (still highlights on hover but disabledColor is shown).")]
    [SerializeField] private bool disabled;
    [Tooltip("Verbose log for pointer enter/exit/click including action and recipe/submenu info.")]
    [SerializeField] private bool logEvents = false;

    [Header("Hit testing")]
    [Tooltip("If ON, clicks only register on opaque sprite pixels instead of the full RectTransform. " +
             "Use this when wedge RectTransforms overlap (rotated radial layouts) and the wrong slice " +
             "captures clicks in the overlap. REQUIRES the wedge sprite's texture to have " +
             "'Read/Write Enabled' in import settings, otherwise Unity throws and the script falls " +
             "back to default rect hit-testing.")]
    [SerializeField] private bool useAlphaHitTest = false;
    [Tooltip("Sprite alpha threshold. Pixels with alpha below this don't register clicks.")]
    [Range(0f, 1f)]
    [SerializeField] private float alphaHitTestThreshold = 0.5f;

    [Header("Colors")]
    [SerializeField] private Color normalColor   = new Color(1f, 1f, 1f, 0.35f);
    [SerializeField] private Color hoverColor     = new Color(1f, 0.85f, 0.4f, 1f);
    [SerializeField] private Color disabledColor  = new Color(0.5f, 0.5f, 0.5f, 0.2f);

    [Header("Action-based hover (new)")]
    [Tooltip("If ON, hover color depends on the slice's Action: BuildRecipe -> green, " +
             "OpenSubmenu -> yellow, None -> legacy hoverColor. If OFF, legacy hoverColor " +
             "is used for all.")]
    [SerializeField] private bool useActionBasedHoverColor = true;
    [Tooltip("Hover color for slices with action = BuildRecipe (final buildable).")]
    [SerializeField] private Color buildRecipeHoverColor = new Color(0.35f, 1f, 0.45f, 1f);
    [Tooltip("Hover color for slices with action = OpenSubmenu (category).")]
    [SerializeField] private Color submenuHoverColor     = new Color(1f, 0.85f, 0.4f, 1f);

    /// <summary>
    /// The slice's own Image; its color is the only visual that changes on hover, and it is
    /// excluded from the icon search.
    /// </summary>
    private Image    wedgeImage;
    /// <summary>
    /// Set only by Bind; while it is null, clicks are dropped with a warning.
    /// </summary>
    private RadialMenu owner;
    /// <summary>
    /// Cleared in OnEnable together with the color, so each showing starts unhighlighted.
    /// </summary>
    private bool     isHovered;

    public SliceAction Action        => action;
    public BuildingRecipe Recipe      => recipe;
    public RadialMenu.MenuState SubmenuTarget => submenuTarget;
    public bool Disabled              => disabled;
    public bool IsHovered             => isHovered;

    void Awake()
    {
        wedgeImage = GetComponent<Image>();
        ResolveChildren();
        ApplyVisuals();
        ApplyColor(disabled ? disabledColor : normalColor);

        // Enable alpha hit test if the user opted in. Done in Awake so it runs
        // AFTER any inspector overrides AND before the first raycast event.
        // Wrapped in try/catch because Unity throws when the sprite's texture
        // doesn't have "Read/Write Enabled" in its import settings, and we
        // don't want one bad slice to take down the rest of the menu.
        TryEnableAlphaHitTest();
    }

    /// <summary>
    /// Skips when opted out or when no sprite is set, since there are no pixels to test; if the
    /// assignment throws, the threshold stays unset and clicks keep rect hit testing.
    /// </summary>
    private void TryEnableAlphaHitTest()
    {
        if (!useAlphaHitTest || wedgeImage == null || wedgeImage.sprite == null) return;
        try
        {
            wedgeImage.alphaHitTestMinimumThreshold = alphaHitTestThreshold;
        }
        catch (UnityException e)
        {
            Debug.LogWarning($"[RadialSlice] '{name}': cannot enable alpha hit test on sprite " +
                             $"'{wedgeImage.sprite.name}'. Enable 'Read/Write Enabled' in the sprite's " +
                             $"Texture import settings. ({e.Message})", this);
        }
    }

    /// <summary>
    /// Runs on every re-show, so label or sprite changes made while hidden are applied and any
    /// leftover hover highlight is cleared.
    /// </summary>
    void OnEnable()
    {
        isHovered = false;
        ApplyVisuals();
        ApplyColor(disabled ? disabledColor : normalColor);
    }

    /// <summary>
    /// Stores the menu that receives clicks; a later call replaces it.
    /// </summary>
    public void Bind(RadialMenu menu)
    {
        owner = menu;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isHovered = true;
        // A disabled slice still records hover but keeps disabledColor, so IsHovered can be true
        // while no highlight shows.
        ApplyColor(disabled ? disabledColor : ResolveHoverColor());
        if (logEvents)
        {
            Debug.Log($"[RadialSlice] ENTER '{name}' action={action} " +
                      $"recipe='{(recipe != null ? recipe.name : "<none>")}' " +
                      $"submenu={submenuTarget} disabled={disabled} ownerBound={owner != null}", this);
        }
    }

    /// <summary>
    /// With the toggle off, every action uses hoverColor; with it on, None still falls back to
    /// hoverColor, so only BuildRecipe and OpenSubmenu get their own colors. Example: an
    /// OpenSubmenu slice with the toggle on shows submenuHoverColor.
    /// </summary>
    private Color ResolveHoverColor()
    {
        if (!useActionBasedHoverColor) return hoverColor;
        switch (action)
        {
            case SliceAction.BuildRecipe:
                return buildRecipeHoverColor;
            case SliceAction.OpenSubmenu:
                return submenuHoverColor;
            default:
                return hoverColor;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isHovered = false;
        // Returns to the resting color rather than a saved one, so a color set on the Image from
        // elsewhere is overwritten on exit.
        ApplyColor(disabled ? disabledColor : normalColor);
        if (logEvents) Debug.Log($"[RadialSlice] EXIT '{name}'", this);
    }

    /// <summary>
    /// Logging runs first, so ignored clicks still appear in the log; the checks then run disabled,
    /// button, owner in that order, and only the missing-owner case warns without logEvents.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (logEvents)
        {
            Debug.Log($"[RadialSlice] CLICK '{name}' button={eventData.button} action={action} " +
                      $"recipe='{(recipe != null ? recipe.name : "<none>")}' " +
                      $"submenu={submenuTarget} disabled={disabled} ownerBound={owner != null}", this);
        }
        if (disabled)
        {
            if (logEvents) Debug.Log($"[RadialSlice] '{name}' click ignored: slice is disabled.", this);
            return;
        }
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            if (logEvents) Debug.Log($"[RadialSlice] '{name}' click ignored: not left button (was {eventData.button}).", this);
            return;
        }
        if (owner == null)
        {
            Debug.LogWarning($"[RadialSlice] '{name}': no owner bound -- click dropped. Verify the parent RadialMenu found this slice in CollectAndBindSlices.", this);
            return;
        }
        owner.OnSliceClicked(this);
    }

    /// <summary>
    /// Explicit references set in the inspector win; the auto-find fills only the null ones, and
    /// the include-inactive flag lets hidden children be found.
    /// </summary>
    private void ResolveChildren()
    {
        if (labelTextField == null)
        {
            // Takes the first TMP_Text found on this GameObject or below it, so with several texts
            // the search order decides which one is used.
            labelTextField = GetComponentInChildren<TMP_Text>(true);
        }

        if (iconImage == null)
        {
            // Find the first child Image whose GameObject name contains "icon" (case-insensitive).
            Image[] all = GetComponentsInChildren<Image>(true);
            for (int i = 0; i < all.Length; i++)
            {
                Image candidate = all[i];
                if (candidate == wedgeImage) continue;       // never use our own wedge as icon
                // Example: a child named 'ItemIcon' matches because its lowercased name contains
                // icon; the first match in search order wins and the loop stops.
                if (candidate.gameObject.name.ToLowerInvariant().Contains("icon"))
                {
                    iconImage = candidate;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// An empty labelText leaves the authored label in place; a set sprite always re-enables the
    /// icon, undoing an earlier hide.
    /// </summary>
    private void ApplyVisuals()
    {
        if (labelTextField != null && !string.IsNullOrEmpty(labelText))
        {
            labelTextField.text = labelText;
        }

        if (iconImage != null)
        {
            if (iconSprite != null)
            {
                iconImage.sprite  = iconSprite;
                iconImage.enabled = true;
            }
            else if (hideIconWhenSpriteMissing)
            {
                iconImage.enabled = false;
            }
        }
    }

    private void ApplyColor(Color c)
    {
        if (wedgeImage != null) wedgeImage.color = c;
    }

    /// <summary>
    /// Editor preview: outside play mode it re-resolves the children and repaints the label, icon
    /// and resting color on each inspector change; during play it does nothing, so runtime edits
    /// show only on the next enable or pointer event.
    /// </summary>
    void OnValidate()
    {
        if (!Application.isPlaying)
        {
            if (wedgeImage == null) wedgeImage = GetComponent<Image>();
            ResolveChildren();
            ApplyVisuals();
            if (wedgeImage != null) wedgeImage.color = disabled ? disabledColor : normalColor;
        }
    }
}
